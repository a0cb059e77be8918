using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using App.Hubs;
using eb.gbb;

namespace jk {
	/// <summary>
	/// The NMDC protocol client of one hub connection. A worker thread connects and reads the
	/// hub's commands into a queue; wsc(), called on the UI thread every tick, handles them and
	/// calls the IHubEvents. Requests between peers (file lists, connections, searches of our
	/// share) go to the transfer engine.
	/// </summary>
	public class HubClient {
		/// <summary>Last sighting of a user in any hub.</summary>
		public class UserStatus {
			/// <summary>When the user was last seen, in seconds (CoreHelpers.GetTimeSeconds).</summary>
			public long time;
			private string location;
			private string description;

			internal UserStatus(long time, string location, string description) {
				this.time = time;
				this.location = location;
				this.description = description;
			}

			/// <summary>The hub where the user was seen.</summary>
			public string Location {
				get { return location; }
			}

			/// <summary>The user's description there.</summary>
			public string Description {
				get { return description; }
			}
		}

		// one TCP connection to the hub; its reader thread fills inbox
		private class Connection {
			public readonly TcpClient tcp = new TcpClient();
			public readonly Queue inbox = new Queue();
			public NetworkStream stream;
			public string error;
		}

		private const string ClientVersion = "2.0";

		/// <summary>The hubs' text encoding: Windows-1252, or Latin-1 where it is missing.</summary>
		internal static readonly Encoding Wire = WireEncoding();
		private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		private static readonly object TcpConnected = new object();
		private static readonly object TcpClosed = new object();

		private static readonly ArrayList clients = new ArrayList();
		private static readonly Hashtable lastSeen = new Hashtable(); // nick -> UserStatus

		private readonly IHubEvents events;
		private readonly UserInfo local;
		private readonly ConnectionOptions options;

		private Connection connection = null;
		private HubAddress address = null;
		private Hashtable users = new Hashtable(); // nick -> UserInfo
		private string nick = "";
		private string hubName = "";
		private string password = null; // the password we sent, until the hub answers
		private bool loggedIn = false;
		private long sentShareSize = -1; // the share size in our last $MyINFO
		private bool isOperator = false;

		public HubClient(IHubEvents events, UserInfo localUser, ConnectionOptions options) {
			this.events = events;
			this.local = localUser;
			this.options = options;
			lock (clients) {
				clients.Add(this);
			}
		}

		#region connection

		/// <summary>
		/// Connects to address (closing any current connection), under the user that the saved
		/// password entry of the hub names, else our own name.
		/// </summary>
		public void connect(HubAddress address) {
			otc();
			this.address = address;
			string[] entry = StoredEntry();
			nick = entry.Length == 3 && entry[1].Length > 0 ? entry[1] : local.getName();
			hubName = "";
			Connection c = new Connection();
			connection = c;
			Thread reader = new Thread(() => Read(c, address.address(), address.port()));
			reader.IsBackground = true;
			reader.Name = "hub " + address.toString();
			reader.Start();
		}

		// worker thread: connect, then split the stream into commands at "|"
		private static void Read(Connection c, string host, int port) {
			try {
				c.tcp.Connect(host, port);
				lock (c.inbox) {
					c.stream = c.tcp.GetStream();
					c.inbox.Enqueue(TcpConnected);
				}
				byte[] buffer = new byte[16384];
				string pending = "";
				int n;
				while ((n = c.stream.Read(buffer, 0, buffer.Length)) > 0) {
					string[] parts = (pending + Wire.GetString(buffer, 0, n)).Split('|');
					pending = parts[parts.Length - 1];
					lock (c.inbox) {
						for (int i = 0; i < parts.Length - 1; i++) {
							if (parts[i].Length > 0) {
								c.inbox.Enqueue(parts[i]);
							}
						}
					}
				}
			} catch (Exception e) {
				c.error = e.Message;
			}
			lock (c.inbox) {
				c.inbox.Enqueue(TcpClosed);
			}
		}

