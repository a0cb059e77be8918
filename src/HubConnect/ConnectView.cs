/*
 * Shows hub lists in a column view, lets the user filter them by keywords and connects to a hub by
 * address. Toolbar group buttons (three fixed ones plus one for each extra list name from
 * HubListController.Shared) all go through lstDCHubLists_Click. That handler records currentList,
 * checks the matching button and has the controller fill hubListView and statusLabel. OnShow sets
 * the static Current, rebuilds the extra buttons and opens the Recent list; OnHide saves the
 * filter history and the lists, then clears the view and Current. determineButtonState is rerun
 * after list or selection changes so the toolbar enabling stays in step.
 */
namespace App.HubConnect
{
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using App.Hubs;
using App.Hubs.Lists;
using bd.bg;
using bd.Collections;
using bd.ed;
using bd.ke;
using eb;
using jk;

public class ConnectView: ViewBase
{
	/// <summary>
	/// Holds only the extra group buttons made by ReloadHubGroups, not the three fixed ones; its
	/// count decides whether the first separator is visible.
	/// </summary>
	private ArrayList hubLists=new ArrayList(0);
	/// <summary>
	/// Group name of the last list opened through a group button; it starts empty, so it matches no
	/// group until a button is clicked.
	/// </summary>
	private string currentList="";
	private HubGroupButton public_list;
	private HubGroupButton favorite_list;
	private HubGroupButton recent_list;

	private FilterComboBox filter_combo;

	private ImageList imageList;
	private ToolBarButtonItem cmdDCHubPublicList;
	private ToolBarButtonItem cmdDCHubFavoriteList;
	private ToolBarButtonItem cmdRefresh;
	private ToolBarButtonItem cmdAdd;
	private ToolBarButtonItem cmdNew;
	private ToolBarButtonItem cmdCombo;
	private ToolBarButtonItem cmdFilter;
	private GroupToolBarControl tbrHubLists;
	private RebarControl rebar;
	  private Panel panel1;
	  public IColumnLayout hubListView;
	  private ColumnHeader columnHeaderName;
	  private ColumnHeader columnHeaderDesc;
	  private ColumnHeader columnHeaderUsers;
	  private ColumnHeader columnHeaderMinShare;
	  private ActionButton cmdConnect;
	  public InfoPanel statusLabel;
	  private AddressTextBox txtAddress;

	  private IContainer components;

	/// <summary>
	/// Set in OnShow and cleared in OnHide, so static callers such as ClearFilter reach the view
	/// only while it is shown.
	/// </summary>
	private static ConnectView current;

	public ConnectView()
	{

		InitializeComponent();
		public_list=new HubGroupButton("Public", 0);
		favorite_list=new HubGroupButton("Favorites", 1);
		recent_list=new HubGroupButton("Recent", 2);

		public_list.Click+=new EventHandler(lstDCHubLists_Click);
		favorite_list.Click+=new EventHandler(lstDCHubLists_Click);
		recent_list.Click+=new EventHandler(lstDCHubLists_Click);

		// With the fixed buttons at 0 to 2, the designer's first separator lands at index 3, which
		// ReloadHubGroups relies on when it inserts at index 4.
		tbrHubLists.Items.Insert(0, this.public_list);
		tbrHubLists.Items.Insert(1, this.favorite_list);
		tbrHubLists.Items.Insert(2, this.recent_list);

		this.filter_combo=new FilterComboBox(true);
		this.cmdCombo.Style=ToolBarButtonStyle.DropDownCombo;
		this.cmdCombo.ComboBox=this.filter_combo;
		// Past filters come from the "GUIConnectFilter" preference, are sorted, and then have
		// blank entries stripped so an empty filter is not offered as history.
		AssertHelper.FillFromString(filter_combo.Items, AppSettings.GetPreferences().GetString("GUIConnectFilter", ""));
		filter_combo.Sort();
		while(filter_combo.Items.Contains(""))
		{
			filter_combo.Remove("");
		}
		this.filter_combo.Text="";

		this.filter_combo.KeyUp+=new KeyEventHandler(txtFilter_KeyUp);
		this.hubListView.SelectionChanged+=new EventHandler(lvwHubs_SelectedIndexChanged);
		this.hubListView.KeyUp+=new KeyEventHandler(lvwHubs_KeyUp);
		this.hubListView.DoubleClick+=new EventHandler(cmdConnect_Click);
		this.txtAddress.KeyUp+=new KeyEventHandler(txtAddress_KeyUp);
		this.cmdConnect.Click+=new EventHandler(cmdConnect_Click);
		MenuItemList items=new MenuItemList();
		// popEvent enables these items by position (0 Connect, 2 Add, 3 Properties, 4 Remove, 6
		// Refresh), so any reordering here must be matched there.
		items.Add(new ClickableMenuItem("Connect", this.imageList, 5, Shortcut.None, new EventHandler(cmdConnect_Click)));
		items.Add(new ClickableMenuItem("-", null, -1, Shortcut.None, null));
		items.Add(new ClickableMenuItem("Add To Favorites", this.imageList, 3, Shortcut.None, new EventHandler(cmdAdd_Click)));
		items.Add(new ClickableMenuItem("Properties", this.imageList, 9, Shortcut.None, new EventHandler(cmdProperties_Click)));
		items.Add(new ClickableMenuItem("Remove", this.imageList, 6, Shortcut.None, new EventHandler(cmdRemove_Click)));
		items.Add(new ClickableMenuItem("-", null, -1, Shortcut.None, null));
		items.Add(new ClickableMenuItem("Refresh", this.imageList, 7, Shortcut.None, new EventHandler(cmdRefresh_Click)));
		this.hubListView.ContextMenu=new ContextMenuControl(items);
		this.hubListView.ContextMenu.Popup+=new EventHandler(popEvent);
	}
	
