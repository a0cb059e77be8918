using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using App.Hubs;
using eb.gbb;
using HubStandIn;
using jk;
using Xunit;

namespace HubConnect.Tests {
	/// <summary>The hub protocol client against the hub stand-in on 127.0.0.1, and its parsing rules.</summary>
	public class ProtocolTests : IDisposable {
		// records what a HubClient reports
		private class Recorder : IHubEvents {
			/// <summary>
			/// Entries such as "connected", "name X" or "chat ..." in arrival order; Has looks for
			/// an exact entry.
			/// </summary>
			public readonly ArrayList Log = new ArrayList();
			/// <summary>
			/// Nick to UserInfo, kept up to date by the join, leave, update and sync callbacks;
			/// LogIn waits for its own nick to show up here.
			/// </summary>
			public readonly Hashtable Users = new Hashtable();
			public string PasswordToSend;
			public HubClient Client;

			public bool Has(string entry) { return Log.Contains(entry); }
			public override void OnConnected() { Log.Add("connected"); }
			public override void OnDisconnected() { Log.Add("disconnected"); }
			public override void OnRedirected(string address) { Log.Add("redirect " + address); }
			public override void ShowSystemMessage(string text) { }
			public override void OnNameChanged(string name) { Log.Add("name " + name); }
			public override void OnUserJoined(UserInfo user) { Users[user.getName()] = user; }
			public override void OnUserLeft(UserInfo user) { Users.Remove(user.getName()); }
			public override void SyncUsers(Hashtable current) { Users.Clear(); foreach (DictionaryEntry e in current) Users[e.Key] = e.Value; }
			public override void OnUserUpdated(UserInfo user) { Users[user.getName()] = user; }
			public override void OnSearchResponse(ChatMessage r) { Log.Add("result " + string.Join("|", Fields(r, 5))); }
			public override void OnChatMessage(ChatMessage m) { Log.Add("chat " + m.getField(0)); }
			public override void OnPrivateMessage(ChatMessage m) { Log.Add("pm " + m.getField(1) + " " + m.getField(2)); }
			/// <summary>
			/// Answers the prompt right away, from inside the callback, so the password must be set
			/// before connecting; LogIn leaves it null when given none.
			/// </summary>
			public override void OnPasswordRequired(string hubTitle, string defaultPassword) { Log.Add("password?"); Client.muc(PasswordToSend); }
			public override void OnOperatorGranted() { Log.Add("operator"); }
			public override void OnOperatorRevoked() { Log.Add("not operator"); }
			public override int CountUsersByFlags(int options) { return 0; }
		}

		/// <summary>
		/// Null in the parsing tests, which never start a hub; Dispose checks for that.
		/// </summary>
		private HubServer hub;
		private string settings;
		private readonly ArrayList clients = new ArrayList();

		private void StartHub(params string[] settings) {
			// Lines such as "name Test Hub", "password dave secret" or "operator boss".
			this.settings = Path.GetTempFileName();
			File.WriteAllLines(this.settings, settings);
			// Port 0 lets the system pick the port; the tests read it back from hub.Port.
			hub = new HubServer(0, this.settings);
			hub.Start();
		}

		public void Dispose() {
			// The clients are closed before the hub stops.
			foreach (HubClient c in clients) c.otc();
			if (hub != null) hub.Stop();
			if (settings != null) File.Delete(settings);
		}

		private Recorder LogIn(string nick, string password = null) {
			Recorder events = new Recorder { PasswordToSend = password };
			UserInfo me = new UserInfo(nick);
			me.SetPassive(true);
			me.SetDescription("tester");
			// No engine is needed for hub-only tests.
			events.Client = new HubClient(events, me, null);
			// Added before connect so that the Until below pumps this client too.
			clients.Add(events.Client);
			events.Client.connect(new HubAddress("127.0.0.1:" + hub.Port, 411));
			// Stops on disconnect as well, so a refused login (wrong password) returns here
			// instead of timing out.
			Until(() => events.Users.Contains(nick) || events.Has("disconnected"));
			return events;
		}

