using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using App.HubConnect;
using App.Hubs;
using eb;
using jk;
using Xunit;
using AppContext = App.HubConnect.AppContext;
using static HubConnect.Tests.AppFixture;

namespace HubConnect.Tests
{
	/// <summary>
	/// The jobs of the main window's menus and side windows, the queue import, the single
	/// instance and the crash report.
	/// </summary>
	[Collection("App")]
	public class WindowJobTests
	{
		private readonly AppFixture f;

		public WindowJobTests(AppFixture fixture)
		{
			f = fixture;
		}

		// Job 10: a queue file (old .config form and .xml form) is imported into the download
		// queue, one entry a source, shown under its user in the transfers panel.
		[Fact]
		public void QueueImportFromConfigAndXml()
		{
			f.Run(() =>
			{
				string config = Path.Combine(f.Temp, "queue.config");
				File.WriteAllText(config, "erin|x\r\n\tA\t120\t" + f.Downloads + "a.bin\tdir\\a.bin\r\n\tB\t7\t" + f.Downloads + "b.bin\tdir\\b.bin\r\n");
				// No copy of the file is left at a drive's root (here, below the working folder).
				string root = @"c:\dc1queue.config".Replace('\\', Path.DirectorySeparatorChar);
				if (File.Exists(root))
					File.Delete(root);
				Assert.Equal(2, f.App.QueueDownloadList(config));
				Assert.False(File.Exists(root));
				string xml = Path.Combine(f.Temp, "queue.xml");
				File.WriteAllText(xml, "<Downloads><Download Target=\"" + f.Downloads + "c.bin\" Size=\"9\"><Source Nick=\"frank\" Path=\"x\\c.bin\"/></Download></Downloads>");
				Assert.Equal(1, f.App.QueueDownloadList(xml));
				Assert.Equal(-1, f.App.QueueDownloadList(Path.Combine(f.Temp, "queue.txt")));

				ArrayList users = new ArrayList();
				foreach (ListViewItem item in f.Main.queueUsersList.Items)
					users.Add(item.Text);
				Assert.True(users.Contains("erin"));
				Assert.True(users.Contains("frank"));
				f.FocusList(f.Main.queueUsersList);
				foreach (ListViewItem item in f.Main.queueUsersList.Items)
					item.Selected = item.Text == "erin";
				TransferPanel.Shared.RefreshQueueList();
				Assert.Equal(2, f.Main.queueList.Items.Count);
				Assert.Equal("dir\\a.bin", ((TransferPanel.QueueItem) f.Main.queueList.Items[0]).RemotePath);

				// Delete on the users removes their queues.
				foreach (ListViewItem item in f.Main.queueUsersList.Items)
					item.Selected = true;
				Call(f.Main, "OnQueueUsersKeyUp", f.Main.queueUsersList, new KeyEventArgs(Keys.Delete));
				Assert.Equal(0, f.Main.queueUsersList.Items.Count);
			});
		}

