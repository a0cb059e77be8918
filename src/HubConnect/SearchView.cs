/*
 * Runs the search screen: a filter panel (pnlAdvanced) beside a results panel (pnlResults) holding
 * a history search box, the search button and the results list. Key presses, clicks and menu
 * choices are passed on to the ISearchHandler given to SetSearchHandler. SetSearchEnabled, called
 * directly or through RefreshSearchState, enables or disables the box and button from the hub
 * connection count. It also swaps the button between the two images that ApplyImageList captures,
 * so ApplyImageList has to run before it. Editing a filter ticks its checkbox, and
 * FitSearchControls hides filters that no longer fit the panel's height.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Resources;
using App.Hubs;

namespace App.HubConnect {
	/// <summary>
	/// Search screen: query box, an advanced filter panel on the left and a results list on the
	/// right. User actions are forwarded to the ISearchHandler set by SetSearchHandler; until one
	/// is set, or after SaveLayout, every handler does nothing.
	/// </summary>
	public class SearchView : ConnectionState {
		/// <summary>Required designer variable.</summary>
		private eb.AddressTextBox txtSize;
		public bd.ed.ColoredCheckBox SlotsCheckBox;
		public bd.ed.ColoredCheckBox PingCheckBox;
		public bd.ed.ColoredCheckBox SizeCheckBox;
		public bd.ed.ColoredCheckBox TypeCheckBox;
		private System.Windows.Forms.ImageList imgFileTypes;
		
		private System.Windows.Forms.Label lblSearch;
		private System.Windows.Forms.Label lblAdvanced;
		/// <summary>Wraps a combobox that keeps track of a user's previous searches</summary>
		public HistoryComboBox SearchBox;						// Wraps the search combobox

		public eb.FilterComboBox TypeCombo;
		public eb.FilterComboBox SizeTypeCombo;

		/// <summary>
		/// Lets Enter in the size type combo or size text box start a search, as Enter does in the
		/// search box. The search runs only when SearchButton.nh() is false. Keys.Enter and
		/// Keys.Return share one value, so both tests catch the same key.
		/// </summary>
		private void SearchOption_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(m_parent != null)
			{
				if(e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
				{
					if ( !SearchButton.nh() )
						m_parent.RunSearch();
				}
			}
		}

		/// <summary>
		/// Both are set by ApplyImageList: m_searchingImage is the button's designer image and
		/// m_searchImage is entry 15 of the shared list. Both stay null until that call.
		/// </summary>
		private Image m_searchingImage = null, m_searchImage = null;
		/// <summary>
		/// Reads the column layout under the same "SearchResults" key that SaveLayout writes, and
		/// starts with an empty results list.
		/// </summary>
		public override void RestoreLayout()
		{
			DirectConnectApp.Shared.RestoreColumns( ResultsList, "SearchResults" );

			ResultsList.Items.Clear();
			SearchBox.uh();
		}
		private void pnlAdvanced_VisibleChanged(object sender, System.EventArgs e)
		{	
			FitSearchControls();
		}
		/// <summary>
		/// The components container owns the three tooltips and imgFileTypes, so disposing it
		/// releases them too.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		private ISearchHandler m_parent = null;
		public void SetSearchHandler( ISearchHandler parent )
		{ 
			m_parent = parent;
		}
		private bd.ke.ContextMenuControl mnuResults;
		/// <summary>
		/// Runs as the menu opens. Download (index 0) and Browse (1) need a selected row, and
		/// Message (2) needs the handler to report a connected selected user. These indices follow
		/// the order in which the constructor adds the items.
		/// </summary>
		private void mnuResults_Popup(object sender, System.EventArgs e)
		{
			if(m_parent != null)
			{
				mnuResults.MenuItems[0].Enabled = ResultsList.SelectedItems.Count > 0;
				mnuResults.MenuItems[1].Enabled = ResultsList.SelectedItems.Count > 0;
				mnuResults.MenuItems[2].Enabled = m_parent != null && m_parent.AnySelectedUserConnected();
			}
		}

		public bd.ed.ColoredCheckBox HubCheckBox;
		/// <summary>Wraps a combobox that holds results showing the Hub where a file is from</summary>
		public eb.FilterComboBox HubCombo;

		/// <summary>
		/// Choosing a type ticks the type filter, so the choice counts without a separate tick.
		/// </summary>
		private void TypeCombo_SelectionChanged(object sender, System.EventArgs e)
		{
			TypeCheckBox.Checked = true;
		}

		/// <summary>
		/// Shared by the size text box's TextChanged and the size type combo, so any edit ticks
		/// SizeCheckBox. SetSizeLimit and the Validating rewrite also change the text, so they tick
		/// it too whenever the text actually changes.
		/// </summary>
		private void SizeOption_Changed(object sender, System.EventArgs e)
		{
			SizeCheckBox.Checked = true;
		}

		private void Download_Click(object sender, System.EventArgs e)
		{
			if(m_parent != null)
				m_parent.DownloadSelected();
		}
		private void Browse_Click(object sender, System.EventArgs e)
		{
			if(m_parent != null)
				m_parent.BrowseSelected();
		}
		private void Message_Click(object sender, System.EventArgs e)
		{
			if(m_parent != null)
				m_parent.MessageSelected();
		}
		private System.Windows.Forms.Label lblMore;
		private System.Windows.Forms.Panel pnlResults;

		/// <summary>
		/// Null means no hub restriction and is returned when the checkbox is off or the combo
		/// shows "All". For example, checked with "HubA" gives "HubA", while unchecked with "HubA"
		/// gives null.
		/// </summary>
		public string HubFilter 
		{ 
			get 
			{
				string result = null;

				string s = HubCombo.Text;
				if(!s.Equals("All") && this.HubCheckBox.Checked)
				{
					result = s;
				}
				return result;
			}
		}

		public eb.AdvancedToggleButton AdvancedButton;
		public bd.ed.ActionButton SearchButton;
		public eb.IColumnLayout ResultsList;
		private System.Windows.Forms.ColumnHeader clFile;
		private System.Windows.Forms.ColumnHeader clUser;
		private System.Windows.Forms.ColumnHeader clSize;
		private System.Windows.Forms.ColumnHeader clPath;
		private System.Windows.Forms.ColumnHeader clKind;
		private System.Windows.Forms.ColumnHeader clSlots;
		private System.Windows.Forms.ColumnHeader clPing;
		private System.Windows.Forms.ColumnHeader clHub;
		private System.Windows.Forms.ColumnHeader clConnection;
		private void pnlAdvanced_Resize(object sender, System.EventArgs e)
		{
			FitSearchControls();
		}
		/// <summary>
		/// Hides each filter whose bottom edge reaches into the strip kept for lblMore, and shows
		/// "More..." if any filter was hidden. For example, with a client height of 276 the limit
		/// is 276-12=264: SlotsCheckBox (228+24=252) stays visible, PingCheckBox (256+24=280) is
		/// hidden, and lblMore appears.
		/// </summary>
		private void FitSearchControls()
		{
			bool showMore = false;
			foreach(Control ctrl in pnlAdvanced.Controls)
			{
				if(ctrl != lblMore)
				{
					ctrl.Visible = ctrl.Top + ctrl.Height < pnlAdvanced.ClientRectangle.Height-lblMore.Height;
					showMore |= !ctrl.Visible;
				}
			}
			lblMore.Visible = showMore;
		}

		/// <summary>
		/// Keeps the checkbox in step with the combo: a real hub ticks it, while "All" or no
		/// selection clears it.
		/// </summary>
		private void HubCombo_SelectionChanged(object sender, System.EventArgs e)
		{
			HubCheckBox.Checked = HubCombo.SelectedItem != null && !HubCombo.SelectedItem.Text.Equals("All");
		}
		/// <summary>
		/// Rebuilds the list when HubCombo.tg fires. "All", the value HubFilter treats as no
		/// filter, goes first, followed by one entry per name from HubSession.GetHubNames(), each
		/// with no image.
		/// </summary>
		private void HubCombo_Refresh(object sender, System.EventArgs e)
		{
			HubCombo.hg.clear();
			HubCombo.hg.@add("All");
			foreach(string h in HubSession.GetHubNames())
				HubCombo.hg.@add(h, (System.Windows.Forms.ImageList)null, -1);
		}

		private void SearchButton_Click(object sender, System.EventArgs e) // Click
		{
			if(m_parent != null && 
				!this.SearchButton.nh() &&
				!this.SearchButton.nh() )
				m_parent.RunSearch(); // then do a search
		}
		private void SearchBox_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(m_parent != null)
			{
				if(e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
				{
					if ( !SearchButton.nh() )
						m_parent.RunSearch();
				}
			}
		}
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private eb.BorderedPanel pnlAdvanced;

		/// <summary>
		/// Tells the handler to detach before the reference is dropped. The results are emptied so
		/// that a later RestoreLayout starts blank.
		/// </summary>
		public override void SaveLayout()
		{
			if(m_parent != null)
				m_parent.Detach();
			// Column layout is saved under the same key that RestoreLayout restores from, so both
			// must use "SearchResults".
			DirectConnectApp.Shared.SaveColumns( ResultsList, "SearchResults" );

			m_parent = null;
			ResultsList.Items.Clear();
		}

		/// <summary>
		/// InitializeComponent must run first, because the tooltips use components and the search
		/// box is placed from the positions of SearchButton and ResultsList.
		/// </summary>
		public SearchView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			ToolTip sizeTip = new ToolTip(components);
			sizeTip.SetToolTip(txtSize, "Enter values such as '10 MB' to constrain the size of results");

			// Attach ToolTip to help user when they cannot see the Advanced Pane
			ToolTip attribTip = new ToolTip(components);
			attribTip.SetToolTip(AdvancedButton, "Show/Hide Advanced Search Options");

			// The history box is added in code at the top of pnlResults and reaches to 8 pixels
			// short of the search button. With the designer values it is 290-0-8=282 wide, and the
			// right anchor keeps that gap when the panel resizes.
			SearchBox = new HistoryComboBox(false);
			SearchBox.Size = new Size(SearchButton.Left - ResultsList.Left - 8, 24);
			SearchBox.Location = new Point(ResultsList.Left, SearchButton.Top);
			SearchBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			pnlResults.Controls.Add( SearchBox );
			SearchBox.Text = "";

			SizeTypeCombo.KeyUp+=new KeyEventHandler(this.SearchOption_KeyUp);
			txtSize.KeyUp+=new KeyEventHandler(this.SearchOption_KeyUp);

			SearchButton.Click += new EventHandler(this.SearchButton_Click);
			SearchBox.KeyUp += new KeyEventHandler(this.SearchBox_KeyUp);

			TypeCombo.SelectionChanged+=new EventHandler(this.TypeCombo_SelectionChanged);

			bd.Collections.MenuItemList menuItems = new bd.Collections.MenuItemList();
			menuItems.Add( new bd.bg.ClickableMenuItem( "Download", null, 5, Shortcut.None, new EventHandler(this.Download_Click) ) );
			menuItems.Add( new bd.bg.ClickableMenuItem( "Browse", null, 46, Shortcut.None, new EventHandler(this.Browse_Click) ) );
			menuItems.Add( new bd.bg.ClickableMenuItem( "Message", null, 16, Shortcut.None, new EventHandler(this.Message_Click) ) );
			mnuResults = new bd.ke.ContextMenuControl( menuItems );
			this.mnuResults.Popup+=new EventHandler(this.mnuResults_Popup);
			ResultsList.ContextMenu = mnuResults;

			// The second argument indexes the image list that ApplyImageList later gives to
			// TypeCombo.
			TypeCombo.hg.@add("Any", 25);
			TypeCombo.hg.@add("Audio", 27);
			TypeCombo.hg.@add("Compressed", 28);
			TypeCombo.hg.@add("Documents", 19);
			TypeCombo.hg.@add("Executable", 26);
			TypeCombo.hg.@add("Image", 29);
			TypeCombo.hg.@add("Video", 52);
			TypeCombo.hg.@add("Folder", 20);
			TypeCombo.hg.@add("Exact Match", 76);

			HubCombo.hg.@add("All");
			// Until HubCombo.tg fires, the hub list holds only "All".
			HubCombo.tg+=new EventHandler(this.HubCombo_Refresh);
			HubCombo.SelectionChanged+=new EventHandler(this.HubCombo_SelectionChanged);
			HubCombo.Text = "All";

			SizeTypeCombo.hg.@add("At least");
			SizeTypeCombo.hg.@add("At most");

			// Explain to users how to show more advanced search options
			ToolTip moreToolTip = new ToolTip(components);
			moreToolTip.SetToolTip(lblMore, "Resize this window to reveal more search options");

			// listen for a resize event so we can change which controls are showing
			this.pnlAdvanced.VisibleChanged+=new EventHandler(this.pnlAdvanced_VisibleChanged);
			this.pnlAdvanced.Resize+=new EventHandler(this.pnlAdvanced_Resize);

			// The saved panel state, shown by default, is put on the toggle and applied at once,
			// so both panels are laid out before the first display.
			AdvancedButton.zg = DirectConnectApp.Shared.Preferences.GetBool("GUI.Search.ShowAdvanced", true);
			SearchView_Advanced();
			ResultsList.DoubleClick+=new EventHandler(ResultsList_DoubleClick);
			ResultsList.KeyUp+=new KeyEventHandler(ResultsList_KeyUp);
		}
		private void ResultsList_DoubleClick(object sender, System.EventArgs e)
		{
			if(m_parent != null)
				m_parent.DownloadSelected();
		}

		public eb.InfoPanel InfoPanel;
		/// <summary>
		/// Enter on the list downloads the selection, the same as a double-click does.
		/// </summary>
		private void ResultsList_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(m_parent != null)
			{
				if(e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
				{
					m_parent.DownloadSelected();
				}
			}
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SearchView));
			this.pnlAdvanced = new eb.BorderedPanel();
			this.lblMore = new System.Windows.Forms.Label();
			this.lblAdvanced = new System.Windows.Forms.Label();
			this.lblSearch = new System.Windows.Forms.Label();
			this.TypeCombo = new eb.FilterComboBox();
			this.TypeCheckBox = new bd.ed.ColoredCheckBox();
			this.SizeTypeCombo = new eb.FilterComboBox();
			this.SlotsCheckBox = new bd.ed.ColoredCheckBox();
			this.txtSize = new eb.AddressTextBox();
			this.PingCheckBox = new bd.ed.ColoredCheckBox();
			this.SizeCheckBox = new bd.ed.ColoredCheckBox();
			this.HubCheckBox = new bd.ed.ColoredCheckBox();
			this.HubCombo = new eb.FilterComboBox();
			this.imgFileTypes = new System.Windows.Forms.ImageList(this.components);
			this.InfoPanel = new eb.InfoPanel();
			this.pnlResults = new System.Windows.Forms.Panel();
			this.AdvancedButton = new eb.AdvancedToggleButton();
			this.SearchButton = new bd.ed.ActionButton();
			this.ResultsList = new eb.IColumnLayout();
			this.clFile = new System.Windows.Forms.ColumnHeader();
			this.clUser = new System.Windows.Forms.ColumnHeader();
			this.clSize = new System.Windows.Forms.ColumnHeader();
			this.clPath = new System.Windows.Forms.ColumnHeader();
			this.clKind = new System.Windows.Forms.ColumnHeader();
			this.clSlots = new System.Windows.Forms.ColumnHeader();
			this.clPing = new System.Windows.Forms.ColumnHeader();
			this.clHub = new System.Windows.Forms.ColumnHeader();
			this.clConnection = new System.Windows.Forms.ColumnHeader();
			this.pnlAdvanced.SuspendLayout();
			this.pnlResults.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlAdvanced
			// 
			this.pnlAdvanced.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.pnlAdvanced.BackColor = SystemColors.Window;
			this.pnlAdvanced.BorderColor = SystemColors.ControlDark;
			this.pnlAdvanced.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlAdvanced.Controls.Add(this.lblMore);
			this.pnlAdvanced.Controls.Add(this.lblAdvanced);
			this.pnlAdvanced.Controls.Add(this.lblSearch);
			this.pnlAdvanced.Controls.Add(this.TypeCombo);
			this.pnlAdvanced.Controls.Add(this.TypeCheckBox);
			this.pnlAdvanced.Controls.Add(this.SizeTypeCombo);
			this.pnlAdvanced.Controls.Add(this.SlotsCheckBox);
			this.pnlAdvanced.Controls.Add(this.txtSize);
			this.pnlAdvanced.Controls.Add(this.PingCheckBox);
			this.pnlAdvanced.Controls.Add(this.SizeCheckBox);
			this.pnlAdvanced.Controls.Add(this.HubCheckBox);
			this.pnlAdvanced.Controls.Add(this.HubCombo);
			this.pnlAdvanced.ForeColor = SystemColors.WindowText;
			this.pnlAdvanced.Location = new System.Drawing.Point(8, 28);
			this.pnlAdvanced.Name = "pnlAdvanced";
			this.pnlAdvanced.Size = new System.Drawing.Size(184, 288);
			this.pnlAdvanced.TabIndex = 0;
			this.pnlAdvanced.Paint += new System.Windows.Forms.PaintEventHandler(this.SearchView_Advanced_Paint);
			// 
			// lblMore
			// 
			this.lblMore.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblMore.BackColor = System.Drawing.Color.Transparent;
			this.lblMore.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblMore.ForeColor = SystemColors.ControlDark;
			this.lblMore.Location = new System.Drawing.Point(0, 272);
			this.lblMore.Name = "lblMore";
			this.lblMore.Size = new System.Drawing.Size(180, 12);
			this.lblMore.TabIndex = 8;
			this.lblMore.Text = "More...";
			this.lblMore.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblAdvanced
			// 
			this.lblAdvanced.BackColor = System.Drawing.Color.Transparent;
			this.lblAdvanced.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblAdvanced.ForeColor = SystemColors.ControlDarkDark;
			this.lblAdvanced.Location = new System.Drawing.Point(112, 16);
			this.lblAdvanced.Name = "lblAdvanced";
			this.lblAdvanced.Size = new System.Drawing.Size(80, 12);
			this.lblAdvanced.TabIndex = 7;
			this.lblAdvanced.Text = "Advanced";
			// 
			// lblSearch
			// 
			this.lblSearch.Font = new System.Drawing.Font("Verdana", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblSearch.ForeColor = SystemColors.WindowText;
			this.lblSearch.Location = new System.Drawing.Point(8, 16);
			this.lblSearch.Name = "lblSearch";
			this.lblSearch.Size = new System.Drawing.Size(152, 40);
			this.lblSearch.TabIndex = 6;
			this.lblSearch.Text = "Search";
			this.lblSearch.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cmbType
			// 
			this.TypeCombo.Location = new System.Drawing.Point(24, 144);
			this.TypeCombo.Name = "cmbType";
			this.TypeCombo.SelectedItem = null;
			this.TypeCombo.Size = new System.Drawing.Size(148, 21);
			this.TypeCombo.TabIndex = 5;
			// 
			// chkType
			// 
			this.TypeCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.TypeCheckBox.ForeColor = SystemColors.WindowText;
			this.TypeCheckBox.Location = new System.Drawing.Point(8, 116);
			this.TypeCheckBox.Name = "chkType";
			this.TypeCheckBox.yi = SystemColors.ControlDark;
			this.TypeCheckBox.Size = new System.Drawing.Size(136, 24);
			this.TypeCheckBox.TabIndex = 4;
			this.TypeCheckBox.Text = "Type";
			// 
			// cmbSizeType
			// 
			this.SizeTypeCombo.Location = new System.Drawing.Point(24, 200);
			this.SizeTypeCombo.Name = "cmbSizeType";
			this.SizeTypeCombo.SelectedItem = null;
			this.SizeTypeCombo.Size = new System.Drawing.Size(72, 21);
			this.SizeTypeCombo.TabIndex = 2;
			this.SizeTypeCombo.SelectionChanged += new System.EventHandler(this.SizeOption_Changed);
			// 
			// chkSlots
			// 
			this.SlotsCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.SlotsCheckBox.ForeColor = SystemColors.WindowText;
			this.SlotsCheckBox.Location = new System.Drawing.Point(8, 228);
			this.SlotsCheckBox.Name = "chkSlots";
			this.SlotsCheckBox.yi = SystemColors.ControlDark;
			this.SlotsCheckBox.Size = new System.Drawing.Size(136, 24);
			this.SlotsCheckBox.TabIndex = 1;
			this.SlotsCheckBox.Text = "Require open slots";
			// 
			// txtSize
			// 
			this.txtSize.BorderColor = SystemColors.ControlDark;
			this.txtSize.Location = new System.Drawing.Point(104, 200);
			this.txtSize.Name = "txtSize";
			this.txtSize.Size = new System.Drawing.Size(68, 20);
			this.txtSize.TabIndex = 0;
			this.txtSize.Text = "1024.00 MB";
			this.txtSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.txtSize.TextChanged += new System.EventHandler(this.SizeOption_Changed);
			this.txtSize.Validating += new System.ComponentModel.CancelEventHandler(this.SearchView_ValidSize);
			// 
			// chkPing
			// 
			this.PingCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.PingCheckBox.ForeColor = SystemColors.WindowText;
			this.PingCheckBox.Location = new System.Drawing.Point(8, 256);
			this.PingCheckBox.Name = "chkPing";
			this.PingCheckBox.yi = SystemColors.ControlDark;
			this.PingCheckBox.Size = new System.Drawing.Size(136, 24);
			this.PingCheckBox.TabIndex = 1;
			this.PingCheckBox.Text = "Ping results";
			// 
			// chkSize
			// 
			this.SizeCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.SizeCheckBox.ForeColor = SystemColors.WindowText;
			this.SizeCheckBox.Location = new System.Drawing.Point(8, 172);
			this.SizeCheckBox.Name = "chkSize";
			this.SizeCheckBox.yi = SystemColors.ControlDark;
			this.SizeCheckBox.Size = new System.Drawing.Size(136, 24);
			this.SizeCheckBox.TabIndex = 1;
			this.SizeCheckBox.Text = "Size";
			// 
			// chkHub
			// 
			this.HubCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.HubCheckBox.ForeColor = SystemColors.WindowText;
			this.HubCheckBox.Location = new System.Drawing.Point(8, 60);
			this.HubCheckBox.Name = "chkHub";
			this.HubCheckBox.yi = SystemColors.ControlDark;
			this.HubCheckBox.Size = new System.Drawing.Size(136, 24);
			this.HubCheckBox.TabIndex = 1;
			this.HubCheckBox.Text = "Hub";
			// 
			// cmbHub
			// 
			this.HubCombo.Location = new System.Drawing.Point(24, 88);
			this.HubCombo.Name = "cmbHub";
			this.HubCombo.SelectedItem = null;
			this.HubCombo.Size = new System.Drawing.Size(148, 21);
			this.HubCombo.TabIndex = 5;
			// 
			// imgFileTypes
			// 
			this.imgFileTypes.ImageSize = new System.Drawing.Size(16, 16);
			this.imgFileTypes.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgFileTypes.ImageStream")));
			this.imgFileTypes.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// pnlInfo
			// 
			this.InfoPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.InfoPanel.BackColor = SystemColors.ControlDark;
			this.InfoPanel.IdentityText = "";
			this.InfoPanel.SubtitleText = "";
			this.InfoPanel.Location = new System.Drawing.Point(0, 0);
			this.InfoPanel.Name = "pnlInfo";
			this.InfoPanel.DescriptionText = "";
			this.InfoPanel.Size = new System.Drawing.Size(608, 20);
			this.InfoPanel.TabIndex = 10;
			// 
			// pnlResults
			// 
			this.pnlResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlResults.Controls.Add(this.AdvancedButton);
			this.pnlResults.Controls.Add(this.SearchButton);
			this.pnlResults.Controls.Add(this.ResultsList);
			this.pnlResults.Location = new System.Drawing.Point(200, 28);
			this.pnlResults.Name = "pnlResults";
			this.pnlResults.Size = new System.Drawing.Size(400, 288);
			this.pnlResults.TabIndex = 11;
			// 
			// cmdAdvanced
			// 
			this.AdvancedButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.AdvancedButton.zg = false;
			this.AdvancedButton.ej = 0;
			this.AdvancedButton.fj = 0;
			this.AdvancedButton.ImageList = null;
			this.AdvancedButton.Location = new System.Drawing.Point(374, 0);
			this.AdvancedButton.Name = "cmdAdvanced";
			this.AdvancedButton.Size = new System.Drawing.Size(24, 22);
			this.AdvancedButton.TabIndex = 14;
			this.AdvancedButton.gj += new System.EventHandler(this.SearchView_AdvancedClick);
			// 
			// cmdSearch
			// 
			this.SearchButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.SearchButton.DrawBorder = false;
			this.SearchButton.Image = ((System.Drawing.Image)(resources.GetObject("cmdSearch.Image")));
			this.SearchButton.Location = new System.Drawing.Point(290, 0);
			this.SearchButton.Name = "cmdSearch";
			this.SearchButton.Size = new System.Drawing.Size(80, 22);
			this.SearchButton.TabIndex = 13;
			this.SearchButton.Text = "Search";
			// 
			// lvwResults
			// 
			this.ResultsList.AllowColumnReorder = true;
			this.ResultsList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.ResultsList.ItemComparer = null;
			this.ResultsList.BorderColor = SystemColors.ControlDark;
			this.ResultsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.clFile,
				this.clUser,
				this.clSize,
				this.clPath,
				this.clKind,
				this.clSlots,
				this.clPing,
				this.clHub,
				this.clConnection});
			this.ResultsList.ForeColor = SystemColors.WindowText;
			this.ResultsList.FullRowSelect = true;
			this.ResultsList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.ResultsList.Location = new System.Drawing.Point(0, 32);
			this.ResultsList.Name = "lvwResults";
			this.ResultsList.Size = new System.Drawing.Size(400, 256);
			this.ResultsList.TabIndex = 12;
			this.ResultsList.View = System.Windows.Forms.View.Details;
			// 
			// File
			// 
			this.clFile.Text = "File";
			this.clFile.Width = 100;
			// 
			// User
			// 
			this.clUser.Text = "User";
			this.clUser.Width = 65;
			// 
			// Size
			// 
			this.clSize.Text = "Size";
			this.clSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// Remote path
			// 
			this.clPath.Text = "Remote path";
			this.clPath.Width = 160;
			// 
			// Kind
			// 
			this.clKind.Text = "Kind";
			this.clKind.Width = 80;
			// 
			// Slots
			// 
			this.clSlots.Text = "Slots";
			this.clSlots.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// Ping
			// 
			this.clPing.Text = "Ping";
			this.clPing.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// Hub
			// 
			this.clHub.Text = "Hub";
			this.clHub.Width = 100;
			// 
			// Connection
			// 
			this.clConnection.Text = "Connection";
			this.clConnection.Width = 100;
			// 
			// SearchView
			// 
			this.Controls.Add(this.pnlResults);
			this.Controls.Add(this.InfoPanel);
			this.Controls.Add(this.pnlAdvanced);
			this.Name = "SearchView";
			this.Size = new System.Drawing.Size(608, 324);
			this.pnlAdvanced.ResumeLayout(false);
			this.pnlResults.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Keeps the button's designer image as the searching image before the button is switched
		/// to entry 15. ShowSearch and ShowSearching read both images from these fields.
		/// </summary>
		public override void ApplyImageList(ImageList images)
		{
			ResultsList.SmallImageList = images;
			m_searchingImage = SearchButton.Image;
			m_searchImage = images.Images[15];
			SearchButton.Image = m_searchImage;
			TypeCombo.ImageList = images;

			((bd.bg.ClickableMenuItem)(object)mnuResults.MenuItems[0]).ImageList = images;
			((bd.bg.ClickableMenuItem)(object)mnuResults.MenuItems[1]).ImageList = images;
			((bd.bg.ClickableMenuItem)(object)mnuResults.MenuItems[2]).ImageList = images;

			AdvancedButton.ImageList = images;
			AdvancedButton.ej = 72;
			AdvancedButton.fj = 72;
		}


		/// <summary>
		/// With enable true and a connection, the box and button are both usable and tj(false) is
		/// applied. Otherwise the button stays enabled only while searching, which is the state
		/// CanRetrySearch reports. Example: enable true, searching true and no sessions gives a
		/// disabled box, an enabled button, tj(true) and the Searching image.
		/// </summary>
		public void SetSearchEnabled( bool enable, bool searching )
		{
			const string msg = "Please connect before searching";
			enable = enable && Connected;
			SearchBox.Enabled = enable;
			if ( enable )
			{
				SearchButton.Enabled = true;
				SearchButton.tj( false );
			}
			else
			{
				SearchButton.Enabled = searching;
				SearchButton.tj( searching );
			}
			if ( searching )
				ShowSearching();
			else
				ShowSearch();

			// should set the combobox into 
			// some empty text missive saying 'not connected, please connect before searching'
			if(!Connected)
			{
				// The prompt replaces the user's text only once, and this check stops a repeat
				// call from saving the prompt itself as the previous entry. After reconnecting,
				// the old text comes back only if the prompt is still showing.
				if(!SearchBox.Text.Equals(msg))
				{
					m_previousEntry = SearchBox.Text;
					SearchBox.Text = msg;
				}
			}
			else 
			{
				if(SearchBox.Text.Equals(msg) && m_previousEntry != null)
				{
					SearchBox.Text = m_previousEntry;
				}				
			}
			InfoPanel.RequestUpdate();
		}
		/// <summary>
		/// Moves focus off the button to the results list before the button switches to its
		/// Searching label.
		/// </summary>
		private void ShowSearching()
		{
			if ( SearchButton.Focused )
				ResultsList.Focus();
			SearchButton.ImageList = null;
			SearchButton.ImageIndex = -1;
			SearchButton.Image = m_searchingImage;
			SearchButton.Text = "Searching";
		}
		private void ShowSearch()
		{
			SearchButton.Image = m_searchImage;
			SearchButton.ImageList = null;
			SearchButton.ImageIndex = -1;
			SearchButton.Text = "Search";
		}
		/// <summary>
		/// True only in the state SetSearchEnabled leaves when search is not enabled but a search
		/// is running: box disabled, button enabled.
		/// </summary>
		public bool CanRetrySearch()
		{
			return !SearchBox.Enabled && SearchButton.Enabled;
		}
		private string m_previousEntry = null;
		/// <summary>
		/// True while at least one hub session is connected. SetSearchEnabled gates the search box
		/// on this value.
		/// </summary>
		public static bool Connected
		{
			get { return HubSession.ConnectedSessionCount() > 0; }
		}

		/// <summary>
		/// Takes the RemoteUser of the first selected row, casting each row to
		/// ISearchHandler.FileTypeResolver. Returns null when nothing is selected.
		/// </summary>
		public override string RemoteUser
		{
			get
			{
				string result = null;
				foreach(ISearchHandler.FileTypeResolver s in this.ResultsList.SelectedItems)
				{
					result = s.RemoteUser;
					break;
				}
				return result;
			}
		}

		
		public bool IsSearchDisabled()
		{
			return !SearchButton.Enabled;
		}

		/// <summary>
		/// Does nothing while SearchPanel.Shared.IsPolling is true, so a running search keeps its
		/// Searching state. Otherwise it resets to not searching, enabled only when connected.
		/// </summary>
		public void RefreshSearchState()
		{
			if(!SearchPanel.Shared.IsPolling)
				SetSearchEnabled(Connected, false);
		}

		/// <summary>
		/// Applies the toggle's zg value to the layout and then saves it, so the next SearchView
		/// constructor restores the same state.
		/// </summary>
		private void SearchView_AdvancedClick(object sender, System.EventArgs e)
		{
			SearchView_Advanced();
			DirectConnectApp.Shared.Preferences.SetBool("GUI.Search.ShowAdvanced", AdvancedButton.zg);
		}

		/// <summary>
		/// With the panel shown and the designer sizes, the results panel gets 608-184-24=400 width
		/// and left 8+184+8=200. With the panel hidden it fills 608-16=592 from left 8.
		/// </summary>
		private void SearchView_Advanced()
		{
			pnlAdvanced.Visible = AdvancedButton.zg;
			if(pnlAdvanced.Visible)
			{
				pnlResults.Width = base.Width - pnlAdvanced.Width - 24;
				pnlResults.Left = pnlAdvanced.Left + pnlAdvanced.Width + 8;
			} 
			else
			{
				pnlResults.Width = base.Width - 16;
				pnlResults.Left = 8;
			}
		}

		/// <summary>
		/// Parses txtSize.Text with jk.CoreHelpers.mk, while SetSizeLimit writes the text with
		/// FormatSize.
		/// </summary>
		public long GetSizeLimit()
		{
			return jk.CoreHelpers.mk(txtSize.Text);
		}
		public void SetSizeLimit(long size)
		{
			txtSize.Text = jk.CoreHelpers.FormatSize(size);
		}

		/// <summary>
		/// Rewrites the text through jk.CoreHelpers.qk when Validating fires. It never sets Cancel,
		/// so focus can always leave the box.
		/// </summary>
		private void SearchView_ValidSize(object sender, CancelEventArgs e)
		{
			txtSize.Text = jk.CoreHelpers.qk(txtSize.Text);
		}

		private void SearchView_Advanced_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{

		}

		public void FocusSearch() 
		{ 
			AppContext.Shared.FocusWindow(this, 15 );
			SearchBox.Focus();
		}
		/// <summary>
		/// The given colors go to both labels only when either one differs from the system window
		/// defaults. With the defaults, lblAdvanced gets ControlDark instead of the fore color. The
		/// label fonts are created again on every call.
		/// </summary>
		public override void ApplyColors(Color fore, Color back)
		{
			if(!fore.Equals(SystemColors.WindowText) || !back.Equals(SystemColors.Window))
			{
				lblSearch.BackColor = back;
				lblSearch.ForeColor = fore;
				lblAdvanced.BackColor = back;
				lblAdvanced.ForeColor = fore;
			}
			else 
			{
				lblSearch.BackColor = SystemColors.Window;
				lblSearch.ForeColor = SystemColors.WindowText;
				lblAdvanced.BackColor = SystemColors.Window;
				lblAdvanced.ForeColor = SystemColors.ControlDark;
			}
			PingCheckBox.ForeColor = 
				SizeCheckBox.ForeColor = 
				SlotsCheckBox.ForeColor = 
				TypeCheckBox.ForeColor = fore;
			lblAdvanced.Font = eb.AssertHelper.CreateFont("Verdana", 8.25F, System.Drawing.FontStyle.Bold);
			lblSearch.Font = eb.AssertHelper.CreateFont("Verdana", 20.25F, System.Drawing.FontStyle.Bold);
		}
	}
}
