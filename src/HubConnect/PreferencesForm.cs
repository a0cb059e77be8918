/*
 * Edits the client's preferences in a tabbed dialog that exists as one shared instance. On Load,
 * LoadPreferences copies values into the controls from the preference store, the current shares,
 * the saved hub passwords and the operator-command XML. OK calls SavePreferences, which first runs
 * ValidateInput and only writes back and returns the share table when no check fails. Shared
 * folders start at zero bytes; their sizes arrive later as registered window messages, which
 * WndProc matches to each FolderItem by its key. The operator-menu list is a tree flattened into
 * rows that each carry a depth; RefreshOpMenus keeps those depths consistent, and SaveOpMenus
 * rebuilds them into nested XML.
 */
namespace App.HubConnect {
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using utility = jk.CoreHelpers;


/// <summary>
/// Dialog for editing the client's preferences.
/// </summary>
public class PreferencesForm : Form {
	/// <summary>
	/// Created by Shared on first access and reset to null in PreferencesForm_Closed, so the next
	/// access after a close builds a fresh form.
	/// </summary>
	private static PreferencesForm sharedInstance=null;
	private wbb.Magic.Controls.TabControl prefsTab;
	private bd.ed.ActionButton cmdOk;
	private bd.ed.ActionButton cmdCancel;
	private eb.AddressTextBox txtName;
	private Label label5;
	private Label label6;
	private eb.IColumnLayout lvwSharedFolders;
	private ColumnHeader colFolder;
	private ColumnHeader colSize;
	private wbb.Magic.Controls.TabPage identTab;
	private RadioButton rdActive;
	private Label label10;
	private Label label11;
	private Label label12;
	private bd.ed.ActionButton cmdAdvanced;
	private wbb.Magic.Controls.TabPage connectionTab;
	private eb.AddressTextBox txtEmail;
	private eb.AddressTextBox txtDescription;
	private Label lblDownloadPath;
	private bd.ed.ActionButton cmdRemove;
	private bd.ed.ActionButton cmdAdd;
	private bd.ed.ActionButton cmdBrowseForComplete;
	private bd.ed.ActionButton cmdBrowseForDownload;
	private Label lblCompletePath;
	private Label lblSharedFolders;
	private RadioButton rdPassive;
	private ColumnHeader colName;
	private wbb.Magic.Controls.TabPage sharingTab;
	private wbb.Magic.Controls.TabPage transfersTab;
	/// <summary>
	/// The labels show only "...\" plus one folder name, so these fields hold the full paths that
	/// SavePreferences writes. Each stays null until SetCompletePath or SetDownloadPath accepts a
	/// path.
	/// </summary>
	private string completePath = null; //complete transfers dir
	private string downloadPath=null; //download dir
	private ErrorProvider errorProvider;
	private CheckBox chkRedirect;
	private wbb.Magic.Controls.TabPage guiTab;
		private CheckBox chkWinHub;
		private CheckBox chkWinFile;
		private CheckBox chkWinMessage;
		private CheckBox chkWinSearch;
		private eb.AddressTextBox txtStyle;
		private bd.ed.ActionButton cmdForeColor;
		private bd.ed.ActionButton cmdBackColor;
		private CheckBox chkStyles;
		private CheckBox chkSaveSearchHistory;
		private bd.ed.ActionButton cmdClearSearch;
		private CheckBox chkUseSounds;
		private CheckBox chkLogPrivate;
		private eb.WarningLabel lblWarning;
	private Label lblName;
	private Label lblEmail;
	private Label lblDescription;
	private Label lblConnection;
	private wbb.Magic.Controls.TabPage passwordsTab;
	private ColumnHeader cHub;
	private ColumnHeader cPersonality;
	private ColumnHeader cPassword;
	private bd.ed.ActionButton cmdEditPersonality;
	private bd.ed.ActionButton cmdRemovePersonality;
	private bd.ed.ActionButton cmdAddPersonality;
	private eb.IColumnLayout lvwPasswords;
	private Label lblPasswordLegendUnsuc;
	private Label label2;
		private Label lblPublicListSource;
		private ColumnHeader colListName;
		private ColumnHeader colListUrl;
	private bd.ed.ActionButton cmdEditList;
	private bd.ed.ActionButton cmdDelList;
	private bd.ed.ActionButton cmdAddList;
	private eb.IColumnLayout lvwHubListSources;
	private CheckBox chkCustomProgress;
	private eb.FilterComboBox cboConnection;
	private bd.ed.ActionButton cmdCustomizeProgress;
	private bd.ed.ActionButton cmdFont;
	private eb.IColumnLayout lvwOpMenus;
	private ColumnHeader colMenuName;
	private ColumnHeader colTargetUser;
	private bd.ed.ActionButton cmdOpMenuMoveUp;
	private bd.ed.ActionButton cmdOpMenuGroup;
	private bd.ed.ActionButton cmdOpMenuMoveDown;
	private bd.ed.ActionButton cmdOpMenuMoveLeft;
	private bd.ed.ActionButton cmdOpMenuMoveRight;
	private bd.ed.ActionButton cmdOpMenuEdit;
	private bd.ed.ActionButton cmdOpMenuRemove;
	private bd.ed.ActionButton cmdOpMenuNewLeaf;
		private CheckBox chkWinConnect;
		private CheckBox chkNotifyTransfers;
	private eb.SpinnerBox sldrMaxUploads;
	private CheckBox chkMaxUploads;
	private Label lblMaxHubs;
		/// <summary>
		/// Set when a share is added or removed. If it is still false when OK is pressed,
		/// ApplySettings receives null instead of the share table.
		/// </summary>
		private bool sharesChanged=false;
	private eb.AddressTextBox txtAutoConnect;
	private CheckBox chkAutoConnect;
	private CheckBox chkRestoreConnections;
	private CheckBox chkAutoResume;
	/// <summary>
	/// Loaded with the default "%P - %T" and changed only through the Customize dialog. It is saved
	/// whether or not custom progress is checked.
	/// </summary>
	private string progressFormat=null;
	private eb.FilterComboBox cboResumeMatch;
	private CheckBox chkSysTray;
		private CheckBox chkTimeStamp;
		private bd.ed.ActionButton cmdOpMenuAddSeparator;
	private ToolTip toolTip;
	private System.ComponentModel.IContainer components=null;
	/// <summary>
	/// Builds the designer layout first and then adds the two combo boxes by hand, so anything that
	/// touches cboResumeMatch or cboConnection must run after this constructor. It finishes by
	/// installing the list comparers and restoring the saved column layouts.
	/// </summary>
	public PreferencesForm() {
		//
		// Required designer variable.
		//
		InitializeComponent();
		//overrides
		cboResumeMatch=new eb.FilterComboBox();
		cboResumeMatch.Size=new Size(144,20);
		cboResumeMatch.Location=new Point(257,96);
		cboResumeMatch.Anchor=AnchorStyles.Top|AnchorStyles.Left;
		cboResumeMatch.Enabled=true;
		cboResumeMatch.TabIndex=4;
		cboResumeMatch.TabStop=true;
		// Makes the first entry the initial selection. LoadPreferences later replaces it from the
		// stored exact-only flag, which maps to the second entry at index 1.
		cboResumeMatch.SelectedItem=cboResumeMatch.hg.add("Apparent matches",19);
		cboResumeMatch.hg.add("Exact matches only",76);
		this.chkAutoResume.CheckedChanged+=new EventHandler(this.UpdateEnabledStates);
		toolTip = new ToolTip();
		toolTip.SetToolTip(this.cboResumeMatch, "Apparent matches are exact matches or files with similar names and the same size.");
		toolTip.ShowAlways=true;
		toolTip.AutomaticDelay=0;

		this.sharingTab.Controls.Add(cboResumeMatch);
		// Index 0 puts the combo at the front of the tab's z-order, above the designer controls.
		this.sharingTab.Controls.SetChildIndex(cboResumeMatch, 0);
		cboConnection=new eb.FilterComboBox();
		// Takes its width, height and left edge from txtName, so txtName must already be laid out.
		// That is why this runs after InitializeComponent.
		cboConnection.Size=new Size(this.txtName.Width, this.txtName.Height);
		cboConnection.Location=new Point(this.txtName.Left,140);
		cboConnection.Anchor=AnchorStyles.Top|AnchorStyles.Left;
		cboResumeMatch.Enabled=true;
		cboConnection.TabIndex=4;
		cboConnection.TabStop=true;
		cboConnection.hg.add("Modem",34);
		cboConnection.hg.add("DSL",31);
		cboConnection.hg.add("Cable",30);
		cboConnection.hg.add("Satellite",33);
		cboConnection.hg.add("LAN(T1)",36);
		cboConnection.hg.add("LAN(T3)",36);
		this.identTab.Controls.Add(cboConnection);
		this.identTab.Controls.SetChildIndex(cboConnection, 0);

		// Selecting the second page and then the first leaves the Personal page showing, replacing
		// the designer's SelectedIndex of 4.
		prefsTab.SelectedTab=prefsTab.TabPages[1];
		prefsTab.SelectedTab=prefsTab.TabPages[0];

		//folder list sorts sizes by bytes
		lvwSharedFolders.ItemComparer=new FolderItem.FolderItemComparer(lvwSharedFolders);
	
		//other lists
		lvwHubListSources.ItemComparer=new eb.IColumnLayout.ListItemComparer(lvwHubListSources);
		// InitializeComponent set every ItemComparer to null, so the comparers can only be
		// installed at this point.
		lvwPasswords.ItemComparer=new eb.IColumnLayout.ListItemComparer(lvwPasswords);

		//restore the saved column layouts
		App.Hubs.DirectConnectApp.Shared.RestoreColumns(lvwHubListSources, "HubListSources");
		// Each key here must match the one PreferencesForm_Closing passes to SaveColumns, or a
		// saved layout will not be found again.
		App.Hubs.DirectConnectApp.Shared.RestoreColumns(lvwOpMenus, "OpMenus");
		App.Hubs.DirectConnectApp.Shared.RestoreColumns(lvwPasswords, "Passwords");
		App.Hubs.DirectConnectApp.Shared.RestoreColumns(lvwSharedFolders, "SharedFolders");
	}

	/// <summary>
	/// Folder sizes come in as window messages whose number equals a FolderItem's Key. When any
	/// item matches, the share total is recomputed.
	/// </summary>
	protected override void WndProc(ref Message m) {//handling folder sharing
		bool changed=false;
		// 0xC000 to 0xFFFF is the Windows range for registered window messages. The null check
		// covers messages that arrive before the list exists.
		if(m.Msg>=0xc000 && m.Msg<=0xffff && lvwSharedFolders!=null) {
			//look for it
			foreach(FolderItem item in lvwSharedFolders.Items) {//check key
				if(item.Key==m.Msg) {//this is it
					//alter it
					long bytes=((IntPtr)m.WParam).ToInt32()*0x100000000L+(uint)(((IntPtr)m.LParam).ToInt32());
					item.Bytes=bytes;
					changed=true;
				}
			}
		}
		if(changed==true) {
			calculateShareSize();
		}
		// Always passed to the base class, whether or not it matched, so normal message handling
		// still runs.
		base.WndProc(ref m);
	}

	/// <summary>
	/// Creates the form lazily and makes it owned by the main form. PreferencesForm_Closed undoes
	/// both steps.
	/// </summary>
	public static PreferencesForm Shared {
		get {
			if(sharedInstance==null) {
				sharedInstance=new PreferencesForm();
				AppContext.Shared.MainForm.AddOwnedForm(sharedInstance);
			}
			return sharedInstance;
		}
	}

	/// <summary>
	/// The tooltip is created in the constructor without a container, so components does not hold
	/// it and it has to be disposed here.
	/// </summary>
	protected override void Dispose(bool disposing) {
		if (disposing) {
			if (components != null) {
				components.Dispose();
			}
			this.toolTip.Dispose();
		}
		base.Dispose (disposing);
	}

