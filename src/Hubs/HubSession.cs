/*
 * Runs each open hub window's session: HubSession pairs a HubView with a HubClient, receives the
 * client's callbacks through its IHubEvents overrides, and mirrors the hub's user list into both
 * the users table and the view's ListView, keeping totalShared equal to the sum of the listed
 * UserItems' shares. Every session adds itself to the static sessions list when built and leaves
 * it in Release, and the static helpers walk that list to tick, count, search or route actions
 * across hubs. Text typed in the view goes to OnMessageEntered, where a leading slash goes to
 * RunCommand and anything else is sent as chat. UserItem draws one user row, picks its icon from
 * tables built once on first use, and its nested sorter keeps operators at the top.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using App.HubConnect;
using AppContext = App.HubConnect.AppContext;
using eb;
using eb.gbb;
using jk;

namespace App.Hubs {
	/// <summary>
	/// Every instance must be ended with Release so it leaves the static sessions list and detaches
	/// from its view; after Release, any method that asserts view != null will fail.
	/// </summary>
	public class HubSession
		: IHubEvents
	{
		/*** Static Fields ***/
		private static int reconnectInterval = 300000;
		/// <summary>
		/// Registry of every live session, added in the constructor and removed in Release; all the
		/// static helpers below iterate it.
		/// </summary>
		private static ArrayList sessions = null;
		
		/// <summary>
		/// Builds the registry before any instance exists; the instance constructor asserts that
		/// this has happened.
		/// </summary>
		static HubSession() {
			sessions = new ArrayList();
		}
		
		/*** Instance Methods and Fields ***/
		private HubView view = null;
		/// <summary>
		/// Set only by OnConnected, so a non-null value means this session has connected at least
		/// once; Tick, AddToFavorites and IsConnectedTo depend on that.
		/// </summary>
		private HubAddress connectedAddress = null;
		private HubAddress requestedAddress = null; // last requested address, could be a redirect
		private string hubName = null; // connection name
		private long totalShared = 0; // total bytes shared by the users
		private bool isOperator = false; // flag for operator
		private bool passwordAccepted = false; // flag to signify the hub accepted our password
		private bool passwordSent = false; // flag to signify if you tried to connect with a password
		private readonly HubClient client; // direct-connect protocol layer
		private bool reconnectRequested = false; // for reconnect request
		private int elapsed = 0; // time since last reconnect check
		/// <summary>
		/// Maps each user name to its UserItem; every entry is also a row in view.usersList, and
		/// its shareSize is counted in totalShared.
		/// </summary>
		private Hashtable users = new Hashtable();
		/// <summary>
		/// Window handle used to fetch the view and to label the window through
		/// AppContext.Shared.mgb.
		/// </summary>
		private int handle = -1;
		
		/// <summary>
		/// Order matters: the view is fetched and wired, and the session registered, before connect
		/// runs, so the client's callbacks can already reach the view. The view stays disabled
		/// until OnConnected enables it.
		/// </summary>
		public HubSession(
			int windowHandle,
			UserInfo localUser,
			HubAddress addr,
			ConnectionOptions options)
		{
			AssertHelper.Assert(sessions != null, "Static constructor was not called");
			handle = windowHandle;
			view = AppContext.Shared.mfb(handle);
		
			client = new HubClient(this, localUser, options);
		
			view.MessageSent += this.OnMessageEntered;
			view.SetSession(this);
			view.SetEnabled(false);
			
			view.usersList.ItemComparer = new UserItem.UserItemSorter(view.usersList);
			
			view.infoPanel.UpdateRequested += this.UpdateHeader;
			
			sessions.Add(this);
			
			connect(addr);
		}
		
		/// <summary>
		/// Only sets a flag; the reconnect happens on the next Tick, so this is safe to call from
		/// UI handlers.
		/// </summary>
		public void RequestReconnect() {
			reconnectRequested = true;
		}
		
		/// <summary>
		/// A requested reconnect reuses ConnectedAddress first and falls back to RequestedAddress,
		/// so a session that never connected can still retry its last target. Without a request,
		/// the periodic branch reconnects only when a connection once existed and is now down.
		/// elapsed is reset in both cases, so the next periodic check waits a full interval. The
		/// return value is whatever client.wsc() gives.
		/// </summary>
		public int Tick() {
			elapsed += 150;
			if (reconnectRequested || elapsed >= reconnectInterval) {
				if (reconnectRequested) {
					if (ConnectedAddress != null) {
						connect(ConnectedAddress);
					} else if (RequestedAddress != null) {
						connect(RequestedAddress);
					}
					// Cleared even when neither address is known, so a request against a session
					// with no address is dropped, not kept pending.
					reconnectRequested = false;
				} else if (ConnectedAddress != null && !Connected) {
					// we lost our connection and haven't given up
					connect(ConnectedAddress);
				}
				elapsed = 0;
			}
		
			int updates = client.wsc();

			return updates;
		}
	
		/// <summary>
		/// Event adapter for infoPanel.UpdateRequested, which the user-list methods raise through
		/// RequestUpdate.
		/// </summary>
		private void UpdateHeader(object o, EventArgs e) {
			UpdateHeader();
		}
		
		// update the connection header
		private void UpdateHeader() {
			// The header shows a count only while connected; for example 12 users sharing 5 GB
			// gives "12 Users Sharing " followed by FormatSize's text, and a disconnected session
			// shows an empty header.
			AssertHelper.Assert(view != null, "updating header text after releasing view");
			string header = "";
			if (Connected) {
				header = users.Count + " Users Sharing " + CoreHelpers.FormatSize(totalShared);
			}
			view.infoPanel.DescriptionText = header;
			AppContext.Shared.MainForm.RefreshWelcomeInfo();
		}
		
		public UserInfo GetLocalUser() {
			return client.rn();
		}
		
		public void SendPrivate(string user, string text) {
			client.xn(user, text);
		}
		
		/// <summary>
		/// n starts at 1 and is decremented after each open, so only the first selected user is
		/// opened, even with several rows selected.
		/// </summary>
		public void OpenSelected() {
			AssertHelper.Assert(view != null);

			int n = 1;
			foreach (UserItem item in view.usersList.SelectedItems) {
				if (n <= 0) break;
				string name = item.Text;
				
				OpenUser(name, true);
				n--;
			}
		}
		
		// This is called by the Direct-Connect protocol layer
		// upon connecting successfully
		public override void OnConnected() {
			// Records the address built from LocalAddress with 411 as ConnectedAddress; the window
			// label, subtitle and header are then refreshed and the view is enabled for input.
			AssertHelper.Assert(view != null, "Connected After View Disposed");
		
			connectedAddress = new HubAddress(LocalAddress, 411);
			AppContext.Shared.mgb(handle, "Connected");
			view.infoPanel.SubtitleText = "Connected";
			UpdateHeader();
		
			view.SetEnabled(true);
		
			AppContext.Shared.MainForm.RefreshConnectionState();
			
			SearchPanel.Shared.ResetTabs();
			
			SoundPlayer.PlayEventSound(SoundPlayer.SoundEvent.ConnectedToHub);
		}
		
		// This is called by the Direct-Connect protocol layer
		// upon disconnecting
		public override void OnDisconnected() {
			// Resetting elapsed makes the periodic reconnect in Tick wait a full interval after a
			// drop.
			AssertHelper.Assert(view != null);
			elapsed = 0;
			
			// Save info about how we were disconnected and write to status area
			string details = "Disconnected from " + Name + " at " +
				DateTime.Now.ToString();
		
			view.usersList.SuspendRedraw();
			// Syncing against an empty table removes every user through RemoveUser, which also
			// subtracts each share, so totalShared returns to zero and the header shows nothing.
			SyncUsers(new Hashtable());

			// do some cleanup
			view.usersList.ResumeRedraw();
			AppContext.Shared.mgb(handle, "Disconnected");
			view.infoPanel.SubtitleText = "Disconnected";
			UpdateHeader();
		
			ShowSystemMessage(details);
			ChatViewManager.Shared.NotifyMessage(this, "<Direct-Connect> " + details);
		
			view.SetEnabled(false);
		
			AppContext.Shared.MainForm.RefreshConnectionState();
		
			SearchPanel.Shared.ResetTabs();
		
			// Operator and password state are cleared so CountUsersByFlags does not count this
			// session by its old rights after a reconnect.
			OnOperatorRevoked();
			passwordSent = false;
			passwordAccepted = false;
		
			SoundPlayer.PlayEventSound(SoundPlayer.SoundEvent.DisconnectedFromHub);
		}
		
		public override void OnRedirected(string address) {
			// 411 is passed to HubAddress just as connect and the /join command do.
			HubAddress nd = new HubAddress(address, 411);
		
			client.otc();
			
			// The redirect is followed only when the "GUIFollowsRedirects" preference is true, and
			// it defaults to true when unset.
			if (DirectConnectApp.Shared.Preferences.GetBool("GUIFollowsRedirects", true)) {
				connect(nd);
			}
		}
		
		/// <summary>
		/// RequestedAddress is rebuilt from addr's string form so Tick can retry it even before
		/// OnConnected sets ConnectedAddress. The window is labelled with that string until the hub
		/// sends its real name through OnNameChanged.
		/// </summary>
		private void connect(HubAddress addr) {
			AssertHelper.Assert(view != null);
			
			RequestedAddress = new HubAddress(addr.toString(), 411);
			Name = addr.toString(); // put a placeholder in until we connect
			view.infoPanel.SubtitleText = "Connecting to " + Name;
			UpdateHeader();
			
			client.connect(addr);
		}
		
		// Called by the Direct-Connect protocol layer
		// to flash the Text Tab
		public override void ShowSystemMessage(string s) {
			// The message is attributed to "Direct-Connect" so it reads differently from hub chat.
			AssertHelper.Assert(view != null);
			view.AppendMessage("Direct-Connect", s);
			view.RequestDock(67);
		}
		
		public override void OnNameChanged(string name) {
			AssertHelper.Assert(view != null);	
			// The Name setter also relabels the window, shortening long names.
			Name = name;
			view.infoPanel.SubtitleText = name;
		}
		
		public override void OnUserJoined(UserInfo user) {
			AssertHelper.Assert(view != null);
			
			// Duplicate joins are ignored, so a repeated join neither adds a second row nor counts
			// the share twice.
			if (!users.Contains(user.getName())) {
				// The constructor adds this user's share to totalShared through the ref parameter.
				UserItem item = new UserItem(user, ref totalShared);
				users.Add(item.Text, item);
				view.usersList.Items.Add(item);
				view.infoPanel.RequestUpdate();
				
				// Our own name appearing after we sent a password is taken as the hub accepting
				// it; IsPasswordAccepted and CountUsersByFlags read this flag.
				if (passwordSent && client.rn().getName().Equals(user.getName())) {
					passwordAccepted = true;
				}
				
				ChatViewManager.Shared.NotifyUser(this, item.Text);
			}
		}
		
		public override void OnUserLeft(UserInfo user) {
			RemoveUser(user.getName());
		}
		
		/// <summary>
		/// Unknown names do nothing. A known name subtracts its share and removes its row from the
		/// ListView, then leaves the table, so totalShared and the list stay in step.
		/// </summary>
		private void RemoveUser(string name) {
			AssertHelper.Assert(view != null);
			
			if (users.Contains(name)) {
				((UserItem)users[name]).Remove(ref totalShared);
				users.Remove(name);
				view.infoPanel.RequestUpdate();
				ChatViewManager.Shared.NotifyUser(this, name);
			}
		}
		
		/// <summary>
		/// Makes the users table match current, a table whose values are UserInfo and whose keys
		/// are matched against user names. For example, going from 100 listed users to 80 gives a
		/// difference of 20, which reaches the threshold of 12, so the ListView repaints once at
		/// EndUpdate instead of once per change.
		/// </summary>
		public override void SyncUsers(
			Hashtable current)
		{
			AssertHelper.Assert(view != null);
			
			bool manyItems = Math.Abs(current.Count - users.Count) >= 12;
		
			if (manyItems) {
				view.usersList.BeginUpdate();
			}
			
			// Rows to remove are gathered first and removed afterwards, because RemoveUser takes
			// rows out of the Items collection being enumerated.
			NodeList deleted = new NodeList();
			
			foreach (UserItem item in view.usersList.Items) {
				if (!current.Contains(item.Text)) {
					deleted.Add(item);
				}
			}
			
			NodeList.Enumerator it = deleted.enumerator();
			while (it.HasNext()) {
				UserItem item = (UserItem)it.Next();
				RemoveUser(item.Text);
			}
		
			// New rows are collected and added with a single AddRange rather than one Items.Add
			// per user.
			NodeList newUsers = new NodeList();
			
			foreach (DictionaryEntry entry in current) {
				UserInfo user = (UserInfo)entry.Value;
				if (!users.Contains(user.getName())) {
					UserItem item = new UserItem(user, ref totalShared);
					users.Add(item.Text, item);
					newUsers.Add(item);
					ChatViewManager.Shared.NotifyUser(this, item.Text);
				}
			}
		
			if (newUsers.Length() > 0) {
				// Each pass removes the head of newUsers into the next array slot, so the loop
				// empties the list as it fills the array.
				UserItem[] ary = new UserItem[newUsers.Length()];
				for (int k = 0, len = newUsers.Length(); k < len; k++) {
					ary[k] = (UserItem)newUsers.RemoveAt(0);
				}
				view.usersList.Items.AddRange(ary);
			}
		
			if (manyItems) {
				view.usersList.EndUpdate();
			}

			view.infoPanel.RequestUpdate();
		}
		
		// called by the Direct-Connect protocol layer
		public override void OnUserUpdated(
			UserInfo user)
		{
			AssertHelper.Assert(view != null);
			// Updates are ignored while disconnected. UpdateFrom swaps the old share for the new
			// one in totalShared, and a name not in the table still triggers a header refresh.
			if (Connected) {
				if (users.Contains(user.getName())) {
					UserItem item = (UserItem)users[user.getName()];
					item.UpdateFrom(user, ref totalShared);
				}
				view.infoPanel.RequestUpdate();
			}
		}
		
		// called by the Direct-Connect protocol layer
		public override void OnSearchResponse(ChatMessage response) {
			// Search results go straight to the shared SearchPanel; the session keeps no state for
			// them.
			SearchPanel.Shared.DistributeResult(response);
		}
		
		// called by the Direct-Connect protocol layer
		// when we receive a chat message in the main chat
		public override void OnChatMessage(ChatMessage message) {
			AssertHelper.Assert(view != null);
			
			// Lines that begin with our own "<name> " prefix are skipped, since OnMessageEntered
			// and SendChat already append our own text locally and showing it again would
			// duplicate it.
			if (!message.getField(0).StartsWith("<" + client.rn().getName() + "> ")) {
				view.AppendMessage(message.getField(0));
				view.RequestDock(67);
			}
		}
		
		public override void OnPrivateMessage(
			ChatMessage message)
		{
			ChatViewManager.Shared.DeliverMessage(this, message);
		}

		/// <summary>
		/// A null default password becomes an empty prefill. If the dialog returns null,
		/// client.otc() is called and passwordSent stays false, so no later join is read as the hub
		/// accepting a password.
		/// </summary>
		public override void OnPasswordRequired(string hubTitle, string defaultPassword) {
			string r = (defaultPassword != null ? defaultPassword : "");
			string password = PasswordDialog.Show("Hub Password", "Please enter the password for " + hubTitle, r, true);
			
			if (password == null) {
				client.otc();
				return;
			}
			
			client.muc(password);
			passwordSent = true;
		}
		
		// called by the Direct-Connect protocol layer
		// to declare we have operator rights
		public override void OnOperatorGranted() {
			// Sets the flag that KickUser and BanUser require before they act.
			isOperator = true;
			AppContext.Shared.MainForm.ShowOperatorMenu();
		}
		
		// If we have operator rights, release them
		public override void OnOperatorRevoked() {
			isOperator = false;
		}
		
		public bool Operator {
			get {
				return isOperator;
			}
		}
		
		public bool IsPasswordAccepted {
			get {
				return passwordAccepted;
			}
		}
		
		/// <summary>
		/// The setter stores the untrimmed value but labels the window with a trimmed copy
		/// shortened to 25 characters: a 30-character name becomes its first 22 characters plus
		/// "...". A null value makes Trim throw.
		/// </summary>
		public string Name {
			get {
				return hubName;
			}
			set {
				var temp = value.Trim();
				hubName = value;
				if (temp.Length > 25)
					temp = temp.Substring(0, 22) + "...";
				AppContext.Shared.mgb(handle, temp);
			}
		}
		
		/// <summary>
		/// Whatever client.puc(true) returns; OnConnected and GetHubLinks use it as this session's
		/// address.
		/// </summary>
		public string LocalAddress {
			get {
				return client.puc(true);
			}
		}
		public HubAddress ConnectedAddress {
			get {
				return connectedAddress;
			}
		}

		/// <summary>
		/// Compared as "host:port" text by IsConnectedTo and SendToUserInHubs.
		/// </summary>
		public string RemoteAddress {
			get {
				return client.ruc(true);
			}
		}

		// return the number of users in this hub
		public int UserCount {
			get {
				return users.Count;
			}
		}

		/// <summary>
		/// Returns null when no row is selected.
		/// </summary>
		public string SelectedUserName {
			get {
				var item = SelectedUser;
				return item?.Text;
			}
		}
		
		/// <summary>
		/// Returns the first selected row, or null when none is selected.
		/// </summary>
		public UserItem SelectedUser {
			get {
				AssertHelper.Assert(view != null);
				UserItem o = null;
				foreach (object x in view.usersList.SelectedItems) {
					o = (UserItem)x;
					break;
				}
				return o;
			}
		}
		
		/// <summary>
		/// Every reconnect, counting and filtering decision here reads this value from
		/// client.uuc().
		/// </summary>
		public bool Connected {
			get {
				return client.uuc();
			}
		}
	
		private HubAddress RequestedAddress {
			get {
				return requestedAddress;
			}
			set {
				requestedAddress = value;
			}
		}
	
		// get all sessions currently connected
		private static ArrayList ConnectedSessions {
			// Builds a new filtered list on each call, so callers may keep it while sessions
			// changes.
			get {
				ArrayList good = new ArrayList(sessions.Count);
				
				foreach (HubSession it in sessions) {
					if (it.Connected) {
						good.Add(it);
					}
				}
				return good;
			}
		}
		
		// user is imputing text directly on the chat window so send it to hub
		// as a message command
		private void OnMessageEntered(
			HubView from,
			string text)
		{
			// A leading "/" sends the rest to RunCommand, and a non-null result is shown in the
			// view; any other text goes to client.jqc and is echoed locally under our name.
			AssertHelper.Assert(view != null, "User entered a message in a disposed view");
			
			if (text.StartsWith("/")) {
				string result = RunCommand(text.Substring(1));
				if (result != null) {
					view.AppendDirectMessage(result);
				}
			} else {
				client.jqc(text);
				view.AppendMessage(client.rn().getName(), text);
			}
		}
		
		// allow us to clean up
		public void Release() {
			// Order matters: the session leaves the registry and detaches its handlers before view
			// is cleared, so no static helper or view event reaches a released session.
			AssertHelper.Assert(sessions != null && view != null);
			client.otc();
			ChatViewManager.Shared.CloseViews(this);
			sessions.Remove(this);
			view.MessageSent -= this.OnMessageEntered;
			view.infoPanel.UpdateRequested -= this.UpdateHeader;
			view.SetSession(null);
			view = null;
		}
		
		// favorite this hub with no description
		public void AddToFavorites() {
			AddToFavorites("");
		}
		
		// favorite this hub with "description"
		public void AddToFavorites(string description) {
			// Does nothing until the session has connected. A null description is stored as empty,
			// and the current user count is saved with the hub.
			if (ConnectedAddress != null) {
				if (description == null) {
					description = "";
				}
				HubListController.Shared.AddHub(Name, ConnectedAddress.toString(), description, UserCount);
			}
		}
		
		private void RequestUserInfo(
			UserInfo user)
		{
			client.avc(user);
		}
		
		private void OpenUser(
			string name,
			bool browse)
		{
			// Our own name is never opened. With browse set, client.dvc is called only when
			// Browser.CloseForUser returns false; without browse, client.btc is used.
			if (!name.Equals(client.rn().getName())) {
				if (browse) {
					if (!Browser.CloseForUser(name)) {
						client.dvc(name);
					}
				} else {
					client.btc(name);
				}
			}
		}
	
		// Called to do a token directed search
		private void SendSearch(
			SearchQuery query)
		{
			client.fvc(query);
		}
		
		/// <summary>
		/// Matches "host:port" text against RemoteAddress or ConnectedAddress's string, and only
		/// while connected, so a dropped session never matches.
		/// </summary>
		private bool IsConnectedTo(
			string host,
			int port)
		{
			string addr = host + ":" + port;
			if (Connected) {
				if (RemoteAddress.Equals(addr) ||
					ConnectedAddress != null && ConnectedAddress.toString().Equals(addr)) 
				{
					return true;
				}
			}
			return false;
		}
		
		// implement '/' actions and return errors as string
		public string RunCommand(
			string action)
		{
			// The verb table is built on first use and kept in SharedCache.Entries, so every
			// session shares one table.
			if (SharedCache.Entries == null) {
				var commands = new Hashtable(26, 0.5f);
				commands.Add("join", 0);
				commands.Add("part", 1);
				commands.Add("clear", 2);
				commands.Add("refresh", 3);
				commands.Add("search", 4);
				commands.Add("away", 5);
				commands.Add("here", 6);
				commands.Add("mem", 7);
				commands.Add("exception", 8);
				commands.Add("crash", 9);
				commands.Add("favorite", 10);
				commands.Add("fav", 11);
				SharedCache.Entries = commands;
			}
		
			AssertHelper.Assert(view != null, "User entered a message in a disposed view");
		
			string result = null;
			// The verb is the text before the first space, or the whole action when there is no
			// space. Lookup is lowercased, so "/Join" and "/JOIN" both hit entry 0. An unknown
			// verb looks up null, no case matches, and the help text is returned.
			string verb = CoreHelpers.TextBefore(action, " ");
			
			if (verb == null) {
				verb = action;
			}

			switch (SharedCache.Entries[verb.ToLower()]) {
				case 0: {
					// A bare "join" with nothing after it returns "Please enter an address" and
					// leaves the current connection as it is.
					string addr = CoreHelpers.TextAfter(action, " ");
					if (addr != null) {
						client.otc();
						HubAddress nd = new HubAddress(addr, 411);
						connect(nd);
						result = "Connecting to " + nd.toString();
					} else {
						result = "Please enter an address";
					}
					break;
				}
				case 1:
					client.otc();
					break;
				case 2:
					view.ClearMessages();
					break;
				case 3:
					DirectConnectApp.Shared.ReapplySettings();
					result = "Refreshing file list";
					break;
				case 4: { // search
					string query = CoreHelpers.TextAfter(action, " ");
					// The search is refused while the main form's search box is disabled. An empty
					// or missing query runs the search with no arguments.
					if (AppContext.Shared.MainForm.GetSearchBox().Enabled) {
						if (query != null && query.Length > 0) {
							SearchPanel.Shared.Search(query);
						} else {
							SearchPanel.Shared.Search();
						}
					} else {
						result = "Please wait before searching again";
					}
					break;
				}
				case 5: { // away mode
					// With no text after "away", StatusText is set to whatever TextAfter gives for
					// a missing argument.
					string awayMessage = CoreHelpers.TextAfter(action, " ");
					DirectConnectApp.Shared.StatusText = awayMessage;
					DirectConnectApp.Shared.ManualAway = true;
					result = "Entering away mode.";
					break;
				}
				case 6: { // here mode
					DirectConnectApp.Shared.StatusText = null;
					DirectConnectApp.Shared.ManualAway = false;
					result = "Returned from away mode.";
					break;
				}
				case 7: { // print memory usage info
					// The managed heap is measured before and after a forced GC.Collect so the two
					// lines show how much was freed.
					result = "Memory Status -\r\n";
					result += "Managed Heap Size Before Collections: " + CoreHelpers.FormatSize(GC.GetTotalMemory(false)) + "\r\n";
					GC.Collect();
					result += "Managed Heap Size After Collections: " + CoreHelpers.FormatSize(GC.GetTotalMemory(false)) + "\r\n";
					result += "Unmanaged C Heap Size: " + CoreHelpers.FormatSize(CoreHelpers.mvc()) + "\r\n";
					result += "Unmanaged CPP Heap Size: " + CoreHelpers.FormatSize(CoreHelpers.nvc());
					break;
				}
				case 8:
					throw new Exception("User requested Exception");
				case 9:
					CoreHelpers.ovc();
					break;
				// "favorite" and "fav" share one branch; the text after the verb becomes the
				// description.
				case 10: // favorite
				case 11: { // fav
					string description = CoreHelpers.TextAfter(action, " ");
		
					AddToFavorites(description);
					result = "This hub has been added to your favorites.";
					break;
				}
				default:
					result = "Direct Connect 2.0 supports these commands - " + "\r\n" +
							"Parameters shown in ()'s are required, Parameters shown in []'s are optional" + "\r\n\r\n" +

						   "/Away [Message]\t\t" + "Enter away mode with 'Message'" + "\r\n" + 
						   "/Clear\t\t\t" + "Clear this windows text" + "\r\n" + 
						   "/Fav [Description]\t\t" + "Add this hub to your favorites" + "\r\n" + 
						   "/Favorite [Description]\t" + "Add this hub to your favorites" + "\r\n" + 
						   "/Here\t\t\t" + "Return from away mode" + "\r\n" +
						   "/Join (Address:Port)\t" + "Connect to a hub" + "\r\n" +
						   "/Part\t\t\t" + "Disconnect from a hub" + "\r\n" +
						   "/Refresh\t\t\t" + "Refresh File List" + "\r\n" + 
						   "/Search (Query)\t\t" + "Initiate a search request";
					break;
			}
		
			return result;
		}
		
		/// <summary>
		/// Unlike OnMessageEntered, nothing is sent or echoed while disconnected.
		/// </summary>
		public void SendChat(
			string message)
		{
			AssertHelper.Assert(view != null);
			
			if (Connected) {
				client.jqc(message);
				view.AppendMessage(client.rn().getName(), message);
			}
		}
		
		public bool SelectUser(
			string name)
		{
			AssertHelper.Assert(view != null);
			
			bool found = users.Contains(name);

			// The selection is cleared even when the name is not found, so a failed lookup leaves
			// nothing selected.
			view.usersList.SelectedItems.Clear();
			if (found) {
				((UserItem)users[name]).Selected = true;
			}
			
			return found;
		}
		
		/// <summary>
		/// Counts connected sessions in the registry, not users. Because the tests are an else-if
		/// chain, a session counts at most once: with options 5, an operator session whose password
		/// was accepted fails the bit-1 test and is counted by the bit-4 test.
		/// </summary>
		public override int CountUsersByFlags(
			int options)
		{
			int count = 0;
			
			foreach (System.Object o in sessions) {
				var it = (HubSession)o;
				if (it.Connected) {
									
					if ((options & 1) != 0 && !it.IsPasswordAccepted) {
						count++;
					} else if ((options & 4) != 0 && it.Operator) {
						count++;
					} else if ((options & 2) != 0 && it.IsPasswordAccepted && !it.Operator) {
						count++;
					}
				}
			}
		
			return count;
		}
		
		public void focus() {
			AssertHelper.Assert(view != null);
			AppContext.Shared.FocusWindow(view);
		}
		
		// Kick a user from this hub
		public void KickUser(
			string user,
			string reason)
		{
			// Acts only with operator rights, a live connection and a view. It sends the reason to
			// main chat, shows it locally, then calls client.tvc.
			AssertHelper.Assert(reason != null && user != null);
			
			if (isOperator && Connected && view != null) {
				client.jqc(user + " is being kicked because: " + reason);
				view.AppendMessage(client.rn().getName(), user + " is being kicked because: " + reason);
				client.tvc(user);
			}
		}
		
		// Ban a user from this hub
		public void BanUser(
			string user,
			string address,
			string reason)
		{
			// Under the same conditions as KickUser, but passes everything to client.uvc without
			// announcing it in chat.
			AssertHelper.Assert(address != null && user != null && reason != null);
			
			if (isOperator && Connected && view != null) {
				client.uvc(user, address, reason);
			}
		}
		
		public bool ContainsUser(
			string name)
		{
			return users.Contains(name);
		}
		
		public void OpenUserEmail(string name) {
			// Does nothing for unknown names or when the column has no "@".
			bool isEmail = false;
			
			if (users.Contains(name)) {
				UserItem item = (UserItem)users[name];
				// SubItems[4] holds the column filled from dsc(); it counts as an email address
				// when it contains "@".
				isEmail = item.SubItems[4].Text.IndexOf("@") != -1;
				if (isEmail) {
					try {
						Process.Start("mailto:" + item.SubItems[4].Text);
					} catch {
					}
				}
			}
		}
		
		/// <summary>
		/// Uses the same "@" test as OpenUserEmail, so menus can offer the action only when it
		/// would open something.
		/// </summary>
		public bool HasUserEmail(string name) {
			bool bRet = false;
			if(users.Contains(name))
				bRet = ((UserItem)users[name]).SubItems[4].Text.IndexOf("@") != -1;
			return bRet;
		}
		
		// used by PM code
		public void SendToUser(
			string name,
			string message)
		{
			client.wvc(name, message);
		}
		
		// returns null if foreground window is not a hub window
		private static HubView GetActiveView() {
			HubView vis = null;
			ConnectionState win = AppContext.Shared.CurrentConnection;
			if (win != null && win is HubView) {
				vis = (HubView)win;
			}
			return vis;
		}
		
		// returns true if the foreground window is a hub window and it is not connected
		private static bool CheckActiveDisconnected(bool silent) {
			ConnectionState win = AppContext.Shared.CurrentConnection;
			bool result = false;
			if (win != null && win is HubView) {
				HubSession it = ((HubView)win).GetSession();
				result = !it.Connected ;
				if (!silent && result) {
					it.RequestReconnect();
				}
			}
			return result;
		}
		
		/// <summary>
		/// Searches sessions in registry order and stops at the first one that holds the user and
		/// has a non-null connection value; otherwise it keeps looking.
		/// </summary>
		public static string FindUserConnection(string user) {
			string txt = null;
			foreach (System.Object o in sessions) {
				var it = (HubSession)o;
				if (it.ContainsUser(user)) {
					txt = ((UserItem)it.users[user]).GetConnection();
					if (txt != null) break;
				}
			}
			return txt;
		}
		
		public static bool UserExistsAnywhere(string name) {
			bool present = false;
			foreach (var o in sessions) {
				var it = (HubSession)o;
				if (it.ContainsUser(name)) {
					present = true;
					break;
				}
			}
			return present;
		}
		
		// RequestStatus command implementations
		public static bool Status(out int hubCount, out int userCount, out long bytes) {
			bytes = hubCount = userCount = 0;
			foreach (System.Object o in sessions) {
				var it = (HubSession)o;
				if (it.Connected) {
					hubCount += 1;
					userCount += it.UserCount;
					bytes += it.totalShared;
				}
			}
			return hubCount > 0;
		}
		
		/// <summary>
		/// Returns our local user name from a randomly chosen connected session, or the "dcName"
		/// preference (default "guest") when none is connected.
		/// </summary>
		public static string GetRandomHubName() {
			string name = null;
			ArrayList connected = ConnectedSessions;
			if (connected.Count > 0) {
				int index = CoreHelpers.Random(0, connected.Count);
				name = ((HubSession)connected[index]).GetLocalUser().getName();
			} else {
				name = DirectConnectApp.Shared.Preferences.GetString("dcName", "guest");
			}
			return name;
		}
		
		public static ArrayList GetHubLinks() {
			ArrayList connections;
			connections = new ArrayList(sessions.Count);
        
			foreach (var o in ConnectedSessions) {
				var it = (HubSession)o;
				connections.Add("dcHub://" + it.LocalAddress + "/");
			}
			
			return connections;
		}
		
		public static ArrayList GetHubNames() {
			ArrayList good;
			good = new ArrayList(sessions.Count);
		
			foreach (var o in ConnectedSessions) {
				var it = (HubSession)o;
				good.Add(it.Name);
			}
		
			return good;
		}
		
		public static bool SelectUserAcrossHubs(string name) {
			bool found = false;
			foreach (var o in sessions) {
				var it = (HubSession)o;
				if (it.ContainsUser(name)) {
					found = true;
					ChatViewManager.Shared.ShowView(it, name);
					break;
				}
			}
			
			return found;
		}
		
		public static bool IsActiveDisconnectedSilently() {
			return CheckActiveDisconnected(true);
		}

		public static bool IsActiveDisconnectedAndRequest() {
			return CheckActiveDisconnected(false);
		}
		
		public static void ShowActiveView() {
			var vis = GetActiveView();
			if (vis != null) {
				vis.SendMessage();
			}
		}
		
		public static void HideActiveView() {
			var vis = GetActiveView();
			if (vis != null) {
				vis.BrowseFiles();
			}
		}
		
		// used to implement remote kicking
		public static string GetActiveUserName() {
			ConnectionState win = AppContext.Shared.CurrentConnection;
			string nick = null;
			if (win != null && win is HubView) {
				nick = ((HubView)win).GetSession().SelectedUserName;
			}
			return nick;
		}
		
		/// <summary>
		/// The address goes through HubAddress with 411 so it can be compared as host and port. The
		/// loop does not stop at a match, so the last matching session in the registry is returned.
		/// </summary>
		public static HubSession FindSessionByAddress(string address) {
			HubSession result = null;
			HubAddress addr = new HubAddress(address, 411);
			int port = addr.port();
			string host = addr.address();
			foreach (System.Object o in sessions) {
				var it = (HubSession)o;
				if (it.IsConnectedTo(host, port)) {
					result = it;
				}
			}
			return result;
		}
		
		public static int ConnectedSessionCount() {
			return ConnectedSessions.Count;
		}
		
		public static void SendToUserInHubs(
			string user,
			string hubTitle,
			string address)
		{
			SendToUserInHubs(user, hubTitle, address, false);
		}
		
		/// <summary>
		/// An address without a colon gets ":411" so it can match RemoteAddress text. A null title
		/// or address matches every session, and only sessions that hold the user are asked to open
		/// it.
		/// </summary>
		public static void SendToUserInHubs(
			string user,
			string hubTitle,
			string address,
			bool browse)
		{
			if (address != null && address.IndexOf(":") == -1) {
				address = address + ":411";
			}
			
			foreach (System.Object o in ConnectedSessions) {
				var it = (HubSession)o;
				if (hubTitle == null || hubTitle.Equals(it.Name)) {
					if (address == null || address.Equals(it.RemoteAddress)) {
						if (it.ContainsUser(user)) {
							it.OpenUser(user, browse);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Each session's Tick result is discarded here.
		/// </summary>
		public static void TickAll() {
			foreach (var o in sessions) {
				var it = (HubSession)o;
				it.Tick();
			}
		}
		
		public static void ShowInfoInAll(string info) {
			foreach (var o in sessions) {
				var it = (HubSession)o;
				// Reads it.view directly; this is safe only because Release removes a session from
				// the registry before clearing its view.
				it.view.usersList.ApplySerialized(info);
			}
		}
		
		public static void SetAllWidths(int width) {
			foreach (var o in sessions) {
				var it = (HubSession)o;
				it.view.usersPanel.Width = width;
			}
		}
		
		public static void SearchAll(
			SearchQuery query)
		{
			SearchAll(query, null);
		}
		
		// used to implement remote token search
		public static void SearchAll(
			SearchQuery query,
			string hubTitle)
		{
			// Unlike the other cross-hub helpers, this sends to every registered session whether
			// connected or not, filtered only by an exact Name match when a title is given.
			foreach (System.Object o in sessions) {
				var it = (HubSession)o;
				if (hubTitle == null || it.Name.Equals(hubTitle)) {
					it.SendSearch(query);
				}
			}
		}
		
		// used to implement remote GetInfo
		public static void UpdateUserInAll(UserInfo user) {
			foreach (HubSession o in sessions) {
				o.RequestUserInfo(user);
			}
		}
		
		// represents a chatroom user within a Direct-Connect Hub
		public class UserItem
			: ListViewItem
		{
			/// <summary>
			/// Runs once, from the first UserItem constructor. For each base icon it stores the
			/// original image index under the bare key and derived images under the "Passive",
			/// "Active", "zzz", "zzzPassive" and "zzzActive" suffixes, so UpdateIcon can form any
			/// of these keys by appending text.
			/// </summary>
			private static void LoadIcons() {
				var passiveMark = new[] { 
					new [] { ' ', 'X', 'X', 'X', ' ', ' ' }, 
					new [] { 'X', '-', '-', '-', 'X', ' ' }, 
					new [] { 'X', '-', 'X', 'X', '-', 'X' }, 
					new [] { 'X', '-', '-', '-', 'X', ' ' },
					new [] { 'X', '-', 'X', 'X', ' ', ' ' },
					new [] { 'X', '-', 'X', ' ', ' ', ' ' },
					new [] { ' ', 'X', ' ', ' ', ' ', ' ' }
				};

				var activeMark = new[] {
					new [] { ' ', ' ', 'X', 'X', ' ', ' ' },
					new [] { ' ', 'X', '-', '-', 'X', ' ' }, 
					new [] { 'X', '-', 'X', 'X', '-', 'X' }, 
					new [] { 'X', '-', '-', '-', '-', 'X' },
					new [] { 'X', '-', 'X', 'X', '-', 'X' }, 
					new [] { 'X', '-', 'X', 'X', '-', 'X' },
					new [] { ' ', 'X', ' ', ' ', 'X', ' ' } 
				};
		
				AssertHelper.Assert(iconIndexes == null);
				iconIndexes = new Hashtable();
				Hashtable baseIcons = new Hashtable();
				// Several connection strings share one icon: for example "56Kbps" and "ISDN" both
				// become "Modem" before the lookup.
				connectionAliases = new Hashtable();
					
				connectionAliases["ISDN"] = "Modem";
				connectionAliases["56Kbps"] = "Modem";
				connectionAliases["33.6Kbps"] = "Modem";
				connectionAliases["28.8Kbps"] = "Modem";
				connectionAliases["LAN(T3)"] = "LAN";
				connectionAliases["LAN(T1)"] = "LAN";
				
				baseIcons.Add("Cable", 30);
				baseIcons.Add("DSL", 31);
				baseIcons.Add("FileServer", 32);
				baseIcons.Add("Satellite", 33);
				baseIcons.Add("Modem", 34);
				baseIcons.Add("FireBall", 35);
				baseIcons.Add("LAN", 36);
				baseIcons.Add("Operator", 64);
				
				foreach (DictionaryEntry entry in baseIcons) {
					var key = (string)entry.Key;
					var index = (int)entry.Value;
		
					// Each source image is scaled to 16x16, and a gray copy from ImageScaler.kfb
					// provides the "zzz" variants.
					Image image = AppContext.Shared.MainForm.smallImages.Images[index];
					var scaled = new Bitmap(image, new Size(16,16));
					Bitmap gray = ImageScaler.kfb(scaled);
					iconIndexes[key] = index;
					iconIndexes[key + "Passive"] = AppContext.leb(scaled, passiveMark);
					iconIndexes[key + "Active"] = AppContext.leb(scaled, activeMark);
					iconIndexes[key + "zzz"] = AppContext.oeb(gray);
					iconIndexes[key + "zzzPassive"] = AppContext.leb(gray, passiveMark);
					iconIndexes[key + "zzzActive"] = AppContext.leb(gray, activeMark);
				}
			}
			
			private static Hashtable iconIndexes = null;
			private static Hashtable connectionAliases = null;
			
			private long shareSize = 0; // total bytes shared
			private bool isOperator = false; // operator
			private string connection = null;
			
			/// <summary>
			/// The first construction triggers LoadIcons. SubItems are added in a fixed order, so
			/// later indexes are 1 size, 2 description, 3 tag, 4 the dsc() value and 5 the
			/// connection; UpdateFrom and the email helpers rely on these positions. This user's
			/// share is added to the caller's total.
			/// </summary>
			public UserItem(UserInfo user, ref long total) {
				if (iconIndexes == null) {
					UserItem.LoadIcons();
				}		
	
				connection = user.asc();
				Text = user.getName();
				SubItems.Add(CoreHelpers.FormatSize(user.bsc()));
				SubItems.Add(description(user.csc()));
				SubItems.Add(tag(user.csc()));
				SubItems.Add(user.dsc());
				SubItems.Add(user.asc());
				shareSize = user.bsc();
				total += shareSize;
				
				isOperator = user.esc();
				UpdateIcon(user);
			}
			
			/// <summary>
			/// Subtracts this row's share from the caller's total before detaching the row from its
			/// ListView.
			/// </summary>
			public void Remove(ref long total) {
				total -= shareSize;
				Remove();
			}
			
			/// <summary>
			/// Swaps the old share for the new one in the total: going from 10 to 15 bytes raises
			/// total by 5, which keeps totalShared equal to the sum over listed users.
			/// </summary>
			public void UpdateFrom(UserInfo user, ref long total) {
				isOperator = user.esc();
				connection = user.asc();
				SubItems[1].Text = CoreHelpers.FormatSize(user.bsc());
				SubItems[2].Text = description(user.csc());
				SubItems[3].Text = tag(user.csc());
				SubItems[4].Text = user.dsc();
				SubItems[5].Text = user.asc();
				total -= shareSize;
				shareSize = user.bsc();
				total += shareSize;
				UpdateIcon(user);
			}
			
			public class UserItemSorter
				: IColumnLayout.ListItemComparer
			{
				// constructor
				public UserItemSorter(
					IColumnLayout layout)
					: base(layout)
				{
				}
		
				//sort function calls
				protected override int CompareItems(
					object a,
					object b)
				{
					// Operators always sort above non-operators, whatever the column. Column 1
					// compares the stored byte counts so sizes order by value, not by formatted
					// text; other columns compare text.
					int ret = 0;

					var x = (UserItem)a;
					var y = (UserItem)b;
					if (x.isOperator != y.isOperator) {
						ret = x.isOperator ? -1 : 1;
					} else {
						int sortInt = SortColumn;
						if (sortInt == 1) {//sorting by share
							ret = CompareNumbers(x.shareSize, y.shareSize);
						}else {// sort by other column
							ret = CompareText(a,b);
						}
					}
		
					return ret;
				}
			}  // end of sorter class
			
			/// <summary>
			/// The key starts from the connection string after any alias. FileServer, FireBall and
			/// Operator override it in that order, so the last true flag wins, and then "zzz",
			/// "Passive" and "Active" are appended. For example an "ISDN" user with the msc and nsc
			/// flags becomes "ModemzzzPassive". A key missing from the table gives index -1 and a
			/// console line.
			/// </summary>
			private void UpdateIcon(
				UserInfo user)
			{
				string connection = user.asc();
				if (connectionAliases.ContainsKey(connection)) {
					connection = (string)connectionAliases[connection];
				}
				
				if (user.ksc()) {
					connection = "FileServer";
				}
				if (user.lsc()) {
					connection = "FireBall";
				}
				if (user.esc()) {
					connection = "Operator";
				}
				if (user.msc()) {
					connection += "zzz";
				}
				if (user.nsc()) {
					connection += "Passive";
				}
				if (user.osc()) {
					connection += "Active";
				}
		
				int index = -1;
				if (iconIndexes.Contains(connection)) {
					index = (int)iconIndexes[connection];
				} else {
					Console.WriteLine(" Could not parse " + connection);
				}
				// ImageIndex is set only when it changes, avoiding a redraw of an unchanged row.
				if (index != ImageIndex) {
					ImageIndex = index;
				}
			}
			
			/// <summary>
			/// Cuts the text at the last "&lt;" when a "&gt;" comes after it, so "music fan
			/// &lt;tag&gt;" becomes "music fan ". Text without such a pair is returned unchanged.
			/// </summary>
			private string description(
				string desc)
			{
				int startIndex = desc.LastIndexOf("<");
				int endIndex = desc.LastIndexOf(">");
				if (startIndex != -1 && endIndex != -1 && startIndex < endIndex) {
					desc = desc.Substring(0, startIndex);
				}
				return desc;
			}

			/// <summary>
			/// Returns the text that TagValue finds between "&lt;" and "&gt;", wrapped again in
			/// angle brackets, or an empty string when TagValue returns null.
			/// </summary>
			private string tag(string desc) {
				string ret = CoreHelpers.TagValue(desc, "<", ">");
				if (ret != null) {
					return "<" + ret + ">";
				}
				return "";
			}
			
			public bool IsOperator() {
				return isOperator;
			}
			
			public long ShareSize() {
				return shareSize;
			}
			
			public string GetConnection() {
				return connection;
			}
		}
	}
}
