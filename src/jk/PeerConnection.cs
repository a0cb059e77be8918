using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace jk
{
	/// <summary>
	/// One connection to a peer, on its own thread: the handshake ($MyNick, $Lock, $Direction,
	/// $Key), then either downloads ("$ADCGET file &lt;name&gt; &lt;start&gt; -1" answered by
	/// "$ADCSND file &lt;name&gt; &lt;start&gt; &lt;bytes&gt;" and the bytes, "$MaxedOut" when no upload slot
	/// is free, "$Error ..." for a missing file) or uploads from the share. Names are share paths
	/// with '/' between folders, escaped as in ADC; the file list is "files.xml.bz2".
	/// </summary>
	internal class PeerConnection
	{
		private const int TimeoutMs = 30000;
		private static readonly Random random = new Random();
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

		private readonly ConnectionOptions engine;
		private readonly string host;
		private readonly int port;
		private readonly HubClient hub;
		private TcpClient client;
		private NetworkStream stream;
		private readonly byte[] buffer = new byte[8192];
		private int bufferStart;
		private int bufferEnd;
		private volatile bool closed;
		private long lastPosition;
		private int retrySeconds = -1;
		private bool hasSlot;

		/// <summary>The peer's nick, once it sent $MyNick.</summary>
		internal string Nick;
		/// <summary>True when we download on this connection.</summary>
		internal bool Downloading;
		/// <summary>The running transfer shown by gzc(), null before the handshake.</summary>
		internal TransferFile Current;
		/// <summary>The queue entry being downloaded, or null.</summary>
		internal TransferFile QueueEntry;

		/// <summary>
		/// An outgoing connection (we received $ConnectToMe from hub).
		/// </summary>
		internal PeerConnection(ConnectionOptions engine, string host, int port, HubClient hub)
		{
			this.engine = engine;
			this.host = host;
			this.port = port;
			this.hub = hub;
		}

		/// <summary>
		/// A connection a peer opened to our port.
		/// </summary>
		internal PeerConnection(ConnectionOptions engine, TcpClient client)
		{
			this.engine = engine;
			this.client = client;
		}

		internal void Start()
		{
			Thread thread = new Thread(this.Run);
			thread.IsBackground = true;
			thread.Start();
		}

		internal bool Closed
		{
			get
			{
				return this.closed;
			}
		}

		internal void Close()
		{
			this.closed = true;
			try
			{
				if (this.client != null)
				{
					this.client.Close();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Sets the rate of the running transfer from the bytes moved since the last call.
		/// </summary>
		internal void UpdateRate(double seconds)
		{
			TransferFile current = this.Current;
			if (current != null)
			{
				current.rate = (long) ((current.position - this.lastPosition) / seconds);
				if (current.rate < 0)
				{
					current.rate = 0;
				}
				this.lastPosition = current.position;
			}
		}

		private void Run()
		{
			try
			{
				if (this.client == null)
				{
					this.client = new TcpClient();
					if (!this.client.ConnectAsync(this.host, this.port).Wait(TimeoutMs))
					{
						throw new IOException("connect timed out");
					}
				}
				this.client.ReceiveTimeout = TimeoutMs;
				this.client.SendTimeout = TimeoutMs;
				this.stream = this.client.GetStream();
				this.Handshake();
				this.Current = this.Idle();
				if (this.Downloading)
				{
					this.DownloadAll();
				}
				else
				{
					this.UploadAll();
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				if (this.hasSlot)
				{
					this.engine.ReleaseSlot();
				}
				this.Close();
				this.engine.PeerClosed(this, this.retrySeconds);
			}
		}

		private TransferFile Idle()
		{
			TransferFile idle = new TransferFile(this.Nick, "", 0, "", "");
			idle.idle = true;
			idle.upload = !this.Downloading;
			return idle;
		}

		#region handshake
		private void Handshake()
		{
			string myLock = NmdcLock.MakeLock();
			if (myLock.IndexOf(" Pk=") < 0)
			{
				myLock += " Pk=HubConnect";
			}
			int myNumber;
			lock (random)
			{
				myNumber = random.Next(0x7fff);
			}
			// We are known by our nick on the hub that led to the connection (for one a peer
			// opened, the hub where the peer is).
			string hello = "|$Lock " + myLock + "|";
			string theirLock;
			string theirDirection;
			bool want;
			if (this.host != null)
			{
				this.Send("$MyNick " + this.engine.LocalNick(this.hub) + hello);
				this.Nick = this.Expect("$MyNick ");
				theirLock = this.Expect("$Lock ");
				theirDirection = this.Expect("$Direction ");
				want = this.engine.WantsDownload(this.Nick, this);
				this.SendDirection(want, myNumber, theirLock);
				this.CheckKey(myLock);
			}
			else
			{
				this.Nick = this.Expect("$MyNick ");
				theirLock = this.Expect("$Lock ");
				want = this.engine.WantsDownload(this.Nick, this);
				this.Send("$MyNick " + this.engine.LocalNick(HubClient.FindUserHub(this.Nick, this.engine)) + hello);
				this.SendDirection(want, myNumber, theirLock);
				theirDirection = this.Expect("$Direction ");
				this.CheckKey(myLock);
			}
			string[] direction = theirDirection.Split(' ');
			bool theyWant = direction[0] == "Download";
			int theirNumber = direction.Length > 1 ? int.Parse(direction[1]) : 0;
			if (want && (!theyWant || myNumber > theirNumber))
			{
				this.Downloading = true;
			}
			else if (!theyWant || (want && myNumber == theirNumber))
			{
				throw new IOException("no transfer wanted");
			}
		}

		private void SendDirection(bool download, int number, string theirLock)
		{
			int pk = theirLock.IndexOf(" Pk=");
			string key = NmdcLock.ToKey(pk < 0 ? theirLock : theirLock.Substring(0, pk));
			this.Send("$Direction " + (download ? "Download" : "Upload") + " " + number + "|");
			this.Write(Encoding.ASCII.GetBytes("$Key "));
			this.Write(Latin1.GetBytes(key + "|"));
		}

		private void CheckKey(string myLock)
		{
			byte[] key = this.ReadCommand();
			string expected = "$Key " + NmdcLock.ToKey(myLock.Substring(0, myLock.IndexOf(" Pk=")));
			if (Latin1.GetString(key) != expected)
			{
				throw new IOException("bad key");
			}
		}

		/// <summary>
		/// Reads the next command, which must start with the given word, and returns the rest.
		/// </summary>
		private string Expect(string start)
		{
			string command = Encoding.UTF8.GetString(this.ReadCommand());
			if (!command.StartsWith(start))
			{
				throw new IOException("expected " + start);
			}
			return command.Substring(start.Length);
		}
		#endregion

		#region downloads
		private void DownloadAll()
		{
			ArrayList tried = new ArrayList();
			this.retrySeconds = 0;
			while (!this.closed)
			{
				if (this.engine.TakeListRequest(this.Nick))
				{
					this.DownloadList();
					continue;
				}
				TransferFile entry = this.engine.NextDownload(this.Nick, tried);
				if (entry == null)
				{
					return;
				}
				this.QueueEntry = entry;
				string reply = this.Download(entry);
				this.QueueEntry = null;
				this.Current = this.Idle();
				if (reply == "$MaxedOut")
				{
					this.retrySeconds = 5;
					return;
				}
				if (reply != null)
				{
					tried.Add(entry);
				}
			}
		}

		private void DownloadList()
		{
			TransferFile list = new TransferFile(this.Nick, ShareIndex.ListName, 0, "", "");
			list.specialName = "File List";
			this.Current = list;
			this.Send("$ADCGET file " + ShareIndex.ListName + " 0 -1|");
			long[] range = this.ReadSendReply();
			if (range == null)
			{
				return;
			}
			MemoryStream data = new MemoryStream();
			this.Receive(data, range[1], list);
			this.engine.FileListReceived(this.Nick, ShareIndex.ParseFileList(data.ToArray()));
			this.Current = this.Idle();
		}

		/// <summary>
		/// Downloads the rest of a queued file into its local path (resuming from the part there);
		/// returns null when it arrived whole, else the peer's refusal ("$MaxedOut", "$Error ...").
		/// </summary>
		private string Download(TransferFile entry)
		{
			string path = CoreHelpers.NativePath(entry.localPath);
			long start = 0;
			if (File.Exists(path))
			{
				start = new FileInfo(path).Length;
			}
			if (entry.size > 0 && start >= entry.size)
			{
				start = entry.size;
			}
			else
			{
				this.Send("$ADCGET file " + Escape(entry.remotePath) + " " + start + " -1|");
				long[] range = this.ReadSendReply();
				if (range == null)
				{
					return this.lastReply;
				}
				TransferFile current = entry.Copy();
				current.queued = false;
				current.position = start;
				current.size = start + range[1];
				this.lastPosition = start;
				this.Current = current;
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
				using (FileStream file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
				{
					file.SetLength(start);
					file.Seek(start, SeekOrigin.Begin);
					this.Receive(file, range[1], current);
				}
				entry.size = current.size;
				this.engine.AddDownloaded(range[1]);
			}
			if (entry.rootHash.Length == 0)
			{
				entry.rootHash = TigerTree.HashFile(path, entry.size) ?? "";
			}
			entry.position = entry.size;
			this.engine.DownloadFinished(entry);
			return null;
		}

		private string lastReply;

		/// <summary>
		/// Reads the answer to $ADCGET: {start, bytes} for $ADCSND, null for a refusal (kept in
		/// lastReply).
		/// </summary>
		private long[] ReadSendReply()
		{
			string reply = Encoding.UTF8.GetString(this.ReadCommand());
			this.lastReply = reply;
			string[] parts = reply.Split(' ');
			if (parts[0] != "$ADCSND" || parts.Length < 5)
			{
				return null;
			}
			return new long[] { long.Parse(parts[3]), long.Parse(parts[4]) };
		}

		/// <summary>
		/// Copies the given number of bytes from the peer into the output.
		/// </summary>
		private void Receive(Stream output, long count, TransferFile progress)
		{
			byte[] block = new byte[this.engine.BlockSize];
			while (count > 0)
			{
				int n;
				if (this.bufferEnd > this.bufferStart)
				{
					n = (int) Math.Min(count, this.bufferEnd - this.bufferStart);
					output.Write(this.buffer, this.bufferStart, n);
					this.bufferStart += n;
				}
				else
				{
					n = this.stream.Read(block, 0, (int) Math.Min(count, block.Length));
					if (n <= 0)
					{
						throw new IOException("closed");
					}
					output.Write(block, 0, n);
				}
				count -= n;
				progress.position += n;
			}
		}
		#endregion

		#region uploads
		/// <summary>
		/// Serves the peer's requests until it closes; the upload slot taken for the first file
		/// stays with the connection.
		/// </summary>
		private void UploadAll()
		{
			while (!this.closed)
			{
				string[] parts = Encoding.UTF8.GetString(this.ReadCommand()).Split(' ');
				if (parts[0] != "$ADCGET" || parts.Length < 5 || parts[1] != "file")
				{
					continue;
				}
				long start = long.Parse(parts[3]);
				long count = long.Parse(parts[4]);
				string name = Unescape(parts[2]);
				if (name == ShareIndex.ListName)
				{
					byte[] list = this.engine.FileList();
					TransferFile listing = new TransferFile(this.Nick, name, list.Length, "", "");
					listing.specialName = "File List";
					listing.upload = true;
					this.Current = listing;
					start = Math.Min(start, list.Length);
					count = count < 0 ? list.Length - start : Math.Min(count, list.Length - start);
					this.Send("$ADCSND file " + parts[2] + " " + start + " " + count + "|");
					this.Write(list, (int) start, (int) count);
					this.Current = this.Idle();
					continue;
				}
				ShareIndex.SharedFile shared = this.engine.FindShared(name);
				if (shared == null || start > shared.Size)
				{
					this.Send("$Error File Not Available|");
					continue;
				}
				if (!this.hasSlot)
				{
					if (!this.engine.TakeSlot(this.Nick))
					{
						this.Send("$MaxedOut|");
						return;
					}
					this.hasSlot = true;
				}
				count = count < 0 ? shared.Size - start : Math.Min(count, shared.Size - start);
				this.Upload(shared, parts[2], start, count);
			}
		}

		private void Upload(ShareIndex.SharedFile shared, string escapedName, long start, long count)
		{
			TransferFile current = new TransferFile(this.Nick, shared.SharePath, shared.Size, shared.LocalPath, shared.Hash);
			current.upload = true;
			current.position = start;
			this.lastPosition = start;
			this.Current = current;
			this.Send("$ADCSND file " + escapedName + " " + start + " " + count + "|");
			byte[] block = new byte[this.engine.BlockSize];
			using (FileStream file = new FileStream(shared.LocalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				file.Seek(start, SeekOrigin.Begin);
				while (count > 0)
				{
					int n = file.Read(block, 0, (int) Math.Min(count, block.Length));
					if (n <= 0)
					{
						throw new IOException("file shrank");
					}
					this.stream.Write(block, 0, n);
					count -= n;
					current.position += n;
				}
			}
			this.engine.UploadFinished(current);
			this.Current = this.Idle();
		}
		#endregion

		#region wire
		private void Send(string text)
		{
			this.Write(Encoding.UTF8.GetBytes(text));
		}

		private void Write(byte[] data)
		{
			this.Write(data, 0, data.Length);
		}

		private void Write(byte[] data, int offset, int count)
		{
			this.stream.Write(data, offset, count);
		}

		/// <summary>
		/// Reads up to the next '|' and returns the bytes before it.
		/// </summary>
		private byte[] ReadCommand()
		{
			MemoryStream command = new MemoryStream();
			while (true)
			{
				if (this.bufferStart == this.bufferEnd)
				{
					this.bufferStart = 0;
					this.bufferEnd = this.stream.Read(this.buffer, 0, this.buffer.Length);
					if (this.bufferEnd <= 0)
					{
						this.bufferEnd = 0;
						throw new IOException("closed");
					}
				}
				int end = Array.IndexOf(this.buffer, (byte) '|', this.bufferStart, this.bufferEnd - this.bufferStart);
				if (end >= 0)
				{
					command.Write(this.buffer, this.bufferStart, end - this.bufferStart);
					this.bufferStart = end + 1;
					return command.ToArray();
				}
				command.Write(this.buffer, this.bufferStart, this.bufferEnd - this.bufferStart);
				this.bufferStart = this.bufferEnd;
			}
		}

		/// <summary>
		/// A share path as a name in $ADCGET: '/' between folders, '&amp;', '|' and '$' as NMDC
		/// entities, then ADC escapes for backslash and space.
		/// </summary>
		internal static string Escape(string sharePath)
		{
			return sharePath.Replace("&", "&amp;").Replace("|", "&#124;").Replace("$", "&#36;")
				.Replace('\\', '/').Replace(" ", "\\s");
		}

		internal static string Unescape(string name)
		{
			return name.Replace("\\s", " ").Replace('/', '\\')
				.Replace("&#36;", "$").Replace("&#124;", "|").Replace("&amp;", "&");
		}
		#endregion
	}
}