		// Job 13: a view's tab floats into its own window, docks back with Ctrl+D and shows in the
		// Window menu; tabs move left and right and sort; a middle click and the Close item close
		// tabs.
		[Fact]
		public void TabsFloatDockMoveSortAndClose()
		{
			f.Run(() =>
			{
				f.Main.ConnectToHub();
				ConnectView view = ConnectView.Current;
				wbb.Magic.Controls.TabControl tabs = f.Main.viewsTabs;
				AppContext.Shared.FocusWindow(view);
				wbb.Magic.Controls.TabPage page = tabs.SelectedTab;
				Assert.Same(page, view.Parent);

				f.Click("OnFloatTabClicked");
				Form holder = view.FindForm();
				Assert.NotSame(f.Main, holder);
				Assert.False(tabs.TabPages.Contains(page));
				Call(holder, "OnKeyUp", new KeyEventArgs(Keys.Control | Keys.D));
				Assert.True(tabs.TabPages.Contains(page));
				Assert.Same(f.Main, view.FindForm());

				Call(f.Main, "BuildWindowMenu");
				bool listed = false;
				foreach (MenuItem item in ((bd.bg.ToolBarButtonItem) Field(f.Main, "windowMenuButton")).MenuItems)
					listed |= item.Text == page.Title;
				Assert.True(listed);

				// The hub tab pulled left to the front, pushed right, and put back after the
				// Connect view by Sort (hub tabs rank after it).
				wbb.Magic.Controls.TabPage hub = (wbb.Magic.Controls.TabPage) View(f.Session()).Parent;
				tabs.SelectedTab = hub;
				for (int i = tabs.TabPages.Count; i > 0 && tabs.TabPages.IndexOf(hub) > 0; i--)
					f.Click("OnPullTabLeftClicked");
				Assert.Equal(0, tabs.TabPages.IndexOf(hub));
				f.Click("OnPushTabRightClicked");
				Assert.Equal(1, tabs.TabPages.IndexOf(hub));
				tabs.SelectedTab = hub;
				for (int i = tabs.TabPages.Count; i > 0 && tabs.TabPages.IndexOf(hub) > 0; i--)
					f.Click("OnPullTabLeftClicked");
				f.Click("OnSortTabsClicked");
				Assert.True(tabs.TabPages.IndexOf(page) < tabs.TabPages.IndexOf(hub));

				// A middle click on the hub's tab closes it and ends the session.
				f.Pump(0.2);
				Rectangle bounds = ((Rectangle[]) Field(tabs, "tabBounds"))[tabs.TabPages.IndexOf(hub)];
				Call(f.Main, "OnViewsMouseUp", tabs, new MouseEventArgs(MouseButtons.Middle, 1, bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0));
				Assert.False(tabs.TabPages.Contains(hub));
				Assert.Null(HubSession.FindSessionByAddress("127.0.0.1:" + f.Hub.Port));

				tabs.SelectedTab = page;
				f.Click("OnCloseTabClicked");
				Assert.False(tabs.TabPages.Contains(page));
				Assert.Null(ConnectView.Current);
			});
		}

		// Job 14: the notepad keeps its text, the stats window opens and Help shows the help page
		// (the tray alert is the next test).
		[Fact]
		public void NotepadStatsAndHelp()
		{
			f.Run(() =>
			{
				f.Click("OnNotepadClicked");
				Form notes = (Form) Field(typeof(NotesForm), "instance");
				((Control) Field(notes, "notesTextBox")).Text = "buy milk";
				notes.Close();
				Assert.Equal("buy milk", File.ReadAllText(AssertHelper.DataPath + "Notes.txt"));
				f.Click("OnNotepadClicked");
				notes = (Form) Field(typeof(NotesForm), "instance");
				Assert.Equal("buy milk", ((Control) Field(notes, "notesTextBox")).Text);
				notes.Close();

				int before = Application.OpenForms.Count;
				f.Click("OnShowStatsClicked");
				Form stats = null;
				foreach (Form form in Application.OpenForms)
					if (form is App.Statistics.Forms.StatsWindow)
						stats = form;
				Assert.NotNull(stats);
				stats.Close();

				f.Click("OnHelpClicked");
				Assert.Equal(UiStrings.HelpUrl, ((AxSHDocVw.AxWebBrowser) Field(f.Main, "welcomeBrowser")).LocationURL);
			});
		}

		// Job 14, tray: a finished download over 1 MB while the window is not active alerts in
		// the tray and pops up a notice; activating the window resets the tray.
		[Fact]
		public void FinishedLargeDownloadAlertsInTray()
		{
			f.Run(() =>
			{
				f.Session();
				f.App.Preferences.SetBool("GUIDownloadPopUps", true);
				byte[] big = new byte[1200000];
				new Random(8).NextBytes(big);
				Hashtable files = new Hashtable();
				files["big.bin"] = big;
				f.MakePeer("nina", files);
				f.App.DownloadQueue.QueueDownload("Share\\big.bin", "nina", big.Length, f.Downloads + "big.bin", null, null);
				NotifyIcon tray = (NotifyIcon) Field(f.Main, "trayIcon");
				f.PumpUntil(() => tray.Text != "Direct Connect", 30);
				Assert.Equal(UiStrings.FinishedDownloadingPrefix + "big.bin", tray.Text);
				bool popup = false;
				foreach (Form form in Application.OpenForms)
					popup |= form is NotificationForm;
				Assert.True(popup);
				f.Main.ResetTrayIcon();
				Assert.Equal("Direct Connect", tray.Text);
				f.DropPeers();
			});
		}