		/// <summary>
		/// Handles what arrived from the hub since the last call, calling the IHubEvents; returns
		/// the number of events handled. HubSession.Tick calls it every 150 ms on the UI thread.
		/// </summary>
		public int wsc() {
			int handled = 0;
			Connection c = connection;
			while (c != null && c == connection) {
				object item;
				lock (c.inbox) {
					if (c.inbox.Count == 0) {
						break;
					}
					item = c.inbox.Dequeue();
				}
				handled++;
				if (item == TcpClosed) {
					Drop(c.error != null ? "Connection to " + address.toString() + " failed: " + c.error : "The hub closed the connection");
				} else if (item == TcpConnected) {
					events.OnConnected();
				} else {
					Handle((string)item);
				}
			}
			// the engine sets our share size once its share is read
			if (loggedIn && local.bsc() != sentShareSize) {
				SendMyInfo(local);
			}
			return handled;
		}

		/// <summary>Disconnects from the hub (OnDisconnected follows at once).</summary>
		public void otc() {
			if (connection != null) {
				Drop(null);
			}
		}

		// ends the current connection and tells the events
		private void Drop(string reason) {
			Close(connection);
			connection = null;
			loggedIn = false;
			isOperator = false;
			password = null;
			users = new Hashtable();
			if (reason != null) {
				events.ShowSystemMessage(reason);
			}
			events.OnDisconnected();
		}

		private static void Close(Connection c) {
			if (c != null) {
				c.tcp.Close();
			}
		}

		/// <summary>Closes every hub connection (at exit), without events.</summary>
		public static void ShutdownAll() {
			lock (clients) {
				foreach (HubClient client in clients) {
					Close(client.connection);
					client.connection = null;
					client.loggedIn = false;
				}
			}
		}

		/// <summary>Are we connected to the hub.</summary>
		public bool uuc() {
			return connection != null && connection.stream != null;
		}

		/// <summary>The hub address we connect to, "host:port".</summary>
		public string puc(bool withPort) {
			if (address == null) {
				return "";
			}
			return withPort ? address.toString() : address.address();
		}

		/// <summary>The hub's end of the connection, "ip:port" (the address we connect to while not connected).</summary>
		public string ruc(bool withPort) {
			Connection c = connection;
			if (c == null || c.stream == null) {
				return puc(withPort);
			}
			IPEndPoint remote = (IPEndPoint)c.tcp.Client.RemoteEndPoint;
			return withPort ? remote.Address + ":" + remote.Port : remote.Address.ToString();
		}

		/// <summary>Our IP address on the hub connection (for $ConnectToMe and active searches).</summary>
		internal string LocalAddress() {
			Connection c = connection;
			if (c == null || c.stream == null) {
				return IPAddress.Loopback.ToString();
			}
			return ((IPEndPoint)c.tcp.Client.LocalEndPoint).Address.ToString();
		}

		/// <summary>The hub's name ($HubName), "" until it tells it.</summary>
		internal string HubName {
			get { return hubName; }
		}

		/// <summary>Sends command + "|" to the hub, if connected.</summary>
		internal void SendCommand(string command) {
			Send(Wire.GetBytes(command + "|"));
		}

		private void Send(byte[] bytes) {
			Connection c = connection;
			if (c == null || c.stream == null) {
				return;
			}
			try {
				c.stream.Write(bytes, 0, bytes.Length);
			} catch (Exception) {
				// the reader thread sees the broken connection and reports it
			}
		}

		/// <summary>A logged-in client (of the given engine, if any) whose hub lists nick, null if none.</summary>
		internal static HubClient FindUserHub(string nick, ConnectionOptions engine = null) {
			lock (clients) {
				foreach (HubClient client in clients) {
					if (client.uuc() && (engine == null || client.options == engine) && client.users.ContainsKey(nick)) {
						return client;
					}
				}
			}
			return null;
		}

		/// <summary>Our own UserInfo, under the nick we have on this hub.</summary>
		public UserInfo rn() {
			if (nick.Length == 0 || nick.Equals(local.getName())) {
				return local;
			}
			UserInfo self = new UserInfo(nick);
			self.CopyFrom(local);
			return self;
		}

