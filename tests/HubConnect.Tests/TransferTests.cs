using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using App.Hubs;
using eb.gbb;
using jk;
using Xunit;
using Listener = HubConnect.Tests.AppFixture.PeerListener;
using Peer = HubConnect.Tests.AppFixture.Peer;

namespace HubConnect.Tests
{
	/// <summary>
	/// The transfer engine: two (or three) engines, each with its own share, folders, preferences
	/// and HubClient, meet on the hub stand-in at 127.0.0.1. The collection keeps tests that set
	/// AppSettings' static state from running at the same time.
	/// </summary>
	[Collection("AppSettings")]
	public class TransferTests : IDisposable
	{
		/// <summary>
		/// A unique folder for each test instance, holding one subfolder per peer; deleted in
		/// Dispose.
		/// </summary>
		private readonly string temp;
		private readonly HubStandIn.HubServer hub;
		/// <summary>
		/// Every peer made by MakeEngine, so PumpUntil pumps them all and Dispose closes them all.
		/// </summary>
		private readonly ArrayList peers = new ArrayList();
		private readonly TestClient client = new TestClient();

		public TransferTests()
		{
			temp = Path.Combine(Path.GetTempPath(), "xfer-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(temp);
			// Port 0 lets the system pick the port, and null means no settings file.
			hub = new HubStandIn.HubServer(0, null);
			hub.Start();
			// Routes ShowBrowser to this client, which is how BrowsingGivesTheUsersTree gets the
			// tree.
			AppSettings.SetClient(client);
		}

		public void Dispose()
		{
			foreach (Peer peer in peers)
			{
				peer.Hub.otc();
				peer.Engine.shutdown();
			}
			hub.Stop();
			try
			{
				// If a file is still held, the folder stays behind and the test does not fail.
				Directory.Delete(temp, true);
			}
			catch (IOException)
			{
			}
		}

		private class TestClient : AppSettings.ClientBase
		{
			/// <summary>
			/// Set by ShowBrowser; it stays null until a browsed list arrives, which is what the
			/// browsing test waits on.
			/// </summary>
			public AppSettings.SearchTree Tree;
			public string TreeUser;
			public override void ReportAssertion(string message) { }
			public override void HandleUserEvent(string user, string hubTitle, string address) { }
			public override string GetStatusText() { return ""; }
			public override void ShowBrowser(AppSettings.SearchTree tree, string user) { Tree = tree; TreeUser = user; }
		}

		/// <summary>
		/// An engine for nick (PeerSetup.Build) on the hub; with a hubUser, the saved password
		/// entry of the hub names that user, the engine's name there.
		/// </summary>
		private Peer MakeEngine(string nick, bool passive, string prefs, Hashtable files, string hubUser = null)
		{
			// Build has just pointed AppSettings at this peer's config folder, so the entry below
			// is written while this peer's settings are in force.
			Peer peer = PeerSetup.Build(Path.Combine(temp, nick), nick, passive, prefs, files);
			if (hubUser != null)
				CoreHelpers.mqb(AppSettings.fqb(), PeerSetup.Files("127.0.0.1:" + hub.Port, "false|" + hubUser + "|"));
			// Connecting does not wait; Pair pumps until the login shows.
			peer.Hub.connect(new HubAddress("127.0.0.1:" + hub.Port, 411));
			peers.Add(peer);
			return peer;
		}

		/// <summary>
		/// Pumps every hub client and engine (as the UI timers do) until done() holds; fails after
		/// the deadline.
		/// </summary>
		private void PumpUntil(Func<bool> done, int seconds)
		{
			DateTime deadline = DateTime.Now.AddSeconds(seconds);
			while (!done())
			{
				Assert.True(DateTime.Now < deadline, "timed out");
				foreach (Peer peer in peers)
				{
					peer.Hub.wsc();
					// Both are needed: the hub client carries searches and connection requests,
					// and the engine moves the data.
					peer.Engine.Tick();
				}
				System.Threading.Thread.Sleep(20);
			}
		}

		/// <summary>
		/// Two engines logged in to the hub, seeing each other; with hubUsers, the hub knows them as
		/// alicia and bobby.
		/// </summary>
		private Peer[] Pair(bool downloaderPassive, Hashtable files, string uploaderPrefs, bool hubUsers = false)
		{
			Peer alice = MakeEngine("alice", downloaderPassive, "", new Hashtable(), hubUsers ? "alicia" : null);
			// Bob is always active, and only the downloader's mode is varied.
			Peer bob = MakeEngine("bob", false, uploaderPrefs, files, hubUsers ? "bobby" : null);
			// Waits on the names read from each hub client rather than on the nicks, because with
			// hubUsers the hub knows them as alicia and bobby.
			PumpUntil(() => alice.Events.Users.ContainsKey(bob.Hub.rn().getName()) && bob.Events.Users.ContainsKey(alice.Hub.rn().getName()), 20);
			return new Peer[] { alice, bob };
		}

		[Fact]
		public void BrowsingGivesTheUsersTree()
		{
			Peer[] p = Pair(false, PeerSetup.Files("a.txt", PeerSetup.Content(10, 1), Path.Combine("sub", "b.bin"), PeerSetup.Content(300, 2)), "");
			// Asks for bob's list; the tree comes back through TestClient.ShowBrowser.
			p[0].Hub.dvc("bob");
			PumpUntil(() => client.Tree != null, 20);

			Assert.Equal("bob", client.TreeUser);
			AppSettings.SearchTree.ChildEnumerator top = new AppSettings.SearchTree.ChildEnumerator(client.Tree);
			Assert.True(top.MoveNext());
			AppSettings.SearchTree share = top.Current();
			Assert.False(top.MoveNext());
			Assert.Equal("Share", share.getName());
			// 310 = 10 (a.txt) + 300 (sub\b.bin), so the subfolder counts toward the size.
			Assert.Equal(310, share.GetSize());
			Hashtable found = new Hashtable();
			AppSettings.SearchTree.ChildEnumerator children = new AppSettings.SearchTree.ChildEnumerator(share);
			while (children.MoveNext())
				found[children.Current().getName()] = children.Current();
			AppSettings.SearchTree sub = (AppSettings.SearchTree) found["sub"];
			Assert.True(sub.IsDirectory());
			Assert.Equal(10, ((AppSettings.SearchTree) found["a.txt"]).GetSize());
			AppSettings.SearchTree.ChildEnumerator inSub = new AppSettings.SearchTree.ChildEnumerator(sub);
			Assert.True(inSub.MoveNext());
			// Paths use '\\' whatever the system's separator is.
			Assert.Equal(@"Share\sub\b.bin", inSub.Current().GetPath());
			Assert.Equal(300, inSub.Current().GetSize());
			Assert.Same(share, inSub.Current().getParent().getParent());

			// The copy keeps only folders: Share holds just sub, which points back to the browsed
			// node.
			AppSettings.SearchTree folders = AppSettings.SearchTree.CopyFolders(client.Tree);
			AppSettings.SearchTree.ChildEnumerator copy = new AppSettings.SearchTree.ChildEnumerator(folders);
			copy.MoveNext();
			AppSettings.SearchTree.ChildEnumerator copied = new AppSettings.SearchTree.ChildEnumerator(copy.Current());
			Assert.True(copied.MoveNext() && copied.dir());
			Assert.Same(sub, copied.Current().GetOriginal());
			Assert.False(copied.MoveNext());
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void QueuedFileDownloadsWholeIntoComplete(bool passive)
		{
			byte[] data = PeerSetup.Content(3000000, 3);
			// On this hub the two are known as alicia and bobby (their saved password entries).
			Peer[] p = Pair(passive, PeerSetup.Files("big.bin", data), "", true);
			// The source is named "bobby", its name on this hub, and the target lies in the
			// Downloads folder.
			p[0].Engine.QueueDownload(@"Share\big.bin", "bobby", data.Length, p[0].Downloads + "big.bin", null, null);
			PumpUntil(() => p[0].Listener.Finished.Count > 0, 30);

			TransferFile done = (TransferFile) p[0].Listener.Finished[0];
			Assert.True(done.sxc());
			// A finished file is moved from Downloads to Complete, and its path is given with
			// '\\'.
			Assert.Equal(Path.Combine(p[0].Complete, "big.bin").Replace(Path.DirectorySeparatorChar, '\\'), done.GetLocalPath());
			Assert.Equal(data, File.ReadAllBytes(done.GetLocalPath()));
			Assert.False(File.Exists(p[0].Downloads + "big.bin"));
			Assert.Empty(p[0].Listener.Queued);
			Assert.Equal(data.Length, p[0].Engine.TotalDownloaded());
			// The uploader's own finish can come after the downloader's, so it is pumped for
			// separately.
			PumpUntil(() => p[1].Listener.Finished.Count > 0, 10);
			TransferFile upload = (TransferFile) p[1].Listener.Finished[0];
			Assert.True(upload.kzc());
			Assert.Equal(39, done.lxc().Length);
			// Both sides report the same 39-character lxc().
			Assert.Equal(upload.lxc(), done.lxc());
		}

		[Fact]
		public void PartialFileResumes()
		{
			byte[] data = PeerSetup.Content(200000, 4);
			Peer[] p = Pair(false, PeerSetup.Files("part.bin", data), "");
			// The first half is already here (as zeros, so a fresh download would show).
			Directory.CreateDirectory(p[0].Downloads);
			// 100000 zero bytes stand for the first half; random data never has all of them zero.
			File.WriteAllBytes(p[0].Downloads + "part.bin", new byte[100000]);
			p[0].Engine.QueueDownload(@"Share\part.bin", "bob", data.Length, p[0].Downloads + "part.bin", null, null);
			PumpUntil(() => p[0].Listener.Finished.Count > 0, 30);

			byte[] got = File.ReadAllBytes(Path.Combine(p[0].Complete, "part.bin"));
			Assert.Equal(data.Length, got.Length);
			for (int i = 0; i < data.Length; i++)
				Assert.Equal(i < 100000 ? 0 : data[i], got[i]);
			// 200000 - 100000 already present = 100000 counted as downloaded.
			Assert.Equal(100000, p[0].Engine.TotalDownloaded());
		}

		[Fact]
		public void SearchFindsSharedFileWithSizeAndHash()
		{
			Peer[] p = Pair(true, PeerSetup.Files("holiday-photo.jpg", PeerSetup.Content(4321, 5), "other.txt", PeerSetup.Content(7, 6)), "", true);
			// 4328 = 4321 + 7, the two shared files, so the search waits until bob's share total
			// is up to date.
			PumpUntil(() => p[1].Hub.rn().bsc() == 4328, 20);
			p[0].Hub.fvc(new SearchQuery("holiday photo"));
			PumpUntil(() => p[0].Events.Results.Count > 0, 20);

			ChatMessage result = (ChatMessage) p[0].Events.Results[0];
			Assert.Equal("bobby", result.getField(0));
			Assert.Equal(@"Share\holiday-photo.jpg", result.getField(1));
			Assert.Equal("4321", result.getField(2));
			// Field 4 reads "TTH:… (hub)"; the text before " (" is the hash.
			string hash = CoreHelpers.TextBefore(result.getField(4), " (");
			Assert.StartsWith("TTH:", hash);

			p[0].Events.Results.Clear();
			// Searching by the hash alone must find the same file.
			p[0].Hub.fvc(new SearchQuery(hash));
			PumpUntil(() => p[0].Events.Results.Count > 0, 20);
			Assert.Equal(@"Share\holiday-photo.jpg", ((ChatMessage) p[0].Events.Results[0]).getField(1));
		}

		[Fact]
		public void FullUploadSlotMakesTheNextRequestWait()
		{
			// 40,000,000 bytes, so the stalled upload cannot finish during the wait.
			byte[] big = PeerSetup.Content(40000000, 7);
			int port = FreePort();
			// The fixed DownloadPort tells the raw client where bob listens, and dcMaxUploads=1
			// leaves one slot.
			Peer[] p = Pair(false, PeerSetup.Files("big.bin", big, "small.bin", PeerSetup.Content(5000, 8)), "dcMaxUploads=1\nDownloadPort=" + port + "\n");

			// A bare peer takes bob's only slot and reads nothing, so the upload stalls.
			using (TcpClient raw = new TcpClient("127.0.0.1", port))
			{
				NetworkStream stream = raw.GetStream();
				string myLock = NmdcLock.MakeLock();
				Write(stream, "$MyNick carol|$Lock " + myLock + "|");
				// Reads until bob's reply holds a "$Key " and ends on '|'; his lock lies between
				// "$Lock " and " Pk=".
				string reply = ReadUntil(stream, "$Key ");
				string theirLock = CoreHelpers.TextBefore(CoreHelpers.TextAfter(reply, "$Lock "), " Pk=");
				// Asks for the whole file (offset 0, length -1) and then never reads, so the
				// upload holds the slot.
				Write(stream, "$Direction Download 40000|$Key " + NmdcLock.ToKey(theirLock) + "|$ADCGET file Share/big.bin 0 -1|");
				// Goes on once bob's azc(1) reads 1.
				PumpUntil(() => p[1].Engine.azc(1) == 1, 10);

				p[0].Engine.QueueDownload(@"Share\small.bin", "bob", 5000, p[0].Downloads + "small.bin", null, null);
				DateTime wait = DateTime.Now.AddSeconds(4);
				// Four seconds of pumping with the slot taken; the small file must still be
				// waiting.
				PumpUntil(() => DateTime.Now > wait, 10);
				Assert.Empty(p[0].Listener.Finished);
				Assert.Single(p[0].Listener.Queued);
			}
			// Leaving the using block closes the raw socket, which frees the slot, and small.bin
			// then finishes.
			PumpUntil(() => p[0].Listener.Finished.Count > 0, 30);
			Assert.Equal(0, p[1].Engine.azc(1));
		}

		/// <summary>
		/// A free port that the connection settings accept (they clamp it to at most 32000).
		/// </summary>
		private static int FreePort()
		{
			Random random = new Random();
			while (true)
			{
				// Next's upper bound is exclusive, giving 20000 to 31999.
				int port = random.Next(20000, 32000);
				try
				{
					// A port that can be bound and released is taken as free; a SocketException
					// means it is taken, so another is tried.
					TcpListener probe = new TcpListener(IPAddress.Any, port);
					probe.Start();
					probe.Stop();
					return port;
				}
				catch (SocketException)
				{
				}
			}
		}

		private static void Write(NetworkStream stream, string text)
		{
			byte[] data = Encoding.GetEncoding(28591).GetBytes(text);
			stream.Write(data, 0, data.Length);
		}

		private static string ReadUntil(NetworkStream stream, string marker)
		{
			StringBuilder text = new StringBuilder();
			// A stalled read throws after 10 s instead of hanging.
			stream.ReadTimeout = 10000;
			while (text.ToString().IndexOf(marker) < 0 || !text.ToString().EndsWith("|"))
				text.Append((char) stream.ReadByte());
			return text.ToString();
		}

		private class SizeForm : Form
		{
			public int Expected;
			/// <summary>
			/// -1 until the expected message arrives.
			/// </summary>
			public long Bytes = -1;
			protected override void WndProc(ref Message m)
			{
				if (m.Msg == Expected)
					Bytes = m.WParam.ToInt32() * 0x100000000L + (uint) m.LParam.ToInt32();
				base.WndProc(ref m);
			}
		}

		[Fact]
		public void FolderSizeArrivesAsWindowMessage()
		{
			string folder = Path.Combine(temp, "sized");
			Directory.CreateDirectory(Path.Combine(folder, "sub"));
			File.WriteAllBytes(Path.Combine(folder, "a"), new byte[1000]);
			File.WriteAllBytes(Path.Combine(folder, "sub", "b"), new byte[234]);
			using (SizeForm form = new SizeForm())
			{
				// tqb is given the form's handle and returns the message id that the answer will
				// use.
				form.Expected = AppSettings.tqb(folder, form.Handle.ToInt32());
				// 0xC000 to 0xFFFF is the range Windows uses for registered message ids.
				Assert.InRange(form.Expected, 0xc000, 0xffff);
				DateTime deadline = DateTime.Now.AddSeconds(10);
				// 1234 = 1000 (a) + 234 (sub\b), so files in subfolders count.
				while (form.Bytes != 1234 && DateTime.Now < deadline)
				{
					// DoEvents hands queued messages to WndProc, which sets Bytes.
					Application.DoEvents();
					System.Threading.Thread.Sleep(10);
				}
				Assert.Equal(1234, form.Bytes);
			}
		}

		[Fact]
		public void QueueKeepsItsOrderAndSurvivesARestart()
		{
			Peer alice = MakeEngine("alice", false, "", new Hashtable());
			ConnectionOptions engine = alice.Engine;
			foreach (string name in new string[] { "a", "b", "c", "d" })
				engine.QueueDownload(@"Share\" + name, "nobody", 10, alice.Downloads + name, name == "d" ? "TTH:ABC" : null, null);
			// Queues "a" a second time; the listener still ends up showing it once.
			engine.QueueDownload(@"Share\a", "nobody", 10, alice.Downloads + "a", null, null);
			// The order d, b, a; c is not named.
			engine.vzc("nobody", new ArrayList(new string[] { @"Share\d", @"Share\b", @"Share\a" }));
			engine.ozc("nobody", @"Share\b");
			engine.xad("nobody", true);
			Assert.True(engine.yxc("nobody"));
			// Queued lists each file once, in the order they were first queued, with b gone.
			Assert.Equal(new string[] { @"Share\a", @"Share\c", @"Share\d" }, alice.Listener.Queued.ToArray());
			engine.shutdown();

			// A new engine with no directories; AppSettings still points at alice's folder, so it
			// loads the saved queue.
			ConnectionOptions again = new ConnectionOptions(new Hashtable(), null, new UserInfo("alice"));
			Listener listener = new Listener();
			again.SetStatusListener(listener);
			// d, a, c: the order from vzc with b removed, and c, which vzc did not name, last.
			Assert.Equal(new string[] { @"Share\d", @"Share\a", @"Share\c" }, listener.Queued.ToArray());
			Assert.True(again.yxc("nobody"));
			// qzc empties nobody's queue, so the listener's Queued list ends up empty.
			again.qzc("nobody");
			Assert.Empty(listener.Queued);
			again.shutdown();
		}
	}
}