		// Job 16: a second launch finds the first through its port file and hands over its
		// dchub:// link over UDP on 127.0.0.1; the first opens the hub.
		[Fact]
		public void SecondLaunchHandsItsLinkToTheFirst()
		{
			f.Run(() =>
			{
				f.Session();
				Type single = typeof(DirectConnectApp).GetNestedType("SingleInstance", BindingFlags.NonPublic);
				FieldInfo created = single.GetField("s_created", BindingFlags.NonPublic | BindingFlags.Static);
				created.SetValue(null, false);
				object second = Call(single, "Create");
				Assert.False((bool) Call(second, "IsFirstInstance"));
				string address = "127.0.0.1:" + f.Hub2.Port;
				Call(second, "SendUrl", "dchub://" + address);
				HubSession session = f.WaitSession(address);
				CloseSession(session);
				((IDisposable) second).Dispose();
			});
		}

		// Job 17: a crash writes CrashReport.txt and says so; the next start offers to send it.
		// MessageBox blocks, so the fixture's watchdog answers it from a timer (as a user would)
		// and the test reads what it said. The reporter itself is started from Application's
		// StartupPath, which in the test host is the SDK's folder, so its start is not seen here.
		[Fact]
		public void CrashWritesReportSaysSoAndNextStartOffersIt()
		{
			f.Run(() =>
			{
				ArrayList said = new ArrayList();
				f.DialogHandler = form =>
				{
					said.Add(form.Text + ": " + TextOf(form));
					form.DialogResult = DialogResult.No;
					return true;
				};
				DirectConnectApp.ReportCrash("System.Exception", "1.0", "it broke", "at Somewhere()");
				Assert.Contains("it broke", File.ReadAllText(DirectConnectApp.CrashReportPath));
				Assert.Contains("Direct Connect Has Encountered An Error", (string) said[0]);
				Assert.Contains("it broke", (string) said[0]);
				Assert.Contains("shut down", (string) said[0]);

				DirectConnectApp.LaunchReporter(false);
				Assert.Contains("Report Previous Error?", (string) said[1]);
				File.Delete(DirectConnectApp.CrashReportPath);
				DirectConnectApp.LaunchReporter(false);
				Assert.Equal(2, said.Count);
			});
		}
	
		/// <summary>Answers the prompts of PasswordDialog in turn with the given texts.</summary>
		private void Answer(params string[] answers)
		{
			Queue left = new Queue(answers);
			f.DialogHandler = form =>
			{
				if (!(form is PasswordDialog) || left.Count == 0)
					return false;
				((Control) Field(form, "historyComboBox")).Text = (string) left.Dequeue();
				form.DialogResult = DialogResult.OK;
				return true;
			};
		}

		// Job 12: as operator we get the operator menu; Redirect and Kick ask for a reason (and
		// an address) and act on the user selected in the hub; a command of OpCommands.xml joins
		// the menu and sends its text about the selected user.
		[Fact]
		public void OperatorRedirectsKicksAndRunsMenuCommands()
		{
			f.Run(() =>
			{
				HubSession session = f.Session();
				AppFixture.Peer jack = f.MakePeer("jack", new Hashtable());
				AppFixture.Peer kim = f.MakePeer("kim", new Hashtable());
				Assert.True(session.Operator);
				Assert.True(((bd.bg.ToolBarButtonItem) Field(f.Main, "operatorMenuButton")).Visible);
				HubView view = View(session);
				AppContext.Shared.FocusWindow(view);

				File.WriteAllText(AssertHelper.ConfigDirectory + "DCSettings" + Path.DirectorySeparatorChar + "OpCommands.xml",
					"<OperatorCommands><OperatorCommand Name=\"Warn\" TargetUser=\"\" Command=\"stop it &lt;selected&gt;\" IconPath=\"\" MessageType=\"Main Chat\"/></OperatorCommands>");
				session.SelectUser("kim");
				f.Main.OnOperatorMenuPopup(f.Main.operatorContextMenu, EventArgs.Empty);
				MenuItem warn = null;
				foreach (MenuItem item in f.Main.operatorContextMenu.MenuItems)
					if (item.Text == "Warn")
						warn = item;
				warn.PerformClick();
				f.PumpUntil(() => kim.Events.Chat.Contains("<" + Nick + "> stop it kim"), 10);

				session.SelectUser("jack");
				Answer("flooding", "127.0.0.1:" + f.Hub2.Port);
				f.Click("OnRedirectClicked");
				f.PumpUntil(() => jack.Events.RedirectedTo != null, 10);
				Assert.Equal("127.0.0.1:" + f.Hub2.Port, jack.Events.RedirectedTo);

				session.SelectUser("kim");
				Answer("spam");
				f.Click("OnKickClicked");
				f.PumpUntil(() => kim.Events.Disconnected && !session.ContainsUser("kim"), 10);
				Assert.Contains("kim is being kicked because: spam", ((Control) Field(view, "txtMessages")).Text);
				f.DropPeers();
			});
		}