		#endregion

		#region commands from the hub

		private void Handle(string command) {
			if (!command.StartsWith("$")) {
				events.OnChatMessage(ChatMessage.FromChat(Unescape(command)));
				return;
			}
			int space = command.IndexOf(' ');
			string verb = space == -1 ? command : command.Substring(0, space);
			string arg = space == -1 ? "" : command.Substring(space + 1);
			switch (verb) {
				case "$Lock":
					// the key's bytes must go out unchanged, hence Latin-1 for it alone
					Send(Latin1.GetBytes("$Key " + NmdcLock.ToKey(arg) + "|"));
					SendCommand("$ValidateNick " + nick);
					break;
				case "$ValidateDenide":
					Drop("The nick " + nick + " is already taken on this hub");
					break;
				case "$GetPass":
					events.OnPasswordRequired(hubName.Length > 0 ? hubName : address.toString(), StoredPassword());
					break;
				case "$BadPass":
					if (password != null) {
						StorePassword(false);
					}
					events.ShowSystemMessage("The hub refused the password");
					break;
				case "$Hello":
					if (arg.Equals(nick) && !loggedIn) {
						LoggedIn();
					}
					AddUser(new UserInfo(arg));
					break;
				case "$LogedIn":
					GrantOperator(true);
					break;
				case "$HubName":
					hubName = arg;
					events.OnNameChanged(arg);
					break;
				case "$NickList":
					NickList(arg);
					break;
				case "$OpList":
					OpList(arg);
					break;
				case "$MyINFO":
					MyInfo(UserInfo.FromMyInfo(command));
					break;
				case "$Quit":
					RemoveUser(arg);
					break;
				case "$To:":
					PrivateMessage(command);
					break;
				case "$Search":
					// our own searches may come back too
					if (!arg.StartsWith("Hub:" + nick + " ") && !arg.StartsWith(SearchAddress() + " ")) {
						options.OnSearchRequest(this, command);
					}
					break;
				case "$SR": {
					ChatMessage result = ChatMessage.FromSearchResult(command);
					if (result != null) {
						SocketManager.ResultFrom(result.getField(0));
						events.OnSearchResponse(result);
					}
					break;
				}
				case "$ConnectToMe": {
					// "$ConnectToMe <our nick> <ip>:<port>"
					HubAddress peer = new HubAddress(CoreHelpers.TextAfter(arg, " ") ?? "", 0);
					if (peer.port() != 0) {
						options.OnConnectToMe(this, peer.address(), peer.port());
					}
					break;
				}
				case "$RevConnectToMe": {
					// "$RevConnectToMe <their nick> <our nick>"
					string from = CoreHelpers.TextBefore(arg, " ");
					if (from != null) {
						options.OnRevConnectToMe(this, from);
					}
					break;
				}
				case "$ForceMove":
					events.OnRedirected(arg);
					break;
			}
		}

		private void LoggedIn() {
			loggedIn = true;
			if (password != null) {
				StorePassword(true);
			}
			SendCommand("$Version 1,0091");
			SendCommand("$GetNickList");
			SendMyInfo(local);
		}

		private void AddUser(UserInfo user) {
			if (!users.ContainsKey(user.getName())) {
				users[user.getName()] = user;
				Seen(user);
				events.OnUserJoined(user);
			}
		}

		private void MyInfo(UserInfo info) {
			if (info == null) {
				return;
			}
			UserInfo known = (UserInfo)users[info.getName()];
			if (known == null) {
				AddUser(info);
			} else {
				known.CopyFrom(info);
				Seen(known);
				events.OnUserUpdated(known);
			}
		}

		private void RemoveUser(string name) {
			UserInfo user = (UserInfo)users[name];
			if (user != null) {
				users.Remove(name);
				Seen(user);
				events.OnUserLeft(user);
			}
		}