		// pumps every client's wsc() until done holds; at most five seconds
		private void Until(Func<bool> done) {
			Stopwatch watch = Stopwatch.StartNew();
			while (!done()) {
				Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
				foreach (HubClient c in clients) c.wsc();
				System.Threading.Thread.Sleep(10);
			}
		}

		private static string[] Fields(ChatMessage m, int count) {
			string[] fields = new string[count];
			for (int i = 0; i < count; i++) fields[i] = m.getField(i);
			return fields;
		}

		[Fact]
		public void TwoClientsLogInAndSeeEachOther() {
			StartHub("name Test Hub");
			Recorder a = LogIn("alice");
			Recorder b = LogIn("bob");
			// Also waits for bob's csc() to be non-empty, because the next assertions read it.
			Until(() => a.Users.Contains("bob") && b.Users.Contains("alice") && ((UserInfo)a.Users["bob"]).csc().Length > 0);
			Assert.True(a.Has("connected") && a.Has("name Test Hub") && a.Client.uuc());
			UserInfo bob = (UserInfo)a.Users["bob"];
			// It begins with the "tester" description that LogIn set, followed by "<".
			Assert.StartsWith("tester<", bob.csc());
			Assert.True(bob.nsc());
			// After otc, b logs "disconnected" and bob drops out of a's user table.
			b.Client.otc();
			Until(() => !a.Users.Contains("bob"));
			Assert.True(b.Has("disconnected") && !b.Client.uuc());
		}

		[Fact]
		public void ChatAndPrivateMessagesArrive() {
			StartHub();
			Recorder a = LogIn("alice");
			Recorder b = LogIn("bob");
			a.Client.jqc("costs $5 | cheap");
			a.Client.xn("bob", "psst $ |");
			// Text with '$' and '|' must arrive unchanged: the chat entry carries the "<alice> "
			// prefix, and the pm entry is field 1 (the sender) followed by field 2.
			Until(() => b.Has("chat <alice> costs $5 | cheap") && b.Has("pm alice <alice> psst $ |"));
		}

		[Fact]
		public void SearchGoesOutAndItsResultComesBack() {
			StartHub("name Test Hub");
			Recorder a = LogIn("alice");
			// Carol is a bare socket, so the test sees the exact $Search line and can answer with
			// its own $SR.
			using (TcpClient peer = new TcpClient("127.0.0.1", hub.Port)) {
				NetworkStream stream = peer.GetStream();
				string lockLine = ReadCommand(stream, "$Lock ");
				// The key is computed from the text after "$Lock " (6 characters);
				// KeyIsComputedFromTheLockWithEscapes shows that the part from " Pk=" on is
				// ignored.
				Write(stream, "$Key " + NmdcLock.ToKey(lockLine.Substring(6)) + "|$ValidateNick carol|");
				ReadCommand(stream, "$Hello carol");
				// Carol's MyINFO makes her join alice's user list.
				Write(stream, "$MyINFO $ALL carol share$ $DSL\x01$$1000$|");
				Until(() => a.Users.Contains("carol"));
				SearchQuery query = new SearchQuery("holiday movie");
				query.setType(7);
				a.Client.fvc(query);
				// "Hub:alice" as the source, F?F? with size 0 because there is no size limit, type
				// 7 from setType, and the words joined by '$'.
				Assert.Equal("$Search Hub:alice F?F?0?7?holiday$movie", ReadCommand(stream, "$Search "));
				// Fields separated by \x05: path, then "700 2/3" (size and slots), then the hub
				// name with its address, and last the target nick alice.
				Write(stream, "$SR carol films\\holiday movie.avi\x05" + "700 2/3\x05Test Hub (127.0.0.1:" + hub.Port + ")\x05" + "alice|");
				Until(() => a.Log.Count > 0 && ((string)a.Log[a.Log.Count - 1]).StartsWith("result"));
				// The target nick is dropped, and "700 2/3" is split into a size field and a slots
				// field.
				Assert.Equal("result carol|films\\holiday movie.avi|700|2/3|Test Hub (127.0.0.1:" + hub.Port + ")", a.Log[a.Log.Count - 1]);
			}
		}