	/// <summary>
	/// Designer-built layout for the six tab pages, their controls and event wiring. The two combo
	/// boxes are not created here.
	/// </summary>
	private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PreferencesForm));
			this.prefsTab = new wbb.Magic.Controls.TabControl();
			this.passwordsTab = new wbb.Magic.Controls.TabPage();
			this.cmdOpMenuAddSeparator = new bd.ed.ActionButton();
			this.lblPasswordLegendUnsuc = new System.Windows.Forms.Label();
			this.cmdEditPersonality = new bd.ed.ActionButton();
			this.lvwPasswords = new eb.IColumnLayout();
			this.cHub = new System.Windows.Forms.ColumnHeader();
			this.cPersonality = new System.Windows.Forms.ColumnHeader();
			this.cPassword = new System.Windows.Forms.ColumnHeader();
			this.cmdRemovePersonality = new bd.ed.ActionButton();
			this.cmdAddPersonality = new bd.ed.ActionButton();
			this.label2 = new System.Windows.Forms.Label();
			this.lvwOpMenus = new eb.IColumnLayout();
			this.colMenuName = new System.Windows.Forms.ColumnHeader();
			this.colTargetUser = new System.Windows.Forms.ColumnHeader();
			this.cmdOpMenuEdit = new bd.ed.ActionButton();
			this.cmdOpMenuRemove = new bd.ed.ActionButton();
			this.cmdOpMenuNewLeaf = new bd.ed.ActionButton();
			this.cmdOpMenuMoveUp = new bd.ed.ActionButton();
			this.cmdOpMenuGroup = new bd.ed.ActionButton();
			this.cmdOpMenuMoveDown = new bd.ed.ActionButton();
			this.cmdOpMenuMoveLeft = new bd.ed.ActionButton();
			this.cmdOpMenuMoveRight = new bd.ed.ActionButton();
			this.identTab = new wbb.Magic.Controls.TabPage();
			this.chkLogPrivate = new System.Windows.Forms.CheckBox();
			this.txtEmail = new eb.AddressTextBox();
			this.txtDescription = new eb.AddressTextBox();
			this.txtName = new eb.AddressTextBox();
			this.lblName = new System.Windows.Forms.Label();
			this.lblEmail = new System.Windows.Forms.Label();
			this.lblDescription = new System.Windows.Forms.Label();
			this.lblConnection = new System.Windows.Forms.Label();
			this.sharingTab = new wbb.Magic.Controls.TabPage();
			this.sldrMaxUploads = new eb.SpinnerBox();
			this.chkMaxUploads = new System.Windows.Forms.CheckBox();
			this.lblMaxHubs = new System.Windows.Forms.Label();
			this.cmdRemove = new bd.ed.ActionButton();
			this.cmdAdd = new bd.ed.ActionButton();
			this.lvwSharedFolders = new eb.IColumnLayout();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.colFolder = new System.Windows.Forms.ColumnHeader();
			this.colSize = new System.Windows.Forms.ColumnHeader();
			this.cmdBrowseForComplete = new bd.ed.ActionButton();
			this.cmdBrowseForDownload = new bd.ed.ActionButton();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.lblCompletePath = new System.Windows.Forms.Label();
			this.lblDownloadPath = new System.Windows.Forms.Label();
			this.lblSharedFolders = new System.Windows.Forms.Label();
			this.chkAutoResume = new System.Windows.Forms.CheckBox();
			this.transfersTab = new wbb.Magic.Controls.TabPage();
			this.txtAutoConnect = new eb.AddressTextBox();
			this.chkAutoConnect = new System.Windows.Forms.CheckBox();
			this.chkRestoreConnections = new System.Windows.Forms.CheckBox();
			this.cmdEditList = new bd.ed.ActionButton();
			this.cmdDelList = new bd.ed.ActionButton();
			this.cmdAddList = new bd.ed.ActionButton();
			this.lvwHubListSources = new eb.IColumnLayout();
			this.colListName = new System.Windows.Forms.ColumnHeader();
			this.colListUrl = new System.Windows.Forms.ColumnHeader();
			this.lblPublicListSource = new System.Windows.Forms.Label();
			this.chkRedirect = new System.Windows.Forms.CheckBox();
			this.connectionTab = new wbb.Magic.Controls.TabPage();
			this.cmdAdvanced = new bd.ed.ActionButton();
			this.label10 = new System.Windows.Forms.Label();
			this.rdActive = new System.Windows.Forms.RadioButton();
			this.rdPassive = new System.Windows.Forms.RadioButton();
			this.label11 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.guiTab = new wbb.Magic.Controls.TabPage();
			this.chkTimeStamp = new System.Windows.Forms.CheckBox();
			this.chkWinConnect = new System.Windows.Forms.CheckBox();
			this.cmdForeColor = new bd.ed.ActionButton();
			this.txtStyle = new eb.AddressTextBox();
			this.chkWinHub = new System.Windows.Forms.CheckBox();
			this.chkWinFile = new System.Windows.Forms.CheckBox();
			this.chkWinMessage = new System.Windows.Forms.CheckBox();
			this.chkWinSearch = new System.Windows.Forms.CheckBox();
			this.chkStyles = new System.Windows.Forms.CheckBox();
			this.cmdBackColor = new bd.ed.ActionButton();
			this.chkSaveSearchHistory = new System.Windows.Forms.CheckBox();
			this.cmdClearSearch = new bd.ed.ActionButton();
			this.chkUseSounds = new System.Windows.Forms.CheckBox();
			this.chkCustomProgress = new System.Windows.Forms.CheckBox();
			this.cmdCustomizeProgress = new bd.ed.ActionButton();
			this.cmdFont = new bd.ed.ActionButton();
			this.chkNotifyTransfers = new System.Windows.Forms.CheckBox();
			this.chkSysTray = new System.Windows.Forms.CheckBox();
			this.cmdOk = new bd.ed.ActionButton();
			this.cmdCancel = new bd.ed.ActionButton();
			this.errorProvider = new System.Windows.Forms.ErrorProvider();
			this.lblWarning = new eb.WarningLabel();
			this.prefsTab.SuspendLayout();
			this.passwordsTab.SuspendLayout();
			this.identTab.SuspendLayout();
			this.sharingTab.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.sldrMaxUploads)).BeginInit();
			this.transfersTab.SuspendLayout();
			this.connectionTab.SuspendLayout();
			this.guiTab.SuspendLayout();
			this.SuspendLayout();
			// 
			// prefsTab
			// 
			this.prefsTab.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.prefsTab.tnb = true;
			this.prefsTab.unb = false;
			this.prefsTab.HotTrack = true;
			this.prefsTab.vnb = true;
			this.prefsTab.Location = new System.Drawing.Point(0, 0);
			this.prefsTab.Name = "tbsViews";
			this.prefsTab.wnb = true;
			this.prefsTab.SelectedIndex = 4;
			this.prefsTab.SelectedTab = this.passwordsTab;
			this.prefsTab.Size = new System.Drawing.Size(496, 320);
			this.prefsTab.TabIndex = 0;
			this.prefsTab.TabPages.AddRange(new wbb.Magic.Controls.TabPage[] {
                                                                                 this.identTab,
                                                                                 this.sharingTab,
                                                                                 this.transfersTab,
                                                                                 this.connectionTab,
                                                                                 this.passwordsTab,
                                                                                 this.guiTab});
			// 
			// passwordsTab
			// 
			this.passwordsTab.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                       this.cmdOpMenuAddSeparator,
                                                                                       this.lblPasswordLegendUnsuc,
                                                                                       this.cmdEditPersonality,
                                                                                       this.lvwPasswords,
                                                                                       this.cmdRemovePersonality,
                                                                                       this.cmdAddPersonality,
                                                                                       this.label2,
                                                                                       this.lvwOpMenus,
                                                                                       this.cmdOpMenuEdit,
                                                                                       this.cmdOpMenuRemove,
                                                                                       this.cmdOpMenuNewLeaf,
                                                                                       this.cmdOpMenuMoveUp,
                                                                                       this.cmdOpMenuGroup,
                                                                                       this.cmdOpMenuMoveDown,
                                                                                       this.cmdOpMenuMoveLeft,
                                                                                       this.cmdOpMenuMoveRight});
			this.passwordsTab.ImageIndex = 64;
			this.passwordsTab.Location = new System.Drawing.Point(0, 25);
			this.passwordsTab.Name = "tabPasswords";
			this.passwordsTab.Size = new System.Drawing.Size(496, 295);
			this.passwordsTab.TabIndex = 5;
			this.passwordsTab.Title = "Operator";
			// 
			// cmdOpMenuAddSeparator
			// 
			this.cmdOpMenuAddSeparator.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdOpMenuAddSeparator.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdOpMenuAddSeparator.DrawBorder = true;
			this.cmdOpMenuAddSeparator.Image = ((System.Drawing.Image)(resources.GetObject("cmdOpMenuAddSeparator.Image")));
			this.cmdOpMenuAddSeparator.Location = new System.Drawing.Point(360, 268);
			this.cmdOpMenuAddSeparator.Name = "cmdOpMenuAddSeparator";
			this.cmdOpMenuAddSeparator.Size = new System.Drawing.Size(24, 24);
			this.cmdOpMenuAddSeparator.TabIndex = 6;
			this.cmdOpMenuAddSeparator.TabStop = false;
			this.cmdOpMenuAddSeparator.Click += new System.EventHandler(this.cmdOpMenuAddSeparator_Click);
			// 
			// lblPasswordLegendUnsuc
			// 
			this.lblPasswordLegendUnsuc.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblPasswordLegendUnsuc.Location = new System.Drawing.Point(20, 124);
			this.lblPasswordLegendUnsuc.Name = "lblPasswordLegendUnsuc";
			this.lblPasswordLegendUnsuc.Size = new System.Drawing.Size(24, 24);
			this.lblPasswordLegendUnsuc.TabIndex = 5;
			this.lblPasswordLegendUnsuc.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cmdEditPersonality
			// 
			this.cmdEditPersonality.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdEditPersonality.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdEditPersonality.DrawBorder = true;
			this.cmdEditPersonality.Image = ((System.Drawing.Image)(resources.GetObject("cmdEditPersonality.Image")));
			this.cmdEditPersonality.Location = new System.Drawing.Point(456, 124);
			this.cmdEditPersonality.Name = "cmdEditPersonality";
			this.cmdEditPersonality.Size = new System.Drawing.Size(24, 24);
			this.cmdEditPersonality.TabIndex = 4;
			this.cmdEditPersonality.TabStop = false;
			this.cmdEditPersonality.Click += new System.EventHandler(this.cmdEditPersonality_Click);
			// 
			// lvwPasswords
			// 
			this.lvwPasswords.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lvwPasswords.ItemComparer = null;
			this.lvwPasswords.BorderColor = System.Drawing.SystemColors.ControlDark;
			this.lvwPasswords.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                           this.cHub,
                                                                                           this.cPersonality,
                                                                                           this.cPassword});
			this.lvwPasswords.FullRowSelect = true;
			this.lvwPasswords.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvwPasswords.Location = new System.Drawing.Point(16, 16);
			this.lvwPasswords.MultiSelect = false;
			this.lvwPasswords.Name = "lvwPasswords";
			this.lvwPasswords.Size = new System.Drawing.Size(464, 100);
			this.lvwPasswords.TabIndex = 0;
			this.lvwPasswords.View = System.Windows.Forms.View.Details;
			// 
			// cHub
			// 
			this.cHub.Text = "Hub";
			this.cHub.Width = 180;
			// 
			// cPersonality
			// 
			this.cPersonality.Text = "Name";
			this.cPersonality.Width = 160;
			// 
			// cPassword
			// 
			this.cPassword.Text = "Password";
			this.cPassword.Width = 120;
			// 
			// cmdRemovePersonality
			// 
			this.cmdRemovePersonality.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdRemovePersonality.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdRemovePersonality.DrawBorder = true;
			this.cmdRemovePersonality.Image = ((System.Drawing.Image)(resources.GetObject("cmdRemovePersonality.Image")));
			this.cmdRemovePersonality.Location = new System.Drawing.Point(424, 124);
			this.cmdRemovePersonality.Name = "cmdRemovePersonality";
			this.cmdRemovePersonality.Size = new System.Drawing.Size(24, 24);
			this.cmdRemovePersonality.TabIndex = 4;
			this.cmdRemovePersonality.TabStop = false;
			this.cmdRemovePersonality.Click += new System.EventHandler(this.cmdRemovePersonality_Click);
			// 
			// cmdAddPersonality
			// 
			this.cmdAddPersonality.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdAddPersonality.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdAddPersonality.DrawBorder = true;
			this.cmdAddPersonality.Image = ((System.Drawing.Image)(resources.GetObject("cmdAddPersonality.Image")));
			this.cmdAddPersonality.Location = new System.Drawing.Point(392, 124);
			this.cmdAddPersonality.Name = "cmdAddPersonality";
			this.cmdAddPersonality.Size = new System.Drawing.Size(24, 24);
			this.cmdAddPersonality.TabIndex = 4;
			this.cmdAddPersonality.TabStop = false;
			this.cmdAddPersonality.Click += new System.EventHandler(this.cmdAddPersonality_Click);
			// 
			// label2
			// 
			this.label2.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label2.Location = new System.Drawing.Point(48, 124);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(146, 24);
			this.label2.TabIndex = 5;
			this.label2.Text = "Unsuccesful/Untested";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lvwOpMenus
			// 
			this.lvwOpMenus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lvwOpMenus.ItemComparer = null;
			this.lvwOpMenus.BorderColor = System.Drawing.SystemColors.ControlDark;
			this.lvwOpMenus.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                         this.colMenuName,
                                                                                         this.colTargetUser});
			this.lvwOpMenus.FullRowSelect = true;
			this.lvwOpMenus.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvwOpMenus.Location = new System.Drawing.Point(16, 156);
			this.lvwOpMenus.MultiSelect = false;
			this.lvwOpMenus.Name = "lvwOpMenus";
			this.lvwOpMenus.Size = new System.Drawing.Size(464, 104);
			this.lvwOpMenus.TabIndex = 1;
			this.lvwOpMenus.View = System.Windows.Forms.View.Details;
			this.lvwOpMenus.SelectedIndexChanged += new System.EventHandler(this.lvwOpMenus_SelectedIndexChanged);
			this.lvwOpMenus.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lvwOpMenus_KeyUp);
			// 
			// colMenuName
			// 
			this.colMenuName.Text = "Name";
			this.colMenuName.Width = 300;
			// 
			// colTargetUser
			// 
			this.colTargetUser.Text = "Target User";
			this.colTargetUser.Width = 160;
			// 
			// cmdOpMenuEdit
			// 
			this.cmdOpMenuEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdOpMenuEdit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdOpMenuEdit.DrawBorder = true;
			this.cmdOpMenuEdit.Image = ((System.Drawing.Image)(resources.GetObject("cmdOpMenuEdit.Image")));
			this.cmdOpMenuEdit.Location = new System.Drawing.Point(456, 268);
			this.cmdOpMenuEdit.Name = "cmdOpMenuEdit";
			this.cmdOpMenuEdit.Size = new System.Drawing.Size(24, 24);
			this.cmdOpMenuEdit.TabIndex = 4;
			this.cmdOpMenuEdit.TabStop = false;
			this.cmdOpMenuEdit.Click += new System.EventHandler(this.cmdOpMenuEdit_Click);
			// 
			// cmdOpMenuRemove
			// 
			this.cmdOpMenuRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdOpMenuRemove.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdOpMenuRemove.DrawBorder = true;
			this.cmdOpMenuRemove.Image = ((System.Drawing.Image)(resources.GetObject("cmdOpMenuRemove.Image")));
			this.cmdOpMenuRemove.Location = new System.Drawing.Point(424, 268);
			this.cmdOpMenuRemove.Name = "cmdOpMenuRemove";
			this.cmdOpMenuRemove.Size = new System.Drawing.Size(24, 24);
			this.cmdOpMenuRemove.TabIndex = 4;
			this.cmdOpMenuRemove.TabStop = false;
			this.cmdOpMenuRemove.Click += new System.EventHandler(this.cmdOpMenuRemove_Click);
			// 
			// cmdOpMenuNewLeaf
			// 
			this.cmdOpMenuNewLeaf.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdOpMenuNewLeaf.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdOpMenuNewLeaf.DrawBorder = true;
			this.cmdOpMenuNewLeaf.Image = ((System.Drawing.Image)(resources.GetObject("cmdOpMenuNewLeaf.Image")));
			this.cmdOpMenuNewLeaf.Location = new System.Drawing.Point(392, 268);
			this.cmdOpMenuNewLeaf.Name = "cmdOpMenuNewLeaf";
			this.cmdOpMenuNewLeaf.Size = new System.Drawing.Size(24, 24);
			this.cmdOpMenuNewLeaf.TabIndex = 4;
			this.cmdOpMenuNewLeaf.TabStop = false;
			this.cmdOpMenuNewLeaf.Click += new System.EventHandler(this.cmdOpMenuNewLeaf_Click);
			// 
			// cmdOpMenuMoveUp
			// 
			this.cmdOpMenuMoveUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdOpMenuMoveUp.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdOpMenuMoveUp.DrawBorder = true;
			this.cmdOpMenuMoveUp.Image = ((System.Drawing.Image)(resources.GetObject("cmdOpMenuMoveUp.Image")));
			this.cmdOpMenuMoveUp.Location = new System.Drawing.Point(16, 268);
			this.cmdOpMenuMoveUp.Name = "cmdOpMenuMoveUp";
			this.cmdOpMenuMoveUp.Size = new System.Drawing.Size(24, 24);
			this.cmdOpMenuMoveUp.TabIndex = 4;
			this.cmdOpMenuMoveUp.TabStop = false;
			this.cmdOpMenuMoveUp.Click += new System.EventHandler(this.cmdOpMenuMoveUp_Click);
			// 
			// cmdOpMenuGroup
			// 
			this.cmdOpMenuGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdOpMenuGroup.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdOpMenuGroup.DrawBorder = true;
			this.cmdOpMenuGroup.Image = ((System.Drawing.Image)(resources.GetObject("cmdOpMenuGroup.Image")));
			this.cmdOpMenuGroup.Location = new System.Drawing.Point(328, 268);
			this.cmdOpMenuGroup.Name = "cmdOpMenuGroup";
			this.cmdOpMenuGroup.Size = new System.Drawing.Size(24, 24);
			this.cmdOpMenuGroup.TabIndex = 4;
			this.cmdOpMenuGroup.TabStop = false;
			this.cmdOpMenuGroup.Click += new System.EventHandler(this.cmdOpMenuGroup_Click);
			// 
			// cmdOpMenuMoveDown
			// 
			this.cmdOpMenuMoveDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdOpMenuMoveDown.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdOpMenuMoveDown.DrawBorder = true;
			this.cmdOpMenuMoveDown.Image = ((System.Drawing.Image)(resources.GetObject("cmdOpMenuMoveDown.Image")));
			this.cmdOpMenuMoveDown.Location = new System.Drawing.Point(48, 268);
			this.cmdOpMenuMoveDown.Name = "cmdOpMenuMoveDown";
			this.cmdOpMenuMoveDown.Size = new System.Drawing.Size(24, 24);
			this.cmdOpMenuMoveDown.TabIndex = 4;
			this.cmdOpMenuMoveDown.TabStop = false;
			this.cmdOpMenuMoveDown.Click += new System.EventHandler(this.cmdOpMenuMoveDown_Click);
			// 
			// cmdOpMenuMoveLeft
			// 
			this.cmdOpMenuMoveLeft.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdOpMenuMoveLeft.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdOpMenuMoveLeft.DrawBorder = true;
			this.cmdOpMenuMoveLeft.Image = ((System.Drawing.Image)(resources.GetObject("cmdOpMenuMoveLeft.Image")));
			this.cmdOpMenuMoveLeft.Location = new System.Drawing.Point(112, 268);
			this.cmdOpMenuMoveLeft.Name = "cmdOpMenuMoveLeft";
			this.cmdOpMenuMoveLeft.Size = new System.Drawing.Size(24, 24);
			this.cmdOpMenuMoveLeft.TabIndex = 4;
			this.cmdOpMenuMoveLeft.TabStop = false;
			this.cmdOpMenuMoveLeft.Click += new System.EventHandler(this.cmdOpMenuMoveLeft_Click);
			// 
			// cmdOpMenuMoveRight
			// 
			this.cmdOpMenuMoveRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdOpMenuMoveRight.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdOpMenuMoveRight.DrawBorder = true;
			this.cmdOpMenuMoveRight.Image = ((System.Drawing.Image)(resources.GetObject("cmdOpMenuMoveRight.Image")));
			this.cmdOpMenuMoveRight.Location = new System.Drawing.Point(80, 268);
			this.cmdOpMenuMoveRight.Name = "cmdOpMenuMoveRight";
			this.cmdOpMenuMoveRight.Size = new System.Drawing.Size(24, 24);
			this.cmdOpMenuMoveRight.TabIndex = 4;
			this.cmdOpMenuMoveRight.TabStop = false;
			this.cmdOpMenuMoveRight.Click += new System.EventHandler(this.cmdOpMenuMoveRight_Click);
			// 
			// identTab
			// 
			this.identTab.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                   this.chkLogPrivate,
                                                                                   this.txtEmail,
                                                                                   this.txtDescription,
                                                                                   this.txtName,
                                                                                   this.lblName,
                                                                                   this.lblEmail,
                                                                                   this.lblDescription,
                                                                                   this.lblConnection});
			this.identTab.ImageIndex = 0;
			this.identTab.Location = new System.Drawing.Point(0, 25);
			this.identTab.Name = "tbsIdentity";
			this.identTab.Selected = false;
			this.identTab.Size = new System.Drawing.Size(496, 295);
			this.identTab.TabIndex = 0;
			this.identTab.Title = "Personal";
			// 
			// chkLogPrivate
			// 
			this.chkLogPrivate.Location = new System.Drawing.Point(120, 176);
			this.chkLogPrivate.Name = "chkLogPrivate";
			this.chkLogPrivate.Size = new System.Drawing.Size(144, 16);
			this.chkLogPrivate.TabIndex = 3;
			this.chkLogPrivate.Text = "Log private messages";
			// 
			// txtEmail
			// 
			this.txtEmail.BorderColor = System.Drawing.SystemColors.ControlDark;
			this.txtEmail.Location = new System.Drawing.Point(192, 72);
			this.txtEmail.MaxLength = 25;
			this.txtEmail.Name = "txtEmail";
			this.txtEmail.Size = new System.Drawing.Size(184, 21);
			this.txtEmail.TabIndex = 1;
			this.txtEmail.Text = "";
			// 
			// txtDescription
			// 
			this.txtDescription.BorderColor = System.Drawing.SystemColors.ControlDark;
			this.txtDescription.Location = new System.Drawing.Point(192, 104);
			this.txtDescription.MaxLength = 35;
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(184, 21);
			this.txtDescription.TabIndex = 2;
			this.txtDescription.Text = "";
			// 
			// txtName
			// 
			this.txtName.BorderColor = System.Drawing.SystemColors.ControlDark;
			this.txtName.Location = new System.Drawing.Point(192, 40);
			this.txtName.MaxLength = 25;
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(184, 21);
			this.txtName.TabIndex = 0;
			this.txtName.Text = "";
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(120, 40);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(112, 16);
			this.lblName.TabIndex = 1;
			this.lblName.Text = "Name:";
			// 
			// lblEmail
			// 
			this.lblEmail.Location = new System.Drawing.Point(120, 72);
			this.lblEmail.Name = "lblEmail";
			this.lblEmail.Size = new System.Drawing.Size(112, 16);
			this.lblEmail.TabIndex = 1;
			this.lblEmail.Text = "Email:";
			// 
			// lblDescription
			// 
			this.lblDescription.Location = new System.Drawing.Point(120, 104);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(112, 16);
			this.lblDescription.TabIndex = 1;
			this.lblDescription.Text = "Description:";
			// 
			// lblConnection
			// 
			this.lblConnection.Location = new System.Drawing.Point(120, 144);
			this.lblConnection.Name = "lblConnection";
			this.lblConnection.Size = new System.Drawing.Size(112, 16);
			this.lblConnection.TabIndex = 1;
			this.lblConnection.Text = "Connection:";
			// 
			// sharingTab
			// 
			this.sharingTab.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                     this.sldrMaxUploads,
                                                                                     this.chkMaxUploads,
                                                                                     this.lblMaxHubs,
                                                                                     this.cmdRemove,
                                                                                     this.cmdAdd,
                                                                                     this.lvwSharedFolders,
                                                                                     this.cmdBrowseForComplete,
                                                                                     this.cmdBrowseForDownload,
                                                                                     this.label5,
                                                                                     this.label6,
                                                                                     this.lblCompletePath,
                                                                                     this.lblDownloadPath,
                                                                                     this.lblSharedFolders,
                                                                                     this.chkAutoResume});
			this.sharingTab.ImageIndex = 1;
			this.sharingTab.Location = new System.Drawing.Point(0, 25);
			this.sharingTab.Name = "tbsFolders";
			this.sharingTab.Selected = false;
			this.sharingTab.Size = new System.Drawing.Size(496, 295);
			this.sharingTab.TabIndex = 1;
			this.sharingTab.Title = "Sharing";
			// 
			// sldrMaxUploads
			// 
			this.sldrMaxUploads.BorderColor = System.Drawing.SystemColors.ControlDark;
			this.sldrMaxUploads.Location = new System.Drawing.Point(192, 74);
			this.sldrMaxUploads.Maximum = new System.Decimal(new int[] {
                                                                           30,
                                                                           0,
                                                                           0,
                                                                           0});
			this.sldrMaxUploads.Minimum = new System.Decimal(new int[] {
                                                                           1,
                                                                           0,
                                                                           0,
                                                                           0});
			this.sldrMaxUploads.Name = "sldrMaxUploads";
			this.sldrMaxUploads.Size = new System.Drawing.Size(56, 21);
			this.sldrMaxUploads.TabIndex = 1;
			this.sldrMaxUploads.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.sldrMaxUploads.Value = new System.Decimal(new int[] {
                                                                         4,
                                                                         0,
                                                                         0,
                                                                         0});
			this.sldrMaxUploads.ValueChanged += new System.EventHandler(this.UploadLimit_Changed);
			// 
			// chkMaxUploads
			// 
			this.chkMaxUploads.Location = new System.Drawing.Point(16, 76);
			this.chkMaxUploads.Name = "chkMaxUploads";
			this.chkMaxUploads.Size = new System.Drawing.Size(190, 16);
			this.chkMaxUploads.TabIndex = 0;
			this.chkMaxUploads.Text = "Maximum simultaneous uploads:";
			this.chkMaxUploads.CheckedChanged += new System.EventHandler(this.UploadLimit_Changed);
			// 
			// lblMaxHubs
			// 
			this.lblMaxHubs.Location = new System.Drawing.Point(256, 76);
			this.lblMaxHubs.Name = "lblMaxHubs";
			this.lblMaxHubs.Size = new System.Drawing.Size(220, 16);
			this.lblMaxHubs.TabIndex = 7;
			this.lblMaxHubs.Text = "Maximum hub connections: 8";
			this.lblMaxHubs.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cmdRemove
			// 
			this.cmdRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdRemove.DrawBorder = true;
			this.cmdRemove.Location = new System.Drawing.Point(344, 252);
			this.cmdRemove.Name = "cmdRemove";
			this.cmdRemove.Size = new System.Drawing.Size(64, 20);
			this.cmdRemove.TabIndex = 3;
			this.cmdRemove.TabStop = false;
			this.cmdRemove.Text = "Remove";
			this.cmdRemove.Click += new System.EventHandler(this.cmdRemove_Click);
			// 
			// cmdAdd
			// 
			this.cmdAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdAdd.DrawBorder = true;
			this.cmdAdd.Location = new System.Drawing.Point(416, 252);
			this.cmdAdd.Name = "cmdAdd";
			this.cmdAdd.Size = new System.Drawing.Size(64, 20);
			this.cmdAdd.TabIndex = 4;
			this.cmdAdd.TabStop = false;
			this.cmdAdd.Text = "Add...";
			this.cmdAdd.Click += new System.EventHandler(this.cmdAdd_Click);
			// 
			// lvwSharedFolders
			// 
			this.lvwSharedFolders.ItemComparer = null;
			this.lvwSharedFolders.BorderColor = System.Drawing.SystemColors.ControlDark;
			this.lvwSharedFolders.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                               this.colName,
                                                                                               this.colFolder,
                                                                                               this.colSize});
			this.lvwSharedFolders.FullRowSelect = true;
			this.lvwSharedFolders.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvwSharedFolders.Location = new System.Drawing.Point(16, 124);
			this.lvwSharedFolders.Name = "lvwSharedFolders";
			this.lvwSharedFolders.Size = new System.Drawing.Size(464, 120);
			this.lvwSharedFolders.TabIndex = 3;
			this.lvwSharedFolders.View = System.Windows.Forms.View.Details;
			// 
			// colName
			// 
			this.colName.Text = "Name";
			this.colName.Width = 78;
			// 
			// colFolder
			// 
			this.colFolder.Text = "Folder";
			this.colFolder.Width = 270;
			// 
			// colSize
			// 
			this.colSize.Text = "Size";
			this.colSize.Width = 78;
			// 
			// cmdBrowseForComplete
			// 
			this.cmdBrowseForComplete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdBrowseForComplete.DrawBorder = true;
			this.cmdBrowseForComplete.Location = new System.Drawing.Point(416, 45);
			this.cmdBrowseForComplete.Name = "cmdBrowseForComplete";
			this.cmdBrowseForComplete.Size = new System.Drawing.Size(64, 20);
			this.cmdBrowseForComplete.TabIndex = 1;
			this.cmdBrowseForComplete.TabStop = false;
			this.cmdBrowseForComplete.Text = "Browse";
			this.cmdBrowseForComplete.Click += new System.EventHandler(this.cmdBrowseForComplete_Click);
			// 
			// cmdBrowseForDownload
			// 
			this.cmdBrowseForDownload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdBrowseForDownload.DrawBorder = true;
			this.cmdBrowseForDownload.Location = new System.Drawing.Point(416, 14);
			this.cmdBrowseForDownload.Name = "cmdBrowseForDownload";
			this.cmdBrowseForDownload.Size = new System.Drawing.Size(64, 19);
			this.cmdBrowseForDownload.TabIndex = 0;
			this.cmdBrowseForDownload.TabStop = false;
			this.cmdBrowseForDownload.Text = "Browse";
			this.cmdBrowseForDownload.Click += new System.EventHandler(this.cmdBrowseForDownload_Click);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(16, 16);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(104, 16);
			this.label5.TabIndex = 0;
			this.label5.Text = "Download files to:";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(16, 48);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(128, 16);
			this.label6.TabIndex = 0;
			this.label6.Text = "Move complete files to:";
			// 
			// lblCompletePath
			// 
			this.lblCompletePath.Location = new System.Drawing.Point(152, 48);
			this.lblCompletePath.Name = "lblCompletePath";
			this.lblCompletePath.Size = new System.Drawing.Size(200, 16);
			this.lblCompletePath.TabIndex = 0;
			this.lblCompletePath.Text = "...\\Complete Files";
			// 
			// lblDownloadPath
			// 
			this.lblDownloadPath.Location = new System.Drawing.Point(152, 16);
			this.lblDownloadPath.Name = "lblDownloadPath";
			this.lblDownloadPath.Size = new System.Drawing.Size(200, 16);
			this.lblDownloadPath.TabIndex = 0;
			this.lblDownloadPath.Text = "...\\Transfering Files";
			// 
			// lblSharedFolders
			// 
			this.lblSharedFolders.Location = new System.Drawing.Point(16, 257);
			this.lblSharedFolders.Name = "lblSharedFolders";
			this.lblSharedFolders.Size = new System.Drawing.Size(144, 16);
			this.lblSharedFolders.TabIndex = 0;
			this.lblSharedFolders.Text = "Sharing: 28.41 GB";
			// 
			// chkAutoResume
			// 
			this.chkAutoResume.Location = new System.Drawing.Point(16, 100);
			this.chkAutoResume.Name = "chkAutoResume";
			this.chkAutoResume.Size = new System.Drawing.Size(296, 16);
			this.chkAutoResume.TabIndex = 2;
			this.chkAutoResume.Text = "Automatically resume failed downloads from:";
			// 
			// transfersTab
			// 
			this.transfersTab.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                       this.txtAutoConnect,
                                                                                       this.chkAutoConnect,
                                                                                       this.chkRestoreConnections,
                                                                                       this.cmdEditList,
                                                                                       this.cmdDelList,
                                                                                       this.cmdAddList,
                                                                                       this.lvwHubListSources,
                                                                                       this.lblPublicListSource,
                                                                                       this.chkRedirect});
			this.transfersTab.Location = new System.Drawing.Point(0, 25);
			this.transfersTab.Name = "tbsTransfers";
			this.transfersTab.Selected = false;
			this.transfersTab.Size = new System.Drawing.Size(496, 295);
			this.transfersTab.TabIndex = 3;
			this.transfersTab.Title = "Network";
			// 
			// txtAutoConnect
			// 
			this.txtAutoConnect.BorderColor = System.Drawing.SystemColors.ControlDark;
			this.txtAutoConnect.Location = new System.Drawing.Point(160, 14);
			this.txtAutoConnect.MaxLength = 100;
			this.txtAutoConnect.Name = "txtAutoConnect";
			this.txtAutoConnect.Size = new System.Drawing.Size(312, 21);
			this.txtAutoConnect.TabIndex = 1;
			this.txtAutoConnect.Text = "Hello";
			// 
			// chkAutoConnect
			// 
			this.chkAutoConnect.Location = new System.Drawing.Point(16, 16);
			this.chkAutoConnect.Name = "chkAutoConnect";
			this.chkAutoConnect.Size = new System.Drawing.Size(152, 16);
			this.chkAutoConnect.TabIndex = 0;
			this.chkAutoConnect.Text = "Auto connect at startup:";
			this.chkAutoConnect.CheckedChanged += new System.EventHandler(this.UpdateEnabledStates);
			// 
			// chkRestoreConnections
			// 
			this.chkRestoreConnections.Location = new System.Drawing.Point(16, 40);
			this.chkRestoreConnections.Name = "chkRestoreConnections";
			this.chkRestoreConnections.Size = new System.Drawing.Size(232, 16);
			this.chkRestoreConnections.TabIndex = 2;
			this.chkRestoreConnections.Text = "Restore hub connections at startup";
			this.chkRestoreConnections.CheckedChanged += new System.EventHandler(this.UpdateEnabledStates);
			// 
			// cmdEditList
			// 
			this.cmdEditList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdEditList.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdEditList.DrawBorder = true;
			this.cmdEditList.Location = new System.Drawing.Point(456, 266);
			this.cmdEditList.Name = "cmdEditList";
			this.cmdEditList.Size = new System.Drawing.Size(24, 24);
			this.cmdEditList.TabIndex = 10;
			this.cmdEditList.TabStop = false;
			this.cmdEditList.Click += new System.EventHandler(this.cmdEditList_Click);
			// 
			// cmdDelList
			// 
			this.cmdDelList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdDelList.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdDelList.DrawBorder = true;
			this.cmdDelList.Location = new System.Drawing.Point(424, 266);
			this.cmdDelList.Name = "cmdDelList";
			this.cmdDelList.Size = new System.Drawing.Size(24, 24);
			this.cmdDelList.TabIndex = 9;
			this.cmdDelList.TabStop = false;
			this.cmdDelList.Click += new System.EventHandler(this.cmdDelList_Click);
			// 
			// cmdAddList
			// 
			this.cmdAddList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdAddList.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdAddList.DrawBorder = true;
			this.cmdAddList.Location = new System.Drawing.Point(392, 266);
			this.cmdAddList.Name = "cmdAddList";
			this.cmdAddList.Size = new System.Drawing.Size(24, 24);
			this.cmdAddList.TabIndex = 8;
			this.cmdAddList.TabStop = false;
			this.cmdAddList.Click += new System.EventHandler(this.cmdAddList_Click);
			// 
			// lvwHubListSources
			// 
			this.lvwHubListSources.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lvwHubListSources.ItemComparer = null;
			this.lvwHubListSources.BorderColor = System.Drawing.SystemColors.ControlDark;
			this.lvwHubListSources.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                                this.colListName,
                                                                                                this.colListUrl});
			this.lvwHubListSources.FullRowSelect = true;
			this.lvwHubListSources.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lvwHubListSources.Location = new System.Drawing.Point(16, 108);
			this.lvwHubListSources.MultiSelect = false;
			this.lvwHubListSources.Name = "lvwHubListSources";
			this.lvwHubListSources.Size = new System.Drawing.Size(464, 156);
			this.lvwHubListSources.TabIndex = 4;
			this.lvwHubListSources.View = System.Windows.Forms.View.Details;
			// 
			// colListName
			// 
			this.colListName.Text = "Name";
			this.colListName.Width = 120;
			// 
			// colListUrl
			// 
			this.colListUrl.Text = "URL";
			this.colListUrl.Width = 320;
			// 
			// lblPublicListSource
			// 
			this.lblPublicListSource.Location = new System.Drawing.Point(16, 88);
			this.lblPublicListSource.Name = "lblPublicListSource";
			this.lblPublicListSource.Size = new System.Drawing.Size(152, 16);
			this.lblPublicListSource.TabIndex = 5;
			this.lblPublicListSource.Text = "Additional Hub List Sources:";
			// 
			// chkRedirect
			// 
			this.chkRedirect.Location = new System.Drawing.Point(16, 64);
			this.chkRedirect.Name = "chkRedirect";
			this.chkRedirect.Size = new System.Drawing.Size(256, 16);
			this.chkRedirect.TabIndex = 3;
			this.chkRedirect.Text = "Follow redirect messages";
			// 
			// connectionTab
			// 
			this.connectionTab.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                       this.cmdAdvanced,
                                                                                       this.label10,
                                                                                       this.rdActive,
                                                                                       this.rdPassive,
                                                                                       this.label11,
                                                                                       this.label12});
			this.connectionTab.ImageIndex = 2;
			this.connectionTab.Location = new System.Drawing.Point(0, 25);
			this.connectionTab.Name = "tbsConnection";
			this.connectionTab.Selected = false;
			this.connectionTab.Size = new System.Drawing.Size(496, 295);
			this.connectionTab.TabIndex = 2;
			this.connectionTab.Title = "Connection";
			// 
			// cmdAdvanced
			// 
			this.cmdAdvanced.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdAdvanced.DrawBorder = true;
			this.cmdAdvanced.Location = new System.Drawing.Point(380, 136);
			this.cmdAdvanced.Name = "cmdAdvanced";
			this.cmdAdvanced.Size = new System.Drawing.Size(88, 20);
			this.cmdAdvanced.TabIndex = 1;
			this.cmdAdvanced.TabStop = false;
			this.cmdAdvanced.Text = "Advanced...";
			this.cmdAdvanced.Click += new System.EventHandler(this.cmdAdvanced_Click);
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(16, 16);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(128, 16);
			this.label10.TabIndex = 1;
			this.label10.Text = "Use Direct Connect in:";
			// 
			// rdActive
			// 
			this.rdActive.Location = new System.Drawing.Point(40, 40);
			this.rdActive.Name = "rdActive";
			this.rdActive.Size = new System.Drawing.Size(176, 16);
			this.rdActive.TabIndex = 0;
			this.rdActive.TabStop = true;
			this.rdActive.Text = "Active mode";
			this.rdActive.CheckedChanged += new System.EventHandler(this.UpdateEnabledStates);
			// 
			// rdPassive
			// 
			this.rdPassive.Location = new System.Drawing.Point(40, 168);
			this.rdPassive.Name = "rdPassive";
			this.rdPassive.Size = new System.Drawing.Size(176, 16);
			this.rdPassive.TabIndex = 1;
			this.rdPassive.TabStop = true;
			this.rdPassive.Text = "Passive mode";
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(72, 68);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(392, 52);
			this.label11.TabIndex = 1;
			this.label11.Text = "If your computer has its own internet address that is uninhibited by firewalls, o" +
                "r you don\'t know what to choose, choose active mode. If you later find that you c" +
                "an\'t search or connect to other users, come back and choose passive mode.";
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(72, 196);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(392, 56);
			this.label12.TabIndex = 1;
			this.label12.Text = "You should use passive mode if a firewall or router is preventing you from search" +
                "ing or connecting to other users.";
			// 
			// guiTab
			// 
			this.guiTab.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                this.chkTimeStamp,
                                                                                this.chkWinConnect,
                                                                                this.cmdForeColor,
                                                                                this.txtStyle,
                                                                                this.chkWinHub,
                                                                                this.chkWinFile,
                                                                                this.chkWinMessage,
                                                                                this.chkWinSearch,
                                                                                this.chkStyles,
                                                                                this.cmdBackColor,
                                                                                this.chkSaveSearchHistory,
                                                                                this.cmdClearSearch,
                                                                                this.chkUseSounds,
                                                                                this.chkCustomProgress,
                                                                                this.cmdCustomizeProgress,
                                                                                this.cmdFont,
                                                                                this.chkNotifyTransfers,
                                                                                this.chkSysTray});
			this.guiTab.ImageIndex = 57;
			this.guiTab.Location = new System.Drawing.Point(0, 25);
			this.guiTab.Name = "tbsGUI";
			this.guiTab.Selected = false;
			this.guiTab.Size = new System.Drawing.Size(496, 295);
			this.guiTab.TabIndex = 4;
			this.guiTab.Title = "User Interface";
			// 
			// chkTimeStamp
			// 
			this.chkTimeStamp.Location = new System.Drawing.Point(16, 160);
			this.chkTimeStamp.Name = "chkTimeStamp";
			this.chkTimeStamp.Size = new System.Drawing.Size(224, 16);
			this.chkTimeStamp.TabIndex = 12;
			this.chkTimeStamp.Text = "Show timestamps in chat dialogs";
			// 
			// chkWinConnect
			// 
			this.chkWinConnect.Location = new System.Drawing.Point(16, 184);
			this.chkWinConnect.Name = "chkWinConnect";
			this.chkWinConnect.Size = new System.Drawing.Size(360, 16);
			this.chkWinConnect.TabIndex = 7;
			this.chkWinConnect.Text = "Show connect dialog in separate window";
			// 
			// cmdForeColor
			// 
			this.cmdForeColor.DrawBorder = true;
			this.cmdForeColor.Location = new System.Drawing.Point(232, 14);
			this.cmdForeColor.Name = "cmdForeColor";
			this.cmdForeColor.Size = new System.Drawing.Size(80, 21);
			this.cmdForeColor.TabIndex = 6;
			this.cmdForeColor.TabStop = false;
			this.cmdForeColor.Text = "Fore Color...";
			this.cmdForeColor.Click += new System.EventHandler(this.cmdForeColor_Click);
			// 
			// txtStyle
			// 
			this.txtStyle.BorderColor = System.Drawing.SystemColors.ControlDark;
			this.txtStyle.Location = new System.Drawing.Point(144, 14);
			this.txtStyle.Name = "txtStyle";
			this.txtStyle.Size = new System.Drawing.Size(80, 21);
			this.txtStyle.TabIndex = 1;
			this.txtStyle.Text = "My Style";
			// 
			// chkWinHub
			// 
			this.chkWinHub.Location = new System.Drawing.Point(16, 232);
			this.chkWinHub.Name = "chkWinHub";
			this.chkWinHub.Size = new System.Drawing.Size(360, 16);
			this.chkWinHub.TabIndex = 9;
			this.chkWinHub.Text = "Show hub connections in separate windows";
			// 
			// chkWinFile
			// 
			this.chkWinFile.Location = new System.Drawing.Point(16, 208);
			this.chkWinFile.Name = "chkWinFile";
			this.chkWinFile.Size = new System.Drawing.Size(360, 16);
			this.chkWinFile.TabIndex = 8;
			this.chkWinFile.Text = "Show file browsers in separate windows";
			// 
			// chkWinMessage
			// 
			this.chkWinMessage.Location = new System.Drawing.Point(16, 256);
			this.chkWinMessage.Name = "chkWinMessage";
			this.chkWinMessage.Size = new System.Drawing.Size(360, 16);
			this.chkWinMessage.TabIndex = 10;
			this.chkWinMessage.Text = "Show private messages in separate windows";
			// 
			// chkWinSearch
			// 
			this.chkWinSearch.Location = new System.Drawing.Point(16, 280);
			this.chkWinSearch.Name = "chkWinSearch";
			this.chkWinSearch.Size = new System.Drawing.Size(360, 16);
			this.chkWinSearch.TabIndex = 11;
			this.chkWinSearch.Text = "Show search dialogs in separate windows";
			// 
			// chkStyles
			// 
			this.chkStyles.Location = new System.Drawing.Point(16, 16);
			this.chkStyles.Name = "chkStyles";
			this.chkStyles.Size = new System.Drawing.Size(128, 16);
			this.chkStyles.TabIndex = 0;
			this.chkStyles.Text = "Use custom style";
			this.chkStyles.CheckedChanged += new System.EventHandler(this.chkStyles_CheckedChanged);
			// 
			// cmdBackColor
			// 
			this.cmdBackColor.DrawBorder = true;
			this.cmdBackColor.Location = new System.Drawing.Point(320, 14);
			this.cmdBackColor.Name = "cmdBackColor";
			this.cmdBackColor.Size = new System.Drawing.Size(80, 21);
			this.cmdBackColor.TabIndex = 7;
			this.cmdBackColor.TabStop = false;
			this.cmdBackColor.Text = "Back Color...";
			this.cmdBackColor.Click += new System.EventHandler(this.cmdBackColor_Click);
			// 
			// chkSaveSearchHistory
			// 
			this.chkSaveSearchHistory.Location = new System.Drawing.Point(16, 64);
			this.chkSaveSearchHistory.Name = "chkSaveSearchHistory";
			this.chkSaveSearchHistory.Size = new System.Drawing.Size(224, 16);
			this.chkSaveSearchHistory.TabIndex = 3;
			this.chkSaveSearchHistory.Text = "Save search history between sessions";
			// 
			// cmdClearSearch
			// 
			this.cmdClearSearch.DrawBorder = true;
			this.cmdClearSearch.Location = new System.Drawing.Point(264, 60);
			this.cmdClearSearch.Name = "cmdClearSearch";
			this.cmdClearSearch.Size = new System.Drawing.Size(80, 21);
			this.cmdClearSearch.TabIndex = 9;
			this.cmdClearSearch.TabStop = false;
			this.cmdClearSearch.Text = "Clear Now";
			this.cmdClearSearch.Click += new System.EventHandler(this.cmdClearSearch_Click);
			// 
			// chkUseSounds
			// 
			this.chkUseSounds.Location = new System.Drawing.Point(16, 40);
			this.chkUseSounds.Name = "chkUseSounds";
			this.chkUseSounds.Size = new System.Drawing.Size(224, 16);
			this.chkUseSounds.TabIndex = 2;
			this.chkUseSounds.Text = "Use sounds";
			// 
			// chkCustomProgress
			// 
			this.chkCustomProgress.Location = new System.Drawing.Point(16, 112);
			this.chkCustomProgress.Name = "chkCustomProgress";
			this.chkCustomProgress.Size = new System.Drawing.Size(224, 16);
			this.chkCustomProgress.TabIndex = 5;
			this.chkCustomProgress.Text = "Use custom transfer progress message";
			this.chkCustomProgress.CheckedChanged += new System.EventHandler(this.chkCustomProgress_CheckedChanged);
			// 
			// cmdCustomizeProgress
			// 
			this.cmdCustomizeProgress.DrawBorder = true;
			this.cmdCustomizeProgress.Location = new System.Drawing.Point(264, 108);
			this.cmdCustomizeProgress.Name = "cmdCustomizeProgress";
			this.cmdCustomizeProgress.Size = new System.Drawing.Size(80, 21);
			this.cmdCustomizeProgress.TabIndex = 9;
			this.cmdCustomizeProgress.TabStop = false;
			this.cmdCustomizeProgress.Text = "Customize...";
			this.cmdCustomizeProgress.Click += new System.EventHandler(this.cmdCustomizeProgress_Click);
			// 
			// cmdFont
			// 
			this.cmdFont.DrawBorder = true;
			this.cmdFont.Location = new System.Drawing.Point(408, 14);
			this.cmdFont.Name = "cmdFont";
			this.cmdFont.Size = new System.Drawing.Size(80, 21);
			this.cmdFont.TabIndex = 7;
			this.cmdFont.TabStop = false;
			this.cmdFont.Text = "Font...";
			this.cmdFont.Click += new System.EventHandler(this.cmdFont_Click);
			// 
			// chkNotifyTransfers
			// 
			this.chkNotifyTransfers.Location = new System.Drawing.Point(16, 136);
			this.chkNotifyTransfers.Name = "chkNotifyTransfers";
			this.chkNotifyTransfers.Size = new System.Drawing.Size(224, 16);
			this.chkNotifyTransfers.TabIndex = 6;
			this.chkNotifyTransfers.Text = "Show download complete pop-ups";
			// 
			// chkSysTray
			// 
			this.chkSysTray.Location = new System.Drawing.Point(16, 88);
			this.chkSysTray.Name = "chkSysTray";
			this.chkSysTray.Size = new System.Drawing.Size(224, 16);
			this.chkSysTray.TabIndex = 6;
			this.chkSysTray.Text = "Minimize to system tray";
			// 
			// cmdOk
			// 
			this.cmdOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdOk.DrawBorder = true;
			this.cmdOk.Location = new System.Drawing.Point(408, 328);
			this.cmdOk.Name = "cmdOk";
			this.cmdOk.Size = new System.Drawing.Size(80, 24);
			this.cmdOk.TabIndex = 2;
			this.cmdOk.TabStop = false;
			this.cmdOk.Text = "OK";
			this.cmdOk.Click += new System.EventHandler(this.cmdOk_Click);
			// 
			// cmdCancel
			// 
			this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.DrawBorder = true;
			this.cmdCancel.Location = new System.Drawing.Point(320, 328);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(80, 24);
			this.cmdCancel.TabIndex = 1;
			this.cmdCancel.TabStop = false;
			this.cmdCancel.Text = "Cancel";
			this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			this.errorProvider.DataMember = "";
			// 
			// lblWarning
			// 
			this.lblWarning.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.lblWarning.FillColor = System.Drawing.Color.FromArgb(((System.Byte)(255)), ((System.Byte)(192)), ((System.Byte)(192)));
			this.lblWarning.Location = new System.Drawing.Point(16, 332);
			this.lblWarning.Name = "lblWarning";
			this.lblWarning.Size = new System.Drawing.Size(208, 16);
			this.lblWarning.TabIndex = 3;
			this.lblWarning.epb = System.Drawing.Color.Red;
			this.lblWarning.ToolTip = "";
			// 
			// PreferencesForm
			// 
			this.AcceptButton = this.cmdOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(498, 367);
			this.Controls.Add(this.lblWarning);
			this.Controls.Add(this.cmdOk);
			this.Controls.Add(this.prefsTab);
			this.Controls.Add(this.cmdCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PreferencesForm";
			this.ShowInTaskbar = false;
			this.Text = "Preferences";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PreferencesForm_Closing);
			this.Load += new System.EventHandler(this.PreferencesForm_Load);
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.PreferencesForm_HelpRequested);
			this.Closed += new System.EventHandler(this.PreferencesForm_Closed);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.PreferencesForm_Paint);
			this.prefsTab.ResumeLayout(false);
			this.passwordsTab.ResumeLayout(false);
			this.identTab.ResumeLayout(false);
			this.sharingTab.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.sldrMaxUploads)).EndInit();
			this.transfersTab.ResumeLayout(false);
			this.connectionTab.ResumeLayout(false);
			this.guiTab.ResumeLayout(false);
			this.ResumeLayout(false);

		}
	/// <summary>
	/// Saves each list's column layout under the same key the constructor used to restore it.
	/// </summary>
	private void PreferencesForm_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
		App.Hubs.DirectConnectApp.Shared.SaveColumns(lvwHubListSources, "HubListSources");
		App.Hubs.DirectConnectApp.Shared.SaveColumns(lvwOpMenus, "OpMenus");
		App.Hubs.DirectConnectApp.Shared.SaveColumns(lvwPasswords, "Passwords");
		App.Hubs.DirectConnectApp.Shared.SaveColumns(lvwSharedFolders, "SharedFolders");
	}


	/// <summary>
	/// Detaches the form from the main form and clears the shared instance, so Shared builds a new
	/// form next time.
	/// </summary>
	private void PreferencesForm_Closed(object sender, System.EventArgs e) {
		AppContext.Shared.MainForm.RemoveOwnedForm(sharedInstance);
		sharedInstance=null;
	}

	/// <summary>
	/// Draws a fixed horizontal line from x 0 to 424 at y 258 in the form's client area.
	/// </summary>
	private void PreferencesForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
		e.Graphics.DrawLine(SystemPens.ControlDarkDark, 0, 258, 424, 258);
	}

	/// <summary>
	/// Shows the shared connection-preferences form without a modal loop. UpdateEnabledStates
	/// enables this button only when active mode is chosen.
	/// </summary>
	private void cmdAdvanced_Click(object sender, System.EventArgs e) {
		ConnectionPreferencesForm.Shared.Show();
		ConnectionPreferencesForm.Shared.Focus();
	}

	/// <summary>
	/// Gives one image list to the tabs, lists, buttons and combos, then sets fixed indices into
	/// it. The ImageIndex values that HubPasswordItem and HubListSourceItem set also refer into
	/// this same list.
	/// </summary>
	public void ApplyImageList(ImageList lj) {
		this.lvwHubListSources.SmallImageList = this.cmdAddList.ImageList = this.cmdEditList.ImageList = this.cmdDelList.ImageList = connectionTab.ImageList = identTab.ImageList = sharingTab.ImageList = transfersTab.ImageList = prefsTab.ImageList = lvwPasswords.SmallImageList = lblPasswordLegendUnsuc.ImageList = lj;
		connectionTab.ImageIndex=3;
		transfersTab.ImageIndex=14;
		identTab.ImageIndex=24;
		sharingTab.ImageIndex=20;
		lblPasswordLegendUnsuc.ImageIndex=39; 
		cmdAddList.ImageIndex=40;
		cmdDelList.ImageIndex=41;
		cmdEditList.ImageIndex=42;
		cboConnection.ImageList=lj;
		cboResumeMatch.ImageList=lj;
	}

