using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using App.HubConnect;
using App.Hubs;
using App.Hubs.Lists;
using eb;
using jk;
using Xunit;
using AppContext = App.HubConnect.AppContext;
using static HubConnect.Tests.AppFixture;

namespace HubConnect.Tests
{
	/// <summary>
	/// The jobs of the start, the settings, the hub lists and the hub session, through the
	/// program's own windows and handlers against the hub stand-in.
	/// </summary>
	[Collection("App")]
	public class JobTests
	{
		private readonly AppFixture f;

		public JobTests(AppFixture fixture)
		{
			f = fixture;
		}

		private static string Chat(Control view)
		{
			return ((Control) Field(view, "txtMessages")).Text;
		}

		private static void Enter(Control view, string text)
		{
			Control input = (Control) Field(view, "txtChat");
			input.Text = text;
			Call(input, "ProcessCmdKey", new Message(), Keys.Enter);
		}

		// Job 1: the first start shows the main window with the welcome page, the toolbars and
		// search box and the transfers panel, starts its timers, and asks for the user's details,
		// which OK takes with a name typed.
		[Fact]
		public void StartShowsMainWindowAndAsksForDetails()
		{
			f.Run(() =>
			{
				Assert.True(f.TimersAtStart);
				Assert.True(f.AskedForDetails);
				Assert.True(f.DetailsTaken);
				Assert.True(f.Main.Visible);
				Assert.True(f.WelcomeTabAtStart);
				Assert.EndsWith("DCOline.htm", f.WelcomeAtStart);
				Assert.True(((Control) Field(f.Main, "mainMenuBar")).Visible);
				Assert.True(((Control) Field(f.Main, "searchBar")).Visible);
				Assert.True(f.Main.GetSearchBox().Visible);
				Assert.True(((Control) Field(f.Main, "transfersPanel")).Height > 0);
			});
		}