		// the complete list of users on the hub
		private void NickList(string list) {
			Hashtable current = new Hashtable();
			foreach (string name in list.Split(new string[] { "$$" }, StringSplitOptions.RemoveEmptyEntries)) {
				UserInfo user = (UserInfo)users[name];
				current[name] = user != null ? user : new UserInfo(name);
			}
			users = current;
			events.SyncUsers((Hashtable)current.Clone());
		}

		// the complete list of operators on the hub
		private void OpList(string list) {
			Hashtable ops = new Hashtable();
			foreach (string name in list.Split(new string[] { "$$" }, StringSplitOptions.RemoveEmptyEntries)) {
				ops[name] = name;
				AddUser(new UserInfo(name));
			}
			foreach (UserInfo user in new ArrayList(users.Values)) {
				bool op = ops.ContainsKey(user.getName());
				if (op != user.esc()) {
					user.SetOperator(op);
					events.OnUserUpdated(user);
				}
			}
			GrantOperator(ops.ContainsKey(nick));
		}

		private void GrantOperator(bool op) {
			if (op != isOperator) {
				isOperator = op;
				if (op) {
					events.OnOperatorGranted();
				} else {
					events.OnOperatorRevoked();
				}
			}
		}

		private void PrivateMessage(string command) {
			ChatMessage message = ChatMessage.FromPrivate(Unescape(command));
			if (message != null) {
				LogMessage(message.getField(1), message.getField(2));
				events.OnPrivateMessage(message);
			}
		}

		// remembers where and when a user was seen
		private void Seen(UserInfo user) {
			lastSeen[user.getName()] = new UserStatus(CoreHelpers.GetTimeSeconds(),
				hubName.Length > 0 ? hubName : puc(true), user.csc());
		}

		/// <summary>
		/// Last-seen time, hub and description of a user seen in any hub (now, while the user is
		/// online), null if never seen.
		/// </summary>
		public static UserStatus FindUserStatus(string user) {
			HubClient hub = FindUserHub(user);
			if (hub != null) {
				hub.Seen((UserInfo)hub.users[user]);
			}
			return (UserStatus)lastSeen[user];
		}

		#endregion

		#region commands to the hub

		/// <summary>Sends our password ($MyPass) after OnPasswordRequired.</summary>
		public void muc(string password) {
			this.password = password;
			SendCommand("$MyPass " + password);
		}

		/// <summary>Sends a public chat line.</summary>
		public void jqc(string text) {
			SendCommand("<" + nick + "> " + Escape(text));
		}

		/// <summary>Sends a private message to user.</summary>
		public void xn(string user, string text) {
			SendCommand("$To: " + user + " From: " + nick + " $<" + nick + "> " + Escape(text));
			LogMessage(user, "<" + nick + "> " + text);
		}

		/// <summary>Sends a private message to user (as xn).</summary>
		public void wvc(string user, string message) {
			xn(user, message);
		}

		/// <summary>Sends a search: through our UDP port in active mode, through the hub in passive mode.</summary>
		public void fvc(SearchQuery query) {
			if (!loggedIn) {
				return;
			}
			int port = SocketManager.SearchPort;
			string from = IsPassive(local) || port == 0 ? "Hub:" + nick : SearchAddress();
			SocketManager.SearchSent();
			SendCommand("$Search " + from + " " + query.toString());
		}

		/// <summary>Kicks user off the hub (operators).</summary>
		public void tvc(string user) {
			SendCommand("$Kick " + user);
		}

		/// <summary>Redirects user to the hub at address, with reason (operators).</summary>
		public void uvc(string user, string address, string reason) {
			SendCommand("$OpForceMove $Who:" + user + "$Where:" + address + "$Msg:" + Escape(reason));
		}

		/// <summary>Sends user's (our) $MyINFO again after it changed.</summary>
		public void avc(UserInfo user) {
			if (loggedIn) {
				SendMyInfo(user);
			}
		}

		/// <summary>Asks the transfer engine for user's file list.</summary>
		public void dvc(string user) {
			options.RequestFileList(this, user);
		}

		/// <summary>Asks the transfer engine for a connection to user (no file list).</summary>
		public void btc(string user) {
			options.RequestConnection(this, user);
		}