	public override void OnShow()
	{
		current=this;
		ReloadHubGroups();

		// Each time the view is shown, it opens on the Recent list.
		lstDCHubLists_Click(recent_list, new EventArgs());
	}

	public override void OnHide()
	{
		AppSettings.GetPreferences().SetString("GUIConnectFilter", AssertHelper.JoinToString(this.filter_combo.Items));
	
		// Lists are saved from the view before the controller resets them and the view is cleared;
		// reversing this order would lose the displayed state.
		HubListController.Shared.SaveAll(this.hubListView);
		HubListController.Shared.ResetLists();
		hubListView.Clear();
		current=null;
	}

	public override void OnNavigate()
	{
		AppContext.Shared.FocusWindow(this, 3);
	}

	public override void ApplyImages(ImageList imageList)
	{

	}

	  public FilterComboBox FilterBox
	  {
		  get
		  {
			  return filter_combo;
		  }
	  }


	public void SelectPublic()
	{
		lstDCHubLists_Click(public_list, new EventArgs());
	}

	public void SelectFavoritesIfActive()
	{
		// Reopening the favorites list here refreshes it, but only when it is the one already on
		// screen.
		if (currentList.Equals(favorite_list.GroupName))
		{
			lstDCHubLists_Click(favorite_list, new EventArgs());
		}
	}

    public void ReloadHubGroups()
	{
		// Earlier extra buttons are removed first so repeated reloads do not pile up duplicates;
		// names equal to a fixed group are skipped below.
		foreach (HubGroupButton tbrhublists in hubLists)
		{
			tbrHubLists.Items.Remove(tbrhublists);
		}
		hubLists=new ArrayList();

		foreach (string name in HubListController.Shared.Names)
		{
			if (!name.Equals(public_list.GroupName)
				&& !name.Equals(favorite_list.GroupName)
				&& !name.Equals(recent_list.GroupName))
			{
				HubGroupButton toolItem=new HubGroupButton(name, 0);
				toolItem.Click+=new EventHandler(lstDCHubLists_Click);
				hubLists.Add(toolItem);
				// Every new button goes to index 4, pushing earlier ones right, so names A then B
				// end up shown as B, A between the two separators.
				tbrHubLists.Items.Insert(4, toolItem);
			}
		}
		determineButtonState();
	}

	public static ConnectView Current
	{
		get
		{
			return current;
		}
	}

    /// <summary>
    /// The stored filter preference is cleared even when no view is showing.
    /// </summary>
    public static void ClearFilter()
	{
		if (Current!=null)
		{
			Current.filter_combo.Text="";
			Current.FilterBox.Reset();
		}
		AppSettings.GetPreferences().SetString("GUIConnectFilter", "");
	}