#region paths
	/// <summary>
	/// If utility.TagValue returns null for the path, both the stored path and the label stay
	/// unchanged.
	/// </summary>
	private void SetDownloadPath(string newPath) {
		string folderName=utility.TagValue(newPath, "\\", "\\");
		if (folderName!=null) {
			this.downloadPath=newPath;
			this.lblDownloadPath.Text="...\\"+folderName;
		}
	}

	/// <summary>
	/// Follows the same rule as SetDownloadPath: a null folder name from TagValue leaves the path
	/// and label as they were.
	/// </summary>
	private void SetCompletePath(string newPath) {
		string folderName=utility.TagValue(newPath, "\\", "\\");
		if (folderName!=null) {
			this.completePath=newPath;
			this.lblCompletePath.Text="...\\"+folderName;
		}
	}
#endregion

	/// <summary>
	/// Sums TotalSize over every shared item. Items whose size message has not arrived yet still
	/// count as 0.
	/// </summary>
	private void calculateShareSize() {
		IEnumerator itemEnumerator=lvwSharedFolders.Items.GetEnumerator();
		long totalBytes=0;
		while (itemEnumerator.MoveNext()) {
			totalBytes+=((FolderItem)itemEnumerator.Current).TotalSize();
		}
		this.lblSharedFolders.Text="Sharing " + utility.FormatSize(totalBytes);
	}

	/// <summary>
	/// Takes effect at once and is not undone by Cancel.
	/// </summary>
	private void cmdClearSearch_Click(object sender, System.EventArgs e) {
		ConnectView.ClearFilter();
		App.Hubs.SearchPanel.Shared.ClearSearch();
	}

	/// <summary>
	/// Writes one item per line, each ending in '\n', so any non-empty result ends with a newline.
	/// ParseHubList drops the empty piece this leaves.
	/// </summary>
	private string SerializeHubListSources() {
		string ans="";
		IEnumerator itemEnumerator=lvwHubListSources.Items.GetEnumerator();
		while (itemEnumerator.MoveNext()) {
			ans+=((PreferencesForm.HubListSourceItem)itemEnumerator.Current).Serialize()+'\n';
		}
		return ans;
	}

	/// <summary>
	/// Splits the text on '\n' and keeps only the lines HubListSourceItem.Parse accepts. For
	/// example, "false|A|u\n" splits into "false|A|u" and "", and only the first becomes an item.
	/// </summary>
	public static HubListSourceItem[] ParseHubList(string input) {
		ArrayList ans=new ArrayList();
		char[] lines={'\n'};
		foreach(string line in input.Split(lines)) {
			HubListSourceItem single=HubListSourceItem.Parse(line);
			if (single!=null) {
				ans.Add(single);
			}
		}
		return (HubListSourceItem[])ans.ToArray(typeof(HubListSourceItem));
	}

	/// <summary>
	/// Loads the password rows into lvwPasswords. LoadPreferences calls it after the other controls
	/// are filled.
	/// </summary>
	private void LoadPasswords() {
		ArrayList passworddataItems=LoadPasswordItems();
		this.lvwPasswords.Items.AddRange((HubPasswordItem[])passworddataItems.ToArray(typeof(HubPasswordItem)));
	}


	/// <summary>
	/// Reads a dictionary from utility.eqb whose keys are hub addresses and whose values are passed
	/// to HubPasswordItem.Parse. Entries that Parse rejects are skipped. DownloadQueue.dqb is
	/// called before the read.
	/// </summary>
	public static ArrayList LoadPasswordItems() {
		ArrayList ans=new ArrayList();
		App.Hubs.DirectConnectApp.Shared.DownloadQueue.dqb();
		//parse password data:
		IEnumerator keys=utility.eqb(jk.AppSettings.fqb()).GetEnumerator();
		while (keys.MoveNext()) {
			string addr=(string)((DictionaryEntry)keys.Current).Key;
			string rest=(string)((DictionaryEntry)keys.Current).Value;
			HubPasswordItem single=HubPasswordItem.Parse(addr, rest);
			if (single!=null) {
				ans.Add(single);
			}
		}
		return ans;
	}

	private void SavePasswords() {
		ArrayList pswItems=new ArrayList(this.lvwPasswords.Items);
		SavePasswordItems(pswItems);
	}

	/// <summary>
	/// Builds a table keyed by HubAddress, so if two items share an address the later one replaces
	/// the earlier. It writes the table with utility.mqb and then calls DownloadQueue.nqb.
	/// </summary>
	public static void SavePasswordItems(System.Collections.ArrayList pItems) {
		Hashtable pt=new Hashtable();
		foreach(HubPasswordItem pws in pItems) {
			pt[pws.HubAddress]=pws.Serialize();
		}
		//save password data:
		utility.mqb(jk.AppSettings.fqb(), pt);
		App.Hubs.DirectConnectApp.Shared.DownloadQueue.nqb();
	}

	/// <summary>
	/// Copies stored values, with defaults, into every tab, fills the share list from
	/// defaultShares, and then calls each enable-state routine. Those calls are needed because a
	/// CheckedChanged handler does not fire when a loaded value matches the control's current
	/// state.
	/// </summary>
	private void LoadPreferences(jk.PreferenceStore prefs, IDictionary defaultShares) {
		bool pops=true;
		//personal
		this.txtName.Text=prefs.GetString("dcName", "");
		// Without a saved name, Cancel and the window's control box are disabled, so the dialog
		// can only be left through a successful OK.
		this.cmdCancel.Enabled=this.ControlBox=this.txtName.Text.Length>0;
		this.txtDescription.Text=prefs.GetString("dcFileDescription", "");
		this.txtEmail.Text=prefs.GetString("dcEmail", "");
		this.cboConnection.Text=prefs.GetString("dcConnectionType", "");
		this.chkLogPrivate.Checked=prefs.GetBool("logPrivateMessages", true);
		//downloading
		this.chkAutoResume.Checked=prefs.GetBool("dcAutoResume", true);
		// A true flag selects the second entry, "Exact matches only"; false selects the first.
		// SavePreferences turns this back into the flag by testing SelectedIndex==1.
		this.cboResumeMatch.SelectedItem=(eb.FilterComboBox.FilterItem)(prefs.GetBool("dcAutoResumeExactOnly", true)?cboResumeMatch.hg.Children[1]:cboResumeMatch.hg.Children[0]);
		//folders
		this.SetDownloadPath(prefs.GetString("dcDownloadDirectory", jk.AppSettings.DefaultDownloadDirectory()));
		this.SetCompletePath(prefs.GetString("dcCompletedTransfersDir", jk.AppSettings.DefaultCompletedDir()));

		IEnumerator dirEnumerator=defaultShares.GetEnumerator();
		while(dirEnumerator.MoveNext()) {
			string name=(string)((DictionaryEntry)dirEnumerator.Current).Key;
			string path=(string)((DictionaryEntry)dirEnumerator.Current).Value;
			// Each share starts at 0 bytes. Its key comes from jk.AppSettings.tqb with this
			// window's handle, and WndProc later uses that key to match the size message.
			this.lvwSharedFolders.Items.Add(new FolderItem(name, path, jk.AppSettings.tqb(path, base.Handle.ToInt32())));
		}
		calculateShareSize();

		// An unlimited setting is stored as 32, which lies above the spinner's maximum of 30. For
		// example, stored 32 clears the checkbox and parks the spinner at 30, while stored 5
		// checks it and shows 5.
		int mu=prefs.GetInt("dcMaxUploads", 1, 32, 4);
		if (mu<31) {
			this.sldrMaxUploads.Value=mu;
		} else {
			this.sldrMaxUploads.Value=30;
		}
		this.chkMaxUploads.Checked=(mu<31);

		//transfers tab
		this.chkRedirect.Checked=prefs.GetBool("GUIFollowsRedirects", true);
		this.chkRestoreConnections.Checked=prefs.GetBool("GUIRestoresConnections", true);
		//history
		this.chkAutoConnect.Checked=prefs.GetBool("GUIAutoConnects", false);
		this.txtAutoConnect.Text=prefs.GetString("GUIAutoConnectHub", "").Trim();

		//connection tab
		this.rdActive.Checked=prefs.GetBool("ActiveMode", true);
		// Set explicitly so both radio buttons agree with the stored flag before any event runs.
		this.rdPassive.Checked=!rdActive.Checked;

		//user interface tab
		this.chkWinConnect.Checked=prefs.GetBool("ConnectInWindow", false);
		this.chkWinFile.Checked=prefs.GetBool("FilesInWindows", false);
		this.chkWinHub.Checked=prefs.GetBool("HubsInWindows", false);
		this.chkWinMessage.Checked=prefs.GetBool("MessagesInWindows", false);
		this.chkWinSearch.Checked=prefs.GetBool("SearchInWindows", false);
		
		this.chkStyles.Checked=prefs.GetBool("UseCustomStyles", false);
		
		// Colors are stored as signed ARGB integers, so the full Int32 range is allowed. Opaque
		// black, for example, is -16777216.
		this.txtStyle.ForeColor=Color.FromArgb(prefs.GetInt("Style.ForeColor", Int32.MinValue, Int32.MaxValue, Color.Black.ToArgb()));
		this.txtStyle.BackColor=Color.FromArgb(prefs.GetInt("Style.BackColor", Int32.MinValue, Int32.MaxValue, Color.White.ToArgb()));
		// Reads the string that SavePreferences writes with eb.AssertHelper.orb.
		this.txtStyle.Font=eb.AssertHelper.vbb(prefs.GetString("Style.Font", ""));

		this.chkTimeStamp.Checked=prefs.GetBool("ShowTimeStamps", false);
		this.chkSaveSearchHistory.Checked=prefs.GetBool("SaveSearchHistory", true);
		this.chkUseSounds.Checked=prefs.GetBool("GUIUsesSounds", true);
		this.chkSysTray.Checked=prefs.GetBool("dcMinimizeToSystemTray", true);
		this.chkCustomProgress.Checked=prefs.GetBool("GUIUseCustomProgressFormat", false);
		this.progressFormat=prefs.GetString("GUIProgressFormat", "%P - %T");
		this.chkNotifyTransfers.Checked=prefs.GetBool("GUIDownloadPopUps", false);

		//hub list sources
		this.lvwHubListSources.Items.AddRange(ParseHubList(prefs.GetString("UserHubListSources", "")));

		LoadPasswords();
		//the fun part, setup enables
		UpdateUploadLimit();
		// Since pops is true, this passes chkStyles.Checked through unchanged.
		EnableStyleControls(chkStyles.Checked==pops);
		// Sets every dependent enabled state in one pass. The sender argument is not used by the
		// handler.
		UpdateEnabledStates(chkRestoreConnections, null);
		chkCustomProgress_CheckedChanged(chkCustomProgress, null);
		LoadOpMenus(eb.AssertHelper.ConfigDirectory+"DCSettings\\OpCommands.xml");
	}
	/// <summary>
	/// Returns null when every check passes. Otherwise it returns the message of the last failed
	/// check, because each later failure overwrites errMsg, the warning label and the selected tab.
	/// The error icons on different controls remain side by side.
	/// </summary>
	private string ValidateInput() {
		string errMsg=null;
		errorProvider.SetError(this.txtName, "");
		errorProvider.SetError(cboConnection, "");
		errorProvider.SetError(lvwSharedFolders, "");
		lblWarning.Text="";
		// Runs before the checks, so the values that get saved never contain the characters strip
		// replaces.
		this.txtName.Text=strip(txtName.Text);
		this.txtEmail.Text=strip(txtEmail.Text);
		this.txtDescription.Text=strip(txtDescription.Text);
		this.cboConnection.Text=strip(cboConnection.Text);
		if (this.txtName.Text.Length==0) {
			prefsTab.SelectedTab=identTab;
			txtName.Focus();
			errMsg="Please enter a name";
			errorProvider.SetError(this.txtName, errMsg);
			lblWarning.Text=errMsg;
		}
		if (this.cboConnection.Text.Length==0) {
			prefsTab.SelectedTab=identTab;
			cboConnection.Focus();
			errMsg="Please choose a connection type";
			errorProvider.SetError(this.cboConnection, errMsg);
			lblWarning.Text=errMsg;
		}
		
		if (this.lvwSharedFolders.Items.Count==0) {
			prefsTab.SelectedTab=sharingTab;
			lvwSharedFolders.Focus();
			errMsg="Please share a folder";
			errorProvider.SetError(this.lvwSharedFolders, errMsg);
			lblWarning.Text=errMsg;
		}
		
		// Selects every item that lies inside another shared folder, so the user can see which
		// ones to remove.
		App.Hubs.NodeList ancestors=sharedParents();
		App.Hubs.NodeList.Enumerator descendantEnumerator=ancestors.enumerator();
		if (descendantEnumerator.HasNext()) {
			this.lvwSharedFolders.SelectedItems.Clear();
			FolderItem root=null;
			while (descendantEnumerator.HasNext()) {
				root=(FolderItem)descendantEnumerator.Next();
				root.Selected=true;
			}
			prefsTab.SelectedTab=sharingTab;
			errMsg="Parent folder already shared";
			errorProvider.SetError(this.lvwSharedFolders, errMsg);
			lblWarning.Text=errMsg;
			lvwSharedFolders.Focus();
		}
		
		//check that no forbidden folder is shared
		string[][] noShareDirs={
			new string[] {"Windows", Environment.SystemDirectory},
			new string[] {"Program Files", Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles)},
			new string[] {"Program Files", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)},
			new string[] {"Downloading", downloadPath}};
		// Entries whose path is null or empty, such as an unset download path, are skipped. A
		// match in either direction counts: the folder itself, a folder inside it, or a folder
		// that contains it.
		for(int i=0; i<noShareDirs.Length; i++) { 
			if (noShareDirs[i][1]!=null && noShareDirs[i][1].Length>0) {
				FolderItem dirItem=childAlreadyShared(noShareDirs[i][1]);
				if (dirItem!=null) {
					lvwSharedFolders.SelectedItems.Clear();
					dirItem.Selected=true;
					prefsTab.SelectedTab=sharingTab;
					errMsg="Cannot share the '"+noShareDirs[i][0]+"' folder";
					errorProvider.SetError(this.lvwSharedFolders, errMsg);
					lblWarning.Text=errMsg;
					lvwSharedFolders.Focus();
				}
			}
		}

		return errMsg;
	}

	/// <summary>
	/// Returns each item whose path begins with another item's path, so it collects the nested
	/// folders rather than their parents. An item nested inside two shared folders is added twice.
	/// </summary>
	private App.Hubs.NodeList sharedParents() {
		App.Hubs.NodeList rootItems=new App.Hubs.NodeList();
		IEnumerator folderEnumerator=lvwSharedFolders.Items.GetEnumerator();
		FolderItem descendant=null;		FolderItem root=null;
		while (folderEnumerator.MoveNext()) {
			descendant=(FolderItem)folderEnumerator.Current;
			IEnumerator rootEnumerator=lvwSharedFolders.Items.GetEnumerator();
			while (rootEnumerator.MoveNext()) {
				root=(FolderItem)rootEnumerator.Current;
				// Paths from BrowseForFolder end in a backslash, so "C:\A\B\" matches "C:\A\", but
				// "C:\AB\" does not.
				if (root!=descendant && root.FolderPath().StartsWith(descendant.FolderPath())) {
					rootItems.Add(root);
				}
			}
		}
		return rootItems;
	}

	/// <summary>
	/// Returns the last item whose path begins with dir, or that dir begins with, or null if there
	/// is none.
	/// </summary>
	private FolderItem childAlreadyShared(string dir) {
		FolderItem sharedItem=null;
		foreach(FolderItem fi in lvwSharedFolders.Items) {
				if (dir.StartsWith(fi.FolderPath()) || fi.FolderPath().StartsWith(dir)) {
						sharedItem=fi;
				}
		}
		return sharedItem;
	}

	/// <summary>
	/// Returns the share-name-to-path table on success and null when validation fails. In the
	/// failure case nothing is written to the store.
	/// </summary>
	private Hashtable SavePreferences(jk.PreferenceStore prefs) {
		string checkResult=ValidateInput();//emergency error checking here
			Hashtable sharedFolders=new Hashtable();
		if (checkResult==null) {//no error
			//save to prefs
			//personal
			prefs.SetString("dcName", this.txtName.Text);
			prefs.SetString("dcFileDescription", this.txtDescription.Text);
			prefs.SetString("dcEmail", this.txtEmail.Text);
			prefs.SetString("dcConnectionType", this.cboConnection.Text);
			//folders
			prefs.SetString("dcDownloadDirectory", downloadPath);
			prefs.SetString("dcCompletedTransfersDir", completePath);
			prefs.SetBool("logPrivateMessages", this.chkLogPrivate.Checked);
			//downloads
			prefs.SetBool("dcAutoResume", this.chkAutoResume.Checked);
			// Index 1 is the "Exact matches only" entry.
			prefs.SetBool("dcAutoResumeExactOnly", this.cboResumeMatch.SelectedIndex==1);
			IEnumerator sharedDirEnumerator=lvwSharedFolders.Items.GetEnumerator();
			while (sharedDirEnumerator.MoveNext()) {
				// Hashtable.Add throws on a duplicate key. Share names added through
				// sharenameForFolder are kept distinct.
				sharedFolders.Add(((FolderItem)sharedDirEnumerator.Current).Text, ((FolderItem)sharedDirEnumerator.Current).FolderPath());
			}
			//transfers
			if (this.chkMaxUploads.Checked) {
				// 32 marks the unlimited case that LoadPreferences decodes.
				prefs.SetInt("dcMaxUploads", (int)this.sldrMaxUploads.Value);
			} else {
				prefs.SetInt("dcMaxUploads", 32);
			}
			prefs.SetBool("GUIFollowsRedirects", this.chkRedirect.Checked);
			//history
			prefs.SetBool("GUIRestoresConnections", this.chkRestoreConnections.Checked);
			// Saved as true only when auto-connect is both checked and enabled, and it is enabled
			// only when restoring connections is off.
			prefs.SetBool("GUIAutoConnects", this.chkAutoConnect.Checked&&this.chkAutoConnect.Enabled);
			prefs.SetString("GUIAutoConnectHub", this.txtAutoConnect.Text);

			//connection tab
			prefs.SetBool("ActiveMode", this.rdActive.Checked);

			//user interface
			prefs.SetBool("ConnectInWindow", this.chkWinConnect.Checked);
			prefs.SetBool("FilesInWindows", this.chkWinFile.Checked);
			prefs.SetBool("HubsInWindows", this.chkWinHub.Checked);
			prefs.SetBool("MessagesInWindows", this.chkWinMessage.Checked);
			prefs.SetBool("SearchInWindows", this.chkWinSearch.Checked);
			
			prefs.SetBool("UseCustomStyles", this.chkStyles.Checked);
			
			prefs.SetInt("Style.ForeColor", this.txtStyle.ForeColor.ToArgb());
			prefs.SetInt("Style.BackColor", this.txtStyle.BackColor.ToArgb());
			prefs.SetString("Style.Font", eb.AssertHelper.orb(this.txtStyle.Font));

			prefs.SetBool("ShowTimeStamps", this.chkTimeStamp.Checked);
			prefs.SetBool("SaveSearchHistory", this.chkSaveSearchHistory.Checked);
			prefs.SetBool("GUIUsesSounds", this.chkUseSounds.Checked);
			prefs.SetBool("dcMinimizeToSystemTray", this.chkSysTray.Checked);
			prefs.SetBool("GUIUseCustomProgressFormat", chkCustomProgress.Checked);
			prefs.SetString("GUIProgressFormat", progressFormat);
			prefs.SetBool("GUIDownloadPopUps", this.chkNotifyTransfers.Checked);
			//password list
			SavePasswords();
			
			//hub list sources
			prefs.SetString("UserHubListSources", SerializeHubListSources());
			// The operator menus are written to their own XML file, separate from the preference
			// store.
			SaveOpMenus(eb.AssertHelper.ConfigDirectory+"DCSettings\\OpCommands.xml");			

		return sharedFolders;
	}
		return null;
}

	/// <summary>
	/// Loads the preferences together with the client's current share table.
	/// </summary>
	private void PreferencesForm_Load(object sender, System.EventArgs e) {
		LoadPreferences(jk.AppSettings.GetPreferences(), App.Hubs.DirectConnectApp.Shared.Transfers);
	}


	private void cmdBrowseForDownload_Click(object sender, System.EventArgs e) {
		string newPath=BrowseForFolder();
		if (newPath!=null) {
			SetDownloadPath(newPath);
		}
	}

	private void cmdBrowseForComplete_Click(object sender, System.EventArgs e) {
		string newPath=BrowseForFolder();
		if (newPath!=null) {
			SetCompletePath(newPath);
		}
	}

	/// <summary>
	/// The new share gets a unique name and starts at 0 bytes until WndProc receives its size.
	/// </summary>
	private void cmdAdd_Click(object sender, System.EventArgs e) {
		string newFolder=BrowseForFolder();
		if (newFolder!=null) {
			string newFolderName=sharenameForFolder(newFolder);
			this.lvwSharedFolders.Items.Add(new FolderItem(newFolderName, newFolder, jk.AppSettings.tqb(newFolder, base.Handle.ToInt32())));
			calculateShareSize();
			sharesChanged=true;
		}
	}

	/// <summary>
	/// Returns null on Cancel. Otherwise it returns the chosen path with a backslash appended,
	/// which the prefix checks in sharedParents and childAlreadyShared rely on.
	/// </summary>
	public static string BrowseForFolder() {
		string path=null;
		trb.FolderBrowserDialog df=new trb.FolderBrowserDialog();
		df.vrb=true;
		if (df.ShowDialog()!=System.Windows.Forms.DialogResult.Cancel) {
			path=df.DirectoryPath;
		}
		df.Dispose();
		//the returned paths lack a trailing backslash
		if (path!=null) {
			path+="\\";
		}
		return path;
	}

	/// <summary>
	/// Uses an exact, case-sensitive comparison, so "Music" and "music" count as different names.
	/// </summary>
	private bool sharenameTaken(String name) {
		IEnumerator itemEnumerator=lvwSharedFolders.Items.GetEnumerator();
		while(itemEnumerator.MoveNext()) {
			if (((FolderItem)itemEnumerator.Current).Text.Equals(name)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Appends a counter starting at 0 until the name is free. If "Music" is taken it tries
	/// "Music0", then "Music1". When TagValue finds no folder name, "Shared Files" is used instead.
	/// </summary>
	private String sharenameForFolder(String path) {
		int i=0;
		string curName=null;
		string thisName=utility.TagValue(path, "\\", "\\");
		if (thisName==null) {
			thisName="Shared Files";
		}
		curName=thisName;
		while(sharenameTaken(curName)) {
			curName=thisName+i++;
		}
		return curName;
	}

	/// <summary>
	/// Replaces each of ~, `, |, $ and tab with '_'. For example, "a|b$c" becomes "a_b_c".
	/// </summary>
	private string strip(string input) {
		string kill="~`|$\t";
		for(int i=0; i<kill.Length; i++) {
			input=input.Replace(kill[i], '_');
		}
		return input;
	}

	/// <summary>
	/// Removes the selection with csb, then recomputes the total and marks the shares as changed.
	/// </summary>
	private void removeSelectedShares() {
		lvwSharedFolders.csb();
		calculateShareSize();
		sharesChanged=true;
	}

	private void cmdRemove_Click(object sender, System.EventArgs e) {
		removeSelectedShares();
	}

	/// <summary>
	/// The form stays open when validation fails, leaving the warning shown. On success the new
	/// settings are applied and the form closes.
	/// </summary>
	private void cmdOk_Click(object sender, System.EventArgs e) {
		
		Hashtable sharedDirs=SavePreferences(jk.AppSettings.GetPreferences());
		if (sharedDirs!=null) {	  //^everything is ok:
			if (!sharesChanged) {
				sharedDirs=null;
			}
			App.Hubs.DirectConnectApp.Shared.ApplySettings(sharedDirs);
			this.Close();
		}
	}

	private void UploadLimit_Changed(object sender, System.EventArgs e) {
		UpdateUploadLimit();
	}

	/// <summary>
	/// Enables the spinner only while its checkbox is checked. The label then shows the spinner's
	/// value or "no maximum".
	/// </summary>
	private void UpdateUploadLimit() {
		this.sldrMaxUploads.Enabled=this.chkMaxUploads.Checked;
		this.lblMaxHubs.Text="Maximum hub connections: ";
		if (sldrMaxUploads.Enabled) {
			this.lblMaxHubs.Text += sldrMaxUploads.Value;
		} else {
			this.lblMaxHubs.Text += "no maximum";
		}
	}

	private void cmdCancel_Click(object sender, System.EventArgs e) {
		this.Close();
	}

	private void PreferencesForm_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent) {
		AppContext.Shared.MainForm.showHelp();
	}

	/// <summary>
	/// The style preview changes only when the dialog returns OK.
	/// </summary>
	private void cmdForeColor_Click(object sender, System.EventArgs e) {//set Style text color
		ColorDialog cd=new ColorDialog();
		if (cd.ShowDialog(this)==DialogResult.OK) {
			this.txtStyle.ForeColor=cd.Color;
		}
	}

	private void cmdBackColor_Click(object sender, System.EventArgs e) {//set Style back color
		ColorDialog cd=new ColorDialog();
		if (cd.ShowDialog(this)==DialogResult.OK) {
			this.txtStyle.BackColor=cd.Color;
		}
	}

	/// <summary>
	/// Compared with a true local, so this just passes the checkbox state to EnableStyleControls.
	/// </summary>
	private void chkStyles_CheckedChanged(object sender, System.EventArgs e) {
		bool pops=true;
		EnableStyleControls(this.chkStyles.Checked==pops);
	}	
	
	private void EnableStyleControls(bool to) {
		this.txtStyle.Enabled=this.cmdFont.Enabled=this.cmdForeColor.Enabled=this.cmdBackColor.Enabled=to;
	}

	/// <summary>
	/// Auto-connect is available only while restoring connections is off, and its text box only
	/// while auto-connect is both checked and enabled. The Advanced button follows active mode, and
	/// the resume-match combo follows auto-resume.
	/// </summary>
	private void UpdateEnabledStates(object sender, System.EventArgs e) {
		this.chkAutoConnect.Enabled=!chkRestoreConnections.Checked;
		this.txtAutoConnect.Enabled=this.chkAutoConnect.Checked&&this.chkAutoConnect.Enabled;
		this.cmdAdvanced.Enabled=this.rdActive.Checked;
		this.cboResumeMatch.Enabled=this.chkAutoResume.Checked;
	}

	/// <summary>
	/// Edits the first selected row in place.
	/// </summary>
	private void cmdEditPersonality_Click(object sender, System.EventArgs e) {//edit personality
		if (this.lvwPasswords.SelectedIndices.Count>0) {
			HubPasswordItem selected=(HubPasswordItem)this.lvwPasswords.SelectedItems[0];
			EditPassword(selected);
		}
	}

	private void cmdRemovePersonality_Click(object sender, System.EventArgs e) {//remove personality
		this.lvwPasswords.csb();
	}

	/// <summary>
	/// The new row is added to the list only if all three prompts in EditPassword are accepted.
	/// </summary>
	private void cmdAddPersonality_Click(object sender, System.EventArgs e) {//add personality
	  PreferencesForm.HubPasswordItem password=new PreferencesForm.HubPasswordItem("", null, null, false);
		if (EditPassword(password)) {
			this.lvwPasswords.Items.Add(password);
		}
	}

	/// <summary>
	/// Asks for the address, then the user name, then the password. A null from any prompt stops
	/// and returns false with the item unchanged. Empty user name or password become null, which
	/// Serialize writes back as empty fields.
	/// </summary>
	private bool EditPassword(HubPasswordItem item) {
		bool passed=false;
		string enteredHub=PasswordDialog.Show("Hub Address", "Please enter an address for this hub.", item.HubAddress==null?"":item.HubAddress, false, false);
		if (enteredHub!=null) {
			string username=PasswordDialog.Show("User Name", "Please enter a user name to always use with this hub. If you do not enter anything, your current name will always be used.", item.UserName==null?"":item.UserName, false, false);
			if (username!=null) {
				if (username.Equals("")) {
					username=null;
				}
				string password=PasswordDialog.Show("Password", "Please a password for this hub, if you don't enter anything, you'll  be asked each time you log in.", item.Password==null?"":item.Password, true, false);
				if (password!=null) {
					if (password.Equals("")) {
						password=null;
					}
					item.HubAddress=enteredHub;
					item.UserName=username;
					item.Password=password;
					passed=true;
				}
			}
		}
		return passed;
	}

	/// <summary>
	/// Added to the list only if both prompts are accepted.
	/// </summary>
	private void cmdAddList_Click(object sender, System.EventArgs e) {
		HubListSourceItem hubList=new HubListSourceItem(false, "", "");
		if (EditHubListSource(hubList)) {
			this.lvwHubListSources.Items.Add(hubList);
		}
	}

	private void cmdDelList_Click(object sender, System.EventArgs e) {
		this.lvwHubListSources.csb();
	}

	private void cmdEditList_Click(object sender, System.EventArgs e) {
		if (this.lvwHubListSources.SelectedIndices.Count>0) {
			EditHubListSource((HubListSourceItem)this.lvwHubListSources.SelectedItems[0]);
		}
	}

	/// <summary>
	/// Asks for a name and a URL and then a Yes/No question for the XML flag, which defaults to No.
	/// Cancelling either text prompt leaves the item unchanged and returns false.
	/// </summary>
	private bool EditHubListSource(HubListSourceItem hubList) {
		bool passed=false;
		string enteredList=PasswordDialog.Show("List Name", "Please enter a name for this list source.", hubList.Name, false, false);
		if (enteredList!=null) {
			string enteredURL=PasswordDialog.Show("List URL", "Please enter a URL for this hub list.", hubList.URL, false, false);
			if (enteredURL!=null) {
				bool xml=MessageBox.Show("Is this an XML hub list?", "XML?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)==DialogResult.Yes;
				hubList.Name=enteredList;
				hubList.URL=enteredURL;
				hubList.XML=xml;
				passed=true;
			}
		}
		return passed;
	}

	/// <summary>
	/// A null from the prompt keeps the current format.
	/// </summary>
	private void cmdCustomizeProgress_Click(object sender, System.EventArgs e) {
		string explanation="The text you enter here will be used to customize the progress message in the transfer views. Enter text as you would like it to appear in that column, where"+"\r\n"+"\r\n"+"       %R will be replaced with the size remaining,"+"\r\n"+"       %H will be replaced with the size on disk,"+"\r\n"+"       %S will be replaced with the complete file size,"+"\r\n"+"       %T will be replaced with the time remaining,"+"\r\n"+"       %P will be replaced with the percent complete, and"+"\r\n"+"       %% will be replaced with the percent sign"+"\r\n"+"\r\n"+"For example: \"%R of %S left (%T - %P)\"";
		string newFormat=PasswordDialog.Show("Customize File Transfer Progress Display", explanation, progressFormat, false, false);
		if (newFormat != null) {
			progressFormat=newFormat;
		}
	}

	private void chkCustomProgress_CheckedChanged(object sender, System.EventArgs e) {
		this.cmdCustomizeProgress.Enabled=this.chkCustomProgress.Checked;
		
	}

	private void cmdFont_Click(object sender, System.EventArgs e) {
		FontDialog fd=new FontDialog();
		fd.Font=this.txtStyle.Font;
		fd.ShowDialog();
		if (fd.Font!=null) {
			this.txtStyle.Font=fd.Font;
		}
	}

	/// <summary>
	/// Opens the editor without a modal loop. NewLeaf_Ok appends the resulting command only when
	/// the editor raises Ok.
	/// </summary>
	private void cmdOpMenuNewLeaf_Click(object sender, System.EventArgs e) {
		NewLeafForm add=new NewLeafForm();
		add.Show();
		add.Ok+=new System.EventHandler(NewLeaf_Ok);
	}

	private void cmdOpMenuRemove_Click(object sender, System.EventArgs e) {
		RemoveSelectedOpMenus();
	}
	/// <summary>
	/// The refresh re-clamps the depths of the rows that followed the removed items.
	/// </summary>
	private void RemoveSelectedOpMenus() {
		this.lvwOpMenus.csb();
		RefreshOpMenus();
	}
	private void lvwOpMenus_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e) {
		if (e.KeyCode==Keys.Delete) {
			RemoveSelectedOpMenus();
		}
	}

	/// <summary>
	/// Rows with no Children are edited in a NewLeafForm. Group rows are only renamed, and the name
	/// "-" is refused.
	/// </summary>
	private void cmdOpMenuEdit_Click(object sender, System.EventArgs e) {
		foreach(App.Hubs.OpMenuItem menus in this.lvwOpMenus.SelectedItems) {
			if (menus.Children==null) {
				NewLeafForm edit=new NewLeafForm(menus);
				edit.Show();
			} else {//easy rename	
			   string temp=PasswordDialog.Show("Menu Name", "Please enter a name for this menu", menus.Name, false, false);
				if (temp!=null) {
			  if (temp.Equals("-")) {
						System.Windows.Forms.MessageBox.Show("'-' May not be used as a name of a menu.", "Invalid Menu Name");
					} else {
						menus.Name=temp;
					}
				}
			}
		}
	}
	private void NewLeaf_Ok(object sender, System.EventArgs e) {
		this.lvwOpMenus.Items.Add(((NewLeafForm)sender).Command);
		RefreshOpMenus();
	}

	/// <summary>
	/// An empty or cancelled name adds nothing, and "-" is refused. The new group is appended at
	/// the end of the list.
	/// </summary>
	private void cmdOpMenuGroup_Click(object sender, System.EventArgs e) {
		string name=PasswordDialog.Show("Menu Name", "Please enter a name for this menu", "Custom Commands", false, false);
		if (name != null && name.Length>0) {
			if (name.Equals("-")) {
				System.Windows.Forms.MessageBox.Show("'-' May not be used as a name of a menu.", "Invalid Menu Name");
			} else {
				this.lvwOpMenus.Items.Add(new App.Hubs.OpMenuItem(name));
			}
		}
		RefreshOpMenus();
	}

	/// <summary>
	/// Returns the first selected row, or null when nothing is selected.
	/// </summary>
	private App.Hubs.OpMenuItem SelectedOpMenu {
		get {
			App.Hubs.OpMenuItem selected=null;
			IEnumerator sel=lvwOpMenus.SelectedItems.GetEnumerator();
			if(sel.MoveNext()) {
				selected=(App.Hubs.OpMenuItem)sel.Current;
			}
			return selected;
		}
	}
	/// <summary>
	/// Swaps the row with the one above it by removing and reinserting it. The refresh then clamps
	/// depths against the row's new predecessor.
	/// </summary>
	private void cmdOpMenuMoveUp_Click(object sender, System.EventArgs e) {
		App.Hubs.OpMenuItem selected=SelectedOpMenu;
		int index=selected.Index;
		if (selected!=null && index>0) {
			this.lvwOpMenus.Items.RemoveAt(index);
			this.lvwOpMenus.Items.Insert(index-1, selected);
		}
		RefreshOpMenus();
	}

	private void cmdOpMenuMoveDown_Click(object sender, System.EventArgs e) {
		App.Hubs.OpMenuItem selected=SelectedOpMenu;
		int index=selected.Index;
		if (selected!=null && index<this.lvwOpMenus.Items.Count-1) {
			this.lvwOpMenus.Items.RemoveAt(index);
			this.lvwOpMenus.Items.Insert(index+1, selected);
		}
		RefreshOpMenus();
	}

	/// <summary>
	/// Goes from top to bottom, so each clamp compares against a predecessor that has already been
	/// clamped. The buttons are updated at the end.
	/// </summary>
	private void RefreshOpMenus() {
		for(int i=0; i<this.lvwOpMenus.Items.Count; i++) {
			ClampDepth((App.Hubs.OpMenuItem)this.lvwOpMenus.Items[i]);
			((App.Hubs.OpMenuItem)this.lvwOpMenus.Items[i]).updateName();
		}
		UpdateOpMenuButtons();
	}

	/// <summary>
	/// Right is enabled only while the row is below MaxDepth, and Edit is disabled for separators.
	/// </summary>
	private void UpdateOpMenuButtons() {//enable relevant buttons
		App.Hubs.OpMenuItem selected=SelectedOpMenu;
		this.cmdOpMenuMoveUp.Enabled=(selected!=null && selected.Index!=0);
		this.cmdOpMenuMoveDown.Enabled=(selected!=null && selected.Index!=this.lvwOpMenus.Items.Count-1);
		this.cmdOpMenuMoveLeft.Enabled=(selected!=null && selected.Depth!=0);
		this.cmdOpMenuMoveRight.Enabled=(selected!=null && selected.Depth<MaxDepth(selected));
		this.cmdOpMenuRemove.Enabled=(selected!=null);
		this.cmdOpMenuEdit.Enabled=(selected!=null && !selected.Separator);
	}

	private void ClampDepth(App.Hubs.OpMenuItem selected) {
		selected.Depth=System.Math.Min(selected.Depth, MaxDepth(selected));
	}

	/// <summary>
	/// The first row can only be at depth 0. After a group at depth d the limit is d+1, and after a
	/// leaf at depth d it is d. For example, below a group at depth 1 a row may go to depth 2.
	/// </summary>
	private int MaxDepth(App.Hubs.OpMenuItem selected) {
		int index=selected.Index-1;
		int ans=0;
		if (index>=0) {
			App.Hubs.OpMenuItem lastItem=(App.Hubs.OpMenuItem)this.lvwOpMenus.Items[index];
			if (lastItem.Children!=null) {//parent
				ans=lastItem.Depth+1;
			} else {
				ans=lastItem.Depth;
			}
		}
		return ans;
	}

	/// <summary>
	/// Increases depth by one, up to what the row above allows.
	/// </summary>
	private void cmdOpMenuMoveRight_Click(object sender, System.EventArgs e) {
		App.Hubs.OpMenuItem selected=SelectedOpMenu;
		if (selected!=null && MaxDepth(selected)>selected.Depth) {
			selected.Depth+=1;
		}
		RefreshOpMenus();
	}

	private void cmdOpMenuMoveLeft_Click(object sender, System.EventArgs e) {
		App.Hubs.OpMenuItem selected=SelectedOpMenu;
		if (selected!=null && selected.Depth>0) {
			selected.Depth-=1;
		}
		RefreshOpMenus();
	}

	/// <summary>
	/// Refreshes the depths first, then rebuilds the tree with a stack of parents under a root at
	/// depth -1. For example, rows A(group, 0), B(leaf, 1), C(leaf, 0) produce root→A→B and root→C.
	/// </summary>
	private void SaveOpMenus(string path) {
		RefreshOpMenus();
		//build array structure first
		App.Hubs.OpMenuItem root=new App.Hubs.OpMenuItem("ROOT");
		App.Hubs.OpMenuItem currentParent=root;
		Stack parents=new Stack();
		root.Depth=-1;
		for(int i=0; i<this.lvwOpMenus.Items.Count; i++) {
			App.Hubs.OpMenuItem add=(App.Hubs.OpMenuItem)this.lvwOpMenus.Items[i];
			if (add.Depth<=currentParent.Depth) {//pop off "children" until I'm their parent
				// Its condition rereads currentParent.Depth after each pop. In the example, C at
				// depth 0 under A at depth 0 pops once, back to the root.
				for(int pop=add.Depth; pop<=currentParent.Depth; pop++) {
					currentParent=(App.Hubs.OpMenuItem)parents.Pop();
				}
			}
			currentParent.Children.Add(add);
			if (add.Children!=null) {
				parents.Push(currentParent);
				currentParent=add;
			}
		}
		writeToFile(root, path);
	}

	/// <summary>
	/// Overwrites the file with a tab-indented OperatorCommands element holding each top-level
	/// item. Any exception is shown in a message box, and both writers are closed in finally.
	/// </summary>
	private void writeToFile(App.Hubs.OpMenuItem root, string path) {
		System.IO.StreamWriter sw=null;
		System.Xml.XmlTextWriter xw=null;
		try {
			sw=new System.IO.StreamWriter(path, false);
			xw=new System.Xml.XmlTextWriter(sw);
			xw.Formatting=System.Xml.Formatting.Indented;
			xw.IndentChar='\t';
			xw.WriteStartElement("OperatorCommands");
			foreach(App.Hubs.OpMenuItem add in root.Children) {
				add.write(xw);
			}
			xw.WriteEndElement();
		} catch (Exception e) {
			MessageBox.Show(e.Message);
		} finally {
			if (xw!=null) {
				xw.Close();
			}
			if (sw!=null) {
				sw.Close();
			}
		}
	}

	/// <summary>
	/// Returns an empty list when the file is missing. Null results from ReadTree are skipped. On a
	/// read or parse error a message is shown and the items read so far are returned.
	/// </summary>
	public static ArrayList ReadOpMenusXml(string path) {
		System.Xml.XmlDocument xmlDoc=null;
		ArrayList ans=new ArrayList(10);
		if (jk.CoreHelpers.FileSizeHelper.fileExists(path)) {
			try {
				xmlDoc=new System.Xml.XmlDocument();
				// With no resolver, loading the XML does not fetch external DTDs or entities.
				xmlDoc.XmlResolver=null;
				xmlDoc.Load(path);
				
				System.Xml.XmlNode opCommands=xmlDoc.DocumentElement;
				foreach (System.Xml.XmlNode curNode in opCommands.ChildNodes) {
					App.Hubs.OpMenuItem read=App.Hubs.OpMenuItem.ReadTree(curNode);
					if (read!=null) {
						ans.Add(read);
					}
				}
			} catch (Exception e) {
				MessageBox.Show(e.Message);
			}
		}
		return ans;
	}

	/// <summary>
	/// Clears the list first, so calling it again replaces the rows instead of adding to them.
	/// </summary>
	private void LoadOpMenus(string path) {
		this.lvwOpMenus.Items.Clear();
		ArrayList containers=ReadOpMenusXml(path);
		foreach(App.Hubs.OpMenuItem container in containers) {
			container.AddTo(lvwOpMenus);
		}
		RefreshOpMenus();
	}

	private void lvwOpMenus_SelectedIndexChanged(object sender, System.EventArgs e) {
		UpdateOpMenuButtons();
	}

	private void cmdOpMenuAddSeparator_Click(object sender, System.EventArgs e) {
		this.lvwOpMenus.Items.Add(new App.Hubs.OpMenuItem());
		RefreshOpMenus();
	}

	/// <summary>
	/// A password row: column 0 shows the hub address, column 1 the user name, and column 2 a
	/// masked password. Its image depends on whether the login succeeded.
	/// </summary>
	public class HubPasswordItem : System.Windows.Forms.ListViewItem {
		private string hubAddress;
		private string _name;
		private string password;
		private bool successful;
		public HubPasswordItem(string address, string user, string pass, bool succeeded) {
			// Both sub-items have to exist before the setters below write to SubItems[1] and
			// SubItems[2].
			SubItems.Add("");
			SubItems.Add("");
			HubAddress=address;
			Password=pass;
			UserName=user;
			successful=succeeded;
			ImageIndex=successful?64:39;
		}
		public static PreferencesForm.HubPasswordItem Parse(string address, string rest) {
			char[] delims={'|'};
			string[] parts=rest.Split(delims, 3);
			PreferencesForm.HubPasswordItem ans=null;
			// The stored value must be "succeeded|user|password"; the password, last, may hold the
			// separator. An empty field becomes null, and fewer fields drop the entry. The hub
			// address is the key it is stored under.
			if(parts.Length==3) {
				ans=new PreferencesForm.HubPasswordItem(address, parts[1].Equals("")?null:parts[1], parts[2].Equals("")?null:parts[2], parts[0].Equals("true"));
			}
			return ans;
		}
		/// <summary>
		/// Builds the value that Parse reads back. For example, a successful entry with no name and
		/// password "x" becomes "true||x".
		/// </summary>
		public string Serialize() {
			return (successful?"true":"false")+"|"+(_name==null?"":_name)+"|"+(password==null?"":password);
  }
		public string HubAddress {
			get {
				return hubAddress;
			}
			set {
				hubAddress=value;
				Text=hubAddress;
			}
		}
		public string Password {
			get {
				return password;
			}
			set {
				password=value;
				SubItems[2].Text=password==null?"<none>":"********";
			}
		}

		public string UserName {
			get {
				return _name;
			}
			set {
				_name=value;
				SubItems[1].Text=_name==null?"<none>":_name;
			}
		}
	}
	/// <summary>
	/// A row for an extra hub list source, holding a name, a URL and an XML flag. Serialize and
	/// Parse convert it to and from one "xml|name|url" line.
	/// </summary>
	public class HubListSourceItem : System.Windows.Forms.ListViewItem {
		private string sourceUrl;
		private string _name;
		private bool isXml;
		public HubListSourceItem(bool xml, string name, string url) {
			SubItems.Add("");
			SubItems.Add("");
			Name=name;
			URL=url;
			XML=xml;
		}
		public static PreferencesForm.HubListSourceItem Parse(string from) {
			char[] del={'|'};
			// The split has no limit, so a line needs exactly three fields. A name or URL that
			// contains '|' makes the line be dropped.
			string[] parts=from.Split(del);
			PreferencesForm.HubListSourceItem ans=null;
			if(parts.Length==3) {
				ans=new PreferencesForm.HubListSourceItem(parts[0].Equals("true"), parts[1], parts[2]);
			}
			return ans;
		}
		public string Serialize() {
			return (XML?"true":"false")+"|"+Name+"|"+URL;
		}

		public string Name {
			get {
				return _name;
			}
			set {
				_name=value;
				Text=_name;
			}
		}
		public string URL {
			get {
				return sourceUrl;
			}
			set {
				sourceUrl=value;
				SubItems[1].Text=sourceUrl;
				ImageIndex=GetImageIndex();
			}
		}

		public bool XML {
			get {
				return isXml;
			}
			set {
				isXml=value;
				ImageIndex=GetImageIndex();
			}
		}
		/// <summary>
		/// The XML flag takes precedence over a URL ending in "bzip2" or "bz2". Other URLs get the
		/// default index.
		/// </summary>
		private int GetImageIndex() {
			int ans=43;
			
			bool c= sourceUrl!=null && (sourceUrl.EndsWith("bzip2") || sourceUrl.EndsWith("bz2"));
			if (c) {
				ans=45;
			}
			
			if (XML) {
				ans=75;
			}
			return ans;
		}
	}
	/// <summary>
	/// A shared-folder row: column 0 is the share name, column 1 the path, and column 2 the
	/// formatted size. It also keeps the byte count and the message key WndProc matches.
	/// </summary>
	private class FolderItem : ListViewItem {
		private long bytes;
		public class FolderItemComparer : eb.IColumnLayout.ListItemComparer {
			public FolderItemComparer(eb.IColumnLayout list) : base(list) {
			}
			/// <summary>
			/// Column 2 is compared by byte count, so 2 GB sorts above 900 MB. All other columns
			/// are compared as text.
			/// </summary>
			protected override int CompareItems(object a, object b) {
				int ans;
				if (SortColumn==2) {
					ans=base.CompareNumbers(((FolderItem)a).bytes, ((FolderItem)b).bytes);
				} else {
					ans=base.CompareText(a, b);
				}
				return ans;
			}
		}

		private int key;

		/// <summary>
		/// The size shows as 0 bytes until the Bytes setter is called from WndProc.
		/// </summary>
		public FolderItem(string name, string path, int key) {
			this.bytes=0;
			this.key=key;
			Text=name;
			SubItems.Add(path);
			SubItems.Add(utility.FormatSize(this.bytes));
		}

		public long TotalSize() {
			return bytes;
		}

		public string FolderPath() {
			return SubItems[1].Text;
		}

		public long Bytes {
			get {
				return this.bytes;
			}
			set {
				this.bytes=value;
				SubItems[2].Text=utility.FormatSize(this.bytes);
			}
		}

		/// <summary>
		/// Compared with the message number in WndProc to find the row a size message belongs to.
		/// </summary>
		public int Key {
			get {
				return this.key;
			}
			set {
				this.key=value;
			}
		}
	}

 }
}