		private void SendMyInfo(UserInfo user) {
			user.SetTag("HC V:" + ClientVersion + ",M:" + (IsPassive(user) ? "P" : "A")
				+ ",H:" + events.CountUsersByFlags(1) + "/" + events.CountUsersByFlags(2) + "/" + events.CountUsersByFlags(4)
				+ (user.GetSpeed().Length > 0 ? ",S:" + user.GetSpeed() : ""));
			SendCommand((user == local ? rn() : user).ToMyInfo());
			if (user == local) {
				sentShareSize = local.bsc();
			}
		}

		#endregion

		#region helpers

		// passive when our user is, or when the connection settings say so (as the engine decides)
		private static bool IsPassive(UserInfo user) {
			PreferenceStore prefs = AppSettings.GetPreferences();
			return user.IsPassive() || prefs != null && !prefs.GetBool("ActiveMode", true);
		}

		private static Encoding WireEncoding() {
			try {
				return Encoding.GetEncoding(1252);
			} catch (Exception) {
				return Encoding.GetEncoding(28591);
			}
		}

		private static string Escape(string text) {
			return text.Replace("$", "&#36;").Replace("|", "&#124;");
		}

		private static string Unescape(string text) {
			return text.Replace("&#36;", "$").Replace("&#124;", "|");
		}

		// appends a private message line to the user's message log, if logging is on
		private static void LogMessage(string user, string line) {
			PreferenceStore prefs = AppSettings.GetPreferences();
			if (prefs == null || !prefs.GetBool("logPrivateMessages", true)) {
				return;
			}
			try {
				string folder = AppSettings.GetLogFolder();
				Directory.CreateDirectory(folder);
				File.AppendAllText(folder + user + ".txt",
					"[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "] " + line + Environment.NewLine);
			} catch (IOException) {
			} catch (UnauthorizedAccessException) {
			}
		}

		// "ip:port" where our active-mode results arrive: the address of the connection settings
		// ("DownloadIP", as the engine uses it) or ours on the hub connection, and the UDP port
		private string SearchAddress() {
			PreferenceStore prefs = AppSettings.GetPreferences();
			string ip = prefs == null ? "Default" : prefs.GetString("DownloadIP", "Default").Trim();
			if (ip.Length == 0 || ip.Equals("Default")) {
				ip = LocalAddress();
			}
			return ip + ":" + SocketManager.SearchPort;
		}

		// the entry saved for this hub, "succeeded|user|password" split, by address with or without
		// its port (none: empty); an empty user stands for the current nick, as the preferences say
		private string[] StoredEntry() {
			Hashtable table = Passwords();
			string entry = (string)(table[address.toString()] ?? table[address.address()]);
			return entry == null ? new string[0] : entry.Split('|');
		}

		// the password saved for this hub and nick
		private string StoredPassword() {
			string[] parts = StoredEntry();
			return parts.Length == 3 && (parts[1].Length == 0 || parts[1].Equals(nick)) && parts[2].Length > 0 ? parts[2] : null;
		}

		// saves the password we sent with whether the hub took it, keeping the entry's user (none
		// for a new entry), so that only a user given in the preferences fixes our nick there
		private void StorePassword(bool succeeded) {
			string[] parts = StoredEntry();
			Hashtable table = Passwords();
			table[address.toString()] = (succeeded ? "true" : "false") + "|" + (parts.Length == 3 ? parts[1] : "") + "|" + password;
			password = null;
			if (AppSettings.GetPreferences() == null) {
				return;
			}
			try {
				CoreHelpers.mqb(AppSettings.fqb(), table);
			} catch (IOException) {
			} catch (UnauthorizedAccessException) {
			}
		}

		// the password file (empty without settings, as in a program that only talks to hubs)
		private static Hashtable Passwords() {
			try {
				if (AppSettings.GetPreferences() != null) {
					return new Hashtable(CoreHelpers.eqb(AppSettings.fqb()));
				}
			} catch (IOException) {
			} catch (UnauthorizedAccessException) {
			}
			return new Hashtable();
		}

		#endregion
	}
}
