using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace jk
{
	/// <summary>
	/// The transfer engine: the download queue of each user, the peer connections (active: we
	/// listen and send $ConnectToMe; passive: we send $RevConnectToMe), downloads that resume a
	/// partial file, uploads of the share within the upload slots, file lists and the answers to
	/// searches. Peer connections run on their own threads; what they report reaches the UI thread
	/// and the status listener through Tick().
	/// </summary>
	public class ConnectionOptions
	{
		/// <summary>
		/// Seconds before a user with queued files is asked again for a connection.
		/// </summary>
		private const int RetrySeconds = 15;
		/// <summary>
		/// Seconds to wait after a user's upload slots were full.
		/// </summary>
		private const int SlotWaitSeconds = 5;

		private readonly object sync = new object();
		private readonly UserInfo localUser;
		private readonly string queueFile;
		private Hashtable shareFolders;
		private ShareIndex share;
		private IStatusListener listener;
		/// <summary>user -> ArrayList of queued TransferFile, in download order.</summary>
		private readonly Hashtable queues = new Hashtable();
		private readonly ArrayList queueUsers = new ArrayList();
		private readonly Hashtable paused = new Hashtable();
		private readonly Hashtable listWanted = new Hashtable();
		private readonly Hashtable fileLists = new Hashtable();
		private readonly Hashtable granted = new Hashtable();
		/// <summary>user -> DateTime before which no new connection is requested.</summary>
		private readonly Hashtable nextTry = new Hashtable();
		private readonly ArrayList peers = new ArrayList();
		private readonly Queue events = new Queue();
		private int slotsInUse;
		private int maxUploads = 4;
		private bool passive;
		private int listenPort;
		private string listenAddress = "Default";
		private string downloadDir = "";
		private string completeDir = "";
		private int bufferSize = 384;
		private bool passwordFileOpen;
		private long totalDownloaded;
		private DateTime lastRates = DateTime.Now;
		private TcpListener tcpListener;

		public ConnectionOptions(Hashtable transferDirs, object shareDatabase, UserInfo localUser)
		{
			this.shareFolders = transferDirs;
			this.share = (ShareIndex) shareDatabase;
			this.localUser = localUser;
			this.queueFile = Path.Combine(AppSettings.PreferencesDirectory(), "Queue.config");
			this.LoadQueue();
			this.ApplySettings();
		}

		#region settings
		/// <summary>
		/// Reads the transfer preferences: upload slots, active or passive mode, the listening port
		/// and address of the connection settings, the download and completed folders. In active
		/// mode we listen for peers from now on.
		/// </summary>
		public void ApplySettings()
		{
			PreferenceStore prefs = AppSettings.GetPreferences();
			lock (this.sync)
			{
				this.maxUploads = prefs.GetInt("dcMaxUploads", 1, 32, 4);
				this.passive = this.localUser.IsPassive() || !prefs.GetBool("ActiveMode", true);
				this.listenAddress = prefs.GetString("DownloadIP", "Default").Trim();
				this.downloadDir = prefs.GetString("dcDownloadDirectory", AppSettings.DefaultDownloadDirectory());
				this.completeDir = prefs.GetString("dcCompletedTransfersDir", AppSettings.DefaultCompletedDir());
				int port = prefs.GetInt("DownloadPort", 0, 0x7d00, 0);
				if (this.tcpListener != null && (this.passive || port != this.listenPort))
				{
					this.tcpListener.Stop();
					this.tcpListener = null;
				}
				this.listenPort = port;
			}
			if (!this.passive)
			{
				try
				{
					this.Listen();
				}
				catch (SocketException)
				{
				}
			}
		}

		/// <summary>
		/// Replaces the shared folders (name -> folder) and reads them again.
		/// </summary>
		public void SetDirectories(Hashtable dirs)
		{
			this.shareFolders = dirs;
			this.RefreshShare(new ShareIndex(dirs));
		}

		/// <summary>
		/// Uses a newly read index of the share (AppSettings.ShareDatabase()).
		/// </summary>
		public void RefreshShare(object shareDatabase)
		{
			lock (this.sync)
			{
				this.share = (ShareIndex) shareDatabase;
			}
		}

		/// <summary>
		/// Size in KB of the blocks read and written on peer connections.
		/// </summary>
		public void SetBufferSize(int size)
		{
			this.bufferSize = size;
		}

		internal int BlockSize
		{
			get
			{
				return Math.Max(1, this.bufferSize) * 1024;
			}
		}

		public void SetStatusListener(IStatusListener listener)
		{
			this.listener = listener;
			foreach (string user in this.queueUsers)
			{
				foreach (TransferFile file in (ArrayList) this.queues[user])
				{
					listener.OnTransferAdded(file, false);
				}
				listener.RefreshUserStatus(user);
			}
		}

		/// <summary>
		/// Called when the preferences read the password file: until nqb() the password file is not
		/// uploaded, even when it lies in a shared folder.
		/// </summary>
		public void dqb()
		{
			this.passwordFileOpen = true;
		}

		/// <summary>
		/// Called after the preferences wrote the password file back (see dqb()).
		/// </summary>
		public void nqb()
		{
			this.passwordFileOpen = false;
		}
		#endregion

		#region queue
		public void QueueDownload(string remotePath, string user, long size, string localPath, string detail, string remoteDir)
		{
			string hash = null;
			if (detail != null && detail.StartsWith("TTH:"))
			{
				hash = detail.Substring(4);
			}
			this.vad(user, remotePath, size, localPath, hash);
		}

		/// <summary>
		/// Queues a file again (user, remote path, size, local path, TTH root hash or null); nothing
		/// happens when the user's queue holds it already. Without a hash, the hash of the user's
		/// file list (while a browser holds it) is taken.
		/// </summary>
		public void vad(string user, string remotePath, long size, string localPath, string rootHash)
		{
			lock (this.sync)
			{
				if (this.FindQueued(user, remotePath) != null)
				{
					return;
				}
				AppSettings.SearchTree list = (AppSettings.SearchTree) this.fileLists[user];
				if (string.IsNullOrEmpty(rootHash) && list != null)
				{
					AppSettings.SearchTree node = list.Find(remotePath);
					rootHash = node == null ? null : node.Hash;
				}
			}
			TransferFile file = new TransferFile(user, remotePath, size, localPath, rootHash);
			file.queued = true;
			lock (this.sync)
			{
				if (!this.queues.ContainsKey(user))
				{
					this.queues[user] = new ArrayList();
					this.queueUsers.Add(user);
				}
				((ArrayList) this.queues[user]).Add(file);
				this.nextTry.Remove(user);
			}
			file.position = PartialLength(file);
			if (this.listener != null)
			{
				this.listener.OnTransferAdded(file, false);
			}
		}

		private static long PartialLength(TransferFile file)
		{
			try
			{
				string path = CoreHelpers.NativePath(file.localPath);
				return File.Exists(path) ? new FileInfo(path).Length : 0;
			}
			catch (Exception)
			{
				return 0;
			}
		}

		private TransferFile FindQueued(string user, string remotePath)
		{
			ArrayList queue = (ArrayList) this.queues[user];
			if (queue != null)
			{
				foreach (TransferFile file in queue)
				{
					if (file.remotePath == remotePath)
					{
						return file;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Removes one queued file (user, remote path), stopping its download if it runs.
		/// </summary>
		public void ozc(string user, string remotePath)
		{
			this.StopDownload(user, remotePath);
			TransferFile file;
			lock (this.sync)
			{
				file = this.FindQueued(user, remotePath);
				if (file == null)
				{
					return;
				}
				this.Unqueue(file);
			}
			if (this.listener != null)
			{
				this.listener.OnTransferRemoved(file);
			}
		}

		private void Unqueue(TransferFile file)
		{
			ArrayList queue = (ArrayList) this.queues[file.user];
			queue.Remove(file);
			if (queue.Count == 0)
			{
				this.queues.Remove(file.user);
				this.queueUsers.Remove(file.user);
			}
		}

		/// <summary>
		/// Removes all of a user's queued files.
		/// </summary>
		public void qzc(string user)
		{
			ArrayList queue;
			lock (this.sync)
			{
				queue = (ArrayList) this.queues[user];
				queue = queue == null ? new ArrayList() : (ArrayList) queue.Clone();
			}
			foreach (TransferFile file in queue)
			{
				this.ozc(user, file.remotePath);
			}
		}

		/// <summary>
		/// Puts a user's queue in the order of the given remote paths (files not named keep their
		/// order behind them).
		/// </summary>
		public void vzc(string user, ArrayList order)
		{
			lock (this.sync)
			{
				ArrayList queue = (ArrayList) this.queues[user];
				if (queue == null)
				{
					return;
				}
				ArrayList sorted = new ArrayList();
				foreach (string path in order)
				{
					TransferFile file = this.FindQueued(user, path);
					if (file != null && !sorted.Contains(file))
					{
						sorted.Add(file);
					}
				}
				foreach (TransferFile file in queue)
				{
					if (!sorted.Contains(file))
					{
						sorted.Add(file);
					}
				}
				this.queues[user] = sorted;
			}
		}

		/// <summary>
		/// Pauses (true) or resumes (false) the downloads from a user. A paused user's running file
		/// finishes; no further one starts until the user is resumed.
		/// </summary>
		public void xad(string user, bool pause)
		{
			lock (this.sync)
			{
				if (pause)
				{
					this.paused[user] = true;
				}
				else
				{
					this.paused.Remove(user);
					this.nextTry.Remove(user);
				}
			}
			if (this.listener != null)
			{
				this.listener.RefreshUserStatus(user);
			}
		}

		/// <summary>
		/// True while the downloads from the user are paused.
		/// </summary>
		public bool yxc(string user)
		{
			lock (this.sync)
			{
				return this.paused.ContainsKey(user);
			}
		}

		/// <summary>
		/// Stops the running download of a user's file (remote path, or null for any). With
		/// keepQueued the file stays queued (at the front when atFront, else at the end) and resumes
		/// later from its partial file; without it the file leaves the queue.
		/// </summary>
		public void yad(string user, string remotePath, bool atFront, bool keepQueued)
		{
			TransferFile stopped = this.StopDownload(user, remotePath);
			if (stopped == null)
			{
				return;
			}
			if (!keepQueued)
			{
				this.ozc(user, stopped.remotePath);
				return;
			}
			lock (this.sync)
			{
				ArrayList queue = (ArrayList) this.queues[user];
				if (queue == null || !queue.Contains(stopped))
				{
					return;
				}
				queue.Remove(stopped);
				queue.Insert(atFront ? 0 : queue.Count, stopped);
			}
			stopped.position = PartialLength(stopped);
			if (this.listener != null)
			{
				this.listener.OnTransferRemoved(stopped);
				this.listener.OnTransferAdded(stopped, atFront);
			}
		}

		/// <summary>
		/// Closes the connection downloading the user's file; returns its queue entry or null.
		/// </summary>
		private TransferFile StopDownload(string user, string remotePath)
		{
			lock (this.sync)
			{
				foreach (PeerConnection peer in this.peers)
				{
					TransferFile entry = peer.QueueEntry;
					if (peer.Downloading && user == peer.Nick && entry != null
						&& (remotePath == null || remotePath == entry.remotePath))
					{
						peer.Close();
						return entry;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Stops the upload of a local file to a user (any file when localPath is null).
		/// </summary>
		public void zad(string user, string localPath)
		{
			lock (this.sync)
			{
				foreach (PeerConnection peer in this.peers)
				{
					TransferFile current = peer.Current;
					if (!peer.Downloading && user == peer.Nick && current != null
						&& (localPath == null || localPath == current.localPath))
					{
						peer.Close();
					}
				}
			}
		}
		#endregion

		#region slots and rates
		/// <summary>
		/// The number of upload slots.
		/// </summary>
		public int azc()
		{
			return this.azc(0);
		}

		/// <summary>
		/// azc(1): the upload slots in use; any other kind: the number of upload slots.
		/// </summary>
		public int azc(int kind)
		{
			lock (this.sync)
			{
				return kind == 1 ? this.slotsInUse : this.maxUploads;
			}
		}

		/// <summary>
		/// Gives the user an upload slot beyond the limit.
		/// </summary>
		public void GrantSlot(string user)
		{
			lock (this.sync)
			{
				this.granted[user] = true;
			}
		}

		internal bool TakeSlot(string user)
		{
			lock (this.sync)
			{
				if (this.maxUploads < 32 && this.slotsInUse >= this.maxUploads && !this.granted.ContainsKey(user))
				{
					return false;
				}
				this.slotsInUse++;
				return true;
			}
		}

		internal void ReleaseSlot()
		{
			lock (this.sync)
			{
				this.slotsInUse--;
			}
		}

		/// <summary>
		/// The upload rate in bytes per second.
		/// </summary>
		public float nyb()
		{
			return this.Rate(true);
		}

		/// <summary>
		/// The download rate in bytes per second.
		/// </summary>
		public float oyb()
		{
			return this.Rate(false);
		}

		private float Rate(bool uploads)
		{
			long total = 0;
			lock (this.sync)
			{
				foreach (PeerConnection peer in this.peers)
				{
					if (peer.Current != null && peer.Current.upload == uploads)
					{
						total += peer.Current.rate;
					}
				}
			}
			return total;
		}

		/// <summary>
		/// Bytes of files downloaded since the start.
		/// </summary>
		public long TotalDownloaded()
		{
			return Interlocked.Read(ref this.totalDownloaded);
		}

		internal void AddDownloaded(long bytes)
		{
			Interlocked.Add(ref this.totalDownloaded, bytes);
		}

		/// <summary>
		/// A copy of every running transfer (ArrayList of TransferFile).
		/// </summary>
		public ArrayList gzc()
		{
			ArrayList list = new ArrayList();
			lock (this.sync)
			{
				foreach (PeerConnection peer in this.peers)
				{
					if (peer.Current != null)
					{
						list.Add(peer.Current.Copy());
					}
				}
			}
			return list;
		}
		#endregion

		#region file lists
		/// <summary>
		/// HubClient.dvc: asks the user for the file list; it is shown through
		/// AppSettings.Client.ShowBrowser when it arrives.
		/// </summary>
		internal void RequestFileList(HubClient hub, string nick)
		{
			lock (this.sync)
			{
				this.listWanted[nick] = true;
			}
			this.RequestConnection(hub, nick);
		}

		/// <summary>
		/// The browser of the user's file list closed: the list, kept until now for the hashes of
		/// the files queued from it, is dropped.
		/// </summary>
		public void ReleaseFileList(string user)
		{
			lock (this.sync)
			{
				this.fileLists.Remove(user);
			}
		}

		internal void FileListReceived(string user, AppSettings.SearchTree tree)
		{
			this.Post(delegate ()
			{
				this.fileLists[user] = tree;
				AppSettings.Client.ShowBrowser(tree, user);
			});
		}
		#endregion

		#region connections
		/// <summary>
		/// HubClient.btc: asks the user for a peer connection ($ConnectToMe when we are active,
		/// $RevConnectToMe when passive).
		/// </summary>
		internal void RequestConnection(HubClient hub, string nick)
		{
			lock (this.sync)
			{
				this.nextTry[nick] = DateTime.Now.AddSeconds(RetrySeconds);
			}
			if (this.passive)
			{
				hub.SendCommand("$RevConnectToMe " + this.LocalNick(hub) + " " + nick);
			}
			else
			{
				this.SendConnectToMe(hub, nick);
			}
		}

		/// <summary>
		/// A $ConnectToMe for us: connect to the peer.
		/// </summary>
		internal void OnConnectToMe(HubClient hub, string host, int port)
		{
			this.StartPeer(new PeerConnection(this, host, port, hub));
		}

		/// <summary>
		/// A $RevConnectToMe from a passive user: when active, ask it to connect to us.
		/// </summary>
		internal void OnRevConnectToMe(HubClient hub, string nick)
		{
			if (!this.passive)
			{
				this.SendConnectToMe(hub, nick);
			}
		}

		private void SendConnectToMe(HubClient hub, string nick)
		{
			int port = this.Listen();
			string address = this.listenAddress;
			if (address.Length == 0 || address == "Default")
			{
				address = hub.LocalAddress();
			}
			hub.SendCommand("$ConnectToMe " + nick + " " + address + ":" + port);
		}

		/// <summary>
		/// Starts listening for peers on the port of the connection settings (0: one the system
		/// gives) unless already listening; returns the port.
		/// </summary>
		private int Listen()
		{
			lock (this.sync)
			{
				if (this.tcpListener == null)
				{
					TcpListener server = new TcpListener(IPAddress.Any, this.listenPort);
					server.Start();
					this.tcpListener = server;
					Thread accept = new Thread(delegate ()
					{
						try
						{
							while (true)
							{
								this.StartPeer(new PeerConnection(this, server.AcceptTcpClient()));
							}
						}
						catch (Exception)
						{
						}
					});
					accept.IsBackground = true;
					accept.Start();
				}
				return ((IPEndPoint) this.tcpListener.LocalEndpoint).Port;
			}
		}

		private void StartPeer(PeerConnection peer)
		{
			lock (this.sync)
			{
				this.peers.Add(peer);
			}
			peer.Start();
		}

		internal void PeerClosed(PeerConnection peer, int retrySeconds)
		{
			lock (this.sync)
			{
				this.peers.Remove(peer);
				if (peer.Nick != null && retrySeconds >= 0)
				{
					this.nextTry[peer.Nick] = DateTime.Now.AddSeconds(retrySeconds);
				}
			}
			if (peer.Nick != null)
			{
				this.Post(delegate ()
				{
					this.Notify(peer.Nick);
				});
			}
		}

		private void Notify(string user)
		{
			if (this.listener != null)
			{
				this.listener.RefreshUserStatus(user);
			}
		}

		/// <summary>Our nick on the hub (the name it knows us by), the global one without a hub.</summary>
		internal string LocalNick(HubClient hub)
		{
			return hub != null ? hub.rn().getName() : this.localUser.getName();
		}

		/// <summary>
		/// True when we want to download from the user (a file list or queued files, not paused),
		/// and no other connection downloads from that user.
		/// </summary>
		internal bool WantsDownload(string user, PeerConnection asking)
		{
			lock (this.sync)
			{
				foreach (PeerConnection peer in this.peers)
				{
					if (peer != asking && peer.Downloading && !peer.Closed && peer.Nick == user)
					{
						return false;
					}
				}
				return this.listWanted.ContainsKey(user)
					|| (this.queues.ContainsKey(user) && !this.paused.ContainsKey(user));
			}
		}

		/// <summary>
		/// Takes the user's file-list request, if any.
		/// </summary>
		internal bool TakeListRequest(string user)
		{
			lock (this.sync)
			{
				bool wanted = this.listWanted.ContainsKey(user);
				this.listWanted.Remove(user);
				return wanted;
			}
		}

		/// <summary>
		/// The next queued file to download from the user, skipping those in tried; null when
		/// none is left or the user is paused.
		/// </summary>
		internal TransferFile NextDownload(string user, ArrayList tried)
		{
			lock (this.sync)
			{
				ArrayList queue = (ArrayList) this.queues[user];
				if (queue == null || this.paused.ContainsKey(user))
				{
					return null;
				}
				foreach (TransferFile file in queue)
				{
					if (!tried.Contains(file))
					{
						return file;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// The share as peers see it, null if the file may not be uploaded (the password file).
		/// </summary>
		internal ShareIndex.SharedFile FindShared(string sharePath)
		{
			ShareIndex index;
			lock (this.sync)
			{
				index = this.share;
			}
			ShareIndex.SharedFile file = index == null ? null : index.Find(sharePath);
			if (file != null && this.passwordFileOpen
				&& Path.GetFullPath(file.LocalPath) == Path.GetFullPath(AppSettings.fqb()))
			{
				return null;
			}
			return file;
		}

		internal byte[] FileList()
		{
			ShareIndex index;
			lock (this.sync)
			{
				index = this.share ?? new ShareIndex(this.shareFolders);
			}
			return index.FileList();
		}

		/// <summary>
		/// A queued file arrived whole in the download folder: it moves to the completed folder
		/// (keeping its path below the download folder), leaves the queue and goes to the history.
		/// </summary>
		internal void DownloadFinished(TransferFile entry)
		{
			string source = CoreHelpers.NativePath(entry.localPath);
			string target = entry.localPath;
			string below = RelativeTo(CoreHelpers.NativePath(this.downloadDir), source);
			string complete = CoreHelpers.NativePath(this.completeDir);
			if (below != null && complete.Length > 0 && RelativeTo(complete, source) == null)
			{
				target = Path.Combine(complete, below);
				try
				{
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					if (File.Exists(target))
					{
						File.Delete(target);
					}
					File.Move(source, target);
				}
				catch (Exception)
				{
					target = entry.localPath;
				}
			}
			TransferFile done = entry.Copy();
			done.queued = false;
			// handed back in the program's own form, with backslashes, as the queue was given
			done.localPath = target.Replace(Path.DirectorySeparatorChar, '\\');
			done.position = done.size;
			bool wasQueued;
			lock (this.sync)
			{
				wasQueued = this.FindQueued(entry.user, entry.remotePath) == entry;
				if (wasQueued)
				{
					this.Unqueue(entry);
				}
			}
			this.Post(delegate ()
			{
				if (this.listener != null)
				{
					if (wasQueued)
					{
						this.listener.OnTransferRemoved(entry);
					}
					this.listener.OnTransferAdded(done, false);
				}
			});
		}

		internal void UploadFinished(TransferFile upload)
		{
			TransferFile done = upload.Copy();
			this.Post(delegate ()
			{
				if (this.listener != null)
				{
					this.listener.OnTransferAdded(done, false);
				}
			});
		}

		private static string RelativeTo(string folder, string path)
		{
			if (string.IsNullOrEmpty(folder))
			{
				return null;
			}
			string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(path);
			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? full.Substring(root.Length) : null;
		}
		#endregion

		#region searches
		/// <summary>
		/// Answers an incoming "$Search &lt;ip:port or Hub:nick&gt; &lt;F|T&gt;?&lt;F|T&gt;?size?type?words"
		/// from the share: over UDP to an active searcher, through the hub to a passive one.
		/// </summary>
		internal void OnSearchRequest(HubClient hub, string command)
		{
			string[] parts = command.Split(new char[] { ' ' }, 3);
			if (parts.Length < 3)
			{
				return;
			}
			string[] terms = parts[2].Split(new char[] { '?' }, 5);
			if (terms.Length < 5 || parts[1] == "Hub:" + this.LocalNick(hub))
			{
				return;
			}
			string pattern = terms[4];
			string tth = null;
			if (terms[3] == "9" && pattern.StartsWith("TTH:"))
			{
				tth = pattern.Substring(4);
			}
			int type;
			int.TryParse(terms[3], out type);
			long size = 0;
			if (terms[0] == "T")
			{
				long.TryParse(terms[2], out size);
			}
			bool toHub = parts[1].StartsWith("Hub:");
			ShareIndex index;
			lock (this.sync)
			{
				index = this.share;
			}
			if (index == null)
			{
				return;
			}
			ArrayList found = index.Search(pattern.Split('$'), type, tth, size, terms[1] == "T", toHub ? 5 : 10);
			foreach (object item in found)
			{
				// A folder (a share path alone) is answered without the size part.
				ShareIndex.SharedFile file = item as ShareIndex.SharedFile;
				string result = "$SR " + this.LocalNick(hub) + " " + (file == null ? (string) item : file.SharePath + "\x05" + file.Size) + " "
					+ (this.azc() - this.azc(1)) + "/" + this.azc() + "\x05"
					+ (file != null && file.Hash != null ? "TTH:" + file.Hash : hub.HubName) + " (" + hub.ruc(true) + ")";
				if (toHub)
				{
					hub.SendCommand(result + "\x05" + parts[1].Substring(4));
				}
				else
				{
					SendUdp(parts[1], result + "|");
				}
			}
		}

		private static void SendUdp(string address, string text)
		{
			int colon = address.LastIndexOf(':');
			int port;
			if (colon < 0 || !int.TryParse(address.Substring(colon + 1), out port))
			{
				return;
			}
			try
			{
				using (UdpClient udp = new UdpClient())
				{
					byte[] data = HubClient.Wire.GetBytes(text);
					udp.Send(data, data.Length, address.Substring(0, colon), port);
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region ticks
		/// <summary>
		/// Runs on the UI thread: hands the connections' news to the status listener, updates the
		/// rates and the share size we announce, and asks users with queued files for a
		/// connection.
		/// </summary>
		public void Tick()
		{
			while (true)
			{
				MethodInvoker call;
				lock (this.events)
				{
					if (this.events.Count == 0)
					{
						break;
					}
					call = (MethodInvoker) this.events.Dequeue();
				}
				call();
			}
			DateTime now = DateTime.Now;
			ArrayList wanted = new ArrayList();
			lock (this.sync)
			{
				double seconds = (now - this.lastRates).TotalSeconds;
				if (seconds >= 1)
				{
					foreach (PeerConnection peer in this.peers)
					{
						peer.UpdateRate(seconds);
					}
					this.lastRates = now;
					if (this.share != null && this.share.WaitReady(0))
					{
						this.localUser.SetShareSize(this.share.TotalSize);
					}
				}
				ArrayList users = new ArrayList(this.queueUsers);
				users.AddRange(this.listWanted.Keys);
				foreach (string user in users)
				{
					if (!wanted.Contains(user) && (!this.nextTry.ContainsKey(user) || (DateTime) this.nextTry[user] <= now))
					{
						wanted.Add(user);
					}
				}
			}
			foreach (string user in wanted)
			{
				if (!this.WantsDownload(user, null))
				{
					continue;
				}
				HubClient hub = HubClient.FindUserHub(user);
				if (hub != null)
				{
					this.RequestConnection(hub, user);
				}
			}
		}

		internal void Post(MethodInvoker call)
		{
			lock (this.events)
			{
				this.events.Enqueue(call);
			}
		}

		/// <summary>
		/// Saves the queue (it is loaded again at the next start) and closes every connection.
		/// </summary>
		public void shutdown()
		{
			this.SaveQueue();
			lock (this.sync)
			{
				if (this.tcpListener != null)
				{
					this.tcpListener.Stop();
					this.tcpListener = null;
				}
				foreach (PeerConnection peer in this.peers)
				{
					peer.Close();
				}
			}
		}

		/// <summary>
		/// Queue file: a line "Q\tuser\tremote path\tsize\tlocal path\thash" per queued file in
		/// order, and "P\tuser" per paused user.
		/// </summary>
		private void SaveQueue()
		{
			StringBuilder text = new StringBuilder();
			lock (this.sync)
			{
				foreach (string user in this.queueUsers)
				{
					foreach (TransferFile file in (ArrayList) this.queues[user])
					{
						text.Append("Q\t" + user + "\t" + file.remotePath + "\t" + file.size + "\t" + file.localPath + "\t" + file.rootHash + "\n");
					}
				}
				foreach (string user in this.paused.Keys)
				{
					text.Append("P\t" + user + "\n");
				}
			}
			try
			{
				File.WriteAllText(this.queueFile, text.ToString(), Encoding.UTF8);
			}
			catch (Exception)
			{
			}
		}

		private void LoadQueue()
		{
			if (!File.Exists(this.queueFile))
			{
				return;
			}
			foreach (string line in File.ReadAllLines(this.queueFile, Encoding.UTF8))
			{
				string[] fields = line.Split('\t');
				if (fields.Length >= 6 && fields[0] == "Q")
				{
					long size;
					long.TryParse(fields[3], out size);
					this.vad(fields[1], fields[2], size, fields[4], fields[5]);
				}
				else if (fields.Length >= 2 && fields[0] == "P")
				{
					this.paused[fields[1]] = true;
				}
			}
		}
		#endregion
	}
}