		// Job 15: the away button and idleness mark us away for the others; closing the window
		// with a peer connection open asks first and No keeps it open; column widths and window
		// bounds saved are restored; a start auto-connects or restores the saved connections.
		[Fact]
		public void AwayExitQuestionLayoutAndRestoredConnections()
		{
			f.Run(() =>
			{
				HubSession session = f.Session();
				AppFixture.Peer mia = f.MakePeer("mia", new Hashtable());
				f.Click("OnAwayClicked");
				f.PumpUntil(() => ((UserInfo) mia.Events.Users[Nick]).IsAway(), 10);
				f.Click("OnAwayClicked");
				f.PumpUntil(() => !((UserInfo) mia.Events.Users[Nick]).IsAway(), 10);
				// Idle: a mouse that stays still for over 200 ticks of the 3 s timer makes us away,
				// and a move brings us back.
				for (int i = 0; i < 205; i++)
					Call(f.App, "GuiTimerHandler", null, EventArgs.Empty);
				f.PumpUntil(() => ((UserInfo) mia.Events.Users[Nick]).IsAway(), 10);
				typeof(DirectConnectApp).GetField("m_last_mouse", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(f.App, new Point(-7, -7));
				Call(f.App, "GuiTimerHandler", null, EventArgs.Empty);
				f.PumpUntil(() => !((UserInfo) mia.Events.Users[Nick]).IsAway(), 10);

				// A peer connection to mia is open (counted as OnFormClosing counts transfers), so
				// the window asks before closing; a close without the question would end the
				// program under the other tests.
				mia.Engine.QueueDownload("Mine\\none.bin", Nick, 10, mia.Downloads + "none.bin", null, null);
				f.PumpUntil(() => TransferPanel.Shared.Engine.gzc().Count > 0, 15);
				ArrayList asked = new ArrayList();
				f.DialogHandler = form =>
				{
					if (form.Text != UiStrings.ExitDirectConnectTitle)
						return false;
					asked.Add(TextOf(form));
					form.DialogResult = DialogResult.No;
					return true;
				};
				f.Click("OnExitClicked");
				Assert.Contains(UiStrings.YouHavePrefix, (string) Assert.Single(asked));
				Assert.Contains("active transfer", (string) asked[0]);
				Assert.True(f.Main.Visible);
				f.DropPeers();

				ColumnHeader column = f.Main.historyList.Columns[0];
				column.Width = 77;
				f.App.SaveColumns(f.Main.historyList, "MainWindow");
				column.Width = 150;
				f.App.RestoreColumns(f.Main.historyList, "MainWindow");
				Assert.Equal(77, f.Main.historyList.Columns[0].Width);
				f.Main.Width = 700;
				f.App.SaveWindowBounds(f.Main);
				f.Main.Width = 650;
				f.App.RestoreWindowBounds(f.Main);
				Assert.Equal(700, f.Main.Width);

				// A start with auto-connect on opens its hub, and one with restoring on opens the
				// hubs saved at the last exit (the timers do it once, on their first tick after the
				// start, which the flag stands for).
				string address = "127.0.0.1:" + f.Hub2.Port;
				FieldInfo started = typeof(DirectConnectApp).GetField("m_already_auto_connected", BindingFlags.NonPublic | BindingFlags.Instance);
				f.App.Preferences.SetBool("GUIAutoConnects", true);
				f.App.Preferences.SetString("GUIAutoConnectHub", address);
				started.SetValue(f.App, false);
				CloseSession(f.WaitSession(address));
				f.App.Preferences.SetBool("GUIAutoConnects", false);
				f.App.Preferences.SetBool("GUIRestoresConnections", true);
				f.App.Preferences.SetString("ActiveConnections", "dchub://" + address + "/");
				started.SetValue(f.App, false);
				CloseSession(f.WaitSession(address));
			});
		}
	}
}