	public override string Title
	{
		get
		{
			return null;
		}
	}

   /// <summary>
   /// Clean up any resources being used.
   /// </summary>
   protected override void Dispose( bool disposing )
   {
	   if (disposing && components!=null)
	   {
		   components.Dispose();
	   }
	   base.Dispose(disposing);
   }

		private void InitializeComponent()
		{
			this.components = new Container();
			ResourceManager resources = new ResourceManager(typeof(ConnectView));
			this.tbrHubLists = new GroupToolBarControl();
			this.imageList = new ImageList(this.components);
			this.cmdDCHubPublicList = new ToolBarButtonItem();
			this.cmdDCHubFavoriteList = new ToolBarButtonItem();
			this.cmdRefresh = new ToolBarButtonItem();
			this.cmdAdd = new ToolBarButtonItem();
			this.cmdNew = new ToolBarButtonItem();
			this.cmdCombo = new ToolBarButtonItem();
			this.cmdFilter = new ToolBarButtonItem();
			this.panel1 = new Panel();
			this.rebar = new RebarControl();
			this.hubListView = new IColumnLayout();
			this.columnHeaderName = new ColumnHeader();
			this.columnHeaderDesc = new ColumnHeader();
			this.columnHeaderUsers = new ColumnHeader();
			this.columnHeaderMinShare = new ColumnHeader();
			this.cmdConnect = new ActionButton();
			this.txtAddress = new AddressTextBox();
			this.statusLabel = new InfoPanel();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tbrHubLists
			// 
			this.tbrHubLists.Appearance=ToolBarAppearance.Flat;
			this.tbrHubLists.Dock=DockStyle.Top;
			this.tbrHubLists.ImageList=this.imageList;
			this.tbrHubLists.Items.AddRange(new ToolBarButtonItem[] {this.cmdDCHubPublicList,
																  this.cmdDCHubFavoriteList,
																  this.cmdRefresh,
																  this.cmdAdd,
																  this.cmdNew,
																  this.cmdCombo,
																  this.cmdFilter});
			this.tbrHubLists.Location=new Point(9, 2);
			this.tbrHubLists.Name="tlbDCHubLists";
			this.tbrHubLists.Size=new Size(631, 22);
			this.tbrHubLists.TabIndex=0;
			this.tbrHubLists.TabStop=false;
			// 
			// imageList
			// 
			this.imageList.ColorDepth=ColorDepth.Depth24Bit;
			this.imageList.ImageSize=new Size(16, 16);
			this.imageList.ImageStream=((ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor=Color.Transparent;
			// 
			// cmdDCHubPublicList
			// 
			this.cmdDCHubPublicList.Checked=false;
			this.cmdDCHubPublicList.ClickHandler=null;
			this.cmdDCHubPublicList.ComboBox=null;
			this.cmdDCHubPublicList.Dropped=false;
			this.cmdDCHubPublicList.Enabled=true;
			this.cmdDCHubPublicList.Image=null;
			this.cmdDCHubPublicList.ImageIndex=-1;
			this.cmdDCHubPublicList.Index=0;
			this.cmdDCHubPublicList.Shortcut=Keys.None;
			this.cmdDCHubPublicList.Style=ToolBarButtonStyle.Separator;
			this.cmdDCHubPublicList.Tag=null;
			this.cmdDCHubPublicList.Text=null;
			this.cmdDCHubPublicList.ToolBar=this.tbrHubLists;
			this.cmdDCHubPublicList.ToolTip=null;
			this.cmdDCHubPublicList.Visible=true;
			// 
			// cmdDCHubFavoriteList
			// 
			this.cmdDCHubFavoriteList.Checked=false;
			this.cmdDCHubFavoriteList.ClickHandler=null;
			this.cmdDCHubFavoriteList.ComboBox=null;
			this.cmdDCHubFavoriteList.Dropped=false;
			this.cmdDCHubFavoriteList.Enabled=true;
			this.cmdDCHubFavoriteList.Image=null;
			this.cmdDCHubFavoriteList.ImageIndex=-1;
			this.cmdDCHubFavoriteList.Index=1;
			this.cmdDCHubFavoriteList.Shortcut=Keys.None;
			this.cmdDCHubFavoriteList.Style=ToolBarButtonStyle.Separator;
			this.cmdDCHubFavoriteList.Tag=null;
			this.cmdDCHubFavoriteList.Text=null;
			this.cmdDCHubFavoriteList.ToolBar=this.tbrHubLists;
			this.cmdDCHubFavoriteList.ToolTip=null;
			this.cmdDCHubFavoriteList.Visible=true;
			// 
			// cmdRefresh
			// 
			this.cmdRefresh.Checked=false;
			this.cmdRefresh.ClickHandler=null;
			this.cmdRefresh.ComboBox=null;
			this.cmdRefresh.Dropped=false;
			this.cmdRefresh.Enabled=true;
			this.cmdRefresh.Image=null;
			this.cmdRefresh.ImageIndex=7;
			this.cmdRefresh.Index=2;
			this.cmdRefresh.Shortcut=Keys.None;
			this.cmdRefresh.Style=ToolBarButtonStyle.Button;
			this.cmdRefresh.Tag=null;
			this.cmdRefresh.Text="";
			this.cmdRefresh.ToolBar=this.tbrHubLists;
			this.cmdRefresh.ToolTip="Refresh";
			this.cmdRefresh.Visible=true;
			this.cmdRefresh.Click+=new EventHandler(cmdRefresh_Click);
			// 
			// cmdAdd
			// 
			this.cmdAdd.Checked=false;
			this.cmdAdd.ClickHandler=null;
			this.cmdAdd.ComboBox=null;
			this.cmdAdd.Dropped=false;
			this.cmdAdd.Enabled=true;
			this.cmdAdd.Image=null;
			this.cmdAdd.ImageIndex=3;
			this.cmdAdd.Index=3;
			this.cmdAdd.Shortcut=Keys.None;
			this.cmdAdd.Style=ToolBarButtonStyle.Button;
			this.cmdAdd.Tag=null;
			this.cmdAdd.Text=null;
			this.cmdAdd.ToolBar=this.tbrHubLists;
			this.cmdAdd.ToolTip="Add Selected Hubs To Favorites";
			this.cmdAdd.Visible=true;
			this.cmdAdd.Click+=new EventHandler(cmdAdd_Click);
			// 
			// cmdNew
			// 
			this.cmdNew.Checked=false;
			this.cmdNew.ClickHandler=null;
			this.cmdNew.ComboBox=null;
			this.cmdNew.Dropped=false;
			this.cmdNew.Enabled=true;
			this.cmdNew.Image=null;
			this.cmdNew.ImageIndex=8;
			this.cmdNew.Index=4;
			this.cmdNew.Shortcut=Keys.None;
			this.cmdNew.Style=ToolBarButtonStyle.Button;
			this.cmdNew.Tag=null;
			this.cmdNew.Text=null;
			this.cmdNew.ToolBar=this.tbrHubLists;
			this.cmdNew.ToolTip="Enter New Hub Into Favoties";
			this.cmdNew.Visible=true;
			this.cmdNew.Click+=new EventHandler(cmdNew_Click);
			// 
			// cmdCombo
			// 
			this.cmdCombo.Checked=false;
			this.cmdCombo.ClickHandler=null;
			this.cmdCombo.ComboBox=null;
			this.cmdCombo.Dropped=false;
			this.cmdCombo.Enabled=true;
			this.cmdCombo.Image=null;
			this.cmdCombo.ImageIndex=-1;
			this.cmdCombo.Index=5;
			this.cmdCombo.Shortcut=Keys.None;
			this.cmdCombo.Style=ToolBarButtonStyle.Button;
			this.cmdCombo.Tag=null;
			this.cmdCombo.Text=null;
			this.cmdCombo.ToolBar=this.tbrHubLists;
			this.cmdCombo.ToolTip="Type keywords to filter the list";
			this.cmdCombo.Visible=true;
			// 
			// cmdFilter
			// 
			this.cmdFilter.Checked=false;
			this.cmdFilter.ClickHandler=null;
			this.cmdFilter.ComboBox=null;
			this.cmdFilter.Dropped=false;
			this.cmdFilter.Enabled=true;
			this.cmdFilter.Image=null;
			this.cmdFilter.ImageIndex=4;
			this.cmdFilter.Index=6;
			this.cmdFilter.Shortcut=Keys.None;
			this.cmdFilter.Style=ToolBarButtonStyle.Button;
			this.cmdFilter.Tag=null;
			this.cmdFilter.Text=null;
			this.cmdFilter.ToolBar=this.tbrHubLists;
			this.cmdFilter.ToolTip="Filter";
			this.cmdFilter.Visible=true;
			this.cmdFilter.Click+=new EventHandler(cmdFilter_Click);
			//
			// panel1
			// 
			this.panel1.Controls.AddRange(new Control[] {
															this.rebar,
															this.hubListView,
															this.cmdConnect,
															this.txtAddress});
			this.panel1.Dock=DockStyle.Fill;
			this.panel1.Location=new Point(0, 20);
			this.panel1.Name="panel1";
			this.panel1.Size=new Size(644, 237);
			this.panel1.TabIndex=12;
			// 
			// rebar
			// 
			this.rebar.Bands.Add(this.tbrHubLists);
			this.rebar.Dock=DockStyle.Top;
			this.rebar.Location=new Point(0, 0);
			this.rebar.Name="rebar";
			this.rebar.Size=new Size(644, 26);
			this.rebar.TabIndex=21;
			this.rebar.TabStop=false;
			// 
			// hubListView
			// 
			this.hubListView.AllowColumnReorder=true;
			this.hubListView.Anchor=((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left) 
				| AnchorStyles.Right)));
			this.hubListView.ItemComparer=null;
			this.hubListView.BorderColor=SystemColors.ControlDark;
			this.hubListView.Columns.AddRange(new ColumnHeader[] {
																 this.columnHeaderName,
																 this.columnHeaderDesc,
																 this.columnHeaderUsers,
																 this.columnHeaderMinShare});
			this.hubListView.ForeColor=SystemColors.WindowText;
			this.hubListView.FullRowSelect=true;
			this.hubListView.HeaderStyle=ColumnHeaderStyle.Nonclickable;
			this.hubListView.Location=new Point(0, 28);
			this.hubListView.Name="lvwHubs";
			this.hubListView.Size=new Size(644, 172);
			this.hubListView.TabIndex=17;
			this.hubListView.View=View.Details;
			// 
			// columnHeaderName
			// 
			this.columnHeaderName.Text="Name";
			this.columnHeaderName.Width=90;
			// 
			// columnHeaderDesc
			// 
			this.columnHeaderDesc.Text="Description";
			this.columnHeaderDesc.Width=180;
			// 
			// columnHeaderUsers
			// 
			this.columnHeaderUsers.Text="Users";
			this.columnHeaderUsers.TextAlign=HorizontalAlignment.Right;
			// 
			// columnHeaderMinShare
			// 
			this.columnHeaderMinShare.Text="Minimum Share";
			this.columnHeaderMinShare.TextAlign=HorizontalAlignment.Right;
			this.columnHeaderMinShare.Width=120;
			// 
			// cmdConnect
			// 
			this.cmdConnect.Anchor=((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.cmdConnect.DrawBorder=true;
			this.cmdConnect.Enabled=false;
			this.cmdConnect.Location=new Point(524, 209);
			this.cmdConnect.Name="cmdConnect";
			this.cmdConnect.Size=new Size(112, 20);
			this.cmdConnect.TabIndex=20;
			this.cmdConnect.Text="Connect";
			// 
			// txtAddress
			//       
			this.txtAddress.Anchor=((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) 
				| AnchorStyles.Right)));
			this.txtAddress.BorderColor=SystemColors.ControlDark;
			this.txtAddress.Location=new Point(8, 209);
			this.txtAddress.Name="txtAddress";
			this.txtAddress.Size=new Size(508, 20);
			this.txtAddress.TabIndex=19;
			this.txtAddress.Text="";
			this.txtAddress.TextChanged+=new EventHandler(txtAddress_TextChanged);
			// 
			// statusLabel
			//
			this.statusLabel.BackColor=SystemColors.ControlDark;
			this.statusLabel.Dock=DockStyle.Top;
			this.statusLabel.Font=new Font("Verdana", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.statusLabel.ForeColor=SystemColors.ControlLightLight;
			this.statusLabel.Location=new Point(0, 0);
			this.statusLabel.Name="lblStatus";
			this.statusLabel.Size=new Size(644, 20);
			this.statusLabel.TabIndex=13;
			// 
			// ConnectView
			// 
			this.Controls.AddRange(new Control[] {
													 this.panel1,
													 this.statusLabel});
			this.Name="ConnectView";
			this.Size=new Size(644, 257);
			this.Resize+=new EventHandler(ConnectView_Resize);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

    }

	

	/// <summary>
	/// Only shows the combo; it runs on every resize of the view.
	/// </summary>
	private void setFilterVisibility()
	{
		filter_combo.Show();
	}

	private void ConnectView_Resize(object sender, EventArgs e)
	{
		setFilterVisibility();
	}

    private void txtFilter_KeyUp(object sender, KeyEventArgs e)
	{
		if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
		{
			filter();
		}
	}

	/// <summary>
	/// Copies the current selection into a new list, so the loops below do not walk the live
	/// selection while favorites are added or items edited.
	/// </summary>
	private ArrayList selectedHubs
	{
		get
		{
			return new ArrayList(this.hubListView.SelectedItems);
		}
	}

    private void cmdAdd_Click(object sender, EventArgs e)
	{
		foreach (HubItem hubItem in selectedHubs)
		{
			HubListController.Shared.AddFavorite(hubItem);
		}
		// Switches to favorites so the user sees the hubs just added.
		lstDCHubLists_Click(favorite_list, new EventArgs());
	}

    private void cmdNew_Click(object sender, EventArgs e)
	{
		if (HubListController.Shared.PromptNewFavorite(hubListView))
		{
			lstDCHubLists_Click(favorite_list, new EventArgs());
		}
	}
    
    private void cmdProperties_Click(object sender, EventArgs e)
	{
		foreach (HubItem hubItem in selectedHubs)
		{
			hubItem.edit();
		}
	}

    private void lstDCHubLists_Click(object sender, EventArgs e)
	{
		// Only group buttons change the list; any other sender just refreshes the button state.
		if (sender!=null && sender is HubGroupButton)
		{
			HubGroupButton hubsListItem=(HubGroupButton)sender;
			currentList=hubsListItem.GroupName;
			selectMenuItem(hubsListItem.GroupName);
			HubListController.Shared.SelectList(hubsListItem.GroupName, this.hubListView, this.statusLabel);
		}

		determineButtonState();
	}

    private void cmdFilter_Click(object sender, EventArgs e)
	{
		filter();
	}

    private void cmdRefresh_Click(object sender, EventArgs e)
	{
		HubListController.Shared.refresh(this.hubListView, this.statusLabel);
	}

    /// <summary>
    /// Moves the typed text to the top of the history, removing earlier copies first, then splits
    /// it on single spaces. For example, "foo  bar" becomes "foo", "", "bar" and is passed to the
    /// controller as is.
    /// </summary>
    private void filter()
	{
		string filter="";
		filter=this.filter_combo.Text;
		while(filter_combo.Items.Contains(filter))
		{
			filter_combo.Remove(filter);
		}
		this.filter_combo.Insert(0, filter);
		this.filter_combo.Text=filter;
		filter=this.filter_combo.Text;

		string[] filter_strings=filter.Split(new char[] {' '});
		HubListController.Shared.filter(hubListView, statusLabel, filter_strings);
	}

    private void selectMenuItem(string name)
	{
		foreach (ToolBarButtonItem item in tbrHubLists.Items)
		{
			if (item is HubGroupButton)
			{
				HubGroupButton toolButton=(HubGroupButton)item;
				// A null name unchecks every group button; otherwise only the button whose name
				// matches exactly is checked.
				toolButton.Checked = ((name!=null)?toolButton.GroupName.Equals(name):false);
			}
		}
		determineButtonState();
	}

    private void determineButtonState()
	{
		// Refresh follows the controller's IsDownloadable, Add needs a selection and another list
		// than favorites, and the first separator hides when there are no extra groups.
		bool hasSelection=this.hubListView.SelectedItems.Count>0;
		this.cmdRefresh.Enabled=HubListController.Shared.IsDownloadable;
		this.cmdAdd.Enabled=hasSelection && !currentList.Equals(favorite_list.GroupName);
		this.cmdDCHubPublicList.Visible=!(hubLists.Count==0);
	}

    /// <summary>
    /// The address box takes the first selected hub's address; an empty selection leaves the typed
    /// text unchanged.
    /// </summary>
    private void lvwHubs_SelectedIndexChanged(object sender, EventArgs ji)
	{
		HubItem item=null;
		foreach(HubItem i in this.hubListView.SelectedItems)
		{
			item=i;
			break;

		}
		if (item!=null)
		{
		  this.txtAddress.Text=item.Address;
		}
		determineButtonState();
	}

	private void txtAddress_TextChanged(object sender, EventArgs ji)
	{
		UpdateConnectEnabled();
	}

    public void UpdateConnectEnabled()
	{
		// Connect needs a non-empty address and the main form's permission.
		this.cmdConnect.Enabled=this.txtAddress.Text.Length>0 && AppContext.Shared.MainForm.IsConnectEnabled();
	}

	private void txtAddress_KeyUp(object sender, KeyEventArgs ji)
	{
		if (ji.KeyCode==Keys.Enter || ji.KeyCode==Keys.Return)
		{
			cmdConnect_Click(sender, ji);
		}
	}

	private void cmdRemove_Click(object sender, EventArgs ji)
	{
		HubListController.Shared.RemoveSelected(hubListView);
	}

	/// <summary>
	/// Delete removes the selected hubs, and every key is also passed on so Enter on the list
	/// connects.
	/// </summary>
	private void lvwHubs_KeyUp(object sender, KeyEventArgs ji)
	{
		if (ji.KeyCode==Keys.Delete)
		{
			cmdRemove_Click(sender, ji);
		}
		txtAddress_KeyUp(sender, ji);
	}

	/// <summary>
	/// Button state is recomputed first so the menu mirrors the toolbar; Properties needs exactly
	/// one selected hub and the controller's CanEdit.
	/// </summary>
	private void popEvent(object sender, EventArgs ji)
    {
		determineButtonState();
		this.hubListView.ContextMenu.MenuItems[0].Enabled=this.cmdConnect.Enabled && hubListView.SelectedIndices.Count>0;
		this.hubListView.ContextMenu.MenuItems[2].Enabled=this.cmdAdd.Enabled;
		this.hubListView.ContextMenu.MenuItems[3].Enabled=hubListView.SelectedIndices.Count==1 && HubListController.Shared.CanEdit;
		this.hubListView.ContextMenu.MenuItems[4].Enabled=hubListView.SelectedIndices.Count>0;
		this.hubListView.ContextMenu.MenuItems[6].Enabled=this.cmdRefresh.Enabled;
    }

    /// <summary>
    /// Enabling is re-checked because double-click and Enter reach this handler without the button.
    /// A selected hub whose address matches the text is recorded as recent in preference to the
    /// bare address. GUICloseConnect is set before the hub is opened.
    /// </summary>
    private void cmdConnect_Click(object sender, EventArgs ji)
    {
		string address=this.txtAddress.Text;
		UpdateConnectEnabled();
		if (this.cmdConnect.Enabled)
		{
			HubItem startWithThis=null;
			foreach (HubItem item in this.hubListView.SelectedItems)
				if (item.Address.Equals(address))
				{
					startWithThis=item;
					break;
				}
		  if (startWithThis!=null)
		  {
			HubListController.Shared.AddRecentHub(hubListView, statusLabel, startWithThis);
		  }
		  else
		  {
			HubListController.Shared.AddRecentHub(hubListView, statusLabel, address);
		  }
		  DirectConnectApp.Shared.Preferences.SetBool("GUICloseConnect", true);
		  DirectConnectApp.Shared.OpenHub(address);
		}
    }

	/// <summary>
	/// Toolbar button carrying a list name; the name is both its caption and the key passed to the
	/// controller.
	/// </summary>
	public class HubGroupButton : ToolBarButtonItem
	{
		private string groupName;

		public HubGroupButton(string name, int imageIndex) : base(name)
		{
			groupName=name;
			base.ImageIndex=imageIndex;
			base.Style=ToolBarButtonStyle.Button;
		}

		public string GroupName
		{
			get
			{
				return groupName;
			}
			set
			{
				groupName=value;
			}
		}
	}
}
}
