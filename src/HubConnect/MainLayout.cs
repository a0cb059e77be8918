/*
 * Main window of a hub-based file-sharing client. It builds the toolbars, menus, document tabs and
 * the bottom transfers area (downloads, uploads, a waiting queue with its user list, and finished
 * history), then sends menu and key actions to TransferPanel.Shared, HubSession, AppContext.Shared
 * and DirectConnectApp.Shared. The constructor must run InitializeComponent first, then add the
 * search box, clone the toolbar menus into context menus, wire handlers by item position and
 * create the tray icon. Menu enabling happens lazily in drop-down and popup handlers, which look
 * items up by index, so the order in which items are added is a contract. Load restores sizes from
 * preferences and sets layoutLoaded, after which SaveLayout persists them; closing confirms while
 * transfers run and saves columns, bounds and state.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using bd.ke;
using bd.bg;
using bd.Collections;
using eb;
using jk;
using App.Hubs;
using App.Statistics.Forms;

namespace App.HubConnect
{
	/// <summary>
	/// Several lists, image lists, waitingTab, viewsTabs and operatorContextMenu are public fields,
	/// so code outside this class can reach them directly.
	/// </summary>
	public class MainLayout : System.Windows.Forms.Form
	{
        /// <summary>
        /// Created hidden in the constructor and shown or hidden by ApplyTrayMinimizeSetting.
        /// NotifyLargeFile swaps in an alert icon and text, ResetTrayIcon restores them, and
        /// OnFormClosing disposes it.
        /// </summary>
        private NotifyIcon trayIcon;
        /// <summary>
        /// Copy of the Transfers toolbar menu, shared by all five transfer lists. Its item indexes
        /// mirror transfersMenuButton.MenuItems, which lets UpdateTransferItems enable both menus
        /// with the same index table.
        /// </summary>
        private ContextMenuControl transferContextMenu;
        /// <summary>
        /// Built from a copy of the Operator toolbar menu; six extra items are inserted at
        /// positions 0 to 5, which pushes the copied kick and redirect items to positions 6 and 7.
        /// </summary>
        public ContextMenuControl operatorContextMenu;
        /// <summary>
        /// Owns the two image lists, the ad timer and the lazily created user tooltip, so Dispose
        /// releases them together.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Columns restored on Load and saved on close under the "MainWindow" key, like the other
        /// four transfer lists.
        /// </summary>
        public IColumnLayout downloadsList;
        public ImageList smallImages;
        /// <summary>
        /// Bottom tab control; a resize saves the layout through OnTransfersTabsResize.
        /// </summary>
        private wbb.Magic.Controls.TabControl transfersTabs;
        private ColumnHeader downloadUserColumn;
        private ToolBarButtonItem clientMenuButton;
        private ToolBarButtonItem connectButton;
        private ToolBarButtonItem buttonsSeparator1;
        private ToolBarButtonItem transfersButton;
        private ToolBarButtonItem buttonsSeparator2;
        private ToolBarButtonItem preferencesButton;
        private ToolBarButtonItem helpButton;
        private ToolBarButtonItem operatorMenuButton;
        private ToolBarButtonItem windowMenuButton;
        private GroupToolBarControl mainMenuBar;
        private GroupToolBarControl buttonsBar;
        private GroupToolBarControl searchBar;
        private wbb.Magic.Controls.TabPage downloadingTab;
        private wbb.Magic.Controls.TabPage uploadingTab;
        public wbb.Magic.Controls.TabPage waitingTab;
        private wbb.Magic.Controls.TabPage finishedTab;
        private Panel transfersPanel;

        /// <summary>
        /// Document tab strip. The welcome tab can be removed from it and reinserted at position 0
        /// by ShowWelcomeTab.
        /// </summary>
        public wbb.Magic.Controls.TabControl viewsTabs;
        /// <summary>
        /// Shows a local startup page on Load and the help page from showHelp.
        /// </summary>
        private AxSHDocVw.AxWebBrowser welcomeBrowser;
        private ColumnHeader downloadProgressColumn;
        private ColumnHeader historyUserColumn;
        public IColumnLayout uploadsList;
        private ColumnHeader uploadProgressColumn;
        private ColumnHeader uploadUserColumn;
        private wbb.Magic.Controls.TabPage welcomeTab;
        public IColumnLayout historyList;
        private ColumnHeader historyNameColumn;
        private ColumnHeader historySizeColumn;
        private ColumnHeader historyLocalPathColumn;
        private ColumnHeader downloadNameColumn;
        private ColumnHeader downloadLocalPathColumn;
        private ColumnHeader uploadRemotePathColumn;
        private ColumnHeader downloadRemotePathColumn;
        private ColumnHeader uploadLocalPathColumn;
        private ColumnHeader uploadNameColumn;
        private ColumnHeader downloadSizeColumn;
        private ColumnHeader uploadSizeColumn;
        private Panel topPanel;
        private Panel toolbarsPanel;
        private RebarControl toolbarsRebar;
        private Panel adsPanel;
        private BorderedPanel webBrowserPanel;
        /// <summary>
        /// Hosted inside webBrowserPanel and navigated by AdRotator on ad timer ticks.
        /// </summary>
        private AxSHDocVw.AxWebBrowser bannerBrowser;
        private Splitter transfersSplitter;
        private ToolBarButtonItem searchButton;
        /// <summary>
        /// Ticks every 10000 ms from construction, but OnAdTimerTick does nothing until OnFormLoad
        /// has created adRotator.
        /// </summary>
        private System.Windows.Forms.Timer adTimer;
        private ColumnHeader downloadRateColumn;
        private ColumnHeader uploadRateColumn;
        private ClickableMenuItem connectMenuItem;
        private ClickableMenuItem browseMenuItem;
        private ClickableMenuItem searchMenuItem;
        private ClickableMenuItem preferencesMenuItem;
        private ClickableMenuItem messageMenuItem;
        private ClickableMenuItem clientSeparator2;
        private ClickableMenuItem recentHubsMenuItem;
        private ClickableMenuItem clientSeparator3;
        private ClickableMenuItem exitMenuItem;
        private ClickableMenuItem recentDownloadsMenuItem;
        /// <summary>
        /// Its MenuItems order (resume 0, pause 1, skip 2, stop 3, separator 4, order 5, remove 6,
        /// remove all 7, separator 8, delete 9 through message users 18, separator at 16) is the
        /// layout that UpdateTransferItems and the constructor's index-based wiring expect.
        /// </summary>
        private ToolBarButtonItem transfersMenuButton;
        private ClickableMenuItem kickMenuItem;
        private ClickableMenuItem redirectMenuItem;
        private ClickableMenuItem stopMenuItem;
        private ClickableMenuItem skipMenuItem;
        private ClickableMenuItem openFilesMenuItem;
        private ClickableMenuItem openFoldersMenuItem;
        private ClickableMenuItem browseUsersMenuItem;
        private ClickableMenuItem messageUsersMenuItem;
        private ClickableMenuItem transfersSeparator1;
        private ClickableMenuItem transfersSeparator3;
        private ClickableMenuItem removeMenuItem;
        private ClickableMenuItem resumeMenuItem;
        private ClickableMenuItem pauseMenuItem;
        private ClickableMenuItem transfersSeparator2;
        private ClickableMenuItem deleteFilesMenuItem;
        private ClickableMenuItem moveFilesMenuItem;
        private ClickableMenuItem removeAllMenuItem;
        private ClickableMenuItem notepadMenuItem;
        private ClickableMenuItem messageLogsMenuItem;
        private ClickableMenuItem clientSeparator4;
        private ClickableMenuItem refreshShareMenuItem;
        private ColumnHeader historyDirectionColumn;
        private ClickableMenuItem orderMenuItem;
        private ColumnHeader historyDateColumn;
        private ClickableMenuItem clientSeparator1;
        private ClickableMenuItem awayMenuItem;

        /// <summary>
        /// Header strip on the welcome tab; its description text is filled by OnWelcomeInfoUpdate
        /// from HubSession.Status.
        /// </summary>
        private InfoPanel welcomeInfoPanel;

        private ClickableMenuItem importQueueMenuItem;
        public ImageList largeImages;
        private ClickableMenuItem findSimilarMenuItem;
        private ClickableMenuItem findExactMenuItem;
        private ClickableMenuItem autoCompleteMenuItem;
        public IColumnLayout queueList;
        private ColumnHeader queueNameColumn;
        private ColumnHeader queueSizeColumn;
        private ColumnHeader queueProgressColumn;
        private ColumnHeader queueRemotePathColumn;
        private ColumnHeader queueLocalPathColumn;
        private Splitter queueSplitter;
        public IColumnLayout queueUsersList;
        private ColumnHeader queueUserColumn;
        private ColumnHeader queueStatusColumn;
        private Panel waitingPanel;
        private ClickableMenuItem statsMenuItem;

        /// <summary>
        /// Timer to facilitate ad rotation.
        /// </summary>
        private MainLayout.AdRotator adRotator = null;

        /// <summary>
        /// Stores the height of the transfer list while the transfer list is hidden.
        /// -1 if the transfer list is not hidden.
        /// </summary>
        private int hiddenTransfersHeight = -1;

        /// <summary>
        /// Direct Connect search textbox.
        /// </summary>
        private HistoryComboBox searchBox = null;

        /// <summary>
        /// Stays false until OnFormLoad finishes. SaveLayout ignores every call before then, so
        /// resize and toggle events raised while stored sizes are being applied cannot overwrite
        /// the saved preferences with intermediate values.
        /// </summary>
        private bool layoutLoaded = false;

        /// <summary>
        /// True while the tray shows the finished-download alert. It keeps NotifyLargeFile from
        /// building a new icon on every call and makes ResetTrayIcon a no-op when no alert is
        /// showing.
        /// </summary>
        private bool trayIconAlerted = false;

        /// <summary>
        /// Ensures DirectConnectApp.Shared.InitTimers runs once, although OnFormActivated is
        /// attached to both Activated and Shown and fires many times.
        /// </summary>
        private bool timersStarted = false;
        /// <summary>
        /// Created on the first mouse move over a queue list and owned by components.
        /// </summary>
        private System.Windows.Forms.ToolTip userToolTip = null;

        /// <summary>
		/// Represents a Direct Connect main window.
		/// </summary>
		public MainLayout()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Replaces the image index this item was given in InitializeComponent (5) with 46, the
			// same index browseMenuItem uses.
			this.browseUsersMenuItem.ImageIndex = 46;

			// Setup shortcuts
			KeyPreview = true;
			// With KeyPreview set, the form sees KeyUp before the focused child control does, so
			// Ctrl+F4 and Ctrl+Tab in OnFormKeyUp work wherever focus is.
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnFormKeyUp);

			// The designer leaves searchBar empty; the combo box and the search button are created
			// here and appended to it in that order.
			searchBox = new HistoryComboBox(true);
			searchBox.Size = new System.Drawing.Size(200, searchBox.Height);
			ToolBarButtonItem searchBoxItem = new ToolBarButtonItem(ToolBarButtonStyle.ComboBox, searchBox);
			searchBar.Items.Add(searchBoxItem);

            // The button gets OnSearchButtonAction through its constructor and OnSearchButtonClick
            // a few lines below; the latter is the handler that starts a search.
            searchButton = new ToolBarButtonItem(UiStrings.SearchLabel, new EventHandler(this.OnSearchButtonAction), Keys.None, "", 15);
            searchBar.Items.Add(searchButton);

            // These settings override values set in InitializeComponent, for example
            // MinimalDrawingPerformance, which was false there and becomes true here.
            viewsTabs.Appearance                = wbb.Magic.Controls.TabControl.VisualAppearance.MultiDocument;
			viewsTabs.HotTrack                  = true;
			viewsTabs.Multiline				    = true;
			viewsTabs.TabMargin                 = -3;
			viewsTabs.TabPageInactiveBackground = SystemColors.Window;
			viewsTabs.MinimalDrawingPerformance = true;

            // The ads panel and form take the skin color; the designer's ScrollBar color for
            // adsPanel is replaced.
            adsPanel.BackColor = bd.General.SkinColors.MainFormBackColor;
            
            BackColor = bd.General.SkinColors.MainFormBackColor;

			// Both queue lists share one mouse-move handler that shows a last-seen tooltip for the
			// user under the cursor.
			queueUsersList.MouseMove += new MouseEventHandler(this.OnQueueMouseMove);
			queueList.MouseMove += new MouseEventHandler(this.OnQueueMouseMove);

            // Only the queue users list gets a comparer here; the other lists keep the null
            // comparer set in InitializeComponent.
            queueUsersList.ItemComparer = new IColumnLayout.ListItemComparer(queueUsersList);
			
            this.searchButton.Click += new System.EventHandler(this.OnSearchButtonClick);
			searchBox.KeyUp += new KeyEventHandler(this.OnSearchBoxKeyUp);

			// The copy carries each item's text and image but no handlers or shortcuts, so every
			// handler is attached below by index. Those indexes must stay in step with the order
			// of transfersMenuButton.MenuItems.
			transferContextMenu = CreateContextMenu(transfersMenuButton);
			transferContextMenu.Popup += new EventHandler(this.OnTransferContextMenuPopup);
			// One menu instance serves all five lists, so a single Popup handler updates it for
			// whichever list was right-clicked.
			IColumnLayout[] lvarr = new IColumnLayout[5]{	
												  downloadsList,
												  uploadsList,
												  queueUsersList,
												  queueList,
												  historyList
											  };
			foreach (IColumnLayout lv in lvarr)
				lv.ContextMenu = transferContextMenu;

            // Clears and then reassigns the same image list that InitializeComponent already set
            // on this list.
            downloadsList.SmallImageList = null;
            downloadsList.SmallImageList = this.smallImages;

			// Gives the splitter the tab control's background color so the gap between views and
			// transfers blends in.
			transfersSplitter.BackColor = transfersTabs.BackColor;

			// Each toolbar item and its context-menu copy at the same index get the same handler,
			// so both menus act alike; for example resume at index 0 and
			// transferContextMenu.MenuItems[0] both call OnSharedActionUec.
			this.resumeMenuItem.Click += new EventHandler(this.OnSharedActionUec);
			this.pauseMenuItem.Click += new EventHandler(this.OnSharedActionWec);
			this.skipMenuItem.Click += new EventHandler(this.OnSharedActionDfc);
			this.stopMenuItem.Click += new EventHandler(this.OnSharedActionEfc);
			this.removeMenuItem.Click += new EventHandler(this.OnSharedActionZec);
			this.removeAllMenuItem.Click += new EventHandler(this.OnSharedActionJfc);
			this.deleteFilesMenuItem.Click += new EventHandler(this.OnSharedActionKfc);
			this.moveFilesMenuItem.Click += new EventHandler(this.OnSharedActionLfc);
			this.openFilesMenuItem.Click += new EventHandler(this.OnSharedActionAfc);
			this.openFoldersMenuItem.Click += new EventHandler(this.OnSharedActionBfc);
			this.findSimilarMenuItem.Click += new EventHandler(this.OnSharedActionCfc);
			this.findExactMenuItem.Click += new EventHandler(this.OnCopyHashClicked);
			this.autoCompleteMenuItem.Click += new EventHandler(this.OnRequeueClicked);
			this.browseUsersMenuItem.Click += new EventHandler(this.OnSharedActionYec);
			this.messageUsersMenuItem.Click += new EventHandler(this.OnSharedActionXec);
			this.transferContextMenu.MenuItems[0].Click += new EventHandler(this.OnSharedActionUec);
			this.transferContextMenu.MenuItems[1].Click += new EventHandler(this.OnSharedActionWec);
			this.transferContextMenu.MenuItems[2].Click += new EventHandler(this.OnSharedActionDfc);
			this.transferContextMenu.MenuItems[3].Click += new EventHandler(this.OnSharedActionEfc);
			// Index 5 is the "Order" item in both menus. Each menu gets its own four submenu
			// instances, because a WinForms MenuItem belongs to one parent menu at a time.
			this.transferContextMenu.MenuItems[5].MenuItems.AddRange(new MenuItem[4]
																				   {
																					   new ClickableMenuItem(UiStrings.MoveToTopLabel, this.smallImages, 1, Shortcut.None, new EventHandler(this.OnMoveToTopClicked)),
																					   new ClickableMenuItem(UiStrings.MoveUpLabel, this.smallImages, 2, Shortcut.None, new EventHandler(this.OnMoveUpClicked)),
																					   new ClickableMenuItem(UiStrings.MoveDownLabel, this.smallImages, 4, Shortcut.None, new EventHandler(this.OnMoveDownClicked)),
																					   new ClickableMenuItem(UiStrings.MoveToBottomLabel, this.smallImages, 8, Shortcut.None, new EventHandler(this.OnMoveToBottomClicked))
																				   });
			
			((Menu)this.transfersMenuButton.MenuItems[5]).MenuItems.AddRange(new MenuItem[4]
																		   {
																			   new ClickableMenuItem(UiStrings.MoveToTopLabel, this.smallImages, 1, Shortcut.None, new EventHandler(this.OnMoveToTopClicked)),
																			   new ClickableMenuItem(UiStrings.MoveUpLabel, this.smallImages, 2, Shortcut.None, new EventHandler(this.OnMoveUpClicked)),
																			   new ClickableMenuItem(UiStrings.MoveDownLabel, this.smallImages, 4, Shortcut.None, new EventHandler(this.OnMoveDownClicked)),
																			   new ClickableMenuItem(UiStrings.MoveToBottomLabel, this.smallImages, 8, Shortcut.None, new EventHandler(this.OnMoveToBottomClicked))
																		   });
			
			// Indexes 4, 8 and 16 are separators, which is why they are skipped in this list of
			// wirings.
			this.transferContextMenu.MenuItems[6].Click += new EventHandler(this.OnSharedActionZec);
			this.transferContextMenu.MenuItems[7].Click += new EventHandler(this.OnSharedActionJfc);
			this.transferContextMenu.MenuItems[9].Click += new EventHandler(this.OnSharedActionKfc);
			this.transferContextMenu.MenuItems[10].Click += new EventHandler(this.OnSharedActionLfc);
			this.transferContextMenu.MenuItems[11].Click += new EventHandler(this.OnSharedActionAfc);
			this.transferContextMenu.MenuItems[12].Click += new EventHandler(this.OnSharedActionBfc);
			this.transferContextMenu.MenuItems[13].Click += new EventHandler(this.OnSharedActionCfc);
			this.transferContextMenu.MenuItems[14].Click += new EventHandler(this.OnCopyHashClicked);
			this.transferContextMenu.MenuItems[15].Click += new EventHandler(this.OnRequeueClicked);
			this.transferContextMenu.MenuItems[17].Click += new EventHandler(this.OnSharedActionYec);
			this.transferContextMenu.MenuItems[18].Click += new EventHandler(this.OnSharedActionXec);

			// This menu is for kick list and etc.
			operatorContextMenu = CreateContextMenu(operatorMenuButton);
			// The cloned menu starts with kick and redirect at 0 and 1; inserting at 0 through 5
			// pushes them to 6 and 7, which the two Click wirings below and OnOperatorMenuPopup
			// rely on.
			operatorContextMenu.MenuItems.Add(0, new ClickableMenuItem(UiStrings.BrowseLabel, this.smallImages, 46, Shortcut.None, new EventHandler(this.OnBrowseUserClicked)));
			operatorContextMenu.MenuItems.Add(1, new ClickableMenuItem(UiStrings.EmailLabel, this.smallImages, 53, Shortcut.None, new EventHandler(this.OnRequestListClicked)));
			operatorContextMenu.MenuItems.Add(2, new ClickableMenuItem(UiStrings.GrantSlotLabel, this.smallImages, 10, Shortcut.None, new EventHandler(this.OnBrowseFilesClicked)));
			operatorContextMenu.MenuItems.Add(3, new ClickableMenuItem(UiStrings.sMessage, this.smallImages, 16, Shortcut.None, new EventHandler(this.OnMessageClicked)));
			operatorContextMenu.MenuItems.Add(4, new ClickableMenuItem(UiStrings.OpenMessageLogLabel, this.smallImages, 70, Shortcut.None, new EventHandler(this.OnMessageLogClicked)));
			// This separator at index 5 is shown only when kick or redirect is visible; see
			// OnOperatorMenuPopup.
			operatorContextMenu.MenuItems.Add(5, new ClickableMenuItem("-", null, -1, Shortcut.None, null));
			operatorContextMenu.Popup += new EventHandler(this.OnOperatorMenuPopup);
			operatorContextMenu.MenuItems[6].Click += new EventHandler(this.OnKickClicked);
			operatorContextMenu.MenuItems[7].Click += new EventHandler(this.OnRedirectClicked);

			// Views tab menu.
			MenuItemList viewItems = new MenuItemList();
			viewItems.Add(new ClickableMenuItem(UiStrings.CloseLabel, this.smallImages, 58, Shortcut.None, new EventHandler(this.OnCloseTabClicked)));
			viewItems.Add(new ClickableMenuItem(UiStrings.FloatLabel, this.smallImages, 59, Shortcut.None, new EventHandler(this.OnFloatTabClicked)));
			viewItems.Add(new ClickableMenuItem("-", null, -1, Shortcut.None, null));
			viewItems.Add(new ClickableMenuItem(UiStrings.PushRightLabel, this.smallImages, 61, Shortcut.None, new EventHandler(this.OnPushTabRightClicked)));
			viewItems.Add(new ClickableMenuItem(UiStrings.PullLeftLabel, this.smallImages, 60, Shortcut.None, new EventHandler(this.OnPullTabLeftClicked)));
			viewItems.Add(new ClickableMenuItem(UiStrings.SortLabel, this.smallImages, 62, Shortcut.None, new EventHandler(this.OnSortTabsClicked)));
			viewItems.Add(new ClickableMenuItem("-", null, -1, Shortcut.None, null));
			viewItems.Add(new ClickableMenuItem(UiStrings.AddToFavoritesLabel, this.smallImages, 71, Shortcut.None, new EventHandler(this.OnAddToFavoritesClicked)));
			viewItems.Add(new ClickableMenuItem(UiStrings.ReconnectLabel, this.smallImages, 3, Shortcut.None, new EventHandler(this.OnReconnectClicked)));
			viewsTabs.ContextMenu = new ContextMenuControl(viewItems);
			viewsTabs.ContextMenu.Popup += new EventHandler(this.OnViewsMenuPopup);
			// Activation starts the shared timers once and clears any tray alert each time the
			// window comes forward.
			this.Activated += new EventHandler(this.OnFormActivated);
			// Shown as well: without a window manager (Xvfb) the form is never activated.
			this.Shown += new EventHandler(this.OnFormActivated);
			// Used for middle-click closing of a tab.
			viewsTabs.MouseUp += new MouseEventHandler(this.OnViewsMouseUp);

			// Tray icon.
			trayIcon = new NotifyIcon();
			// Stays hidden until ApplyTrayMinimizeSetting reads the preference.
			trayIcon.Visible = false;
			trayIcon.Text = "Direct Connect";
			// Takes the form icon that InitializeComponent loaded from resources, so this must
			// come after that call; ResetTrayIcon restores this same icon.
			trayIcon.Icon = this.Icon;
			trayIcon.DoubleClick += new EventHandler(this.OnTrayDoubleClick);
			// Tray menu with two items: statistics window and exit, which closes the form through
			// the normal closing path.
			trayIcon.ContextMenu = new ContextMenu(new MenuItem[2]
															  {
																  new MenuItem(UiStrings.ShowStatsLabel, new EventHandler(this.OnShowStatsClicked)),
																  new MenuItem(UiStrings.ExitLabel, new EventHandler(this.OnExitClicked))
															  });

			// InitializeComponent already subscribes this handler, so each resize of the queue
			// users list runs SaveLayout twice.
			queueUsersList.Resize += new EventHandler(this.OnQueueUsersResize);
			// OnWelcomeInfoUpdate fills the panel's description when the panel raises
			// UpdateRequested.
			welcomeInfoPanel.UpdateRequested += new EventHandler(this.OnWelcomeInfoUpdate);
			// Runs last, after every control and menu item created above exists.
			Localizer.Apply(this);
		}

		/// <summary>
		/// Raises a tray alert only when the main form is not the active form and the finished file
		/// is larger than 1 MiB (1048576 bytes). The displayed name is the part of the local path
		/// after the last backslash, and a null name skips the alert.
		/// </summary>
		public void NotifyLargeFile(TransferFile file)
		{
			if (Form.ActiveForm != this)
			{
				string name = CoreHelpers.AfterLast(file.GetLocalPath(), "\\");
				if (name != null && file.GetSize() > 1048576L)
				{
					if (!trayIconAlerted)
					{
						trayIconAlerted = true;
						// The alert icon is built from small image 68 the first time only; later
						// calls while the alert flag is set just update the text. The bitmap is
						// disposed once its icon handle exists.
						Bitmap bitmap = new Bitmap(smallImages.Images[68]);
						Icon icon = Icon.FromHandle(bitmap.GetHicon());
						trayIcon.Icon = icon;
						bitmap.Dispose();
					}
					try
					{
						string text = UiStrings.FinishedDownloadingPrefix + name;
						// NotifyIcon text has a length limit in WinForms, so text over 59
						// characters is cut to 58 plus "...", giving 61; a 70-character message
						// becomes 61. Any failure setting the text is swallowed.
						if (text.Length > 59)
						{
							text = text.Substring(0, 58) + "...";
						}
						trayIcon.Text = text;
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Asks the welcome panel to refresh; its description is produced by OnWelcomeInfoUpdate.
		/// </summary>
		public void RefreshWelcomeInfo()
		{
			welcomeInfoPanel.RequestUpdate();
		}

		private void OnShowStatsClicked(object o, EventArgs e)
		{
			new StatsWindow().Show();
		}

		/// <summary>
		/// When HubSession.Status reports a connection, it builds the summary from the counts it
		/// returns, for example 2 hubs, 40 users gives "Connected to 40 Users Sharing ... in 2
		/// Hubs", and 1 hub gives "1 Hub". When Status returns false the description is cleared.
		/// </summary>
		private void OnWelcomeInfoUpdate(object o, EventArgs e)
		{
			int hubs = 0;
			int users = 0;
			long shared = 0L;
			if (HubSession.Status(out hubs, out users, out shared))
			{
				string hubText = hubs + " Hub" + (hubs > 1 ? "s" : "");
				welcomeInfoPanel.DescriptionText = "Connected to " + users + " Users Sharing " + CoreHelpers.FormatSize(shared) + " in " + hubText;
				return;
			}
			welcomeInfoPanel.DescriptionText = "";
		}

		private void OnRequeueClicked(object o, EventArgs e)
		{
			TransferPanel.Shared.RequeueSelected();
		}

		private void OnCopyHashClicked(object o, EventArgs e)
		{
			TransferPanel.Shared.CopyHash();
		}

		/// <summary>
		/// The four move handlers pass two flags: the first is true for the downward moves and the
		/// second is true for the jumps to top or bottom, so top is (false, true) and one step down
		/// is (true, false).
		/// </summary>
		private void OnMoveToTopClicked(object o, EventArgs e)
		{
			TransferPanel.Shared.MoveSelectedQueueItems(false, true);
		}

		private void OnMoveUpClicked(object o, EventArgs e)
		{
			TransferPanel.Shared.MoveSelectedQueueItems(false, false);
		}

		private void OnMoveDownClicked(object o, EventArgs e)
		{
			TransferPanel.Shared.MoveSelectedQueueItems(true, false);
		}

		private void OnMoveToBottomClicked(object o, EventArgs e)
		{
			TransferPanel.Shared.MoveSelectedQueueItems(true, true);
		}

		/// <summary>
		/// Acts only when an alert is showing. The flag is cleared only if both the icon and the
		/// text assignments succeed; a failure leaves it set, so the next call retries.
		/// </summary>
		public void ResetTrayIcon()
		{
			if (trayIconAlerted)
			{
				try
				{
					trayIcon.Icon = this.Icon;
					trayIcon.Text = "Direct Connect";
					trayIconAlerted = false;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Double-clicking the tray icon brings the main window back, including after OnFormResize
		/// hid it on minimize.
		/// </summary>
		private void OnTrayDoubleClick(object sender, EventArgs e)
		{
			DirectConnectApp.FocusMainWindow();
		}

		private void OnCloseTabClicked(object sender, EventArgs e)
		{
			CloseSelectedTab();
		}

		/// <summary>
		/// Wired to the Reconnect item at index 8 of the views menu.
		/// </summary>
		private void OnReconnectClicked(object sender, EventArgs e)
		{
			HubSession.IsActiveDisconnectedAndRequest();
		}

		/// <summary>
		/// Hands the selected tab to AppContext to float; the views menu disables this for the
		/// welcome tab.
		/// </summary>
		private void OnFloatTabClicked(object sender, EventArgs e)
		{
			AppContext.Shared.FloatTab(viewsTabs.SelectedTab);
		}

		/// <summary>
		/// Moves the selected tab one place right by removing it and reinserting it at index + 1
		/// inside BeginUpdate/EndUpdate. The guard stops at the last tab; for example with 4 tabs,
		/// index 3 does nothing. The title is then cleared and set again.
		/// </summary>
		private void OnPushTabRightClicked(object sender, EventArgs e)
		{
			int index = viewsTabs.SelectedIndex;
			wbb.Magic.Controls.TabPage page = viewsTabs.SelectedTab;
			if (page != null && index < viewsTabs.TabPages.Count - 1)
			{
				viewsTabs.TabPages.BeginUpdate();
				viewsTabs.TabPages.Remove(page);
				viewsTabs.TabPages.Insert(index + 1, page);
				viewsTabs.TabPages.EndUpdate();
				string title = page.Title;
				page.Title = "";
				page.Title = title;
			}
		}

		/// <summary>
		/// Mirror of OnPushTabRightClicked: reinserts at index - 1 and does nothing for the first
		/// tab.
		/// </summary>
		private void OnPullTabLeftClicked(object sender, EventArgs e)
		{
			int index = viewsTabs.SelectedIndex;
			wbb.Magic.Controls.TabPage page = viewsTabs.SelectedTab;
			if (page != null && index > 0)
			{
				viewsTabs.TabPages.BeginUpdate();
				viewsTabs.TabPages.Remove(page);
				viewsTabs.TabPages.Insert(index - 1, page);
				viewsTabs.TabPages.EndUpdate();
				string title = page.Title;
				page.Title = "";
				page.Title = title;
			}
		}

		/// <summary>
		/// Maps a tab's image index to a sort rank: 16 or 56 give 8, 46 gives 6, 12 gives 4, 15
		/// gives 2, and anything else gives 0. Lower ranks sort first.
		/// </summary>
		private int GetTabRank(int imageIndex)
		{
			if (imageIndex == 16 || imageIndex == 56)
				return 8;
			if (imageIndex == 46)
				return 6;
			if (imageIndex == 12)
				return 4;
			if (imageIndex == 15)
				return 2;
			return 0;
		}

		/// <summary>
		/// Orders by rank and uses the title only to break ties. For example ranks 0 and 8 give -8,
		/// so the rank-0 tab comes first; two rank-6 tabs fall back to string.CompareTo, which is
		/// culture-sensitive.
		/// </summary>
		private int CompareTabs(wbb.Magic.Controls.TabPage first, wbb.Magic.Controls.TabPage second)
		{
			int result = GetTabRank(first.ImageIndex) - GetTabRank(second.ImageIndex);
			if (result == 0)
			{
				result = first.Title.CompareTo(second.Title);
			}
			return result;
		}

		/// <summary>
		/// Bubble sort over a copy of the pages. It only swaps when the comparison is greater than
		/// zero, so equal tabs keep their relative order. The strip is then cleared and refilled,
		/// and the selection is restored because clearing changes it.
		/// </summary>
		private void OnSortTabsClicked(object sender, EventArgs e)
		{
			bool sorted = false;
			wbb.Magic.Controls.TabPage selected = viewsTabs.SelectedTab;
			wbb.Magic.Controls.TabPage[] pages = new wbb.Magic.Controls.TabPage[viewsTabs.TabPages.Count];
			for (int i = 0; i < viewsTabs.TabPages.Count; i++)
			{
				pages[i] = viewsTabs.TabPages[i];
			}
			while (!sorted)
			{
				sorted = true;
				for (int i = 0; i < pages.Length - 1; i++)
				{
					if (CompareTabs(pages[i], pages[i + 1]) > 0)
					{
						wbb.Magic.Controls.TabPage swap = pages[i];
						pages[i] = pages[i + 1];
						pages[i + 1] = swap;
						sorted = false;
					}
				}
			}
			viewsTabs.TabPages.BeginUpdate();
			viewsTabs.TabPages.Clear();
			for (int i = 0; i < pages.Length; i++)
			{
				viewsTabs.TabPages.Add(pages[i]);
			}
			viewsTabs.TabPages.EndUpdate();
			// The first page's title is set to a space and back after the rebuild.
			string title = pages[0].Title;
			pages[0].Title = " ";
			pages[0].Title = title;
			viewsTabs.SelectedTab = selected;
		}

		/// <summary>
		/// Enables items by the positions built in the constructor. Float is off for the welcome
		/// tab, push and pull stop at the ends, sort needs two or more tabs, favorites needs an
		/// active session with a connected address, and reconnect follows
		/// HubSession.IsActiveDisconnectedSilently.
		/// </summary>
		private void OnViewsMenuPopup(object sender, EventArgs e)
		{
			HubSession session = DirectConnectApp.Shared.ActiveConnection;
			Menu menu = viewsTabs.ContextMenu;
			menu.MenuItems[0].Enabled = viewsTabs.SelectedTab != null;
			menu.MenuItems[1].Enabled = viewsTabs.SelectedTab != null && viewsTabs.SelectedTab != welcomeTab;
			menu.MenuItems[2].Enabled = true;
			menu.MenuItems[3].Enabled = viewsTabs.SelectedTab != null && viewsTabs.SelectedIndex < viewsTabs.TabPages.Count - 1;
			menu.MenuItems[4].Enabled = viewsTabs.SelectedTab != null && viewsTabs.SelectedIndex > 0;
			menu.MenuItems[5].Enabled = viewsTabs.TabPages.Count > 1;
			menu.MenuItems[6].Enabled = true;
			menu.MenuItems[7].Enabled = session != null && session.ConnectedAddress != null;
			menu.MenuItems[8].Enabled = HubSession.IsActiveDisconnectedSilently();
		}

		/// <summary>
		/// A single middle click on a tab header first selects that tab, because CloseSelectedTab
		/// only acts on the selected tab; clicks outside any tab are ignored.
		/// </summary>
		private void OnViewsMouseUp(object sender, MouseEventArgs e)
		{
			if (e.Clicks == 1 && e.Button == MouseButtons.Middle)
			{
				wbb.Magic.Controls.TabPage page = viewsTabs.TabPageFromPoint(new Point(e.X, e.Y));
				if (page != null)
				{
					if (page != viewsTabs.SelectedTab)
					{
						viewsTabs.SelectedTab = page;
					}
					CloseSelectedTab();
				}
			}
		}

		/// <summary>
		/// Copies each source item's text, image list and image index with no shortcut and no
		/// handler; callers attach handlers by index. The foreach casts every item to
		/// ClickableMenuItem, so the source menu must contain only that type.
		/// </summary>
		private ContextMenuControl CreateContextMenu(ToolBarButtonItem source)
		{
			MenuItemList items = new MenuItemList();
			foreach (ClickableMenuItem item in source.MenuItems)
			{
				items.Add(new ClickableMenuItem(item.Text, item.ImageList, item.ImageIndex, Shortcut.None, null));
			}
			return new ContextMenuControl(items);
		}

		/// <summary>
		/// components owns the image lists, the ad timer and the tooltip; the tray icon is not in
		/// it and is disposed in OnFormClosing instead.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-style construction of all controls. Control order matters in two ways. First,
		/// MenuItems.Add order fixes the indexes used by the handlers; statsMenuItem is created
		/// last but added sixth. Second, the form's Controls are added as views, splitter, top
		/// panel, transfers; WinForms docks in reverse collection order, so transfers take the
		/// bottom, the top panel the top, the splitter sits above transfers, and the views tab
		/// fills what remains.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainLayout));
			this.transfersPanel = new Panel();
			this.transfersTabs = new wbb.Magic.Controls.TabControl();
			this.downloadingTab = new wbb.Magic.Controls.TabPage();
			this.downloadsList = new IColumnLayout();
			this.downloadNameColumn = new ColumnHeader();
			this.downloadSizeColumn = new ColumnHeader();
			this.downloadRateColumn = new ColumnHeader();
			this.downloadProgressColumn = new ColumnHeader();
			this.downloadUserColumn = new ColumnHeader();
			this.downloadLocalPathColumn = new ColumnHeader();
			this.downloadRemotePathColumn = new ColumnHeader();
			this.smallImages = new ImageList(this.components);
			this.uploadingTab = new wbb.Magic.Controls.TabPage();
			this.uploadsList = new IColumnLayout();
			this.uploadNameColumn = new ColumnHeader();
			this.uploadSizeColumn = new ColumnHeader();
			this.uploadRateColumn = new ColumnHeader();
			this.uploadProgressColumn = new ColumnHeader();
			this.uploadUserColumn = new ColumnHeader();
			this.uploadLocalPathColumn = new ColumnHeader();
			this.uploadRemotePathColumn = new ColumnHeader();
			this.waitingTab = new wbb.Magic.Controls.TabPage();
			this.waitingPanel = new Panel();
			this.queueList = new IColumnLayout();
			this.queueNameColumn = new ColumnHeader();
			this.queueSizeColumn = new ColumnHeader();
			this.queueProgressColumn = new ColumnHeader();
			this.queueRemotePathColumn = new ColumnHeader();
			this.queueLocalPathColumn = new ColumnHeader();
			this.queueSplitter = new Splitter();
			this.queueUsersList = new IColumnLayout();
			this.queueUserColumn = new ColumnHeader();
			this.queueStatusColumn = new ColumnHeader();
			this.finishedTab = new wbb.Magic.Controls.TabPage();
			this.historyList = new IColumnLayout();
			this.historyNameColumn = new ColumnHeader();
			this.historySizeColumn = new ColumnHeader();
			this.historyUserColumn = new ColumnHeader();
			this.historyLocalPathColumn = new ColumnHeader();
			this.historyDirectionColumn = new ColumnHeader();
			this.historyDateColumn = new ColumnHeader();
			this.mainMenuBar = new GroupToolBarControl();
			this.clientMenuButton = new ToolBarButtonItem();
			this.connectMenuItem = new ClickableMenuItem();
			this.searchMenuItem = new ClickableMenuItem();
			this.browseMenuItem = new ClickableMenuItem();
			this.messageMenuItem = new ClickableMenuItem();
			this.notepadMenuItem = new ClickableMenuItem();
			this.preferencesMenuItem = new ClickableMenuItem();
			this.clientSeparator1 = new ClickableMenuItem();
			this.awayMenuItem = new ClickableMenuItem();
			this.clientSeparator2 = new ClickableMenuItem();
			this.recentHubsMenuItem = new ClickableMenuItem();
			this.recentDownloadsMenuItem = new ClickableMenuItem();
			this.clientSeparator3 = new ClickableMenuItem();
			this.importQueueMenuItem = new ClickableMenuItem();
			this.messageLogsMenuItem = new ClickableMenuItem();
			this.refreshShareMenuItem = new ClickableMenuItem();
			this.clientSeparator4 = new ClickableMenuItem();
			this.exitMenuItem = new ClickableMenuItem();
			this.transfersMenuButton = new ToolBarButtonItem();
			this.resumeMenuItem = new ClickableMenuItem();
			this.pauseMenuItem = new ClickableMenuItem();
			this.skipMenuItem = new ClickableMenuItem();
			this.stopMenuItem = new ClickableMenuItem();
			this.transfersSeparator1 = new ClickableMenuItem();
			this.orderMenuItem = new ClickableMenuItem();
			this.removeMenuItem = new ClickableMenuItem();
			this.removeAllMenuItem = new ClickableMenuItem();
			this.transfersSeparator2 = new ClickableMenuItem();
			this.deleteFilesMenuItem = new ClickableMenuItem();
			this.moveFilesMenuItem = new ClickableMenuItem();
			this.openFilesMenuItem = new ClickableMenuItem();
			this.openFoldersMenuItem = new ClickableMenuItem();
			this.findSimilarMenuItem = new ClickableMenuItem();
			this.findExactMenuItem = new ClickableMenuItem();
			this.autoCompleteMenuItem = new ClickableMenuItem();
			this.transfersSeparator3 = new ClickableMenuItem();
			this.browseUsersMenuItem = new ClickableMenuItem();
			this.messageUsersMenuItem = new ClickableMenuItem();
			this.operatorMenuButton = new ToolBarButtonItem();
			this.kickMenuItem = new ClickableMenuItem();
			this.redirectMenuItem = new ClickableMenuItem();
			this.windowMenuButton = new ToolBarButtonItem();
			this.buttonsBar = new GroupToolBarControl();
			this.connectButton = new ToolBarButtonItem();
			this.buttonsSeparator1 = new ToolBarButtonItem();
			this.transfersButton = new ToolBarButtonItem();
			this.buttonsSeparator2 = new ToolBarButtonItem();
			this.preferencesButton = new ToolBarButtonItem();
			this.helpButton = new ToolBarButtonItem();
			this.searchBar = new GroupToolBarControl();
			this.viewsTabs = new wbb.Magic.Controls.TabControl();
			this.welcomeTab = new wbb.Magic.Controls.TabPage();
			this.welcomeInfoPanel = new InfoPanel();
			this.welcomeBrowser = new AxSHDocVw.AxWebBrowser();
			this.topPanel = new Panel();
			this.adsPanel = new Panel();
			this.webBrowserPanel = new BorderedPanel();
			this.bannerBrowser = new AxSHDocVw.AxWebBrowser();
			this.toolbarsPanel = new Panel();
			this.toolbarsRebar = new RebarControl();
			this.transfersSplitter = new Splitter();
			this.adTimer = new System.Windows.Forms.Timer(this.components);
			this.largeImages = new ImageList(this.components);
			this.statsMenuItem = new ClickableMenuItem();
			this.transfersPanel.SuspendLayout();
			this.transfersTabs.SuspendLayout();
			this.downloadingTab.SuspendLayout();
			this.uploadingTab.SuspendLayout();
			this.waitingTab.SuspendLayout();
			this.waitingPanel.SuspendLayout();
			this.finishedTab.SuspendLayout();
			this.viewsTabs.SuspendLayout();
			this.welcomeTab.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.welcomeBrowser)).BeginInit();
			this.topPanel.SuspendLayout();
			this.adsPanel.SuspendLayout();
			this.webBrowserPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.bannerBrowser)).BeginInit();
			this.toolbarsPanel.SuspendLayout();
			this.SuspendLayout();
			//
			// pnlTransfers
			//
			this.transfersPanel.Controls.Add(this.transfersTabs);
			this.transfersPanel.Dock = DockStyle.Bottom;
			this.transfersPanel.Location = new Point(0, 302);
			this.transfersPanel.Name = "pnlTransfers";
			this.transfersPanel.Size = new Size(776, 120);
			this.transfersPanel.TabIndex = 1;
			//
			// tbsTransfers
			//
			this.transfersTabs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.transfersTabs.MinimalDrawingPerformance = false;
			this.transfersTabs.HotTrack = true;
			this.transfersTabs.ShowClose = true;
			this.transfersTabs.Location = new Point(0, 0);
			this.transfersTabs.Name = "tbsTransfers";
			this.transfersTabs.SelectedIndex = 0;
			this.transfersTabs.SelectedTab = this.downloadingTab;
			this.transfersTabs.Size = new Size(776, 120);
			this.transfersTabs.TabIndex = 0;
			this.transfersTabs.TabPages.AddRange(new wbb.Magic.Controls.TabPage[] {
																					 this.downloadingTab,
																					 this.uploadingTab,
																					 this.waitingTab,
																					 this.finishedTab});
			this.transfersTabs.Resize += new EventHandler(this.OnTransfersTabsResize);
			//
			// tabDownloading
			//
			this.downloadingTab.Controls.Add(this.downloadsList);
			this.downloadingTab.ImageIndex = 5;
			this.downloadingTab.ImageList = this.smallImages;
			this.downloadingTab.Location = new Point(0, 0);
			this.downloadingTab.Name = "tabDownloading";
			this.downloadingTab.Size = new Size(776, 95);
			this.downloadingTab.TabIndex = 0;
			this.downloadingTab.Title = "Downloading";
			//
			// lvwDownloads
			//
			this.downloadsList.AllowColumnReorder = true;
			this.downloadsList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.downloadsList.ItemComparer = null;
			this.downloadsList.BorderColor = SystemColors.ControlDark;
			this.downloadsList.Columns.AddRange(new ColumnHeader[] {
																	  this.downloadNameColumn,
																	  this.downloadSizeColumn,
																	  this.downloadRateColumn,
																	  this.downloadProgressColumn,
																	  this.downloadUserColumn,
																	  this.downloadLocalPathColumn,
																	  this.downloadRemotePathColumn});
			this.downloadsList.ForeColor = SystemColors.WindowText;
			this.downloadsList.FullRowSelect = true;
			this.downloadsList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.downloadsList.Location = new Point(8, 0);
			this.downloadsList.Name = "lvwDownloads";
			this.downloadsList.Size = new Size(760, 88);
			this.downloadsList.SmallImageList = this.smallImages;
			this.downloadsList.TabIndex = 6;
			this.downloadsList.View = View.Details;
			this.downloadsList.DoubleClick += new EventHandler(this.OnTransferDoubleClick);
			this.downloadNameColumn.Text = "Name";
			this.downloadNameColumn.Width = 100;
			this.downloadSizeColumn.Text = "Size";
			this.downloadSizeColumn.TextAlign = HorizontalAlignment.Right;
			this.downloadRateColumn.Text = "Rate";
			this.downloadRateColumn.TextAlign = HorizontalAlignment.Right;
			this.downloadProgressColumn.Text = "Progress";
			this.downloadProgressColumn.TextAlign = HorizontalAlignment.Right;
			this.downloadProgressColumn.Width = 100;
			this.downloadUserColumn.Text = "User";
			this.downloadLocalPathColumn.Text = "Local Path";
			this.downloadRemotePathColumn.Text = "Remote Path";
			//
			// imgSmallIcons
			//
			this.smallImages.ColorDepth = ColorDepth.Depth24Bit;
			this.smallImages.ImageSize = new Size(16, 16);
			this.smallImages.ImageStream = ((ImageListStreamer)(resources.GetObject("imgSmallIcons.ImageStream")));
			this.smallImages.TransparentColor = Color.Transparent;
			//
			// tabUploading
			//
			this.uploadingTab.Controls.Add(this.uploadsList);
			this.uploadingTab.ImageIndex = 10;
			this.uploadingTab.ImageList = this.smallImages;
			this.uploadingTab.Location = new Point(0, 0);
			this.uploadingTab.Name = "tabUploading";
			this.uploadingTab.Selected = false;
			this.uploadingTab.Size = new Size(776, 95);
			this.uploadingTab.TabIndex = 1;
			this.uploadingTab.Title = "Uploading";
			//
			// lvwUploads
			//
			this.uploadsList.AllowColumnReorder = true;
			this.uploadsList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.uploadsList.ItemComparer = null;
			this.uploadsList.BorderColor = SystemColors.ControlDark;
			this.uploadsList.Columns.AddRange(new ColumnHeader[] {
																	this.uploadNameColumn,
																	this.uploadSizeColumn,
																	this.uploadRateColumn,
																	this.uploadProgressColumn,
																	this.uploadUserColumn,
																	this.uploadLocalPathColumn,
																	this.uploadRemotePathColumn});
			this.uploadsList.ForeColor = SystemColors.WindowText;
			this.uploadsList.FullRowSelect = true;
			this.uploadsList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.uploadsList.Location = new Point(8, 0);
			this.uploadsList.Name = "lvwUploads";
			this.uploadsList.Size = new Size(760, 88);
			this.uploadsList.SmallImageList = this.smallImages;
			this.uploadsList.TabIndex = 7;
			this.uploadsList.View = View.Details;
			this.uploadsList.DoubleClick += new EventHandler(this.OnTransferDoubleClick);
			this.uploadNameColumn.Text = "Name";
			this.uploadNameColumn.Width = 100;
			this.uploadSizeColumn.Text = "Size";
			this.uploadSizeColumn.TextAlign = HorizontalAlignment.Right;
			this.uploadRateColumn.Text = "Rate";
			this.uploadRateColumn.TextAlign = HorizontalAlignment.Right;
			this.uploadProgressColumn.Text = "Progress";
			this.uploadProgressColumn.TextAlign = HorizontalAlignment.Right;
			this.uploadProgressColumn.Width = 100;
			this.uploadUserColumn.Text = "User";
			this.uploadLocalPathColumn.Text = "Local Path";
			this.uploadRemotePathColumn.Text = "Remote Path";
			//
			// tabWaiting
			//
			this.waitingTab.Controls.Add(this.waitingPanel);
			this.waitingTab.ImageIndex = 17;
			this.waitingTab.ImageList = this.smallImages;
			this.waitingTab.Location = new Point(0, 0);
			this.waitingTab.Name = "tabWaiting";
			this.waitingTab.Selected = false;
			this.waitingTab.Size = new Size(776, 95);
			this.waitingTab.TabIndex = 2;
			this.waitingTab.Title = "Waiting";
			//
			// pnlWating
			//
			this.waitingPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.waitingPanel.Controls.Add(this.queueList);
			this.waitingPanel.Controls.Add(this.queueSplitter);
			this.waitingPanel.Controls.Add(this.queueUsersList);
			this.waitingPanel.Location = new Point(8, 0);
			this.waitingPanel.Name = "pnlWating";
			this.waitingPanel.Size = new Size(760, 88);
			this.waitingPanel.TabIndex = 0;
			//
			// lvwQueue
			//
			this.queueList.AllowColumnReorder = true;
			this.queueList.ItemComparer = null;
			this.queueList.BorderColor = SystemColors.ControlDark;
			this.queueList.Columns.AddRange(new ColumnHeader[] {
																  this.queueNameColumn,
																  this.queueSizeColumn,
																  this.queueProgressColumn,
																  this.queueRemotePathColumn,
																  this.queueLocalPathColumn});
			this.queueList.Dock = DockStyle.Fill;
			this.queueList.ForeColor = SystemColors.WindowText;
			this.queueList.FullRowSelect = true;
			this.queueList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.queueList.Location = new Point(184, 0);
			this.queueList.Name = "lvwQueue";
			this.queueList.Size = new Size(576, 88);
			this.queueList.SmallImageList = this.smallImages;
			this.queueList.TabIndex = 10;
			this.queueList.View = View.Details;
			this.queueList.KeyUp += new KeyEventHandler(this.OnQueueKeyUp);
			this.queueNameColumn.Text = "Name";
			this.queueSizeColumn.Text = "Size";
			this.queueSizeColumn.TextAlign = HorizontalAlignment.Right;
			this.queueProgressColumn.Text = "Progress";
			this.queueProgressColumn.TextAlign = HorizontalAlignment.Right;
			this.queueProgressColumn.Width = 100;
			this.queueRemotePathColumn.Text = "Remote Path";
			this.queueRemotePathColumn.Width = 100;
			this.queueLocalPathColumn.Text = "Local Path";
			//
			// splQueue
			//
			this.queueSplitter.Location = new Point(176, 0);
			this.queueSplitter.Name = "splQueue";
			this.queueSplitter.Size = new Size(8, 88);
			this.queueSplitter.TabIndex = 12;
			this.queueSplitter.TabStop = false;
			//
			// lvwQueueUsers
			//
			this.queueUsersList.ItemComparer = null;
			this.queueUsersList.BorderColor = SystemColors.ControlDark;
			this.queueUsersList.Columns.AddRange(new ColumnHeader[] {
																	   this.queueUserColumn,
																	   this.queueStatusColumn});
			this.queueUsersList.Dock = DockStyle.Left;
			this.queueUsersList.ForeColor = SystemColors.WindowText;
			this.queueUsersList.FullRowSelect = true;
			this.queueUsersList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.queueUsersList.Location = new Point(0, 0);
			this.queueUsersList.Name = "lvwQueueUsers";
			this.queueUsersList.Size = new Size(176, 88);
			this.queueUsersList.SmallImageList = this.smallImages;
			this.queueUsersList.TabIndex = 11;
			this.queueUsersList.View = View.Details;
			this.queueUsersList.Resize += new EventHandler(this.OnQueueUsersResize);
			this.queueUsersList.SelectedIndexChanged += new EventHandler(this.OnQueueUsersSelectionChanged);
			this.queueUsersList.KeyUp += new KeyEventHandler(this.OnQueueUsersKeyUp);
			this.queueUserColumn.Text = "User";
			this.queueUserColumn.Width = 84;
			this.queueStatusColumn.Text = "Status";
			this.queueStatusColumn.Width = 69;
			//
			// tabFinished
			//
			this.finishedTab.Controls.Add(this.historyList);
			this.finishedTab.ImageIndex = 19;
			this.finishedTab.ImageList = this.smallImages;
			this.finishedTab.Location = new Point(0, 0);
			this.finishedTab.Name = "tabFinished";
			this.finishedTab.Selected = false;
			this.finishedTab.Size = new Size(776, 95);
			this.finishedTab.TabIndex = 3;
			this.finishedTab.Title = "Finished";
			//
			// lvwHistory
			//
			this.historyList.AllowColumnReorder = true;
			this.historyList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.historyList.ItemComparer = null;
			this.historyList.BorderColor = SystemColors.ControlDark;
			this.historyList.Columns.AddRange(new ColumnHeader[] {
																	this.historyNameColumn,
																	this.historySizeColumn,
																	this.historyUserColumn,
																	this.historyLocalPathColumn,
																	this.historyDirectionColumn,
																	this.historyDateColumn});
			this.historyList.ForeColor = SystemColors.WindowText;
			this.historyList.FullRowSelect = true;
			this.historyList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.historyList.Location = new Point(8, 0);
			this.historyList.Name = "lvwHistory";
			this.historyList.Size = new Size(760, 88);
			this.historyList.SmallImageList = this.smallImages;
			this.historyList.TabIndex = 7;
			this.historyList.View = View.Details;
			this.historyList.DoubleClick += new EventHandler(this.OnTransferDoubleClick);
			this.historyList.KeyUp += new KeyEventHandler(this.OnHistoryKeyUp);
			this.historyNameColumn.Text = "Name";
			this.historyNameColumn.Width = 100;
			this.historySizeColumn.Text = "Size";
			this.historySizeColumn.TextAlign = HorizontalAlignment.Right;
			this.historySizeColumn.Width = 100;
			this.historyUserColumn.Text = "User";
			this.historyLocalPathColumn.Text = "Local Path";
			this.historyLocalPathColumn.Width = 120;
			this.historyDirectionColumn.Text = "Direction";
			this.historyDirectionColumn.Width = 100;
			this.historyDateColumn.Text = "Date Completed";
			//
			// tlbMainMenu
			//
			this.mainMenuBar.Appearance = ToolBarAppearance.Flat;
			this.mainMenuBar.Dock = DockStyle.Top;
			this.mainMenuBar.ImageList = null;
			this.mainMenuBar.Items.AddRange(new ToolBarButtonItem[] { this.clientMenuButton, this.transfersMenuButton, this.operatorMenuButton, this.windowMenuButton });
			this.mainMenuBar.Location = new Point(9, 2);
			this.mainMenuBar.Name = "tlbMainMenu";
			this.mainMenuBar.RightToLeft = RightToLeft.No;
			this.mainMenuBar.Size = new Size(291, 20);
			this.mainMenuBar.TabIndex = 0;
			this.mainMenuBar.TabStop = false;

			clientMenuButton.Checked      = false;
			clientMenuButton.ClickHandler = null;
			clientMenuButton.ComboBox     = null;
			clientMenuButton.Dropped      = false;
			clientMenuButton.Enabled      = true;
			clientMenuButton.Image        = null;
			clientMenuButton.ImageIndex   = -1;
			clientMenuButton.Index        = 0;
			clientMenuButton.MenuItems.Add(this.connectMenuItem);
			clientMenuButton.MenuItems.Add(this.searchMenuItem);
			clientMenuButton.MenuItems.Add(this.browseMenuItem);
			clientMenuButton.MenuItems.Add(this.messageMenuItem);
			clientMenuButton.MenuItems.Add(this.notepadMenuItem);
			clientMenuButton.MenuItems.Add(this.preferencesMenuItem);
			clientMenuButton.MenuItems.Add(this.statsMenuItem);
			clientMenuButton.MenuItems.Add(this.clientSeparator1);
			clientMenuButton.MenuItems.Add(this.awayMenuItem);
			clientMenuButton.MenuItems.Add(this.clientSeparator2);
			clientMenuButton.MenuItems.Add(this.recentHubsMenuItem);
			clientMenuButton.MenuItems.Add(this.recentDownloadsMenuItem);
			clientMenuButton.MenuItems.Add(this.clientSeparator3);
			clientMenuButton.MenuItems.Add(this.importQueueMenuItem);
			clientMenuButton.MenuItems.Add(this.messageLogsMenuItem);
			clientMenuButton.MenuItems.Add(this.refreshShareMenuItem);
			clientMenuButton.MenuItems.Add(this.clientSeparator4);
			clientMenuButton.MenuItems.Add(this.exitMenuItem);
			clientMenuButton.Shortcut     = Keys.None;
			clientMenuButton.Style        = ToolBarButtonStyle.PushButton;
			clientMenuButton.Tag          = null;
			clientMenuButton.Text         = "&Client";
			clientMenuButton.ToolBar      = this.mainMenuBar;
			clientMenuButton.ToolTip      = null;
			clientMenuButton.Visible      = true;
			clientMenuButton.DropDown    += new System.EventHandler(this.OnClientMenuDropDown);

			connectMenuItem.ClickHandler     = null;
			connectMenuItem.Icon             = null;
			connectMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			connectMenuItem.ImageIndex       = 3;
			connectMenuItem.ImageList        = this.smallImages;
			connectMenuItem.Index            = 0;
			connectMenuItem.OwnerDraw        = true;
			connectMenuItem.Shortcut         = Shortcut.CtrlO;
			connectMenuItem.Description      = "";
			connectMenuItem.Text             = "&Connect...";
			connectMenuItem.Click           += new System.EventHandler(this.OnConnectClicked);

			searchMenuItem.ClickHandler     = null;
			searchMenuItem.Icon             = null;
			searchMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			searchMenuItem.ImageIndex       = 15;
			searchMenuItem.ImageList        = this.smallImages;
			searchMenuItem.Index            = 1;
			searchMenuItem.OwnerDraw        = true;
			searchMenuItem.Shortcut         = Shortcut.CtrlShiftF;
			searchMenuItem.Description      = "";
			searchMenuItem.Text             = "&Search...";
			searchMenuItem.Click           += new System.EventHandler(this.OnSearchClicked);

			browseMenuItem.ClickHandler     = null;
			browseMenuItem.Icon             = null;
			browseMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			browseMenuItem.ImageIndex       = 46;
			browseMenuItem.ImageList        = this.smallImages;
			browseMenuItem.Index            = 2;
			browseMenuItem.OwnerDraw        = true;
			browseMenuItem.Description      = "";
			browseMenuItem.Text             = "&Browse...";
			browseMenuItem.Click           += new System.EventHandler(this.OnBrowseUserClicked);

			messageMenuItem.ClickHandler     = null;
			messageMenuItem.Icon             = null;
			messageMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			messageMenuItem.ImageIndex       = 16;
			messageMenuItem.ImageList        = this.smallImages;
			messageMenuItem.Index            = 3;
			messageMenuItem.OwnerDraw        = true;
			messageMenuItem.Description      = "";
			messageMenuItem.Text             = "&Message...";
			messageMenuItem.Click           += new System.EventHandler(this.OnMessageClicked);

			notepadMenuItem.ClickHandler     = null;
			notepadMenuItem.Icon             = null;
			notepadMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			notepadMenuItem.ImageIndex       = 66;
			notepadMenuItem.ImageList        = this.smallImages;
			notepadMenuItem.Index            = 4;
			notepadMenuItem.OwnerDraw        = true;
			notepadMenuItem.Description      = "";
			notepadMenuItem.Text             = "Notepad";
			notepadMenuItem.Click           += new System.EventHandler(this.OnNotepadClicked);

			preferencesMenuItem.ClickHandler     = null;
			preferencesMenuItem.Icon             = null;
			preferencesMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			preferencesMenuItem.ImageIndex       = 9;
			preferencesMenuItem.ImageList        = this.smallImages;
			preferencesMenuItem.Index            = 5;
			preferencesMenuItem.OwnerDraw        = true;
			preferencesMenuItem.Description      = "";
			preferencesMenuItem.Text             = "&Preferences...";
			preferencesMenuItem.Click           += new System.EventHandler(this.OnPreferencesClicked);

			clientSeparator1.ClickHandler     = null;
			clientSeparator1.Icon             = null;
			clientSeparator1.TransparentColor = Color.FromArgb(0, 128, 128);
			clientSeparator1.ImageIndex       = -1;
			clientSeparator1.ImageList        = null;
			clientSeparator1.Index            = 7;
			clientSeparator1.OwnerDraw        = true;
			clientSeparator1.Description      = "";
			clientSeparator1.Text             = "-";

			awayMenuItem.ClickHandler     = null;
			awayMenuItem.Icon             = null;
			awayMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			awayMenuItem.ImageIndex       = -1;
			awayMenuItem.ImageList        = this.smallImages;
			awayMenuItem.Index            = 8;
			awayMenuItem.OwnerDraw        = true;
			awayMenuItem.Description      = "";
			awayMenuItem.Text             = "Enter Away Mode";
			awayMenuItem.Click           += new System.EventHandler(this.OnAwayClicked);

			clientSeparator2.ClickHandler     = null;
			clientSeparator2.Icon             = null;
			clientSeparator2.TransparentColor = Color.FromArgb(0, 128, 128);
			clientSeparator2.ImageIndex       = -1;
			clientSeparator2.ImageList        = null;
			clientSeparator2.Index            = 9;
			clientSeparator2.OwnerDraw        = true;
			clientSeparator2.Description      = "";
			clientSeparator2.Text             = "-";

			recentHubsMenuItem.ClickHandler     = null;
			recentHubsMenuItem.Icon             = null;
			recentHubsMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			recentHubsMenuItem.ImageIndex       = -1;
			recentHubsMenuItem.ImageList        = null;
			recentHubsMenuItem.Index            = 10;
			recentHubsMenuItem.OwnerDraw        = true;
			recentHubsMenuItem.Description      = "";
			recentHubsMenuItem.Text             = "Recent Hubs";

			recentDownloadsMenuItem.ClickHandler     = null;
			recentDownloadsMenuItem.Icon             = null;
			recentDownloadsMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			recentDownloadsMenuItem.ImageIndex       = -1;
			recentDownloadsMenuItem.ImageList        = null;
			recentDownloadsMenuItem.Index            = 11;
			recentDownloadsMenuItem.OwnerDraw        = true;
			recentDownloadsMenuItem.Description      = "";
			recentDownloadsMenuItem.Text             = "Recent Downloads";

			clientSeparator3.ClickHandler     = null;
			clientSeparator3.Icon             = null;
			clientSeparator3.TransparentColor = Color.FromArgb(0, 128, 128);
			clientSeparator3.ImageIndex       = -1;
			clientSeparator3.ImageList        = null;
			clientSeparator3.Index            = 12;
			clientSeparator3.OwnerDraw        = true;
			clientSeparator3.Description      = "";
			clientSeparator3.Text             = "-";

			importQueueMenuItem.ClickHandler     = null;
			importQueueMenuItem.Icon             = null;
			importQueueMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			importQueueMenuItem.ImageIndex       = 75;
			importQueueMenuItem.ImageList        = this.smallImages;
			importQueueMenuItem.Index            = 13;
			importQueueMenuItem.OwnerDraw        = true;
			importQueueMenuItem.Description      = "";
			importQueueMenuItem.Text             = "Import Queue";
			importQueueMenuItem.Click           += new System.EventHandler(this.OnImportQueueClicked);

			messageLogsMenuItem.ClickHandler     = null;
			messageLogsMenuItem.Icon             = null;
			messageLogsMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			messageLogsMenuItem.ImageIndex       = 70;
			messageLogsMenuItem.ImageList        = this.smallImages;
			messageLogsMenuItem.Index            = 14;
			messageLogsMenuItem.OwnerDraw        = true;
			messageLogsMenuItem.Description      = "";
			messageLogsMenuItem.Text             = "Private Message Logs";
			messageLogsMenuItem.Click           += new System.EventHandler(this.OnMessageLogsClicked);

			refreshShareMenuItem.ClickHandler     = null;
			refreshShareMenuItem.Icon             = null;
			refreshShareMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			refreshShareMenuItem.ImageIndex       = 0;
			refreshShareMenuItem.ImageList        = this.smallImages;
			refreshShareMenuItem.Index            = 15;
			refreshShareMenuItem.OwnerDraw        = true;
			refreshShareMenuItem.Description      = "";
			refreshShareMenuItem.Text             = "Refresh Shared File List";
			refreshShareMenuItem.Click           += new System.EventHandler(this.OnRefreshShareClicked);

			clientSeparator4.ClickHandler     = null;
			clientSeparator4.Icon             = null;
			clientSeparator4.TransparentColor = Color.FromArgb(0, 128, 128);
			clientSeparator4.ImageIndex       = -1;
			clientSeparator4.ImageList        = null;
			clientSeparator4.Index            = 16;
			clientSeparator4.OwnerDraw        = true;
			clientSeparator4.Description      = "";
			clientSeparator4.Text             = "-";

			exitMenuItem.ClickHandler     = null;
			exitMenuItem.Icon             = null;
			exitMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			exitMenuItem.ImageIndex       = -1;
			exitMenuItem.ImageList        = null;
			exitMenuItem.Index            = 17;
			exitMenuItem.OwnerDraw        = true;
			exitMenuItem.Description      = "";
			exitMenuItem.Text             = "E&xit";
			exitMenuItem.Click           += new System.EventHandler(this.OnExitClicked);

			transfersMenuButton.Checked      = false;
			transfersMenuButton.ClickHandler = null;
			transfersMenuButton.ComboBox     = null;
			transfersMenuButton.Dropped      = false;
			transfersMenuButton.Enabled      = true;
			transfersMenuButton.Image        = null;
			transfersMenuButton.ImageIndex   = 76;
			transfersMenuButton.Index        = 1;
			transfersMenuButton.MenuItems.Add(this.resumeMenuItem);
			transfersMenuButton.MenuItems.Add(this.pauseMenuItem);
			transfersMenuButton.MenuItems.Add(this.skipMenuItem);
			transfersMenuButton.MenuItems.Add(this.stopMenuItem);
			transfersMenuButton.MenuItems.Add(this.transfersSeparator1);
			transfersMenuButton.MenuItems.Add(this.orderMenuItem);
			transfersMenuButton.MenuItems.Add(this.removeMenuItem);
			transfersMenuButton.MenuItems.Add(this.removeAllMenuItem);
			transfersMenuButton.MenuItems.Add(this.transfersSeparator2);
			transfersMenuButton.MenuItems.Add(this.deleteFilesMenuItem);
			transfersMenuButton.MenuItems.Add(this.moveFilesMenuItem);
			transfersMenuButton.MenuItems.Add(this.openFilesMenuItem);
			transfersMenuButton.MenuItems.Add(this.openFoldersMenuItem);
			transfersMenuButton.MenuItems.Add(this.findSimilarMenuItem);
			transfersMenuButton.MenuItems.Add(this.findExactMenuItem);
			transfersMenuButton.MenuItems.Add(this.autoCompleteMenuItem);
			transfersMenuButton.MenuItems.Add(this.transfersSeparator3);
			transfersMenuButton.MenuItems.Add(this.browseUsersMenuItem);
			transfersMenuButton.MenuItems.Add(this.messageUsersMenuItem);
			transfersMenuButton.Shortcut     = Keys.None;
			transfersMenuButton.Style        = ToolBarButtonStyle.PushButton;
			transfersMenuButton.Tag          = null;
			transfersMenuButton.Text         = "&Transfers";
			transfersMenuButton.ToolBar      = this.mainMenuBar;
			transfersMenuButton.ToolTip      = null;
			transfersMenuButton.Visible      = true;
			transfersMenuButton.DropDown    += new System.EventHandler(this.OnTransfersMenuDropDown);

			resumeMenuItem.ClickHandler     = null;
			resumeMenuItem.Icon             = null;
			resumeMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			resumeMenuItem.ImageIndex       = 14;
			resumeMenuItem.ImageList        = this.smallImages;
			resumeMenuItem.Index            = 0;
			resumeMenuItem.OwnerDraw        = true;
			resumeMenuItem.Description      = "";
			resumeMenuItem.Text             = "Resume";

			pauseMenuItem.ClickHandler     = null;
			pauseMenuItem.Icon             = null;
			pauseMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			pauseMenuItem.ImageIndex       = 50;
			pauseMenuItem.ImageList        = this.smallImages;
			pauseMenuItem.Index            = 1;
			pauseMenuItem.OwnerDraw        = true;
			pauseMenuItem.Description      = "";
			pauseMenuItem.Text             = "Pause";

			skipMenuItem.ClickHandler     = null;
			skipMenuItem.Icon             = null;
			skipMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			skipMenuItem.ImageIndex       = 49;
			skipMenuItem.ImageList        = this.smallImages;
			skipMenuItem.Index            = 2;
			skipMenuItem.OwnerDraw        = true;
			skipMenuItem.Description      = "";
			skipMenuItem.Text             = "Skip Files(s)";

			stopMenuItem.ClickHandler     = null;
			stopMenuItem.Icon             = null;
			stopMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			stopMenuItem.ImageIndex       = 48;
			stopMenuItem.ImageList        = this.smallImages;
			stopMenuItem.Index            = 3;
			stopMenuItem.OwnerDraw        = true;
			stopMenuItem.Description      = "";
			stopMenuItem.Text             = "Stop Transfer(s)";

			transfersSeparator1.ClickHandler     = null;
			transfersSeparator1.Icon             = null;
			transfersSeparator1.TransparentColor = Color.FromArgb(0, 128, 128);
			transfersSeparator1.ImageIndex       = -1;
			transfersSeparator1.ImageList        = null;
			transfersSeparator1.Index            = 4;
			transfersSeparator1.OwnerDraw        = true;
			transfersSeparator1.Description      = "";
			transfersSeparator1.Text             = "-";

			orderMenuItem.ClickHandler     = null;
			orderMenuItem.Icon             = null;
			orderMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			orderMenuItem.ImageIndex       = -1;
			orderMenuItem.ImageList        = null;
			orderMenuItem.Index            = 5;
			orderMenuItem.OwnerDraw        = true;
			orderMenuItem.Description      = "";
			orderMenuItem.Text             = "Order";

			removeMenuItem.ClickHandler     = null;
			removeMenuItem.Icon             = null;
			removeMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			removeMenuItem.ImageIndex       = 51;
			removeMenuItem.ImageList        = this.smallImages;
			removeMenuItem.Index            = 6;
			removeMenuItem.OwnerDraw        = true;
			removeMenuItem.Description      = "";
			removeMenuItem.Text             = "Remove";

			removeAllMenuItem.ClickHandler     = null;
			removeAllMenuItem.Icon             = null;
			removeAllMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			removeAllMenuItem.ImageIndex       = 63;
			removeAllMenuItem.ImageList        = this.smallImages;
			removeAllMenuItem.Index            = 7;
			removeAllMenuItem.OwnerDraw        = true;
			removeAllMenuItem.Description      = "";
			removeAllMenuItem.Text             = "Remove All";

			transfersSeparator2.ClickHandler     = null;
			transfersSeparator2.Icon             = null;
			transfersSeparator2.TransparentColor = Color.FromArgb(0, 128, 128);
			transfersSeparator2.ImageIndex       = -1;
			transfersSeparator2.ImageList        = null;
			transfersSeparator2.Index            = 8;
			transfersSeparator2.OwnerDraw        = true;
			transfersSeparator2.Description      = "";
			transfersSeparator2.Text             = "-";

			deleteFilesMenuItem.ClickHandler     = null;
			deleteFilesMenuItem.Icon             = null;
			deleteFilesMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			deleteFilesMenuItem.ImageIndex       = 54;
			deleteFilesMenuItem.ImageList        = this.smallImages;
			deleteFilesMenuItem.Index            = 9;
			deleteFilesMenuItem.OwnerDraw        = true;
			deleteFilesMenuItem.Description      = "";
			deleteFilesMenuItem.Text             = "Delete File(s)";

			moveFilesMenuItem.ClickHandler     = null;
			moveFilesMenuItem.Icon             = null;
			moveFilesMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			moveFilesMenuItem.ImageIndex       = 55;
			moveFilesMenuItem.ImageList        = this.smallImages;
			moveFilesMenuItem.Index            = 10;
			moveFilesMenuItem.OwnerDraw        = true;
			moveFilesMenuItem.Description      = "";
			moveFilesMenuItem.Text             = "Move File(s)";

			openFilesMenuItem.ClickHandler     = null;
			openFilesMenuItem.Icon             = null;
			openFilesMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			openFilesMenuItem.ImageIndex       = 47;
			openFilesMenuItem.ImageList        = this.smallImages;
			openFilesMenuItem.Index            = 11;
			openFilesMenuItem.OwnerDraw        = true;
			openFilesMenuItem.Description      = "";
			openFilesMenuItem.Text             = "Open File(s)";

			openFoldersMenuItem.ClickHandler     = null;
			openFoldersMenuItem.Icon             = null;
			openFoldersMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			openFoldersMenuItem.ImageIndex       = 20;
			openFoldersMenuItem.ImageList        = this.smallImages;
			openFoldersMenuItem.Index            = 12;
			openFoldersMenuItem.OwnerDraw        = true;
			openFoldersMenuItem.Description      = "";
			openFoldersMenuItem.Text             = "Open Folder(s)";

			findSimilarMenuItem.ClickHandler     = null;
			findSimilarMenuItem.Icon             = null;
			findSimilarMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			findSimilarMenuItem.ImageIndex       = 15;
			findSimilarMenuItem.ImageList        = this.smallImages;
			findSimilarMenuItem.Index            = 13;
			findSimilarMenuItem.OwnerDraw        = true;
			findSimilarMenuItem.Description      = "";
			findSimilarMenuItem.Text             = "Find Simliar Files";

			findExactMenuItem.ClickHandler     = null;
			findExactMenuItem.Icon             = null;
			findExactMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			findExactMenuItem.ImageIndex       = 76;
			findExactMenuItem.ImageList        = this.smallImages;
			findExactMenuItem.Index            = 14;
			findExactMenuItem.OwnerDraw        = true;
			findExactMenuItem.Description      = "";
			findExactMenuItem.Text             = "Find Exact Copy";

			autoCompleteMenuItem.ClickHandler     = null;
			autoCompleteMenuItem.Icon             = null;
			autoCompleteMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			autoCompleteMenuItem.ImageIndex       = 77;
			autoCompleteMenuItem.ImageList        = this.smallImages;
			autoCompleteMenuItem.Index            = 15;
			autoCompleteMenuItem.OwnerDraw        = true;
			autoCompleteMenuItem.Description      = "";
			autoCompleteMenuItem.Text             = "Auto Complete";

			transfersSeparator3.ClickHandler     = null;
			transfersSeparator3.Icon             = null;
			transfersSeparator3.TransparentColor = Color.FromArgb(0, 128, 128);
			transfersSeparator3.ImageIndex       = -1;
			transfersSeparator3.ImageList        = null;
			transfersSeparator3.Index            = 16;
			transfersSeparator3.OwnerDraw        = true;
			transfersSeparator3.Description      = "";
			transfersSeparator3.Text             = "-";

			browseUsersMenuItem.ClickHandler     = null;
			browseUsersMenuItem.Icon             = null;
			browseUsersMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			browseUsersMenuItem.ImageIndex       = 5;
			browseUsersMenuItem.ImageList        = this.smallImages;
			browseUsersMenuItem.Index            = 17;
			browseUsersMenuItem.OwnerDraw        = true;
			browseUsersMenuItem.Description      = "";
			browseUsersMenuItem.Text             = "Browse User(s)";

			messageUsersMenuItem.ClickHandler     = null;
			messageUsersMenuItem.Icon             = null;
			messageUsersMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			messageUsersMenuItem.ImageIndex       = 16;
			messageUsersMenuItem.ImageList        = this.smallImages;
			messageUsersMenuItem.Index            = 18;
			messageUsersMenuItem.OwnerDraw        = true;
			messageUsersMenuItem.Description      = "";
			messageUsersMenuItem.Text             = "Message User(s)";

			operatorMenuButton.Checked      = false;
			operatorMenuButton.ClickHandler = null;
			operatorMenuButton.ComboBox     = null;
			operatorMenuButton.Dropped      = false;
			operatorMenuButton.Enabled      = true;
			operatorMenuButton.Image        = null;
			operatorMenuButton.ImageIndex   = -1;
			operatorMenuButton.Index        = 2;
			operatorMenuButton.MenuItems.Add(this.kickMenuItem);
			operatorMenuButton.MenuItems.Add(this.redirectMenuItem);
			operatorMenuButton.Shortcut     = Keys.None;
			operatorMenuButton.Style        = ToolBarButtonStyle.PushButton;
			operatorMenuButton.Tag          = null;
			operatorMenuButton.Text         = "Operator";
			operatorMenuButton.ToolBar      = this.mainMenuBar;
			operatorMenuButton.ToolTip      = null;
			operatorMenuButton.Visible      = false;								// This option is set to visible if Operator.
			operatorMenuButton.DropDown    += new System.EventHandler(this.OnOperatorMenuDropDown);

			kickMenuItem.ClickHandler     = null;
			kickMenuItem.Icon             = null;
			kickMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			kickMenuItem.ImageIndex       = 37;
			kickMenuItem.ImageList        = this.smallImages;
			kickMenuItem.Index            = 0;
			kickMenuItem.OwnerDraw        = true;
			kickMenuItem.Description      = "";
			kickMenuItem.Text             = "Kick";
			kickMenuItem.Click           += new System.EventHandler(this.OnKickClicked);

			redirectMenuItem.ClickHandler     = null;
			redirectMenuItem.Icon             = null;
			redirectMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			redirectMenuItem.ImageIndex       = 38;
			redirectMenuItem.ImageList        = this.smallImages;
			redirectMenuItem.Index            = 1;
			redirectMenuItem.OwnerDraw        = true;
			redirectMenuItem.Description      = "";
			redirectMenuItem.Text             = "Redirect";
			redirectMenuItem.Click           += new System.EventHandler(this.OnRedirectClicked);

			windowMenuButton.Checked      = false;
			windowMenuButton.ClickHandler = null;
			windowMenuButton.ComboBox     = null;
			windowMenuButton.Dropped      = false;
			windowMenuButton.Enabled      = true;
			windowMenuButton.Image        = null;
			windowMenuButton.ImageIndex   = -1;
			windowMenuButton.Index        = 3;
			windowMenuButton.Shortcut     = Keys.None;
			windowMenuButton.Style        = ToolBarButtonStyle.PushButton;
			windowMenuButton.Tag          = null;
			windowMenuButton.Text         = "Window";
			windowMenuButton.ToolBar      = this.mainMenuBar;
			windowMenuButton.ToolTip      = null;
			windowMenuButton.Visible      = true;
			windowMenuButton.DropDown    += new System.EventHandler(this.OnWindowMenuDropDown);

			buttonsBar.Appearance = ToolBarAppearance.Normal;
			buttonsBar.Dock       = System.Windows.Forms.DockStyle.Top;
			buttonsBar.ImageList  = this.smallImages;
			buttonsBar.Items.AddRange(new ToolBarButtonItem[] { this.connectButton, this.buttonsSeparator1, this.transfersButton, this.buttonsSeparator2, this.preferencesButton, this.helpButton });
			buttonsBar.Location   = new System.Drawing.Point(9, 26);
			buttonsBar.Name       = "tlbButtons";
			buttonsBar.Size       = new System.Drawing.Size(291, 22);
			buttonsBar.TabIndex   = 0;
			buttonsBar.TabStop    = false;

			connectButton.Checked      = false;
			connectButton.ClickHandler = null;
			connectButton.ComboBox     = null;
			connectButton.Dropped      = false;
			connectButton.Enabled      = true;
			connectButton.Image        = null;
			connectButton.ImageIndex   = 3;
			connectButton.Index        = 0;
			connectButton.Shortcut     = Keys.None;
			connectButton.Style        = ToolBarButtonStyle.PushButton;
			connectButton.Tag          = null;
			connectButton.Text         = "Connect";
			connectButton.ToolBar      = this.buttonsBar;
			connectButton.ToolTip      = null;
			connectButton.Visible      = true;
			connectButton.Click       += new System.EventHandler(this.OnConnectClicked);

			buttonsSeparator1.Checked      = false;
			buttonsSeparator1.ClickHandler = null;
			buttonsSeparator1.ComboBox     = null;
			buttonsSeparator1.Dropped      = false;
			buttonsSeparator1.Enabled      = true;
			buttonsSeparator1.Image        = null;
			buttonsSeparator1.ImageIndex   = 1;
			buttonsSeparator1.Index        = 1;
			buttonsSeparator1.Shortcut     = Keys.None;
			buttonsSeparator1.Style        = ToolBarButtonStyle.Separator;
			buttonsSeparator1.Tag          = null;
			buttonsSeparator1.Text         = null;
			buttonsSeparator1.ToolBar      = this.buttonsBar;
			buttonsSeparator1.ToolTip      = null;
			buttonsSeparator1.Visible      = true;

			transfersButton.Checked      = false;
			transfersButton.ClickHandler = null;
			transfersButton.ComboBox     = null;
			transfersButton.Dropped      = false;
			transfersButton.Enabled      = true;
			transfersButton.Image        = null;
			transfersButton.ImageIndex   = 14;
			transfersButton.Index        = 2;
			transfersButton.Shortcut     = Keys.None;
			transfersButton.Style        = ToolBarButtonStyle.PushButton;
			transfersButton.Tag          = null;
			transfersButton.Text         = "Transfers";
			transfersButton.ToolBar      = this.buttonsBar;
			transfersButton.ToolTip      = null;
			transfersButton.Visible      = true;
			transfersButton.Click       += new System.EventHandler(this.OnTransfersClicked);

			buttonsSeparator2.Checked      = false;
			buttonsSeparator2.ClickHandler = null;
			buttonsSeparator2.ComboBox     = null;
			buttonsSeparator2.Dropped      = false;
			buttonsSeparator2.Enabled      = true;
			buttonsSeparator2.Image        = null;
			buttonsSeparator2.ImageIndex   = -1;
			buttonsSeparator2.Index        = 3;
			buttonsSeparator2.Shortcut     = Keys.None;
			buttonsSeparator2.Style        = ToolBarButtonStyle.Separator;
			buttonsSeparator2.Tag          = null;
			buttonsSeparator2.Text         = null;
			buttonsSeparator2.ToolBar      = this.buttonsBar;
			buttonsSeparator2.ToolTip      = null;
			buttonsSeparator2.Visible      = true;

			preferencesButton.Checked      = false;
			preferencesButton.ClickHandler = null;
			preferencesButton.ComboBox     = null;
			preferencesButton.Dropped      = false;
			preferencesButton.Enabled      = true;
			preferencesButton.Image        = null;
			preferencesButton.ImageIndex   = 9;
			preferencesButton.Index        = 4;
			preferencesButton.Shortcut     = Keys.None;
			preferencesButton.Style        = ToolBarButtonStyle.PushButton;
			preferencesButton.Tag          = null;
			preferencesButton.Text         = "Preferences";
			preferencesButton.ToolBar      = this.buttonsBar;
			preferencesButton.ToolTip      = null;
			preferencesButton.Visible      = true;
			preferencesButton.Click       += new System.EventHandler(this.OnPreferencesClicked);

			helpButton.Checked      = false;
			helpButton.ClickHandler = null;
			helpButton.ComboBox     = null;
			helpButton.Dropped      = false;
			helpButton.Enabled      = true;
			helpButton.Image        = null;
			helpButton.ImageIndex   = 6;
			helpButton.Index        = 5;
			helpButton.Shortcut     = Keys.None;
			helpButton.Style        = ToolBarButtonStyle.PushButton;
			helpButton.Tag          = null;
			helpButton.Text         = "Help";
			helpButton.ToolBar      = this.buttonsBar;
			helpButton.ToolTip      = null;
			helpButton.Visible      = true;
			helpButton.Click       += new System.EventHandler(this.OnHelpClicked);

			searchBar.Appearance = ToolBarAppearance.Normal;
			searchBar.Dock       = System.Windows.Forms.DockStyle.Top;
			searchBar.ImageList  = this.smallImages;
			searchBar.Location   = new System.Drawing.Point(9, 50);
			searchBar.Name       = "tlbSearch";
			searchBar.Size       = new System.Drawing.Size(291, 4);
			searchBar.TabIndex   = 0;
			searchBar.TabStop    = false;

			viewsTabs.MinimalDrawingPerformance = false;
			viewsTabs.Dock          = DockStyle.Fill;
			viewsTabs.HotTrack      = true;
			viewsTabs.ShowClose     = true;
			viewsTabs.ImageList     = this.smallImages;
			viewsTabs.Location      = new System.Drawing.Point(0, 80);
			viewsTabs.Name          = "tbsViews";
			viewsTabs.SelectedIndex = 0;
			viewsTabs.SelectedTab   = this.welcomeTab;
			viewsTabs.Size          = new System.Drawing.Size(776, 214);
			viewsTabs.TabIndex      = 6;
			viewsTabs.TabPages.AddRange(new wbb.Magic.Controls.TabPage[1]	{
													this.welcomeTab
												  });
			viewsTabs.ClosePressed += new EventHandler(this.OnViewsClosePressed);

			welcomeTab.Controls.Add(this.welcomeInfoPanel);
			welcomeTab.Controls.Add(this.welcomeBrowser);
			welcomeTab.ImageIndex = 19;
			welcomeTab.Location   = new System.Drawing.Point(0, 0);
			welcomeTab.Name       = "tabWelcome";
			welcomeTab.Size       = new System.Drawing.Size(776, 189);
			welcomeTab.TabIndex   = 3;
			welcomeTab.Title      = "Welcome";

			welcomeInfoPanel.Anchor          = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			welcomeInfoPanel.BackColor       = SystemColors.ControlDark;
			welcomeInfoPanel.IdentityText    = "";
			welcomeInfoPanel.Font            = new Font("Verdana", 12F, System.Drawing.FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			welcomeInfoPanel.ForeColor       = SystemColors.ControlLightLight;
			welcomeInfoPanel.SubtitleText    = "Welcome To Direct Connect";
			welcomeInfoPanel.Location        = new System.Drawing.Point(0, 0);
			welcomeInfoPanel.Name            = "welcomeInfoPanel";
			welcomeInfoPanel.DescriptionText = "";
			welcomeInfoPanel.Size            = new System.Drawing.Size(776, 20);
			welcomeInfoPanel.TabIndex        = 1;

			welcomeBrowser.Anchor            = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			welcomeBrowser.ContainingControl = this;
			welcomeBrowser.Enabled           = true;
			welcomeBrowser.Location          = new System.Drawing.Point(0, 20);
			welcomeBrowser.OcxState          = ((System.Windows.Forms.AxHost.State)(resources.GetObject("bwsWelcome.OcxState")));
			welcomeBrowser.Size              = new System.Drawing.Size(776, 168);
			welcomeBrowser.TabIndex          = 0;

			topPanel.Controls.Add(adsPanel);
			topPanel.Controls.Add(toolbarsPanel);
			topPanel.Dock     = System.Windows.Forms.DockStyle.Top;
			topPanel.Location = new System.Drawing.Point(0, 0);
			topPanel.Name     = "panel1";
			topPanel.Size     = new System.Drawing.Size(776, 80);
			topPanel.TabIndex = 9;

			adsPanel.Anchor    = AnchorStyles.Top | AnchorStyles.Right;
			adsPanel.BackColor = SystemColors.ScrollBar;
			adsPanel.Controls.Add(webBrowserPanel);
			adsPanel.Location  = new System.Drawing.Point(304, 0);
			adsPanel.Name      = "pnlAds";
			adsPanel.Size      = new System.Drawing.Size(472, 80);
			adsPanel.TabIndex  = 8;

			webBrowserPanel.Anchor       = AnchorStyles.Top | AnchorStyles.Right;
			webBrowserPanel.BackColor    = SystemColors.ScrollBar;
			webBrowserPanel.BorderColor  = SystemColors.ControlDark;
			webBrowserPanel.BorderStyle  = BorderStyle.Fixed3D;
			webBrowserPanel.Controls.Add(bannerBrowser);
			webBrowserPanel.Location     = new System.Drawing.Point(0, 8);
			webBrowserPanel.Name         = "pnlWebBrowser";
			webBrowserPanel.Size         = new System.Drawing.Size(472, 64);
			webBrowserPanel.TabIndex     = 0;

			bannerBrowser.Anchor             = AnchorStyles.Top | AnchorStyles.Right;
			bannerBrowser.BackColor          = SystemColors.ScrollBar;
			bannerBrowser.ContainingControl  = this;
			bannerBrowser.Enabled            = true;
			bannerBrowser.Location           = new System.Drawing.Point(-13, -17);
			bannerBrowser.OcxState           = ((System.Windows.Forms.AxHost.State)(resources.GetObject("bwsBanner.OcxState")));
			bannerBrowser.Size               = new System.Drawing.Size(500, 150);
			bannerBrowser.TabIndex           = 1;

			toolbarsPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			toolbarsPanel.Controls.Add(toolbarsRebar);
			toolbarsPanel.Location = new System.Drawing.Point(0, 0);
			toolbarsPanel.Name     = "pnlToolbars";
			toolbarsPanel.Size     = new System.Drawing.Size(304, 80);
			toolbarsPanel.TabIndex = 5;

			toolbarsRebar.BackColor     = SystemColors.Control;
			toolbarsRebar.Bands.Add(this.mainMenuBar);
			toolbarsRebar.Bands.Add(this.buttonsBar);
			toolbarsRebar.Bands.Add(this.searchBar);
			toolbarsRebar.Dock          = System.Windows.Forms.DockStyle.Top;
			toolbarsRebar.Location      = new System.Drawing.Point(0, 0);
			toolbarsRebar.Name          = "rebToolbars";
			toolbarsRebar.Size          = new System.Drawing.Size(304, 54);
			toolbarsRebar.TabIndex      = 1;
			toolbarsRebar.TabStop       = false;
			toolbarsRebar.Text          = "reBar1";

			transfersSplitter.Dock          = DockStyle.Bottom;
			transfersSplitter.Location      = new System.Drawing.Point(0, 294);
			transfersSplitter.Name          = "splTransfers";
			transfersSplitter.Size          = new System.Drawing.Size(776, 8);
			transfersSplitter.TabIndex      = 10;
			transfersSplitter.TabStop       = false;

			adTimer.Enabled       = true;
			adTimer.Interval      = 10000;
			adTimer.Tick         += new System.EventHandler(this.OnAdTimerTick);

			largeImages.ColorDepth    = System.Windows.Forms.ColorDepth.Depth24Bit;
			largeImages.ImageSize     = new System.Drawing.Size(32, 32);
			largeImages.ImageStream   = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgBigIcons.ImageStream")));
			largeImages.TransparentColor = System.Drawing.Color.Transparent;

			statsMenuItem.ClickHandler     = null;
			statsMenuItem.Icon             = null;
			statsMenuItem.TransparentColor = Color.FromArgb(0, 128, 128);
			statsMenuItem.ImageIndex       = 79;
			statsMenuItem.ImageList        = this.smallImages;
			statsMenuItem.Index            = 6;
			statsMenuItem.OwnerDraw        = true;
			statsMenuItem.Description      = "";
			statsMenuItem.Text             = "Stats";
			statsMenuItem.Click           += new System.EventHandler(this.OnShowStatsClicked);

			// Setup the form...

			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			ClientSize = new System.Drawing.Size(776, 422);
            Controls.Add(viewsTabs);
            Controls.Add(transfersSplitter);
            Controls.Add(topPanel);
            Controls.Add(transfersPanel);
			Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			Name = "DirectConnectForm";
			Text = "Direct Connect";
			Resize       += new EventHandler(this.OnFormResize);
			Closing += new System.ComponentModel.CancelEventHandler(this.OnFormClosing);
			Load += new System.EventHandler(this.OnFormLoad);
            transfersPanel.ResumeLayout(false);
            transfersTabs.ResumeLayout(false);
            downloadingTab.ResumeLayout(false);
            uploadingTab.ResumeLayout(false);
            waitingTab.ResumeLayout(false);
            waitingPanel.ResumeLayout(false);
            finishedTab.ResumeLayout(false);
            viewsTabs.ResumeLayout(false);
            welcomeTab.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.welcomeBrowser)).EndInit();
            topPanel.ResumeLayout(false);
            adsPanel.ResumeLayout(false);
            webBrowserPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.bannerBrowser)).EndInit();
            toolbarsPanel.ResumeLayout(false);
            ResumeLayout(false);
		}
			
        /// <summary>
        /// If "Minimize to (left) Tray" is enabled.
        /// Called when UI preference "dcMinimizeToSystemTray" is changed.
        /// </summary>
        public void ApplyTrayMinimizeSetting()
        {
            // Defaults to true when the preference is unset, the same default OnFormResize uses
            // when deciding to hide on minimize.
            trayIcon.Visible = DirectConnectApp.Shared.Preferences.GetBool("dcMinimizeToSystemTray", true);
        }

        /// <summary>
        /// Creates the Connect view only if none exists, then focuses it, so repeated clicks reuse
        /// one view.
        /// </summary>
        public void ConnectToHub()
        {
            if (ConnectView.Current == null) AppContext.Shared.CreateView("Connect");
            AppContext.Shared.FocusWindow(ConnectView.Current);
        }
        private void OnConnectClicked(object sender, EventArgs e)
        {
            ConnectToHub();
        }
        private void OnAwayClicked(object sender, EventArgs ji)
        {
            // Flips the manual away flag; UpdateClientMenu reads it to switch the item's text and
            // image on the next drop-down.
            DirectConnectApp.Shared.ManualAway = !DirectConnectApp.Shared.ManualAway;
        }

        public void OpenSearch()
        {
            // Opens the search panel with an empty query.
            SearchPanel.Shared.Search("");
        }
        public void OnSearchClicked(object sender, EventArgs e)
        {
            // searchBox.Enabled is the connected flag set by SetConnectedState, so this menu
            // command does nothing while disconnected.
            if (searchBox.Enabled)
                this.OpenSearch();
        }
        /// <summary>
        /// Shows the transfers panel when it is hidden; a shown panel stays as it is.
        /// </summary>
        public void ShowTransfers()
        {
            if (transfersPanel.Height == 0)
                ToggleTransfers();
        }
        /// <summary>
        /// Hides or shows the transfers panel by moving its height into or out of the views tab.
        /// Example: panel 120 and views 214; hiding stores 120, sets the panel to 0, views to 334
        /// and the splitter to 0. Showing puts back 120, 214 and 8. LockWindowUpdate freezes
        /// drawing of the form until the final call with IntPtr.Zero.
        /// </summary>
        private void ToggleTransfers()
        {
            eb.Win32.LockWindowUpdate(this.Handle);
            // The first call records the current height, so a show that happens before any hide
            // still has a height to restore.
            if (hiddenTransfersHeight == -1)
                hiddenTransfersHeight = transfersPanel.Height;
            if (transfersPanel.Height == 0)
            {
                transfersPanel.Size = new Size(transfersPanel.Size.Width, hiddenTransfersHeight);
                viewsTabs.Size = new Size(viewsTabs.Size.Width, viewsTabs.Size.Height - hiddenTransfersHeight);
                transfersSplitter.Height = 8;
            }
            else
            {
                hiddenTransfersHeight = transfersPanel.Height;
                transfersPanel.Size = new Size(transfersPanel.Size.Width, 0);
                viewsTabs.Size = new Size(viewsTabs.Size.Width, viewsTabs.Size.Height + hiddenTransfersHeight);
                transfersSplitter.Height = 0;
            }
            // Saves before drawing is unlocked; SaveLayout ignores this until Load has finished.
            SaveLayout();
            eb.Win32.LockWindowUpdate(System.IntPtr.Zero);
        }
        /// <summary>
        /// Persists only after layoutLoaded is set. A zero height is never stored as the panel
        /// height, so while the panel is hidden the last visible height stays in preferences next
        /// to the hidden flag.
        /// </summary>
        private void SaveLayout()
        {
            if (layoutLoaded)
            {
                if (transfersPanel.Height != 0)
                    DirectConnectApp.Shared.Preferences.SetInt("GUI.MainForm.TransfersHeight", transfersPanel.Height);
                DirectConnectApp.Shared.Preferences.SetBool("GUI.MainForm.TransfersHidden", transfersPanel.Height == 0);
                DirectConnectApp.Shared.Preferences.SetInt("GUI.MainForm.QueueUsersWitdh", queueUsersList.Width);
            }
        }
        private void OnTransfersClicked(object sender, EventArgs e)
        {
            ToggleTransfers();
        }
        /// <summary>
        /// Passes this form's small image list to the preferences form before showing, focusing and
        /// refreshing it.
        /// </summary>
        public void ShowSettingsForm()
        {
            PreferencesForm.Shared.ApplyImageList(smallImages);
            PreferencesForm.Shared.Show();
            PreferencesForm.Shared.Focus();
            PreferencesForm.Shared.Refresh();
        }
        private void OnPreferencesClicked(object sender, EventArgs e)
        {
            ShowSettingsForm();
        }
        /// <summary>
        /// Uses the active hub's selected name to build the log path as log folder + name + ".txt",
        /// and does nothing when no name is selected.
        /// </summary>
        private void OnMessageLogClicked(object sender, EventArgs e)
        {
            string user = DirectConnectApp.Shared.ActiveHub;
            if (user != null)
            {
                TransferPanel.Shared.OpenPath(AppSettings.GetLogFolder() + user + ".txt", false);
            }
        }
        private void OnMessageClicked(object sender, EventArgs e)
        {
            HubSession.ShowActiveView();
        }
        /// <summary>
        /// Needs both an active session and a selected name; the session decides what to open from
        /// its own selection.
        /// </summary>
        private void OnBrowseUserClicked(object sender, EventArgs e)
        {
            HubSession session = DirectConnectApp.Shared.ActiveConnection;
            string user = DirectConnectApp.Shared.ActiveHub;
            if (session != null && user != null)
            {
                session.OpenSelected();
            }
        }
        private void OnSearchButtonAction(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Runs once when the form is first shown: creates the ad rotator so timer ticks start
        /// doing work, loads the two local pages, restores column layouts and window bounds, then
        /// the transfers and queue-user sizes.
        /// </summary>
        private void OnFormLoad(object sender, EventArgs e)
        {
            adRotator = new MainLayout.AdRotator(bannerBrowser);
            NavigateBrowser(Application.StartupPath + "\\DefaultBanner.htm", bannerBrowser);
            NavigateBrowser(Application.StartupPath + "\\DCOline.htm", welcomeBrowser);
            DirectConnectApp.Shared.RestoreColumns(downloadsList, "MainWindow");
            DirectConnectApp.Shared.RestoreColumns(uploadsList, "MainWindow");
            DirectConnectApp.Shared.RestoreColumns(queueList, "MainWindow");
            DirectConnectApp.Shared.RestoreColumns(queueUsersList, "MainWindow");
            DirectConnectApp.Shared.RestoreColumns(historyList, "MainWindow");
            DirectConnectApp.Shared.RestoreWindowBounds(this, 16, 16, 565, 768);
            try
            {
                int minViewsHeight = 128;
                // The result is clamped so the views tab keeps at least 128 px. For example a
                // client height of 422 with viewsTabs.Top at 80 allows at most 422 - 80 - 128 =
                // 214, so a stored 300 becomes 214.
                transfersPanel.Height = DirectConnectApp.Shared.Preferences.GetInt("GUI.MainForm.TransfersHeight", 0, 1024, minViewsHeight);
                if (transfersPanel.Height > ClientSize.Height - viewsTabs.Top - minViewsHeight)
                {
                    transfersPanel.Height = ClientSize.Height - viewsTabs.Top - minViewsHeight;
                }
                queueUsersList.Width = DirectConnectApp.Shared.Preferences.GetInt("GUI.MainForm.QueueUsersWitdh", 0, Width, 196);
            }
            catch
            {
                // Any failure while reading or applying the stored sizes falls back to a 64 px
                // transfers panel.
                transfersPanel.Height = 64;
            }
            bool hidden = DirectConnectApp.Shared.Preferences.GetBool("GUI.MainForm.TransfersHidden", false);
            if (hidden)
            {
                // Toggling here records the restored height as the one to show later. Because
                // layoutLoaded is still false, the SaveLayout call inside ToggleTransfers writes
                // nothing, so the stored values survive.
                ToggleTransfers();
            }
            // From here on, resizes and toggles are written back to preferences.
            layoutLoaded = true;
        }
        /// <summary>
        /// Attached to both Activated and Shown; the flag limits InitTimers to the first of them.
        /// </summary>
        private void OnFormActivated(object sender, EventArgs e)
        {
            if (!timersStarted)
            {
                DirectConnectApp.Shared.InitTimers(this);
                timersStarted = true;
            }
            ResetTrayIcon();
        }
        /// <summary>
        /// The COM Navigate call takes its optional arguments by ref as objects, so one boxed empty
        /// string is passed for all four. Navigation exceptions are swallowed, so a missing page or
        /// a bad URL fails silently.
        /// </summary>
        public void NavigateBrowser(string URL, AxSHDocVw.AxWebBrowser browser)
        {
            AssertHelper.Assert(browser != null);
            object empty = "";
            try
            {
                browser.Navigate(URL, ref empty, ref empty, ref empty, ref empty);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Loads the help URL into the welcome browser and brings the welcome tab forward,
        /// reinserting it first if it was closed.
        /// </summary>
        public void showHelp()
        {
            NavigateBrowser(UiStrings.HelpUrl, welcomeBrowser);
            welcomeBrowser.Select();
            viewsTabs.SelectedTab = ShowWelcomeTab();
        }
        /// <summary>
        /// The welcome tab is removed rather than disposed when closed, so it can be put back at
        /// position 0 and returned for selection.
        /// </summary>
        private wbb.Magic.Controls.TabPage ShowWelcomeTab()
        {
            if (!viewsTabs.TabPages.Contains(welcomeTab))
            {
                viewsTabs.TabPages.Insert(0, welcomeTab);
            }
            return welcomeTab;
        }
        /// <summary>
        /// QueueDownloadList returns -1 on failure and otherwise the number of files queued, which
        /// the success message reports; a cancelled dialog shows nothing.
        /// </summary>
        private void OnImportQueueClicked(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Direct Connect 1.0 Queue (*.config)|*.config|XML Queue (*.xml)|*.xml|All Files (*.*)|*.*";
            if (dialog.ShowDialog(this) == DialogResult.OK && dialog.FileName != null)
            {
                int count = DirectConnectApp.Shared.QueueDownloadList(dialog.FileName);
                if (count != -1)
                {
                    MessageBox.Show(count + " files were successfully imported into your queue.", "Queue Import");
                    return;
                }
                MessageBox.Show("This queue had errors and could not be imported. No files were modified.", "Queue Import");
            }
        }
        private void OnMessageLogsClicked(object sender, EventArgs e)
        {
            TransferPanel.Shared.OpenPath(AppSettings.GetLogFolder(), true);
        }
        private void OnHelpClicked(object sender, EventArgs e)
        {
            showHelp();
        }
        private void OnNotepadClicked(object sender, EventArgs e)
        {
            NotesForm.Display();
        }
        /// <summary>
        /// Keys.Enter and Keys.Return are the same enum value, so either test matches. The box is
        /// cleared before the search starts; the toolbar button in OnSearchButtonClick leaves the
        /// text in place.
        /// </summary>
        private void OnSearchBoxKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                string text = searchBox.Text;
                searchBox.Text = "";
                SearchPanel.Shared.Search(text);
            }
        }
        private void OnSearchButtonClick(object sender, EventArgs e)
        {
            string text = searchBox.Text;
            SearchPanel.Shared.Search(text);
        }
        public HistoryComboBox GetSearchBox()
        {
            return searchBox;
        }
        /// <summary>
        /// Search box and button are enabled together. When disconnected with no connected session,
        /// the box shows the connect-first prompt as its text. On reconnection that prompt is
        /// replaced by the first history entry, or cleared when the history is empty; text the user
        /// typed is left alone.
        /// </summary>
        public void SetConnectedState(bool to)
        {
            searchButton.Enabled = searchBox.Enabled = to;
            if (!to && HubSession.ConnectedSessionCount() == 0)
            {
                searchButton.ToolTip = UiStrings.ConnectFirstMessage;
                searchBox.Text = UiStrings.ConnectFirstMessage;
            }
            else
            {
                searchButton.ToolTip = "";
            }
            if (to && searchBox.Text.Equals(UiStrings.ConnectFirstMessage))
            {
                if (searchBox.Items.Count > 0)
                {
                    searchBox.Text = searchBox.Items[0].ToString();
                    return;
                }
                searchBox.Text = "";
            }
        }
        private void OnExitClicked(object sender, EventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Runs on every close path: the Exit item, the tray Exit item and the window's close box.
        /// </summary>
        private void OnFormClosing(object sender, CancelEventArgs e)
        {
            // Words for zero to ten. A count from 1 to 10 is shown as a word and anything larger
            // as digits, for example 3 gives the ThreeLabel text and 12 gives "12".
            string[] numbers = new string[11]
            {
                UiStrings.ZeroLabel,
                UiStrings.OneLabel,
                UiStrings.TwoLabel,
                UiStrings.ThreeLabel,
                UiStrings.FourLabel,
                UiStrings.FiveLabel,
                UiStrings.SixLabel,
                UiStrings.SevenLabel,
                UiStrings.EightLabel,
                UiStrings.NineLabel,
                UiStrings.TenLabel
            };
            // Count of the collection the transfer engine returns; only a positive count triggers
            // the confirmation below.
            int transfers = TransferPanel.Shared.Engine.gzc().Count;
            // Confirmation is asked only while transfers are running. Answering No
            // cancels the close and skips all saving below.
            if (transfers > 0)
            {
                string count = transfers.ToString();
                if (transfers > 0 && transfers < numbers.Length)
                {
                    count = numbers[transfers];
                }
                string message = UiStrings.YouHavePrefix + count;
                // The suffix picks singular wording only for exactly one transfer.
                message += transfers == 1 ? UiStrings.SingleTransferExitSuffix : UiStrings.MultipleTransfersExitSuffix;
                e.Cancel = MessageBox.Show(this, message, UiStrings.ExitDirectConnectTitle, MessageBoxButtons.YesNo) == DialogResult.No;
            }
            if (!e.Cancel)
            {
                // Bounds are saved only in the normal state, so a maximized or minimized window
                // does not overwrite the stored normal size.
                if (WindowState == FormWindowState.Normal)
                {
                    DirectConnectApp.Shared.SaveWindowBounds(this);
                }
                DirectConnectApp.Shared.SaveColumns(downloadsList, "MainWindow");
                DirectConnectApp.Shared.SaveColumns(uploadsList, "MainWindow");
                DirectConnectApp.Shared.SaveColumns(queueList, "MainWindow");
                DirectConnectApp.Shared.SaveColumns(queueUsersList, "MainWindow");
                DirectConnectApp.Shared.SaveColumns(historyList, "MainWindow");
                DirectConnectApp.Shared.SaveState();
                // Disposing the tray icon removes it from the notification area as the form
                // closes.
                trayIcon.Dispose();
            }
        }
        /// <summary>
        /// Non-welcome tabs are closed through AppContext. The welcome tab is only removed from the
        /// strip so ShowWelcomeTab can reinsert it later; with no selected tab nothing happens.
        /// </summary>
        private void CloseSelectedTab()
        {
            wbb.Magic.Controls.TabPage page = viewsTabs.SelectedTab;
            if (page != null)
            {
                if (page != welcomeTab)
                {
                    AppContext.Shared.close(page);
                    return;
                }
                viewsTabs.TabPages.Remove(page);
            }
        }
        private void OnViewsClosePressed(object sender, EventArgs e)
        {
            CloseSelectedTab();
        }
        public void FocusSearchBox()
        {
            searchBox.Focus();
        }
        /// <summary>
        /// Ctrl+F4 without Alt or Shift closes the selected tab. Ctrl+Tab moves one tab right and
        /// Ctrl+Shift+Tab one tab left.
        /// </summary>
        private void OnFormKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F4 && e.Control && !e.Alt && !e.Shift)
            {
                CloseSelectedTab();
            }
            if (e.KeyCode == Keys.Tab && e.Control && !e.Alt)
            {
                int index = viewsTabs.SelectedIndex;
                if (e.Shift)
                    index--;
                else
                    index++;
                // No wrap-around: from the last tab Ctrl+Tab stays put, and from the first
                // Ctrl+Shift+Tab stays put.
                if (index >= 0 && index < viewsTabs.TabPages.Count)
                {
                    viewsTabs.SelectedTab = viewsTabs.TabPages[index];
                }
            }
        }
        /// <summary>
        /// Changing the selected queue user refreshes the file list on the right through
        /// TransferPanel.
        /// </summary>
        private void OnQueueUsersSelectionChanged(object sender, EventArgs e)
        {
            TransferPanel.Shared.RefreshQueueList();
        }
        /// <summary>
        /// Enter opens the selected finished item, the same action as double-clicking; Delete calls
        /// ReloadHistory.
        /// </summary>
        private void OnHistoryKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                TransferPanel.Shared.OpenSelectedItem();
            }
            if (e.KeyCode == Keys.Delete)
            {
                TransferPanel.Shared.ReloadHistory();
            }
        }
        /// <summary>
        /// Delete in the queue file list and in the queue user list call different TransferPanel
        /// removals: files here, users in OnQueueUsersKeyUp.
        /// </summary>
        private void OnQueueKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                TransferPanel.Shared.RemoveQueuedFiles();
            }
        }
        private void OnQueueUsersKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                TransferPanel.Shared.RemoveSelectedUsers();
            }
        }
        /// <summary>
        /// Both resize handlers only persist the layout, which SaveLayout ignores until Load has
        /// finished.
        /// </summary>
        private void OnTransfersTabsResize(object sender, EventArgs e)
        {
            SaveLayout();
        }
        private void OnQueueUsersResize(object sender, EventArgs e)
        {
            SaveLayout();
        }
        /// <summary>
        /// Search is allowed when at least one session is connected and the search panel is not
        /// polling. Connect is allowed while the connected session count is below
        /// DirectConnectApp.Shared.MaxUploads; for example with a limit of 3 and 3 sessions,
        /// connect is disabled and shows the warning tooltip.
        /// </summary>
        public void RefreshConnectionState()
        {
            SetConnectedState(HubSession.ConnectedSessionCount() > 0 && !SearchPanel.Shared.IsPolling);
            SetConnectAllowed(HubSession.ConnectedSessionCount() < DirectConnectApp.Shared.MaxUploads);
        }
        /// <summary>
        /// The client menu's connect item copies this state in UpdateClientMenu.
        /// </summary>
        public bool IsConnectEnabled()
        {
            return connectButton.Enabled;
        }
        /// <summary>
        /// Also pushes the new state to an open Connect view so its own button matches.
        /// </summary>
        private void SetConnectAllowed(bool to)
        {
            connectButton.Enabled = to;
            if (to)
                connectButton.ToolTip = "";
            else
                connectButton.ToolTip = UiStrings.OneHubPerSlotWarning;
            if (ConnectView.Current != null)
            {
                ConnectView.Current.UpdateConnectEnabled();
            }
        }
        /// <summary>
        /// Ticks arriving before OnFormLoad has created the rotator are ignored.
        /// </summary>
        private void OnAdTimerTick(object sender, EventArgs e)
        {
            if (adRotator != null)
            {
                adRotator.Tick();
            }
        }
        private void ShowSearchBox()
        {
            searchBox.Show();
        }
        /// <summary>
        /// Minimizing hides the form when the tray preference is on (default true), leaving the
        /// tray icon as the way back. The search box is shown again on every resize.
        /// </summary>
        private void OnFormResize(object sender, EventArgs e)
        {
            if (DirectConnectApp.Shared.Preferences.GetBool("dcMinimizeToSystemTray", true) && WindowState == FormWindowState.Minimized)
            {
                Hide();
            }
            ShowSearchBox();
        }
        private void OnWelcomeWindowClicked(object sender, EventArgs e)
        {
            viewsTabs.SelectedTab = ShowWelcomeTab();
        }
        /// <summary>
        /// Rebuilt from scratch on each drop-down: a welcome entry if that tab is open, then
        /// AppContext's window entries, a separator only when something precedes it, and Minimize
        /// always last.
        /// </summary>
        private void BuildWindowMenu()
        {
            windowMenuButton.MenuItems.Clear();
            if (viewsTabs.TabPages.Contains(welcomeTab))
            {
                windowMenuButton.MenuItems.Add(new ClickableMenuItem(welcomeTab.Title, smallImages, 19, Shortcut.None, new EventHandler(this.OnWelcomeWindowClicked)));
            }
            AppContext.Shared.FillWindowMenu(windowMenuButton);
            if (windowMenuButton.MenuItems.Count > 0)
            {
                windowMenuButton.MenuItems.Add(new ClickableMenuItem("-", null));
            }
            windowMenuButton.MenuItems.Add(new ClickableMenuItem(UiStrings.MinimizeLabel, new EventHandler(this.OnMinimizeClicked)));
        }
        private void OnMinimizeClicked(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
        }
        private void OnWindowMenuDropDown(object sender, EventArgs e)
        {
            BuildWindowMenu();
        }
        /// <summary>
        /// Refreshed on each drop-down. Connect mirrors the toolbar button; message and browse need
        /// an active user name. Recent hubs is enabled only when connecting is allowed and the hub
        /// list added at least one entry; recent downloads needs at least one folder entry.
        /// </summary>
        private void UpdateClientMenu()
        {
            connectMenuItem.Enabled = connectButton.Enabled;
            exitMenuItem.Enabled = true;
            messageMenuItem.Enabled = browseMenuItem.Enabled = HubSession.GetActiveUserName() != null;
            preferencesMenuItem.Enabled = true;
            searchMenuItem.Enabled = searchBox.Enabled;
            recentHubsMenuItem.MenuItems.Clear();
            HubListController.Shared.AddRecentHubsToMenu(recentHubsMenuItem);
            recentHubsMenuItem.Enabled = connectMenuItem.Enabled && recentHubsMenuItem.MenuItems.Count > 0;
            recentDownloadsMenuItem.MenuItems.Clear();
            TransferPanel.Shared.AddFolderMenuItems(recentDownloadsMenuItem.MenuItems);
            recentDownloadsMenuItem.Enabled = recentDownloadsMenuItem.MenuItems.Count > 0;
            bool away = DirectConnectApp.Shared.ManualAway;
            // Text and image follow the current manual away flag, so the item reads as the action
            // that a click would perform.
            awayMenuItem.Text = away ? "Leave Away Mode" : "Enter Away Mode";
            awayMenuItem.ImageIndex = away ? 73 : 74;
        }
        private void OnClientMenuDropDown(object sender, EventArgs e)
        {
            UpdateClientMenu();
        }
        /// <summary>
        /// Both items need an active session, a selected name and operator rights on that session;
        /// redirect always copies kick's state.
        /// </summary>
        private void UpdateOperatorItems(ClickableMenuItem kickItem, ClickableMenuItem redirectItem)
        {
            HubSession session = DirectConnectApp.Shared.ActiveConnection;
            string user = DirectConnectApp.Shared.ActiveHub;
            kickItem.Enabled = session != null && user != null && session.Operator;
            redirectItem.Enabled = kickItem.Enabled;
        }
        private void OnOperatorMenuDropDown(object sender, EventArgs e)
        {
            UpdateOperatorItems(kickMenuItem, redirectMenuItem);
        }
        /// <summary>
        /// Accepts either the toolbar menu's or the context menu's items, since both share one
        /// layout. The separators at 4, 8 and 16 are not touched and keep their own state.
        /// </summary>
        private void UpdateTransferItems(IList items)
        {
            ((MenuItem)items[0]).Enabled = TransferPanel.Shared.HasSelectedUserWithQueue();
            ((MenuItem)items[1]).Enabled = TransferPanel.Shared.CanEnqueueSelected();
            ((MenuItem)items[2]).Enabled = TransferPanel.Shared.HasBusyUploadSelected();
            ((MenuItem)items[3]).Enabled = TransferPanel.Shared.CanOpenSelected();
            ((MenuItem)items[5]).Enabled = TransferPanel.Shared.HasSelectedQueued();
            ((MenuItem)items[6]).Enabled = TransferPanel.Shared.CanRemoveSelected();
            ((MenuItem)items[7]).Enabled = TransferPanel.Shared.HasListItems();
            ((MenuItem)items[9]).Enabled = TransferPanel.Shared.HasPartialSelected();
            ((MenuItem)items[10]).Enabled = TransferPanel.Shared.HasSelectedHistory();
            ((MenuItem)items[11]).Enabled = TransferPanel.Shared.CanRemoveItems(false);
            ((MenuItem)items[12]).Enabled = TransferPanel.Shared.CanRemoveItems(true);
            ((MenuItem)items[13]).Enabled = TransferPanel.Shared.CanRunSelected();
            ((MenuItem)items[14]).Enabled = TransferPanel.Shared.HasFileSelected();
            ((MenuItem)items[15]).Enabled = TransferPanel.Shared.CanCancelSelected();
            ((MenuItem)items[17]).Enabled = TransferPanel.Shared.CanSelectedUsersTrust();
            ((MenuItem)items[18]).Enabled = TransferPanel.Shared.HasTrustedSelection();
        }
        private void OnTransfersMenuDropDown(object sender, EventArgs e)
        {
            UpdateTransferItems(transfersMenuButton.MenuItems);
        }
        /// <summary>
        /// The context menu also hides every disabled item and stray separators, whereas the
        /// toolbar menu only disables them.
        /// </summary>
        private void OnTransferContextMenuPopup(object sender, EventArgs e)
        {
            UpdateTransferItems(transferContextMenu.MenuItems);
            HideRedundantItems(transferContextMenu);
        }
        /// <summary>
        /// Asks for a reason and then an address; cancelling either prompt (a null result) aborts.
        /// Each prompt keeps its own history under a separate key.
        /// </summary>
        private void OnRedirectClicked(object sender, EventArgs e)
        {
            HubSession session = DirectConnectApp.Shared.ActiveConnection;
            string user = DirectConnectApp.Shared.ActiveHub;
            if (session != null && user != null)
            {
                string reason = PasswordDialog.ShowWithHistory(UiStrings.RedirectReasonTitle, UiStrings.RedirectReasonPrefix + user + UiStrings.RedirectQuestionMark, "GUIRedirectReasons", false);
                if (reason != null)
                {
                    string address = PasswordDialog.ShowWithHistory(UiStrings.RedirectAddressTitle, UiStrings.RedirectAddressPrompt, "GUIRedirectAddresses", false);
                    if (address != null)
                    {
                        session.BanUser(user, address, reason);
                    }
                }
            }
        }
        /// <summary>
        /// Repaints the form and search box, then reapplies the application settings.
        /// </summary>
        private void OnRefreshShareClicked(object sender, EventArgs e)
        {
            this.Refresh();
            searchBox.Refresh();
            DirectConnectApp.Shared.ReapplySettings();
        }
        /// <summary>
        /// Only a non-null reason leads to the kick; the reason prompt has its own history key.
        /// </summary>
        private void OnKickClicked(object sender, EventArgs e)
        {
            HubSession session = DirectConnectApp.Shared.ActiveConnection;
            string user = DirectConnectApp.Shared.ActiveHub;
            if (session != null && user != null)
            {
                string reason = PasswordDialog.ShowWithHistory(UiStrings.KickReasonTitle, UiStrings.KickReasonPrefix + user + UiStrings.KickQuestionMark, "GUIKickReasons", false);
                if (reason != null)
                {
                    session.KickUser(user, reason);
                }
            }
        }
        public void OnSharedActionDfc(object sender, EventArgs e)
        {
            TransferPanel.Shared.StopSelectedUploads();
        }
        public void OnSharedActionEfc(object sender, EventArgs e)
        {
            TransferPanel.Shared.RemoveSelectedTransfers();
        }
        public void OnSharedActionAfc(object sender, EventArgs e)
        {
            TransferPanel.Shared.OpenSelectedItem();
        }
        public void OnSharedActionCfc(object sender, EventArgs e)
        {
            TransferPanel.Shared.CopyLocalPath();
        }
        public void OnSharedActionKfc(object sender, EventArgs e)
        {
            TransferPanel.Shared.DeleteSelectedFiles();
        }
        public void OnSharedActionLfc(object sender, EventArgs e)
        {
            TransferPanel.Shared.MoveSelectedFiles();
        }
        public void OnSharedActionBfc(object sender, EventArgs e)
        {
            TransferPanel.Shared.OpenSelectedFolder();
        }
        public void OnSharedActionYec(object sender, EventArgs e)
        {
            TransferPanel.Shared.TrustSelectedUsers();
        }
        public void OnSharedActionXec(object sender, EventArgs e)
        {
            TransferPanel.Shared.UntrustSelectedUsers();
        }
        public void OnSharedActionUec(object sender, EventArgs e)
        {
            TransferPanel.Shared.RemoveSelectedUserFiles();
        }
        public void OnSharedActionWec(object sender, EventArgs e)
        {
            TransferPanel.Shared.PrioritizeSelected();
        }
        public void OnSharedActionZec(object sender, EventArgs e)
        {
            TransferPanel.Shared.RemoveSelectedItems();
        }
        public void OnSharedActionJfc(object sender, EventArgs e)
        {
            TransferPanel.Shared.ClearAll();
        }
        /// <summary>
        /// The Operator toolbar menu starts hidden in InitializeComponent and is shown only through
        /// this call.
        /// </summary>
        public void ShowOperatorMenu()
        {
            operatorMenuButton.Visible = true;
        }
        /// <summary>
        /// Runs on each popup and sets OpCommandsEnabled every time. Items 0, 2 and 3 need a
        /// selected name; item 1 needs the session to know an email for that name; item 4 needs the
        /// name's log file to exist. Kick and redirect at 6 and 7 are hidden when disabled, and
        /// separator 5 shows only if one of them is visible.
        /// </summary>
        public void OnOperatorMenuPopup(object sender, EventArgs e)
        {
            DirectConnectApp.Shared.OpCommandsEnabled = true;
            HubSession session = DirectConnectApp.Shared.ActiveConnection;
            string user = DirectConnectApp.Shared.ActiveHub;
            operatorContextMenu.MenuItems[0].Enabled = operatorContextMenu.MenuItems[2].Enabled = operatorContextMenu.MenuItems[3].Enabled = user != null;
            operatorContextMenu.MenuItems[1].Enabled = user != null && session != null && session.HasUserEmail(user);
            operatorContextMenu.MenuItems[4].Enabled = user != null && CoreHelpers.FileSizeHelper.fileExists(AppSettings.GetLogFolder() + user + ".txt");
            UpdateOperatorItems((ClickableMenuItem)operatorContextMenu.MenuItems[6], (ClickableMenuItem)operatorContextMenu.MenuItems[7]);
            operatorContextMenu.MenuItems[6].Visible = operatorContextMenu.MenuItems[6].Enabled;
            operatorContextMenu.MenuItems[7].Visible = operatorContextMenu.MenuItems[7].Enabled;
            operatorContextMenu.MenuItems[5].Visible = operatorContextMenu.MenuItems[6].Visible || operatorContextMenu.MenuItems[7].Visible;
        }
        /// <summary>
        /// Grants a slot to the selected name through the download queue, and only while a session
        /// is active.
        /// </summary>
        public void OnBrowseFilesClicked(object sender, EventArgs e)
        {
            HubSession session = DirectConnectApp.Shared.ActiveConnection;
            string user = DirectConnectApp.Shared.ActiveHub;
            if (session != null && user != null)
            {
                DirectConnectApp.Shared.DownloadQueue.GrantSlot(user);
            }
        }
        public void OnRequestListClicked(object sender, EventArgs e)
        {
            HubSession session = DirectConnectApp.Shared.ActiveConnection;
            string user = DirectConnectApp.Shared.ActiveHub;
            if (session != null && user != null)
            {
                session.OpenUserEmail(user);
            }
        }
        public ContextMenuControl OperatorMenu
        {
            get
            {
                return operatorContextMenu;
            }
        }
        private void OnTransferDoubleClick(object sender, EventArgs e)
        {
            TransferPanel.Shared.OpenSelectedItem();
        }
        /// <summary>
        /// Returns the day suffix as an escaped custom DateTime format fragment; each backslash
        /// makes the next letter literal, so "\\s\\t" prints "st". Examples: 1, 21 and 31 give
        /// "st", 22 gives "nd", 23 gives "rd", and 11, 12 and 13 give "th".
        /// </summary>
        private string ordinal(int day)
        {
            if (day == 1 || day == 21 || day == 31)
                return "\\s\\t";
            if (day == 2 || day == 22)
                return "\\n\\d";
            if (day == 3 || day == 23)
                return "\\r\\d";
            return "\\t\\h";
        }
        private void OnAddToFavoritesClicked(object sender, EventArgs ji)
        {
            HubSession session = DirectConnectApp.Shared.ActiveConnection;
            if (session != null)
            {
                session.AddToFavorites();
            }
        }
        /// <summary>
        /// Builds the tooltip text from the stored user status. A status dated the 3rd formats like
        /// "Wed the 3rd at 4:05 PM". A line break follows only when location or description is
        /// non-empty, giving for example "at X [Y]". An unknown user gets a fixed placeholder text.
        /// </summary>
        private string GetLastSeenText(string user)
        {
            HubClient.UserStatus status = HubClient.FindUserStatus(user);
            string text = null;
            if (status != null)
            {
                DateTime seen = new DateTime(AssertHelper.ToTicks(status.time));
                text = "Last seen on " + seen.ToString("ddd \\t\\h\\e d" + ordinal(seen.Day) + " \\a\\t h:mm tt");
                if (status.Location.Length + status.Description.Length > 0)
                {
                    text += "\n";
                }
                if (status.Location.Length > 0)
                {
                    text = text + "at " + status.Location;
                }
                if (status.Description.Length > 0)
                {
                    if (status.Location.Length > 0)
                    {
                        text += " ";
                    }
                    text = text + "[" + status.Description + "]";
                }
            }
            else
            {
                text = "Last seen at ???";
            }
            return text;
        }
        /// <summary>
        /// Sets the tooltip for the whole list control to the last-seen text of the item under the
        /// cursor, or to an empty string, which clears it, when the cursor is over no item. Errors
        /// from SetToolTip are swallowed.
        /// </summary>
        private void OnQueueMouseMove(object sender, MouseEventArgs m)
        {
            IColumnLayout v = (IColumnLayout) sender;
            string s = "";
            // The cast assumes every item in these lists is a TransferPanel.TransferItem.
            TransferPanel.TransferItem i = (TransferPanel.TransferItem) v.GetItemAt(m.X, m.Y);
            if (userToolTip == null)
            {
                userToolTip = new System.Windows.Forms.ToolTip(this.components);
            }
            if (i != null)
            {
                s = GetLastSeenText(i.RemoteUser);
            }
            try {userToolTip.SetToolTip(v, s);} catch (Exception){}
        }
        /// <summary>
        /// Each item is shown only if enabled. A separator is also hidden when no visible item
        /// comes before it or the previous visible item is a separator, and a trailing visible
        /// separator is hidden at the end. Example: disabled Resume, separator, enabled Remove,
        /// separator, disabled Browse leaves only Remove visible.
        /// </summary>
        private void HideRedundantItems(ContextMenuControl menu)
        {
            ClickableMenuItem lastVisible = null;
            foreach (ClickableMenuItem item in menu.MenuItems)
            {
                item.Visible = item.Enabled;
                if (lastVisible == null || lastVisible.Text.Equals("-"))
                {
                    if (item.Text.Equals("-"))
                    {
                        item.Visible = false;
                    }
                }
                if (item.Visible)
                {
                    lastVisible = item;
                }
            }
            if (lastVisible != null && lastVisible.Text.Equals("-"))
            {
                lastVisible.Visible = false;
            }
        }

        /// <summary>
        /// Navigates the banner browser to a fresh ad at most once per interval. It shows an ad
        /// only when the main form is the active form and the mouse has moved since the previous
        /// check; the form's 10-second ad timer calls Tick.
        /// </summary>
        private class AdRotator
		{
			private const string AdUrl = "http://www.hubclient.example/AdView.php";
			/// <summary>
			/// Seconds between ads, compared with CoreHelpers.GetTimeSeconds.
			/// </summary>
			private const long AdInterval = 180;
			private System.Drawing.Point lastMousePosition;
			private AxSHDocVw.AxWebBrowser browser;
			private bool firstAd = true;
			/// <summary>
			/// Incremented before each request and appended as a query value, so every ad URL
			/// differs from the one before.
			/// </summary>
			private int cacheBust = 0;
			
			/// <summary>
			/// -1 lets the first idle tick show an ad at once.
			/// </summary>
			private long next = -1;
			public AdRotator(AxSHDocVw.AxWebBrowser view)
			{
				lastMousePosition = getMousePosition();
				browser = view;
			}
			/// <summary>
			/// Example: at t = 1000 with next = -1 and the user active, an ad shows and next
			/// becomes 1180; ticks at 1010 through 1170 skip. If the user is not active when the
			/// interval expires, next is not advanced, so the next active tick shows the ad.
			/// </summary>
			public void Tick()
			{
				long t = CoreHelpers.GetTimeSeconds();
				if (t >= next && isIdle())
				{
					displayAd();
					next = t + AdInterval;
				}
			}
			/// <summary>
			/// Returns true only when the main form is the active form and the mouse position
			/// differs from the previous call. The position is stored on every call, so the
			/// comparison is always between consecutive ticks.
			/// </summary>
			private bool isIdle()
			{
				bool idle = AppContext.Shared.MainForm == System.Windows.Forms.Form.ActiveForm;
				System.Drawing.Point p = getMousePosition();
				idle = idle && !p.Equals(lastMousePosition);
				lastMousePosition = p;
				return idle;
			}
			private System.Drawing.Point getMousePosition()
			{
				return System.Windows.Forms.Control.MousePosition;
			}
			/// <summary>
			/// After the first ad is requested, the process working set is limited once.
			/// </summary>
			private void displayAd()
			{
				string url = AdUrl + "?cb=" + ++cacheBust;
				AppContext.Shared.MainForm.NavigateBrowser(url, browser);
				if (firstAd)
				{
					DirectConnectApp.LimitWorkingSet();
					firstAd = false;
				}
			}
		}
	}
}