		private static void Write(NetworkStream stream, string text) {
			// Code page 28591 (ISO-8859-1) writes one byte for each char, so \x01 and \x05 go out
			// as single bytes.
			byte[] bytes = Encoding.GetEncoding(28591).GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}

		// reads commands until one starts with prefix
		private static string ReadCommand(NetworkStream stream, string prefix) {
			// A silent hub makes the read throw after 5 s instead of hanging; -1 (end of stream)
			// fails the assertion.
			stream.ReadTimeout = 5000;
			StringBuilder command = new StringBuilder();
			while (true) {
				int c = stream.ReadByte();
				Assert.NotEqual(-1, c);
				if (c != '|') {
					command.Append((char)c);
				} else if (command.ToString().StartsWith(prefix)) {
					return command.ToString();
				} else {
					// Commands without the prefix are dropped; the returned text leaves out the
					// closing '|'.
					command.Length = 0;
				}
			}
		}

		[Fact]
		public void WrongPasswordIsRefusedAndRightOneAccepted() {
			StartHub("password dave secret");
			Recorder wrong = LogIn("dave", "guess");
			// The wrong guess still gets the prompt, and then the connection is closed.
			Assert.True(wrong.Has("password?") && wrong.Has("disconnected") && !wrong.Users.Contains("dave"));
			Recorder right = LogIn("dave", "secret");
			Assert.True(right.Has("password?") && right.Users.Contains("dave") && right.Client.uuc());
		}

		[Fact]
		public void OperatorKicksAndRedirects() {
			StartHub("operator boss");
			Recorder boss = LogIn("boss");
			Recorder kicked = LogIn("kicked");
			Recorder moved = LogIn("moved");
			// The kick is sent only once boss has been granted operator and has both targets in
			// its list.
			Until(() => boss.Has("operator") && boss.Users.Contains("moved") && boss.Users.Contains("kicked"));
			Assert.False(kicked.Has("operator"));
			// The kicked client must see boss with esc() true before the kick is sent.
			Until(() => kicked.Users["boss"] is UserInfo b && b.esc());
			boss.Client.tvc("kicked");
			boss.Client.uvc("moved", "127.0.0.1:4111", "elsewhere");
			Until(() => kicked.Has("disconnected") && moved.Has("redirect 127.0.0.1:4111"));
			Until(() => !boss.Users.Contains("kicked"));
		}

		[Fact]
		public void MyInfoLineGivesUserInfoAndBack() {
			// The parts are nick, description with tag, "$ $", connection "Cable" followed by the
			// \x0B byte, the email, and share 123456789.
			string line = "$MyINFO $ALL joe films and more<HC V:2.0,M:P,H:1/0/0,S:3>$ $Cable\x0B$joe@example.org$123456789$";
			UserInfo joe = UserInfo.FromMyInfo(line);
			Assert.Equal("joe", joe.getName());
			Assert.Equal("films and more<HC V:2.0,M:P,H:1/0/0,S:3>", joe.csc());
			Assert.Equal("Cable", joe.asc());
			Assert.Equal("joe@example.org", joe.dsc());
			Assert.Equal(123456789L, joe.bsc());
			Assert.True(joe.msc() && !joe.ksc() && joe.lsc() && joe.nsc() && !joe.osc());
			// ToMyInfo rebuilds exactly the line it was parsed from.
			Assert.Equal(line, joe.ToMyInfo());

			UserInfo me = new UserInfo("me");
			me.SetDescription("hi");
			me.SetConnectionType("DSL");
			me.SetAway(true);
			// A fresh UserInfo gives an empty email and share 0; SetAway changes only the byte
			// after "DSL".
			Assert.Equal("$MyINFO $ALL me hi$ $DSL\x03$$0$", me.ToMyInfo());
		}