		// Job 2: preferences typed in the form (identity, sharing, GUI, hub password, hub-list
		// source, operator menu) are saved on OK, applied, and read back by a new form (as after a
		// restart); the connection dialog saves the port.
		[Fact]
		public void PreferencesAreSavedAppliedAndReadBack()
		{
			f.Run(() =>
			{
				f.Session();
				f.Main.ShowSettingsForm();
				PreferencesForm form = PreferencesForm.Shared;
				f.Pump(0.3);
				((Control) Field(form, "txtName")).Text = Nick;
				((Control) Field(form, "txtEmail")).Text = "me@example.org";
				((Control) Field(form, "cboConnection")).Text = "DSL";
				((CheckBox) Field(form, "chkTimeStamp")).Checked = true;
				// As the Add button does after its folder dialog.
				string share = Path.Combine(f.Temp, "prefs-share");
				Directory.CreateDirectory(share);
				ListView shares = (ListView) Field(form, "lvwSharedFolders");
				shares.Items.Clear();
				Type folderItem = typeof(PreferencesForm).GetNestedType("FolderItem", System.Reflection.BindingFlags.NonPublic);
				shares.Items.Add((ListViewItem) Activator.CreateInstance(folderItem, "Stuff", share, 0));
				typeof(PreferencesForm).GetField("sharesChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(form, true);
				// A hub password, a hub-list source and an operator command, as their editors add them.
				string hub2 = "127.0.0.1:" + f.Hub2.Port;
				((ListView) Field(form, "lvwPasswords")).Items.Add(new PreferencesForm.HubPasswordItem(hub2, "tester2", "other", false));
				((ListView) Field(form, "lvwHubListSources")).Items.Add(new PreferencesForm.HubListSourceItem(true, "Mine", "file:///none.xml"));
				((ListView) Field(form, "lvwOpMenus")).Items.Add(new OpMenuItem("Warn", "", "stop it", "", "Main Chat"));
				Call(form, "cmdOk_Click", form, EventArgs.Empty);
				f.Pump(0.3);
				Assert.False(form.Visible);

				PreferenceStore saved = new PreferenceStore(AppSettings.PreferencesDirectory(), f.Temp + "/none", false);
				Assert.Equal("me@example.org", saved.GetString("dcEmail", ""));
				Assert.True(saved.GetBool("ShowTimeStamps", false));
				Assert.Equal(share, (string) AppSettings.LoadTransferDirs(AppSettings.TransfersFile())["Stuff"]);
				Assert.Equal("me@example.org", f.Session().GetLocalUser().dsc());
				// The saved hub password's user is our nick on that hub (opened from a dchub:// address).
				f.App.OpenHub("dchub://" + hub2);
				HubSession other = f.WaitSession(hub2);
				f.PumpUntil(() => other.ContainsUser("tester2"), 20);
				Assert.Equal("tester2", other.GetLocalUser().getName());
				CloseSession(other);
				Assert.Contains("Mine", new ArrayList(HubListController.Shared.Names).ToArray());
				Assert.Equal("Warn", ((OpMenuItem) PreferencesForm.ReadOpMenusXml(AssertHelper.ConfigDirectory + @"DCSettings\OpCommands.xml")[0]).Name);

				PreferencesForm again = PreferencesForm.Shared;
				Assert.NotSame(form, again);
				again.Show();
				f.Pump(0.3);
				Assert.Equal("me@example.org", ((Control) Field(again, "txtEmail")).Text);
				// The Sharing tab's buttons lie inside the dialog at its own size.
				((wbb.Magic.Controls.TabPage) Field(again, "sharingTab")).Selected = true;
				foreach (string name in new string[] { "cmdAdd", "cmdRemove", "cmdBrowseForDownload", "cmdBrowseForComplete" })
				{
					Control button = (Control) Field(again, name);
					Assert.True(again.ClientRectangle.Contains(again.RectangleToClient(button.RectangleToScreen(button.ClientRectangle))), name);
				}
				again.Close();

				ConnectionPreferencesForm connection = ConnectionPreferencesForm.Shared;
				connection.Show();
				f.Pump(0.3);
				((Control) Field(connection, "downloadPortCombo")).Text = "4123";
				Call(connection, "OkButton_Click", connection, EventArgs.Empty);
				Assert.Equal(4123, f.App.Preferences.GetInt("DownloadPort", 0, 0x7d00, 0));
				f.App.Preferences.SetInt("DownloadPort", 0);
			});
		}

		// Job 3: the Connect view shows user lists in text and XML form and refreshes them, adds
		// to the favourites, filters, connects (the hub is then in the recent hubs) and removes a
		// favourite.
		[Fact]
		public void ConnectViewKeepsFavoritesFiltersAndConnects()
		{
			f.Run(() =>
			{
				f.Session();
				f.Main.ConnectToHub();
				ConnectView view = ConnectView.Current;
				// User lists from the preferences' sources, in text and in XML form.
				string text = Path.Combine(f.Temp, "list.txt");
				string xml = Path.Combine(f.Temp, "list.xml");
				File.WriteAllText(text, "Text hub|127.0.0.1:5|plain|4\n");
				File.WriteAllText(xml, "<Hublist><Hubs><Columns><Column Name=\"Name\"/></Columns><Hub Name=\"Xml hub\" Address=\"127.0.0.1:6\"/><Hub Name=\"Zed hub\" Address=\"127.0.0.1:7\"></Hub></Hubs></Hublist>");
				f.App.Preferences.SetString("UserHubListSources", "false|Plain|" + new Uri(text).AbsoluteUri + "\ntrue|Tagged|" + new Uri(xml).AbsoluteUri + "\n");
				f.App.ApplySettings(null);
				HubListController.Shared.SelectList("Plain", view.hubListView, view.statusLabel);
				f.PumpUntil(() => view.hubListView.Items.Count == 1, 10);
				Assert.Equal("127.0.0.1:5", ((HubItem) view.hubListView.Items[0]).Address);
				// Refresh reads a changed list again.
				File.AppendAllText(text, "Second text hub|127.0.0.1:8|plain|2\n");
				Call(view, "cmdRefresh_Click", view, EventArgs.Empty);
				f.PumpUntil(() => view.hubListView.Items.Count == 2, 10);
				HubListController.Shared.SelectList("Tagged", view.hubListView, view.statusLabel);
				f.PumpUntil(() => view.hubListView.Items.Count == 2, 10);
				Assert.Equal("127.0.0.1:6", ((HubItem) view.hubListView.Items[0]).Address);

				// Add To Favorites from a list, and from a hub (as its tab menu does).
				view.hubListView.Items[0].Selected = true;
				Call(view, "cmdAdd_Click", view, EventArgs.Empty);
				string address = "127.0.0.1:" + f.Hub2.Port;
				HubListController.Shared.AddHub("Second hub", address, "ours", 1);
				HubListController.Shared.SelectList("Favorites", view.hubListView, view.statusLabel);
				Assert.Equal(2, view.hubListView.Items.Count);

				view.FilterBox.Text = "ours";
				Call(view, "cmdFilter_Click", view, EventArgs.Empty);
				Assert.Equal(1, view.hubListView.Items.Count);
				Assert.Equal(address, ((HubItem) view.hubListView.Items[0]).Address);
				view.hubListView.Items[0].Selected = true;
				((Control) Field(view, "txtAddress")).Text = address;
				Call(view, "cmdConnect_Click", view, EventArgs.Empty);
				CloseSession(f.WaitSession(address));
				// The Client menu lists the recent hubs.
				Call(f.Main, "UpdateClientMenu");
				Menu recent = (Menu) Field(f.Main, "recentHubsMenuItem");
				Assert.Equal("Second hub", recent.MenuItems[0].Text);

				view.FilterBox.Text = "";
				Call(view, "cmdFilter_Click", view, EventArgs.Empty);
				HubListController.Shared.SelectList("Favorites", view.hubListView, view.statusLabel);
				foreach (HubItem item in view.hubListView.Items)
					item.Selected = item.Address == "127.0.0.1:6";
				Call(view, "cmdRemove_Click", view, EventArgs.Empty);
				HubListController.Shared.SelectList("Favorites", view.hubListView, view.statusLabel);
				Assert.Equal(1, view.hubListView.Items.Count);
				Assert.Equal(address, ((HubItem) view.hubListView.Items[0]).Address);
			});
		}

		// Job 4: a dchub:// link opens the hub; we log in with the password, see the hub name,
		// the users and their share and email; /part disconnects (a search tab, its history
		// cleared, keeps the typed text aside), Reconnect logs in again, showing the users already
		// there with their icons, and a redirect takes the session to the other hub.
		[Fact]
		public void HubSessionLogsInListsUsersDisconnectsAndReconnects()
		{
			f.Run(() =>
			{
				HubSession session = f.Session();
				AppFixture.Peer bob = f.MakePeer("bob", new Hashtable());
				Assert.True(session.IsPasswordAccepted);
				f.PumpUntil(() => session.Name == "Test Hub", 10);
				HubView view = View(session);
				f.PumpUntil(() => view.infoPanel.DescriptionText.StartsWith("2 Users"), 10);
				bob.Hub.rn().SetEmail("bob@example.org");
				bob.Hub.rn().SetConnectionType("DSL");
				bob.Hub.avc(bob.Hub.rn());
				f.PumpUntil(() => session.HasUserEmail("bob"), 10);

				SearchView search = OpenSearch(f);
				f.Main.ShowSettingsForm();
				PreferencesForm prefs = PreferencesForm.Shared;
				Call(prefs, "cmdClearSearch_Click", prefs, EventArgs.Empty);
				Call(prefs, "cmdCancel_Click", prefs, EventArgs.Empty);
				search.SearchBox.Text = "typed words";
				Enter(view, "/part");
				f.PumpUntil(() => !session.Connected, 10);
				Assert.Equal("Disconnected", view.infoPanel.SubtitleText);
				Assert.NotEqual("typed words", search.SearchBox.Text);

				AppContext.Shared.FocusWindow(view);
				f.Click("OnReconnectClicked");
				f.PumpUntil(() => session.Connected && session.ContainsUser("bob"), 20);
				Assert.NotEqual(-1, ((ListViewItem) ((Hashtable) Field(session, "users"))["bob"]).ImageIndex);
				Assert.Equal("typed words", search.SearchBox.Text);
				AppContext.Shared.FocusWindow(search);
				f.Click("OnCloseTabClicked");

				// An operator moves us to another hub: the session follows.
				AppFixture.Peer olga = f.MakePeer("olga", new Hashtable());
				olga.Hub.uvc(Nick, "127.0.0.1:" + f.Hub2.Port, "moving");
				f.PumpUntil(() => HubSession.FindSessionByAddress("127.0.0.1:" + f.Hub2.Port) == session, 20);
				CloseSession(session);
				f.DropPeers();
			});
		}

		// Job 5: main chat both ways, a hub link in the chat opens the hub, and slash commands run
		// locally (/away sets away mode, unknown ones show the help).
		[Fact]
		public void MainChatSendsReceivesAndRunsCommands()
		{
			f.Run(() =>
			{
				HubSession session = f.Session();
				AppFixture.Peer bob = f.MakePeer("bob", new Hashtable());
				HubView view = View(session);

				Enter(view, "hello all");
				f.PumpUntil(() => bob.Events.Chat.Contains("<" + Nick + "> hello all"), 10);
				Assert.Equal("", ((Control) Field(view, "txtChat")).Text);
				string link = "dchub://127.0.0.1:" + f.Hub2.Port;
				bob.Hub.jqc("see " + link + " now");
				f.PumpUntil(() => Chat(view).Contains("<bob> see " + link), 10);
				// A click on the link in the chat text opens that hub.
				RichTextBox messages = (RichTextBox) Field(view, "txtMessages");
				System.Drawing.Point at = messages.GetPositionFromCharIndex(messages.Text.IndexOf(link) + 3);
				messages.Select(0, 0);
				Call(messages, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, at.X + 1, at.Y + 2, 0));
				CloseSession(f.WaitSession("127.0.0.1:" + f.Hub2.Port));

				Enter(view, "/away gone fishing");
				Assert.True(f.App.ManualAway);
				Assert.Equal("gone fishing", f.App.StatusText);
				Enter(view, "/here");
				Assert.False(f.App.ManualAway);
				Enter(view, "/nosuch");
				Assert.Contains("/Join (Address:Port)", Chat(view));
				f.DropPeers();
			});
		}

