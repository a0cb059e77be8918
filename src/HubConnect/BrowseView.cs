using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Cryptography;
using App.Hubs;
using bd.Collections;
using bd.ke;
using bd.ed;
using bd.bg;
using eb;
using jk;

namespace App.HubConnect {
    /// <summary>
    /// Provides a BrowseView implementation.  A BrowseView object visually
    /// represents an open Browse connection.
    /// </summary>
    public class BrowseView : ConnectionState {
        #region Data Members.
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Reference to the browse controller
        /// for this view.
        /// </summary>
        private Browser controller = null;
        /// <summary>
        /// Indicates whether we are showing the
        /// remote user's file contents or
        /// folders.
        /// </summary>
        private bool showingFiles = true;
        /// <summary>
        /// Remembered search text.
        /// </summary>
        private String lastSearch = null;
        /// <summary>
        /// Used to control frequent events
        /// such as resizing.
        /// </summary>
        private bool resizing = false;
        /// <summary>
        /// Used to control frequent events
        /// such as resizing & scrolling.
        /// </summary>
        private bool columnsChanging = false;
        /// <summary>
        /// Reference to the browse actions menu.
        /// </summary>
        private ContextMenuControl browseActionMenu;
        /// <summary>
        /// Reference to the browse actions button bar.
        /// </summary>
        private GroupToolBarControl tlbBrowseActions;
        /// <summary>
        /// The back button.
        /// </summary>
        private ActionButton cmdBack;
        /// <summary>
        /// The forward button.
        /// </summary>
        private ActionButton cmdForward;
        /// <summary>
        /// The up button.
        /// </summary>
        private ActionButton cmdUp;
        /// <summary>
        /// The view folders button.
        /// </summary>
        private ActionButton cmdFolders;
        /// <summary>
        /// The download button.
        /// </summary>
        private ActionButton cmdDownload;
        /// <summary>
        /// The search text box.
        /// </summary>
        public HistoryComboBox searchBox;
        /// <summary>
        /// The search command button.
        /// </summary>
        private ActionButton cmdSearch;
        /// <summary>
        /// The remote user folder tree control.
        /// </summary>
        public FolderTree folderTree;
        /// <summary>
        /// The remote user file view.
        /// </summary>
        public eb.IColumnLayout fileList;
        /// <summary>
        /// Refers to the Name column.
        /// </summary>
        private System.Windows.Forms.ColumnHeader colName;
        /// <summary>
        /// Refers to the Kind column.
        /// </summary>
        private System.Windows.Forms.ColumnHeader colKind;
        /// <summary>
        /// Refers to the Size column.
        /// </summary>
        private System.Windows.Forms.ColumnHeader colSize;
        /// <summary>
        /// Panel containing the Files and Folders (right side).
        /// </summary>
        private System.Windows.Forms.Panel pnlView;
        /// <summary>
        /// Control that separates the files and folders tree control.
        /// </summary>
        private System.Windows.Forms.Splitter sptFilesAndFolders;
        /// <summary>
        /// Holds the information panel for displaying file/folder
        /// configuration information.
        /// </summary>
        private eb.InfoPanel pnlInfo;
        #endregion
        #region Contructors.
        /// <summary>
        /// Create a new BrowseView object.
        /// </summary>
        public BrowseView() {
            // Required for Win Form Designer support.
            InitializeComponent();
            
            // The search box and button are built here rather than in InitializeComponent, and
            // must come after it because their size and position are taken from cmdDownload.
            searchBox = new HistoryComboBox(false);
            // Set the height of the control to the
            // height of the the download button.
            // Make the control about one and a half times wider.
            // Set the location of the control to just to the right of
            // the download button.
            // Set it to anchor from the top and the left.
            searchBox.Size = new Size((int)(cmdDownload.Width * 1.5), cmdDownload.Height);
            // With the designer values (cmdDownload at 248,21 and 88 by 22) the box is 132 by 22
            // at x = 248 + 88 + 8 = 344, y = 21.
            searchBox.Location = new Point(cmdDownload.Left + cmdDownload.Width + 8, cmdDownload.Top);
            // Top and Left anchoring keeps the search controls in line with the fixed buttons when
            // the view is resized.
            searchBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            // KeyUp, so the search runs once when the key is released rather than repeating while
            // it is held.
            searchBox.KeyUp += new KeyEventHandler(OnSearchKeyUp);
            // Add the control to the user interface.
            Controls.Add(searchBox);
            // Do not show any default text.
            searchBox.Text = "";

            // Create the search button.
            cmdSearch = new ActionButton();
            // Set the size of this control.
            cmdSearch.Size = new Size(64, cmdDownload.Height);
            // Set it to be placed just to the right of
            // the search text box.
            // It should anchor from the top and the left.
            cmdSearch.Location = new Point(searchBox.Left + searchBox.Width + 8, searchBox.Top);
            // The button starts at x = 344 + 132 + 8 = 484 and ends at 548, inside the 592-pixel
            // designed width.
            cmdSearch.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            // Do not draw border around control (for theme support).
            cmdSearch.DrawBorder = false;
            // Tell the user that this button is used to
            // search for file(s) based on what's in the
            // search text box.
            cmdSearch.Text = "Search";
            // Clicking and pressing Enter in the box share OnSearchClick, so both follow its
            // new-search or find-next rule.
            cmdSearch.Click += new System.EventHandler(OnSearchClick);
            // Add the control to the user interface.
            Controls.Add(cmdSearch);        
            
            // Create a new browse action menu with a download action.
            MenuItemList menuItems = new MenuItemList();
            // ApplyImageList casts MenuItems[0] to ClickableMenuItem, so this must remain the
            // first item; the 5 equals cmdDownload.ImageIndex, and the handler is the one the
            // Download button uses.
            menuItems.Add(new ClickableMenuItem("Download", null, 5, Shortcut.None, new System.EventHandler(OnDownloadClick)));

            // Create the new browse action menu object.
            browseActionMenu = new ContextMenuControl(menuItems);
            // Let's get feedback when the menu is about to popup.
            browseActionMenu.Popup += new System.EventHandler(OnMenuPopup);

            // Both the file List view and the folder tree view
            // will display the same browse action menu.
            fileList.ContextMenu = browseActionMenu;
            // One menu serves both panes; OnMenuPopup enables its item from ShowingFiles, not from
            // which control opened it.
            folderTree.ContextMenu = browseActionMenu;
            
            // Respond to the user adjusting the splitter bar.
            sptFilesAndFolders.SplitterMoved += new SplitterEventHandler(OnSplitterMoved);
            // Let's know about column changes.
            fileList.OnRefresh += new System.EventHandler(OnColumnsChanged);
        }
        #endregion
        #region Public Methods.
        /// <summary>
        /// Implements this abstract method on UserControl
        /// to restore the user's saved layout of this control.
        /// </summary>
        public override void RestoreLayout() {
            // Decide what we should do with the folder tree/view.
            SetFolderViewVisible(AppSettings.GetPreferences().GetBool("GUIBrowseView.Folders", true));
            // Restore the user's preferred column settings.
            App.Hubs.DirectConnectApp.Shared.RestoreColumns(fileList, "BrowseView");
            // Check for the width of the control before setting the width of the tree view.
            if (Width > 11) {
                // Skipped at 11 pixels or less; at the designed 592-pixel width the third argument
                // is 584.
                folderTree.Width = AppSettings.GetPreferences().GetInt("GUIBrowseView.Folders.Width", 0, Width - 8, 192);
            }

            // Clear the folder tree view.  The Browse
            // object will take care of setting it back up
            // when it needs to.
            folderTree.Nodes.Clear();
            // Clear the file list view.  The Browse
            // object will take care of setting it back up
            // when it needs to.
            fileList.Items.Clear();
        }
        // This happens with any removal of this Browse View object from the Browse Panel.
        public override void SaveLayout() {
            // controller is null until SetController runs; the width is still saved and both views
            // cleared in that case.
            if (controller != null) {
                // Tell the browse controller that it needs to
                // make calls to close this browse connection.
                controller.Close();
            }
            // Save the users preferred width for our folder tree.
            AppSettings.GetPreferences().SetInt("GUIBrowseView.Folders.Width", folderTree.Width);
            // Clear the folder tree view.  The Browse
            // object will take care of setting it back up
            // when it needs to.
            folderTree.Nodes.Clear();
            // Clear the file list view.  The Browse
            // object will take care of setting it back up
            // when it needs to.
            fileList.Items.Clear();
        }
        /// <summary>
        /// Dispose of any unmanaged objects if we are being called
        /// from the Dispose() method of this object.  Also call
        /// base.Dispose().
        /// </summary>
        /// <param name="disposing">If true, certain unmanaged resources should
        /// be freed by calling their Dispose() method.</param>
        protected override void Dispose(bool disposing) {
            // Are we being called from Dispose()?
            if(disposing) {
                // Release all managed objects.
                if(components != null) {
                    // Dispose other objects.
                    components.Dispose();
                }
            }
            // Call base.Dispose().
            base.Dispose(disposing);
        }
        #endregion
        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.tlbBrowseActions = new GroupToolBarControl();
            this.cmdBack = new ActionButton();
            this.cmdForward = new ActionButton();
            this.cmdUp = new ActionButton();
            this.cmdFolders = new ActionButton();
            this.cmdDownload = new ActionButton();
            this.pnlView = new System.Windows.Forms.Panel();
            this.fileList = new eb.IColumnLayout();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colKind = new System.Windows.Forms.ColumnHeader();
            this.colSize = new System.Windows.Forms.ColumnHeader();
            this.sptFilesAndFolders = new System.Windows.Forms.Splitter();
            this.folderTree = new FolderTree();
            this.pnlInfo = new eb.InfoPanel();
            this.pnlView.SuspendLayout();
            this.SuspendLayout();
            // 
            // tlbBrowseActions
            // 
            this.tlbBrowseActions.Appearance = ToolBarAppearance.Normal;
            this.tlbBrowseActions.Dock = System.Windows.Forms.DockStyle.Top;
            this.tlbBrowseActions.ImageList = null;
            this.tlbBrowseActions.Location = new System.Drawing.Point(9, 2);
            this.tlbBrowseActions.Name = "tlbBrowseActions";
            this.tlbBrowseActions.Size = new System.Drawing.Size(579, 22);
            this.tlbBrowseActions.TabIndex = 0;
            this.tlbBrowseActions.TabStop = false;
            // 
            // cmdBack
            // 
            this.cmdBack.DrawBorder = false;
            this.cmdBack.Location = new System.Drawing.Point(8, 21);
            this.cmdBack.Name = "cmdBack";
            this.cmdBack.Size = new System.Drawing.Size(56, 22);
            this.cmdBack.TabIndex = 1;
            this.cmdBack.Text = "Back";
            this.cmdBack.Click += new System.EventHandler(this.OnBackClick);
            // 
            // cmdForward
            // 
            this.cmdForward.DrawBorder = false;
            this.cmdForward.Location = new System.Drawing.Point(64, 21);
            this.cmdForward.Name = "cmdForward";
            this.cmdForward.Size = new System.Drawing.Size(72, 22);
            this.cmdForward.TabIndex = 2;
            this.cmdForward.Text = "Forward";
            this.cmdForward.Click += new System.EventHandler(this.OnForwardClick);
            // 
            // cmdUp
            // 
            this.cmdUp.DrawBorder = false;
            this.cmdUp.Location = new System.Drawing.Point(136, 21);
            this.cmdUp.Name = "cmdUp";
            this.cmdUp.Size = new System.Drawing.Size(48, 22);
            this.cmdUp.TabIndex = 3;
            this.cmdUp.Text = "Up";
            this.cmdUp.Click += new System.EventHandler(this.OnUpClick);
            // 
            // cmdFolders
            // 
            this.cmdFolders.DrawBorder = false;
            this.cmdFolders.Location = new System.Drawing.Point(184, 21);
            this.cmdFolders.Name = "cmdFolders";
            this.cmdFolders.Size = new System.Drawing.Size(64, 22);
            this.cmdFolders.TabIndex = 4;
            this.cmdFolders.Text = "Folders";
            this.cmdFolders.Click += new System.EventHandler(this.OnFoldersClick);
            // 
            // cmdDownload
            // 
            this.cmdDownload.DrawBorder = false;
            this.cmdDownload.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cmdDownload.Location = new System.Drawing.Point(248, 21);
            this.cmdDownload.Name = "cmdDownload";
            this.cmdDownload.Size = new System.Drawing.Size(88, 22);
            this.cmdDownload.TabIndex = 5;
            this.cmdDownload.Text = "Download";
            this.cmdDownload.Click += new System.EventHandler(this.OnDownloadClick);
            // 
            // pnlView
            // 
            this.pnlView.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.pnlView.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.fileList,
                this.sptFilesAndFolders,
                this.folderTree});
            this.pnlView.Location = new System.Drawing.Point(8, 44);
            this.pnlView.Name = "pnlView";
            this.pnlView.Size = new System.Drawing.Size(576, 284);
            this.pnlView.TabIndex = 6;
            // 
            // fileList
            // 
            this.fileList.ItemComparer = null;
            this.fileList.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.fileList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.colName,
                this.colKind,
                this.colSize});
            this.fileList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fileList.FullRowSelect = true;
            this.fileList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.fileList.Location = new System.Drawing.Point(136, 0);
            this.fileList.Name = "lvwFiles";
            this.fileList.Size = new System.Drawing.Size(440, 284);
            this.fileList.TabIndex = 3;
            this.fileList.View = System.Windows.Forms.View.Details;
            this.fileList.DoubleClick += new System.EventHandler(this.OnFileDoubleClick);
            this.fileList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnFileListMouseUp);
            this.fileList.SelectedIndexChanged += new System.EventHandler(this.OnFileSelectionChanged);
            // 
            // colName
            // 
            this.colName.Text = "Name";
            // 
            // colKind
            // 
            this.colKind.Text = "Kind";
            // 
            // colSize
            // 
            this.colSize.Text = "Size";
            this.colSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // sptFilesAndFolders
            // 
            this.sptFilesAndFolders.Location = new System.Drawing.Point(128, 0);
            this.sptFilesAndFolders.Name = "sptFilesAndFolders";
            this.sptFilesAndFolders.Size = new System.Drawing.Size(8, 284);
            this.sptFilesAndFolders.TabIndex = 2;
            this.sptFilesAndFolders.TabStop = false;
            // 
            // folderTree
            // 
            this.folderTree.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.folderTree.Dock = System.Windows.Forms.DockStyle.Left;
            this.folderTree.ImageIndex = -1;
            this.folderTree.Name = "tvwFolders";
            this.folderTree.SelectedImageIndex = -1;
            this.folderTree.Size = new System.Drawing.Size(128, 284);
            this.folderTree.TabIndex = 1;
            this.folderTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnFolderSelected);
            this.folderTree.Click += new System.EventHandler(this.OnFolderTreeClick);
            // 
            // pnlInfo
            // 
            this.pnlInfo.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left
                | System.Windows.Forms.AnchorStyles.Right);
            this.pnlInfo.BackColor = System.Drawing.SystemColors.ControlDark;
            this.pnlInfo.Name = "pnlInfo";
            this.pnlInfo.Size = new System.Drawing.Size(592, 20);
            this.pnlInfo.TabIndex = 11;
            this.pnlInfo.UpdateRequested += new System.EventHandler(this.OnInfoPanelUpdate);
            // 
            // BrowseView
            // 
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.pnlInfo,
                this.pnlView,
                this.cmdDownload,
                this.cmdFolders,
                this.cmdUp,
                this.cmdForward,
                this.cmdBack});
            this.Name = "BrowseView";
            this.Size = new System.Drawing.Size(592, 336);
            this.pnlView.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
        #region Public Methods.
        /// <summary>
        /// Resets image list on our Browse View.
        /// </summary>
        /// <param name="imageList">The ImageList object with the desired images.</param>
        public override void ApplyImageList(ImageList imageList) {
            // These statements designed to touch many objects at the same time.
            fileList.SmallImageList = folderTree.ImageList = cmdSearch.ImageList = cmdFolders.ImageList = cmdDownload.ImageList = cmdForward.ImageList = cmdUp.ImageList = cmdBack.ImageList = imageList;
            // These are positions in the list passed in, which must hold at least 79 images since
            // 78 is the highest used.
            cmdFolders.ImageIndex = 78;
            cmdDownload.ImageIndex = 5;
            cmdForward.ImageIndex = 22;
            cmdUp.ImageIndex = 23;
            cmdBack.ImageIndex = 21;
            cmdSearch.ImageIndex = 15;
            // We know that only one item exists in our browse action menu.
            ((ClickableMenuItem)browseActionMenu.MenuItems[0]).ImageList = imageList;
        }
        /// <summary>
        /// The method gets the user name for this Browse View.
        /// </summary>
        public override String RemoteUser {
            // Null until SetController has run.
            get {
                // Assume we have no user yet.
                String userName = null;
                // Is there anyone associated with this view?
                if(controller != null) {
                    // Get name of the remote user (owner of this view).
                    userName = controller.RemoteUser;
                }
                // Return the user name (if any).
                return userName;
            }
        }
        /// <summary>
        /// Sets the parent controller.  This may never be null.  It is called after initial 
        /// creation, so initialization is not done until it is called.
        /// </summary>
        /// <param name="browser">The file sharing controller.</param>
        public void SetController(Browser browser) {
            // Every handler in this view checks controller for null, so user input is ignored
            // until this runs.
            controller = browser;
            // Set the button states now that the controller can answer CanGoBack, CanGoUp and
            // CanGoForward.
            UpdateControls();
        }
        #endregion
        #region Private Methods.
        /// <summary>
        /// Event handler when a different folder is selected.
        /// </summary>
        private void OnFolderSelected(object sender, TreeViewEventArgs e) {
            if(controller != null) {
                if(folderTree.SelectedNode != null) {
                    // Tell the controller that we want to select a new folder.
                    controller.Navigate((Browser.FolderItem)folderTree.SelectedNode);
                }
                // The folder pane becomes the active pane even when no node is selected; the
                // setter refreshes the controls only on a change.
                ShowingFiles = false;
            }
        }
        /// <summary>
        /// Event handler when a different file is selected.
        /// </summary>
        private void OnFileSelectionChanged(object sender, EventArgs e) {
            // A selection change alone does not switch ShowingFiles; only a mouse up on the list
            // or a click on the tree does.
            if(controller != null) {
                UpdateControls();
            }
        }
        /// <summary>
        /// Double click action.  Download the selected file or 
        /// go into the folder.
        /// </summary>
        private void OnFileDoubleClick(object sender, EventArgs ev) {
            if(controller != null) {
                // Only the first selected item decides between navigating and downloading; every
                // item must be a Browser.FileListItem or the cast throws.
                IEnumerator selected = fileList.SelectedItems.GetEnumerator();
                if(selected.MoveNext()) {
                    // Get next FileItem or FolderItem.
                    Browser.FileListItem item = (Browser.FileListItem)selected.Current;
                    // Is it a folder?
                    if(item.IsDirectory()) {
                        // Go into that folder.
                        controller.Navigate(item);
                    } else {
                        // Download that file.
                        controller.DownloadSelected();
                    }
                }
                // Runs even with nothing selected, so the buttons follow whatever Navigate or
                // DownloadSelected changed.
                UpdateControls();
            }
        }
        /// <summary>
        /// Updates the user interface.
        /// </summary>
        private void UpdateControls() {
            if(controller != null) {
                // Download depends on the active pane: the file list needs at least one selected
                // item, the tree a selected node.
                cmdDownload.Enabled = this.ShowingFiles ? (fileList.SelectedIndices.Count > 0) : (folderTree.SelectedNode != null);
                cmdBack.Enabled = controller.CanGoBack();
                cmdUp.Enabled = controller.CanGoUp();
                cmdForward.Enabled = controller.CanGoForward();
                pnlInfo.RequestUpdate();
            }
        }
        /// <summary>
        /// Handler to update dynamic panel info.
        /// </summary>
        private void OnInfoPanelUpdate(object sender, System.EventArgs e) {
            if(controller != null) {
                // Set the owner of the items in the list.
                pnlInfo.SubtitleText = controller.RemoteUser + "'s Files";
                // Are we dealing with files?
                if(ShowingFiles) {
                    // Is there anything selected?
                    IEnumerator enumer;
                    int count;
                    String label = null;
                    // A selection takes precedence; with none, the totals cover every item in the
                    // list.
                    if(fileList.SelectedItems.Count > 0) {
                        // Use that selection.
                        enumer = fileList.SelectedItems.GetEnumerator();
                        count = fileList.SelectedItems.Count;
                        label = " Selected File";
                    } else {
                        // Use everything.
                        enumer = fileList.Items.GetEnumerator();
                        count = fileList.Items.Count;
                        label = " File";
                    }
                    // Loop through to pick up size values.
                    long size = 0;
                    while(enumer.MoveNext()) {
                        // Summed as long so totals beyond the int range are kept; every item must
                        // be a Browser.FileListItem.
                        size += ((Browser.FileListItem)enumer.Current).GetSize();
                    }
                    // One selected item gives "1 Selected File " plus the size text; three
                    // unselected items or an empty list give "3 Files " or "0 Files " plus it.
                    pnlInfo.DescriptionText = count + label + ((count==1)?" ":"s ") + CoreHelpers.FormatSize(size);
                } else {
                    // Show empty text.
                    pnlInfo.DescriptionText = "";
                }
            }
        }
        /// <summary>
        /// Event handler for search control looking for the
        /// Enter (</Return>) key.
        /// </summary>
        /// <param name="sender">Contains reference to object sending the event.</param>
        /// <param name="e">Contains event specific information.</param>
        private void OnSearchKeyUp(object sender, KeyEventArgs e) {
            if(controller != null) {
                if(e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return) {
                    // Do the search
                    OnSearchClick(sender, e);
                }
            }
        }
        /// <summary>
        /// Handles the search button click and the Enter key.
        /// </summary>
        private void OnSearchClick(object sender, EventArgs e) {
            if(controller != null) {
                bool error = false;
                // Unchanged text asks for the next match; any change, even only in letter case
                // since Equals is case-sensitive, starts a new search.
                if((lastSearch == null) || (!lastSearch.Equals(searchBox.Text))) {
                    // Do another complete search
                    // and remember the search.
                    lastSearch = searchBox.Text;
                    // Record the search.
                    Browser.AddSearchHistory(lastSearch);
                    // find reports success, so a false result counts as an error.
                    error = !controller.find(lastSearch);
                } else {
                    // See if we can go to the next match.
                    error = !controller.FindNext();
                }
                // Any errors*
                if(error == true) {
                    // Forgetting the text makes the next press start a fresh search for it instead
                    // of calling FindNext.
                    lastSearch = null;
                    SoundPlayer.Beep();
                }
            }
        }
        /// <summary>
        /// Event handler for the Back button
        /// click events.
        /// </summary>
        /// <param name="sender">Contains reference to object sending the event.</param>
        /// <param name="e">Contains event specific information.</param>
        private void OnBackClick(object sender, System.EventArgs e) {
            if(controller != null) {
                if(controller.CanGoBack()) {
                    controller.back();
                }
                // Refresh after a move so Back, Up and Forward reflect the new position.
                UpdateControls();
            }
        }
        /// <summary>
        /// Event handler for the Forward button
        /// click events.
        /// </summary>
        /// <param name="sender">Contains reference to object sending the event.</param>
        /// <param name="e">Contains event specific information.</param>
        private void OnForwardClick(object sender, System.EventArgs e) {
            if(controller != null) {
                if(controller.CanGoForward()) {
                    controller.forward();
                }
                UpdateControls();
            }
        }
        /// <summary>
        /// Event handler for the Up button
        /// click events.
        /// </summary>
        /// <param name="sender">Contains reference to object sending the event.</param>
        /// <param name="e">Contains event specific information.</param>
        private void OnUpClick(object sender, System.EventArgs e) {
            if(controller != null) {
                if(controller.CanGoUp()) {
                    controller.up();
                }
                UpdateControls();
            }
        }
        /// <summary>
        /// Event handler for the toggling the folders view.  We toggle
        /// the visibility flags here accordingly.
        /// </summary>
        /// <param name="sender">Contains reference to object sending the event.</param>
        /// <param name="e">Contains event specific information.</param>
        private void OnFoldersClick(object sender, System.EventArgs e) {
            // Ignored before SetController, like every other handler here.
            if(controller != null) {
                // Toggle the visibility properties.
                toggleFolderViewVisibility();
            }
        }
        /// <summary>
        /// Event handler further handle the display of data 
        /// in the left and right panels.
        /// </summary>
        /// <param name="sender">The control that sent the event notice.</param>
        /// <param name="e">The event that was sent.</param>
        private void OnSplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
        {
            // If SetWidth leads to another SplitterMoved on the same thread, this flag makes the
            // nested event do nothing.
            if (resizing == false) {
                resizing = true;
                // Remember splitter bar setting.
                App.Hubs.Browser.SetWidth(folderTree.Width);
                resizing = false;
            }
        }
        /// <summary>
        /// Tracks adjustment of the file column widths.
        /// </summary>
        /// <param name="sender">The control that sent the event notice.</param>
        /// <param name="e">The event that was sent.</param>
        private void OnColumnsChanged(Object sender, EventArgs e) {
            // Same guard as OnSplitterMoved: a nested column change raised while saving is
            // ignored.
            if(columnsChanging == false) {
                columnsChanging = true;
                // Store any changes to the column settings.
                App.Hubs.DirectConnectApp.Shared.SaveColumns(fileList, "BrowseView");
                App.Hubs.Browser.SetStatus(fileList.Serialize());
                columnsChanging = false;
            }
        }
        /// <summary>
        /// Toggles the visibility of the folder view component.
        /// </summary>
        private void toggleFolderViewVisibility() {
            // Toggle visibility.
            SetFolderViewVisible(!folderTree.Visible);
            // Save the user preference.
            AppSettings.GetPreferences().SetBool("GUIBrowseView.Folders", folderTree.Visible);
        }
        /// <summary>
        /// Updates visibility on our folder viewer as well
        /// as the splitter control.
        /// </summary>
        private void SetFolderViewVisible(bool to) {
            // Toggle visibility of both controls.
            folderTree.Visible = to;
            // The splitter is shown and hidden with the tree so the two always change together
            // here.
            sptFilesAndFolders.Visible = to;
        }
        /// <summary>
        /// Handles the download action for the current selection.
        /// </summary>
        private void OnDownloadClick(Object sender, EventArgs e) {
            if(controller != null) {
                // The folder pane downloads the selected folder whole (OpenSelectedFolder).
                if(ShowingFiles == true) {
                    // Download the selected item(s).
                    controller.DownloadSelected();
                } else {
                    controller.OpenSelectedFolder();
                }
            }
        }
        /// <summary>
        /// Handles dynamics menu setup for browse action menu.
        /// </summary>
        private void OnMenuPopup(object sender, EventArgs e) {
            // Follows the same rule as the Download button in UpdateControls, and also works
            // before SetController since it does not use the controller.
            bool going;
            if(ShowingFiles == true) {
                going = (fileList.SelectedItems.Count > 0);
            } else {
                going = (folderTree.SelectedNode != null);
            }
            browseActionMenu.MenuItems[0].Enabled = going;
        }
        /// <summary>
        /// Makes this File/Folder view current as it is selected
        /// by the user.
        /// </summary>
        /// <param name="sender">Contains reference to object sending the event.</param>
        /// <param name="e">Contains event specific information.</param>
        private void OnFileListMouseUp(object sender, MouseEventArgs e) {
            if (controller != null) {
                // Releasing the mouse over the list makes the file pane active, which the Download
                // button and menu rules depend on.
                ShowingFiles = true;
                UpdateControls();
            }
        }
        /// <summary>
        /// A click on the tree makes the folder pane active.
        /// </summary>
        private void OnFolderTreeClick(object sender, EventArgs e) {
            if (controller != null) {
                ShowingFiles = false;
                UpdateControls();
            }
        }
        /// <summary>
        /// The pane the user last worked in; the Download button, the menu item and the info panel
        /// text all follow it.
        /// </summary>
        private bool ShowingFiles {
            get { return showingFiles; }
            set {
                // Refresh only on a real change, so repeated clicks in the same pane do not update
                // the controls again.
                if (showingFiles != value) {
                    showingFiles = value;
                    UpdateControls();
                }
            }
        }
        #endregion
    }
}