		[Fact]
		public void SearchResultLineGivesItsFields() {
			ChatMessage file = ChatMessage.FromSearchResult("$SR joe a b\\c d.mp3\x05" + "42 1/4\x05Some Hub (10.0.0.1:411)\x05me");
			// "42 1/4" splits into size and slots, and the trailing "\x05me" target is not among
			// the fields.
			Assert.Equal(new[] { "joe", "a b\\c d.mp3", "42", "1/4", "Some Hub (10.0.0.1:411)" }, Fields(file, 5));
			ChatMessage folder = ChatMessage.FromSearchResult("$SR joe music\\old 0/2\x05Some Hub (10.0.0.1:411)");
			// A folder result has no size part, so field 2 is empty and "0/2" follows the path
			// directly.
			Assert.Equal(new[] { "joe", "music\\old", "", "0/2", "Some Hub (10.0.0.1:411)" }, Fields(folder, 5));
		}

		private class Datagrams : SocketListener {
			public readonly ArrayList Received = new ArrayList();
			public override void Error(UdpSocket on, int code, string description) { Received.Add("error " + description); }
			public override void OnDataReceived(UdpSocket on, string ip, int port, string data) { Received.Add(ip + " " + data); }
		}

		[Fact]
		public void DatagramArrivesWhenPolled() {
			Datagrams listener = new Datagrams();
			UdpSocket receiver = new UdpSocket(listener);
			// Port 0 lets the system pick a port, which receiver.port() returns.
			receiver.Bind(0, true);
			new UdpSocket(new Datagrams()).Send("127.0.0.1", (ushort)receiver.port(), "dchub://127.0.0.1:4111");
			Stopwatch watch = Stopwatch.StartNew();
			while (receiver.Poll() == 0 && watch.ElapsedMilliseconds < 5000) System.Threading.Thread.Sleep(10);
			Assert.Equal(new[] { "127.0.0.1 dchub://127.0.0.1:4111" }, listener.Received.ToArray());
		}

		[Fact]
		public void KeyIsComputedFromTheLockWithEscapes() {
			// worked by hand: XOR of neighbours (first: with the last two and 5), nibbles swapped
			Assert.Equal("T0\x10", NmdcLock.ToKey("ABC Pk=x"));
			// "AGC": A^C^G^5 = 64 = 0x40, swapped to 0x04; G^A = 6 becomes 0x60 = 96, written as
			// the /%DCN096%/ escape; C^G = 4 becomes 0x40 '@'.
			Assert.Equal("\x04/%DCN096%/@", NmdcLock.ToKey("AGC"));
		}

		[Fact]
		public void QueryMatchesOnlyFittingResults() {
			SearchQuery query = new SearchQuery("old song");
			query.setType(2);
			query.setSizeRestrict(true);
			query.setAtMost(true);
			query.setSize(100);
			// T?T?100?2 comes from setSizeRestrict, setAtMost, setSize(100) and setType(2), with
			// the words joined by '$'.
			Assert.Equal("T?T?100?2?old$song", query.toString());
			// Size 50 ≤ 100 passes, and "Old\\Song" matches "old song" regardless of case.
			Assert.True(query.matches(new ChatMessage("u", "Old\\Song.mp3", "50", "1/1", "h (a)")));
			// 500 is over the limit of 100.
			Assert.False(query.matches(new ChatMessage("u", "Old\\Song.mp3", "500", "1/1", "h (a)")));
			// .avi does not fit type 2, while .mp3 does.
			Assert.False(query.matches(new ChatMessage("u", "Old\\Song.avi", "50", "1/1", "h (a)")));
			// The path lacks the word "old".
			Assert.False(query.matches(new ChatMessage("u", "new\\Song.mp3", "50", "1/1", "h (a)")));
			SearchQuery hash = new SearchQuery("TTH:ABC");
			// A "TTH:" query gets type 9 and size 0 with no setters called.
			Assert.Equal("F?T?0?9?TTH:ABC", hash.toString());
			// The hash is matched against field 4, "TTH:ABC (a)".
			Assert.True(hash.matches(new ChatMessage("u", "x.bin", "5", "1/1", "TTH:ABC (a)")));
		}
	}
}
