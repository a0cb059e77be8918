/*
 * Two WinForms views for a Direct Connect style chat client. HubView shows a hub's public chat
 * beside a users list, and MessageView shows a private conversation with one remote user. Both
 * write lines into a read-only rich text box that drops its older half when it fills, and both
 * route clicked links by type. When a nick link is clicked, the view opens the operator context
 * menu and stamps the clicked nick with the time, so CurrentNick can return it instead of the list
 * selection. Neither view acts on user commands until a HubSession has been attached.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Hubs;
using bd.ed;
using eb;
using jk;


namespace App.HubConnect {
	/// <summary>
	/// Hub window: typed text goes out through MessageSent, and Browse, Message and double-click
	/// act on the session's selected user.
	/// </summary>
	public class HubView : ViewBase {
	
		private System.Windows.Forms.ColumnHeader colName;
		private System.Windows.Forms.ColumnHeader colSize;
		private System.Windows.Forms.ColumnHeader colDescription;
		private System.Windows.Forms.ColumnHeader colEmail;
		private System.Windows.Forms.Panel pnlDisplay;
		private ChatTextBox txtChat;
		private ChatRichTextBox txtMessages;
		private System.Windows.Forms.ColumnHeader colConnection;
		private System.Windows.Forms.Splitter sptUsers;
		public System.Windows.Forms.Panel usersPanel;

		private ActionButton cmdBrowse;
		private ActionButton cmdMessage;
		public IColumnLayout usersList;
		private Panel pnlListView;
		public InfoPanel infoPanel;
		private ColumnHeader colConnectionTag;

		public event MessageSentHandler MessageSent;

		/// <summary>
		/// Nick taken from the last clicked &lt;nick&gt; link, paired with the tick stamp below for
		/// CurrentNick.
		/// </summary>
		private string copyString = null;
		private long last_selection = 0;
		private HubSession session = null;
		private System.ComponentModel.Container components = null;


		public HubView() {
			// This call is required by the Win Form Designer.
			InitializeComponent();

			// Chat send event
			txtChat.OnSend += new EventHandler(txtChat_OnSend);
			// For refreshing hub list
			usersList.OnRefresh += new System.EventHandler(RefreshLVW);
			// Registers a "dcuser" link style for text matching <...> as a whole, such as the
			// "<from>" prefix written by AppendMessage; clicks on it reach OnNavigate with that
			// type.
			txtMessages.AddTypedLink(new ChatRichTextBox.ChatLinkStyle("dcuser", new System.Text.RegularExpressions.Regex(@"^<.*>$"), AssertHelper.CreateFont("Tahoma", 8, FontStyle.Regular)));
		}

		/// <summary>
		/// Example: a 300-pixel-wide view gives 224 and a 200-pixel view gives 100; the value goes
		/// to GetInt together with 0 and the current width.
		/// </summary>
		public override void Reload() {
		// Setup sizes
		int splitterPosition = Width > 224 ? 224 : (Width / 2);

			txtMessages.Text = "";
			txtChat.Text = "";
			usersList.Items.Clear();
			usersPanel.Width = DirectConnectApp.Shared.Preferences.GetInt("GUI.Hub.UserView.Width", 0, Width, splitterPosition);
			DirectConnectApp.Shared.RestoreColumns(usersList, "HubUsers");
			// Context menu settings
			usersList.ContextMenu = AppContext.Shared.MainForm.operatorContextMenu;
			// Start out disabled
			SetEnabled(false);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if(disposing && components != null) {
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

        /// <summary>
		/// This method is required by the Windows Form Designer.
		/// Do not modify the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.pnlDisplay = new System.Windows.Forms.Panel();
            this.pnlListView = new System.Windows.Forms.Panel();
            this.txtChat = new ChatTextBox();
            this.txtMessages = new ChatRichTextBox();
            this.sptUsers = new System.Windows.Forms.Splitter();
            this.usersPanel = new System.Windows.Forms.Panel();
            this.cmdMessage = new ActionButton();
            this.cmdBrowse = new ActionButton();
            this.usersList = new IColumnLayout();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colSize = new System.Windows.Forms.ColumnHeader();
            this.colDescription = new System.Windows.Forms.ColumnHeader();
            this.colEmail = new System.Windows.Forms.ColumnHeader();
            this.colConnectionTag = new System.Windows.Forms.ColumnHeader();
            this.colConnection = new System.Windows.Forms.ColumnHeader();
            this.infoPanel = new InfoPanel();
            this.pnlDisplay.SuspendLayout();
            this.pnlListView.SuspendLayout();
            this.usersPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlDisplay
            // 
            this.pnlDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlDisplay.Controls.Add(this.pnlListView);
            this.pnlDisplay.Controls.Add(this.sptUsers);
            this.pnlDisplay.Controls.Add(this.usersPanel);
            this.pnlDisplay.Location = new System.Drawing.Point(0, 20);
            this.pnlDisplay.Name = "pnlHubView";
            this.pnlDisplay.Size = new System.Drawing.Size(496, 228);
            this.pnlDisplay.TabIndex = 0;
            // 
            // pnlListView
            // 
            this.pnlListView.Controls.Add(this.txtChat);
            this.pnlListView.Controls.Add(this.txtMessages);
            this.pnlListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlListView.Location = new System.Drawing.Point(0, 0);
            this.pnlListView.Name = "pnlMessages";
            this.pnlListView.Size = new System.Drawing.Size(320, 228);
            this.pnlListView.TabIndex = 35;
            this.pnlListView.Resize += new System.EventHandler(this.pnlListView_Resize);
            // 
            // txtChat
            // 
            this.txtChat.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtChat.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.txtChat.Location = new System.Drawing.Point(8, 196);
            this.txtChat.Multiline = true;
            this.txtChat.Name = "txtChat";
            this.txtChat.Size = new System.Drawing.Size(312, 20);
            this.txtChat.TabIndex = 26;
            this.txtChat.Text = "";
            // 
            // txtMessages
            // 
            this.txtMessages.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtMessages.BackColor = System.Drawing.SystemColors.Window;
            this.txtMessages.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.txtMessages.DetectUrls = false;
            this.txtMessages.Location = new System.Drawing.Point(8, 8);
            this.txtMessages.Name = "txtMessages";
            this.txtMessages.ReadOnly = true;
            this.txtMessages.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedVertical;
            this.txtMessages.Size = new System.Drawing.Size(312, 180);
            this.txtMessages.TabIndex = 24;
            this.txtMessages.Text = "";
            this.txtMessages.Navigate += new LinkClickHandler(this.OnNavigate);
            // 
            // sptUsers
            // 
            this.sptUsers.Dock = System.Windows.Forms.DockStyle.Right;
            this.sptUsers.Location = new System.Drawing.Point(320, 0);
            this.sptUsers.Name = "sptUsers";
            this.sptUsers.Size = new System.Drawing.Size(8, 228);
            this.sptUsers.TabIndex = 33;
            this.sptUsers.TabStop = false;
            this.sptUsers.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.sptUsers_SplitterMoved);
            // 
            // usersPanel
            // 
            this.usersPanel.Controls.Add(this.cmdMessage);
            this.usersPanel.Controls.Add(this.cmdBrowse);
            this.usersPanel.Controls.Add(this.usersList);
            this.usersPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.usersPanel.Location = new System.Drawing.Point(328, 0);
            this.usersPanel.Name = "pnlUsers";
            this.usersPanel.Size = new System.Drawing.Size(168, 228);
            this.usersPanel.TabIndex = 34;
            // 
            // cmdMessage
            // 
            this.cmdMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmdMessage.DrawBorder = false;
            this.cmdMessage.Location = new System.Drawing.Point(80, 196);
            this.cmdMessage.Name = "cmdMessage";
            this.cmdMessage.Size = new System.Drawing.Size(80, 20);
            this.cmdMessage.TabIndex = 22;
            this.cmdMessage.Text = "Message";
            this.cmdMessage.Click += new System.EventHandler(this.cmdMessage_Click);
            // 
            // cmdBrowse
            // 
            this.cmdBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cmdBrowse.DrawBorder = false;
            this.cmdBrowse.Location = new System.Drawing.Point(0, 196);
            this.cmdBrowse.Name = "cmdBrowse";
            this.cmdBrowse.Size = new System.Drawing.Size(76, 20);
            this.cmdBrowse.TabIndex = 20;
            this.cmdBrowse.Text = "Browse";
            this.cmdBrowse.Click += new System.EventHandler(this.cmdBrowse_Click);
            // 
            // usersList
            // 
            this.usersList.AllowColumnReorder = true;
            this.usersList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.usersList.ItemComparer = null;
            this.usersList.BackColor = System.Drawing.SystemColors.Window;
            this.usersList.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.usersList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colSize,
            this.colDescription,
            this.colConnectionTag,
            this.colEmail,
            this.colConnection});
            this.usersList.ForeColor = System.Drawing.SystemColors.WindowText;
            this.usersList.FullRowSelect = true;
            this.usersList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.usersList.Location = new System.Drawing.Point(0, 8);
            this.usersList.Name = "lvwUsers";
            this.usersList.Size = new System.Drawing.Size(160, 180);
            this.usersList.TabIndex = 20;
            this.usersList.View = System.Windows.Forms.View.Details;
            this.usersList.DoubleClick += new System.EventHandler(this.lvwUsers_DoubleClick);
            this.usersList.SelectedIndexChanged += new System.EventHandler(this.OnSelectionChanged);
            // 
            // colName
            // 
            this.colName.Text = "Name";
            // 
            // colSize
            // 
            this.colSize.Text = "Shared";
            this.colSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // colDescription
            // 
            this.colDescription.Text = "Description";
            // 
            // colEmail
            // 
            this.colEmail.Text = "Email";
            // 
            // colConnectionTag
            // 
            this.colConnectionTag.Text = "Connection Tag";
            this.colConnectionTag.Width = 92;
            // 
            // colConnection
            // 
            this.colConnection.Text = "Connection";
            // 
            // infoPanel
            // 
            this.infoPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.infoPanel.BackColor = System.Drawing.SystemColors.ControlDark;
            this.infoPanel.IdentityText = "";
            this.infoPanel.SubtitleText = "";
            this.infoPanel.DescriptionText = "";
            this.infoPanel.Location = new System.Drawing.Point(0, 0);
            this.infoPanel.Name = "pnlInfo";
            this.infoPanel.Size = new System.Drawing.Size(496, 20);
            this.infoPanel.TabIndex = 1;
            // 
            // HubView
            // 
            this.Controls.Add(this.infoPanel);
            this.Controls.Add(this.pnlDisplay);
            this.Name = "HubView";
            this.Size = new System.Drawing.Size(496, 248);
            this.pnlDisplay.ResumeLayout(false);
            this.pnlListView.ResumeLayout(false);
            this.usersPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		#region Our methods

		/// <summary>
		/// Static, so a splitter move in any HubView blocks re-entry in every HubView until the
		/// save finishes.
		/// </summary>
		private static bool bChatListSaving = false;

		/// <summary>
		/// Empty input raises nothing. The box is not cleared here, so clearing is left to whoever
		/// handles MessageSent.
		/// </summary>
		void txtChat_OnSend(object sender, EventArgs e) {
			string message = txtChat.Text;
			if(MessageSent != null && message.Length > 0)
				MessageSent(this, message);
		}

		public override void ApplyImageList(ImageList iconlist) {
			cmdBrowse.ImageList = iconlist;
			cmdMessage.ImageList = iconlist;
			usersList.SmallImageList = iconlist;
			// Browse = 46, Message = 16
			cmdBrowse.ImageIndex = 46;
			cmdMessage.ImageIndex = 16;
			txtMessages.IconCollection = DirectConnectApp.Shared.Emoticons;
		}

		public override void FocusInput() {
			AppContext.Shared.FocusWindow(this, 12);
			txtChat.Focus();
		}

		public void ClearMessages() {
			txtMessages.Text = "";
		}

		public void AppendMessage(string from, string message) {
            AppendMessage("<" + from + "> " + message);
		}

		/// <summary>
		/// Messages of half the capacity or more are dropped. Otherwise the oldest half of the
		/// history is cut until the new text fits. Example with MaxLength 1000, 900 chars shown and
		/// a 300-char message: 1200 &gt; 1000, so the last 450 chars are kept; 750 fits. Append
		/// exceptions are swallowed.
		/// </summary>
		public void AppendMessage(string message) {
			if(message.Length >= txtMessages.MaxLength / 2)
				return; // We can't display the message because it's bigger than the maximum display area

			while(txtMessages.Text.Length + message.Length > txtMessages.MaxLength) {
				txtMessages.Text = txtMessages.Text.Substring(txtMessages.Text.Length / 2);
			}

			try {
				if(ShowTimeStamps) {
					System.DateTime time = DateTime.Now;
					txtMessages.AppendTimeStamp(time.ToShortTimeString() + ": ");
				}
				txtMessages.AppendChatLine(message + "\r\n");
			}
			catch{}
		}

        public void AppendDirectMessage(string message) {
            AppendMessage("<Direct-Connect> " + message);
        }

		private static bool bInUpdateIndexes = false;
		/// <summary>
		/// The static flag stops nested refreshes in any HubView while this one runs. It saves the
		/// users list column layout and passes the serialized list state to every session through
		/// ShowInfoInAll.
		/// </summary>
		private void RefreshLVW(object sender, EventArgs e) {
			if(! bInUpdateIndexes) {
				bInUpdateIndexes = true;

				string curSelect = usersList.Serialize();
				DirectConnectApp.Shared.SaveColumns(usersList, "HubUsers");
				HubSession.ShowInfoInAll(curSelect);

				bInUpdateIndexes = false;
			}
		}

		private void sptUsers_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e) {
			// Saves the new users panel width and applies it to all sessions, so every hub view
			// shares one width.
			if(!bChatListSaving) {
				bChatListSaving = true;
				DirectConnectApp.Shared.Preferences.SetInt("GUI.Hub.UserView.Width", usersPanel.Width);
				HubSession.SetAllWidths(usersPanel.Width);
				bChatListSaving = false;
			}
		}

		private void pnlListView_Resize(object sender, EventArgs e) {
			// Keeps the input box as wide as the history box above it.
			txtChat.Width = txtMessages.Width;
		}

		/// <summary>
		/// With no session attached, every link is ignored, including hub and web links.
		/// </summary>
		void OnNavigate(object sender, string type, string url) {
			if (session == null)
				return;

			if (type.Equals("dcuser")) {
				url = CoreHelpers.TagValue(url, "<", ">");
				if (null != url) {
					session.SelectUser(url);
					copyString = url;		// store this url string
					last_selection = System.DateTime.Now.Ticks;
					// The tick stamp is taken before and again after Show, so CurrentNick sees a
					// fresh value while handling the menu item.
					usersList.ContextMenu.Show(txtMessages, txtMessages.PointToClient(System.Windows.Forms.Control.MousePosition));
					last_selection = System.DateTime.Now.Ticks;
				}
			}
			else if (type.Equals("dchub")) {
				// Hub links are passed to the application to open.
				DirectConnectApp.Shared.OpenUrl(url);
			}
			else {
				Uri link;
				// Only http, https, ftp and mailto links are launched; anything else, such as
				// file: URIs, is ignored. Launch errors are swallowed.
				if (!TryGetWebLink(url, out link))
					return;
				try {
					System.Diagnostics.Process.Start(link.AbsoluteUri);
				}
				catch{}
			}
		}

		private static bool TryGetWebLink(string url, out Uri link) {
			// Input is trimmed and must parse as an absolute URI; on failure link is set to null.
			if (url == null || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out link)) {
				link = null;
				return false;
			}
			string scheme = link.Scheme;
			return scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps
				|| scheme == Uri.UriSchemeFtp || scheme == Uri.UriSchemeMailto;
		}

		#endregion
		#region Actions

		public void SetSession(HubSession value) {
			session = value;
		}

		public HubSession GetSession() {
			return session;
		}

		/// <summary>
		/// Opens, or brings up, the private chat view for the user selected in the session; it does
		/// nothing when no one is selected.
		/// </summary>
		public void SendMessage() {
			if(session != null) {
				string name = session.SelectedUserName;
				if(name != null) {
					ChatViewManager.Shared.ShowView(session, name);
				}
			}
		}
		private void cmdMessage_Click(object sender, System.EventArgs ev) {
			SendMessage();
		}

		public void BrowseFiles() {
			if(session != null)
				session.OpenSelected();
		}

		private void cmdBrowse_Click(object sender, System.EventArgs e) {
			BrowseFiles();
		}

		private void lvwUsers_DoubleClick(object sender, System.EventArgs e) {
			if(session != null)
				session.OpenSelected();
		}

		/// <summary>
		/// The session is released, but the reference is kept, so GetSession still returns it
		/// afterwards.
		/// </summary>
		public override void ClearAll() {
			txtMessages.Text = "";
			txtChat.Text = "";
			if(session != null)
				session.Release();
		}

		#endregion
		#region Properties

		public bool ShowTimeStamps {
			get{
				return DirectConnectApp.Shared.Preferences.GetBool("ShowTimeStamps", false); 
			}
		}

		/// <summary>
		/// Example: 10000 ticks is 1 ms, so the clicked link nick wins only within that window of
		/// the last stamp. After use the stamp is reset to 0, so later reads fall back to the
		/// selected user.
		/// </summary>
		public override string CurrentNick {
			get {
				string result = null;
				if(session != null) {
					result = session.SelectedUserName;
				}
				long diff = Math.Abs(System.DateTime.Now.Ticks - last_selection);
				if(copyString != null && diff < 10000) {
					result = copyString;	// this is a hack, because something changes the selection before processing the context menu selection.
					last_selection = 0L;
				}
				return result;
			}
		}

		public override HubSession Context {
			get { return session; }
		}

		public void SetEnabled(bool on) {
			// The history box stays enabled even when the view is disabled.
			usersList.Enabled = txtChat.Enabled = cmdBrowse.Enabled = cmdMessage.Enabled = on;
			txtMessages.Enabled = true;
			
			UpdateButtons(); // Needed because we can only just now determine if we need to enable or not
		}

		private void UpdateButtons() {
			// Example: with a selection but a disabled list, Message ends up enabled and Browse
			// disabled, because only Browse also checks usersList.Enabled.
			cmdBrowse.Enabled = (cmdMessage.Enabled = usersList.SelectedItems.Count > 0) && usersList.Enabled;
		}

		void OnSelectionChanged(object sender, System.EventArgs e) {
			UpdateButtons();
		}

		#endregion

	}

	/// <summary>
	/// Private chat with one remote user. Context and RemoteUser are each set once, and input is
	/// enabled only while the session still contains that user.
	/// </summary>
	public class MessageView : ViewBase {
		private ChatTextBox txtChat;
		private ChatRichTextBox txtMessages;
		public InfoPanel infoPanel;

		private System.ComponentModel.Container components = null;

		public MessageView() {
			// This call is required by the Win Form Designer.
			InitializeComponent();

			txtMessages.AddTypedLink(new ChatRichTextBox.ChatLinkStyle("dcuser", new System.Text.RegularExpressions.Regex(@"^<.*>$"), AssertHelper.CreateFont("Tahoma", 8, FontStyle.Regular)));
		}

		public override void FocusInput() {
			AppContext.Shared.FocusWindow(this, 16);
			txtChat.Focus();
		}

		public override void Reload() {
			// Resetting the stamp lets the next incoming message send the away reply again.
			when_last_status_sent = 0;
			// Dropped first, so a view reloaded again still has the handler once.
			txtMessages.Navigate -= new LinkClickHandler(txtMessages_OnNavigate);
			txtMessages.Navigate += new LinkClickHandler(txtMessages_OnNavigate);
			// Clear text
			txtMessages.Text = "";
			txtChat.Text = "";
			txtChat.Enabled = txtMessages.Enabled = true;
		}

		public void ResetView() {
			// Runs the availability check while the session and user are still set, so a change to
			// "unavailable" can be announced before both are cleared.
			ClearConnection();
			session = null;
			remoteUser = null;
		}

		public void ClearConnection() {
			UpdateAvailability();
		}

		public override void ClearAll() {
			ChatViewManager.Shared.UnregisterView(this);
		}

		public override void ApplyImageList(ImageList iconlist) {
			txtMessages.IconCollection = DirectConnectApp.Shared.Emoticons;
		}

		/// <summary>
		/// Field 2 of the message is shown as the text. When the user is manually away and has
		/// status text, an "AWAY:" reply is sent, at most once per 3600 units of
		/// CoreHelpers.GetTimeSeconds.
		/// </summary>
		public void AppendLastMessage(ChatMessage msg) {
			AppendMessage(msg.getField(2));
			SetIcon(56);
			infoPanel.DescriptionText = "Last Message: " + DateTime.Now.ToShortTimeString();
			SoundPlayer.PlayEventSound(SoundPlayer.SoundEvent.PrivateMessage);
			if(DirectConnectApp.Shared.ManualAway && DirectConnectApp.Shared.StatusText != null && Math.Abs(when_last_status_sent - CoreHelpers.GetTimeSeconds()) > 3600) {
				when_last_status_sent = CoreHelpers.GetTimeSeconds();
				SendText("AWAY: " + DirectConnectApp.Shared.StatusText);
			}
		}

		public void AppendMessage(string message) {
			if(message.Length >= txtMessages.MaxLength / 2)
				return; // We can't display the message because it's bigger than the maximum display area

			while(txtMessages.Text.Length + message.Length > txtMessages.MaxLength) {
				txtMessages.Text = txtMessages.Text.Substring(txtMessages.Text.Length / 2);
			}

			try {
				if(ShowTimeStamps) {
					txtMessages.AppendTimeStamp(DateTime.Now.ToShortTimeString() + ": ");
				}
				txtMessages.AppendChatLine(message + "\r\n");
			}
			catch{}
		}

		void txtChat_OnSend(object sender, EventArgs e) {
			SendText(txtChat.Text);
		}

		/// <summary>
		/// Text starting with "/" is run as a session command; a null result shows nothing. Other
		/// text is echoed under the local nick first. It is then sent privately only if the remote
		/// user is still in the session and is not the local user. If the remote user is gone, the
		/// availability state is refreshed instead.
		/// </summary>
		void SendText(string text) {
			if(session != null && remoteUser != null) {

				if(text.StartsWith("/")) { // Command
					string commandResult = session.RunCommand(text.Substring(1));
					if(commandResult != null) {
						// Display command result
						AppendMessage("<Direct-Connect> " + commandResult);
						return;
					}
				}
				else {
					AppendMessage("<" + Context.GetLocalUser().getName() + "> " + text);
					if(session.ContainsUser(remoteUser)) {
						if (!session.GetLocalUser().getName().Equals(RemoteUser)) {
							session.SendPrivate(remoteUser, text);
							return;
						}
					}
					else {
						UpdateAvailability();
					}
				}
			}
		}

		/// <summary>
		/// Unlike HubView, a session is required only for nick links; hub and web links still work
		/// without one.
		/// </summary>
		void txtMessages_OnNavigate(object sender, string type, string url) {
			if (type.Equals("dcuser")) {
				url = CoreHelpers.TagValue(url, "<", ">");
				if (url != null && session != null) {
					session.SelectUser(url);
					copyString = url;
					last_selection = System.DateTime.Now.Ticks;
					AppContext.Shared.MainForm.operatorContextMenu.Show(txtMessages, txtMessages.PointToClient(System.Windows.Forms.Control.MousePosition));
					last_selection = System.DateTime.Now.Ticks;
				}
			}
			else if (type.Equals("dchub")) {
				DirectConnectApp.Shared.OpenUrl(url);
			}
			else {
				Uri link;
				if (!TryGetWebLink(url, out link))
					return;
				try {
					System.Diagnostics.Process.Start(link.AbsoluteUri);
				}
				catch{}
			}
		}

		private static bool TryGetWebLink(string url, out Uri link) {
			if (url == null || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out link)) {
				link = null;
				return false;
			}
			string scheme = link.Scheme;
			return scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps
				|| scheme == Uri.UriSchemeFtp || scheme == Uri.UriSchemeMailto;
		}

		private void UpdateAvailability() {
			bool wasEnabled = txtChat.Enabled;
			// Input stays enabled only while the session exists and still lists RemoteUser. The
			// "is available" or "is unavailable" line is written only when that state changes.
			txtChat.Enabled = Context != null && RemoteUser != null && Context.ContainsUser(RemoteUser);
			if(wasEnabled != txtChat.Enabled && RemoteUser != null) {
				AppendMessage("<Direct-Connect> " + RemoteUser + " is " + (txtChat.Enabled ? "" : "un") + "available.");
			}
			txtMessages.Enabled = true;
		}

        #region Component stuff
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
		protected override void Dispose( bool disposing ) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.txtChat = new ChatTextBox();
			this.txtMessages = new ChatRichTextBox();
			this.infoPanel = new InfoPanel();
			this.SuspendLayout();
			// 
			// txtChat
			// 
			this.txtChat.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtChat.BorderColor = System.Drawing.SystemColors.ControlDark;
			this.txtChat.Location = new System.Drawing.Point(8, 216);
			this.txtChat.Multiline = true;
			this.txtChat.Name = "txtChat";
			this.txtChat.Size = new System.Drawing.Size(480, 20);
			this.txtChat.TabIndex = 0;
			this.txtChat.Text = "";
			this.txtChat.OnSend += new System.EventHandler(this.txtChat_OnSend);
			// 
			// txtMessages
			// 
            this.txtMessages.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.txtMessages.BackColor = System.Drawing.SystemColors.Window;
			this.txtMessages.BorderColor = System.Drawing.SystemColors.ControlDark;
			this.txtMessages.Location = new System.Drawing.Point(8, 28);
			this.txtMessages.Multiline = true;
			this.txtMessages.Name = "txtMessages";
			this.txtMessages.ReadOnly = true;
			this.txtMessages.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedVertical;
			this.txtMessages.Size = new System.Drawing.Size(480, 180);
			this.txtMessages.TabIndex = 1;
			this.txtMessages.Text = "";
			// 
			// infoPanel
			// 
            this.infoPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.infoPanel.BackColor = System.Drawing.SystemColors.ControlDark;
			this.infoPanel.Name = "pnlInfo";
			this.infoPanel.Size = new System.Drawing.Size(496, 20);
			this.infoPanel.TabIndex = 2;
			// 
			// MessageView
			// 
			this.Controls.Add(this.infoPanel);
			this.Controls.Add(this.txtChat);
			this.Controls.Add(this.txtMessages);
			this.Name = "MessageView";
			this.Size = new System.Drawing.Size(496, 248);
			this.ResumeLayout(false);

		}
		#endregion

		#endregion

		#region Fields
		/// <summary>
		/// Value of CoreHelpers.GetTimeSeconds when the last away reply was sent; 0 means none
		/// since Reload.
		/// </summary>
		private long when_last_status_sent = 0;	
		/// <summary>
		/// Unlike HubView, this stamp is not reset after reading, so the clicked nick wins only
		/// while within 10000 ticks.
		/// </summary>
		private long last_selection = 0;
        private string copyString = null;
		private string remoteUser = null;
		private HubSession session = null;

#endregion

		#region Properties

		public override HubSession Context {
			get { 
				return session;
			}
			set {
				// The session may be set once; the info panel subtitle then shows its name.
				AssertHelper.Assert(session == null);
				session = value;
				// Update the hub display
				infoPanel.SubtitleText = session.Name;
			}
		}

		public override string CurrentNick {
			get {
				string result = remoteUser;
				long diff;
				diff = Math.Abs(System.DateTime.Now.Ticks - last_selection);
				if(copyString != null && diff < 10000) {
					result = copyString;
				}
				return result;
			}
		}

		public string RemoteUser {
			get {
				return remoteUser;
			}
			set {
				// Set-once, like Context; ResetView clears the field directly so a reset view can
				// take a new user.
				AssertHelper.Assert(remoteUser == null);
				remoteUser = value;
			}
		}

		public bool ShowTimeStamps {
			get{
				return DirectConnectApp.Shared.Preferences.GetBool("ShowTimeStamps", false);
			}
		}

		#endregion
	}
}