		// Job 6: a private message opens a tab for its sender, marked as new, and is logged; the
		// reply reaches the sender; in away mode the away text is sent back.
		[Fact]
		public void PrivateMessagesOpenTabReplyLogAndAnswerAway()
		{
			f.Run(() =>
			{
				f.Session();
				AppFixture.Peer carol = f.MakePeer("carol", new Hashtable());
				f.App.StatusText = "at lunch";
				f.App.ManualAway = true;
				carol.Hub.xn(Nick, "are you there?");
				f.PumpUntil(() => carol.Events.Private.Count > 0, 10);
				f.App.ManualAway = false;
				Assert.Contains("AWAY: at lunch", (string) carol.Events.Private[0]);

				MessageView view = null;
				f.PumpUntil(() => (view = FindView<MessageView>(v => v.RemoteUser == "carol")) != null, 5);
				Assert.Contains("are you there?", Chat(view));
				// The tab shows the new-message icon.
				Assert.Equal(56, ((wbb.Magic.Controls.TabPage) view.Parent).ImageIndex);
				Enter(view, "yes, back now");
				f.PumpUntil(() => carol.Events.Private.Count > 1, 10);
				Assert.Contains("yes, back now", (string) carol.Events.Private[1]);
				Assert.Contains("yes, back now", File.ReadAllText(AppSettings.GetLogFolder() + "carol.txt"));
				f.DropPeers();
			});
		}

		/// <summary>The search tab that the Search button opens, once searching is allowed.</summary>
		public static SearchView OpenSearch(AppFixture f)
		{
			ArrayList before = new ArrayList();
			FindView<SearchView>(v => { before.Add(v); return false; });
			f.PumpUntil(() => f.Main.GetSearchBox().Enabled, 15);
			f.Click("OnSearchClicked");
			return FindView<SearchView>(v => !before.Contains(v));
		}

		/// <summary>The first open view of type T that matches.</summary>
		public static T FindView<T>(Func<T, bool> match) where T : class
		{
			foreach (object entry in (ArrayList) Field(AppContext.Shared, "entries"))
			{
				T view = Field(entry, "View") as T;
				if (view != null && match(view))
					return view;
			}
			return null;
		}
	}
}
