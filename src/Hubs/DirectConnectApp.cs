/*
 * Runs the client's startup, crash reporting, settings application and periodic background work.
 * Main installs a UI-thread exception handler and calls Start, which uses SingleInstance to decide
 * whether this process runs the UI or only forwards a focus request and its command-line URL to
 * the running instance over loopback UDP. The constructor creates the shared singletons and ends
 * in ApplySettings, which pushes the user's identity and directories into the connection options
 * and refreshes the UI. InitTimers then starts three WinForms timers for idle detection and share
 * refreshes, transfer queue ticks, and session ticks with the one-time startup connection. Crashes
 * and assertion failures are written to a report file and handed to an external reporter
 * executable.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Xml;

using jk;
using eb;
using App.HubConnect;
using AppContext = App.HubConnect.AppContext;

namespace App.Hubs {

public class DirectConnectApp : AppSettings.ClientBase {
    public const int IdleLimit = 30;

    [STAThread]
    public static int Main( string[] Args ) {
	// Switches the thread to a single-threaded apartment when it is not already in one.
	if ( Thread.CurrentThread.GetApartmentState() != ApartmentState.STA )
		Thread.CurrentThread.ApartmentState = ApartmentState.STA;
	CoreHelpers.init();
	int result = -1;
	
	try {
	    // Unhandled UI-thread exceptions go to OnThreadException; an exception escaping Start is
	    // reported here instead and leaves the result at -1.
	    Application.ThreadException += new ThreadExceptionEventHandler(OnThreadException);
	    result = Start( Args );
	} catch (Exception error) {
	    ReportException( error );
	}

	return result;
    }

    /// <summary>
    /// Exceptions whose stack trace begins with the ContextMenu.Show frame are ignored, and every
    /// other one is reported, which also exits the application. A failure while reading the trace
    /// leaves the flag false, so that exception is reported.
    /// </summary>
    private static void OnThreadException(Object sender, ThreadExceptionEventArgs args) {
	bool context_menu_exception = false;
	
	try {
	    string stack_trace = args.Exception.StackTrace.ToString();
	    string magicstring = "   at System." + "Windows.Forms.ContextMenu.Show(Control control,"
		+ " Point pos)";
	    
	    if ( stack_trace.StartsWith( magicstring ) )
	    {
		context_menu_exception = true;
	    }
	}
	catch ( Exception )
	{
	}

	if ( !context_menu_exception )
	{
	    ReportException( args.Exception );
	}
    }

    public static void ReportCrash
    ( string type, string version, string message, string led )
    {
	// The report is a fixed text block with version, message, type and stack trace sections
	// separated by CRLF. It overwrites any earlier report before the reporter is launched with
	// AutoReport true, so no prompt is shown.
	string report = "=Begin=======================================\r\n"
	          + "-DCLib Version-------------------------------\r\n"
	          + version
	          + "\r\n-Exception Message---------------------------\r\n"
	          + message
	          + "\r\n-Exception Type------------------------------\r\n"
	          + type
	          + "\r\n-Stack Trace---------------------------------\r\n"
	          + led
	          + "\r\n=End=========================================\r\n";

	string path = CrashReportPath;
	
	CoreHelpers.FileSizeHelper.WriteFile( path, report );

	LaunchReporter( true );

	System.Windows.Forms.MessageBox.Show( message + "-\n\n"
		+ " The application will be shut down.",
		"Direct Connect Has Encountered An Error" );
    }

    public static string CrashReportPath
	{ get { return AssertHelper.ConfigDirectory + "CrashReport.txt"; } }
    
    /// <summary>
    /// Does nothing unless a crash report file exists. With AutoReport false the user is asked
    /// first; with true the reporter starts directly. The reporter receives the version and the
    /// report path as two quoted arguments. Any failure, such as Process.Start not finding the
    /// executable, is swallowed.
    /// </summary>
    public static void LaunchReporter (bool AutoReport) {
	bool Report = AutoReport;

	try {
	    if ( CoreHelpers.FileSizeHelper.fileExists( CrashReportPath ) ) {
		if ( !AutoReport ) {
		    Report = ( MessageBox.Show
			      ( "Direct Connect appears" +
				" to have crashed during its" +
				" previous session. Would you" +
				" like to report this error to" +
				" melvara.com?",
				"Report Previous Error?",
				MessageBoxButtons.YesNo ) ==
			      DialogResult.Yes );
		}

		if ( Report ) {
		    string reporter = Application.StartupPath + @"\DCReporter.exe";
		    
		    Console.Error.Flush();
		    Process.Start( reporter, "\"" + AppInfo.Version() +
				  "\" \"" + CrashReportPath + "\"" );
		}
	    }
	} catch ( Exception ) {
	}
    }

    public override void ReportAssertion (string message) {
	// The trace is captured here, so it shows the call path of the assertion rather than that of
	// an exception.
	System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace();
	
	ReportCrash( "Assertion Error", AppInfo.Version(), message, trace.ToString() );
    }

    public static void ReportException (Exception e) {
	// An exception that was never thrown has a null StackTrace, which becomes an empty section;
	// Application.Exit follows every report.
	ReportCrash( e.GetType().ToString(),
		     AppInfo.Version(), e.Message,
		     e.StackTrace == null ? "" : e.StackTrace );
	Application.Exit();
    }
    
    public static int Start( string[] Args ) {
	s_socket = SingleInstance.Create();

	string url = null;
	
	if ( Args.Length > 0 ) {
	    url = Args[0];

	    for ( int i = 1; i < Args.Length; i++ )
	    {
		url += " " + Args[i];
	    }
	}
	
	// Only the first instance initialises settings, registers the dchub protocol, offers to send a
	// leftover crash report and runs the message loop. pendingUrl is opened later by OtherHandler
	// once the timers run.
	if ( s_socket.IsFirstInstance() ) {
	    AppSettings.Initialize( AssertHelper.ConfigDirectory,
				Environment.GetFolderPath
				 ( Environment.SpecialFolder.MyDocuments ) +
				 @"\Direct Connect Downloads\" );

	    AssertHelper.RegisterProtocol( "dchub", "Direct Connect Protocol" );
	    LaunchReporter( false );
	    
	    new DirectConnectApp();
	    	    
	    pendingUrl = url;
	    
	    Application.Run( (Form) AppContext.Shared.MainForm );
	} else {
	    // A secondary instance sends a focus request and then the URL, pumping 1000 DoEvents
	    // passes after each send before the socket is disposed.
	    s_socket.SendFocusRequest();
	    
	    for ( int i = 0; i < 1000; i++ )
	    {
		Application.DoEvents();
	    }
	    
	    if ( url != null ) {
		s_socket.SendUrl( url );

		for ( int i = 0; i < 1000; i++ )
		    {
			Application.DoEvents();
		    }
	    }
	}
	
	// Disposing closes the mutex and stops the TCP lock listener, so the single-instance claim is
	// released only after the message loop has ended.
	s_socket.Dispose();

	return 0;
    }
    
    public void LoadEmoticons() {
	// The assertion rejects a second load. Each config entry maps an emoticon key to a file name
	// under Emoticons; an entry whose image fails to open, or whose key is already present, is
	// skipped by the empty catch.
	AssertHelper.Assert( m_emoticons == null );
	
	string dir = Application.StartupPath + @"\";
	Hashtable config = CoreHelpers.ReadConfig( dir + @"Emoticons\Emoticons.config" );
	IEnumerator iter = config.GetEnumerator();
		
	m_emoticons = new Hashtable();
		
	while ( iter.MoveNext() ) {
	    try {
		string key = (string) ((DictionaryEntry) iter.Current).Key;
		string file = (string) ((DictionaryEntry) iter.Current).Value;
		Image image = Image.FromStream( File.OpenRead( dir + @"Emoticons\" + file ) );
		
		m_emoticons.Add( key, image );
	    } catch {}
	}
    }

    private PreferenceStore m_prefs;
    private UserInfo m_server;
    private ConnectionOptions m_internode_server;
    private SocketManager m_network;
    private Hashtable m_downloads_server;
    private Point m_last_mouse;
    private bool m_op_commands_enabled;

    /// <summary>
    /// Loaded lazily by the Emoticons getter.
    /// </summary>
    private Hashtable m_emoticons = null;
    /// <summary>
    /// InitTimers wires m_socket to OtherHandler every 150 ms, m_some_timer to GuiTimerHandler2
    /// every 100 ms, and m_javascript_timer to GuiTimerHandler every 3000 ms.
    /// </summary>
    private System.Windows.Forms.Timer m_socket = null;
    private System.Windows.Forms.Timer m_some_timer = null;
    private System.Windows.Forms.Timer m_javascript_timer = null;
    private string m_status_text = null;
    private IpcWindow m_ipc_window = null;
    /// <summary>
    /// m_poll_counter counts OtherHandler ticks, chilling_out_counter counts consecutive
    /// still-mouse ticks, m_idle_counter counts idle ticks, and refresh_counter counts keep_online
    /// calls.
    /// </summary>
    private int m_poll_counter = 0;
    private int chilling_out_counter = 0;
    private int m_idle_counter = 0;
    private int refresh_counter = 0;
    /// <summary>
    /// Ensures the startup connection step in OtherHandler runs at most once.
    /// </summary>
    private bool m_already_auto_connected = false;
    private bool m_mouse_is_still = false;
    /// <summary>
    /// Backing field of ManualAway.
    /// </summary>
    private bool m_hide_users = false;
    private int m_idle_refreshes = 0;
    private int m_ticks = 0;
    
    public DirectConnectApp() {
		string default_prefs = Application.StartupPath + @"\DefaultPrefs.config";
		string localizations = Application.StartupPath + @"\Localizations\";

		// SetClient and the preference store come before ConnectionOptions is built.
		// ChatViewManager, TransferPanel and AppContext are created before ApplySettings, which
		// reads AppContext.Shared and HubListController.Shared.
		AppSettings.SetClient( this );
		m_server = new UserInfo( "" );
		m_downloads_server = AppSettings.LoadTransferDirs(
				    AppSettings.TransfersFile() );
		m_prefs = new PreferenceStore( AppSettings.PreferencesDirectory(), default_prefs, false );

		AssertHelper.ReadConfigHandler = new ReadConfigDelegate( CoreHelpers.ReadConfig );
		AssertHelper.WriteConfigHandler = new WriteConfigDelegate( CoreHelpers.WriteConfig );
		Localizer.Initialize( typeof( UiStrings ), localizations,
			Application.CurrentCulture.ThreeLetterISOLanguageName
		);
		MainLayout layout = new MainLayout();

		// On a first launch with no saved transfer directories, a "Complete" entry is seeded from
		// dcCompletedTransfersDir; clearing GUIFirstLaunch keeps it from being seeded again.
		if ( m_downloads_server.Count == 0 &&
			m_prefs.GetBool( "GUIFirstLaunch", true ) ) {
			m_prefs.SetBool( "GUIFirstLaunch", false );
			m_downloads_server.Add(
					"Complete",
					m_prefs.GetString( "dcCompletedTransfersDir",
														AppSettings.DefaultCompletedDir() ) );
		}

		AppSettings.SetPreferences( m_prefs );
		m_internode_server = new ConnectionOptions(
															m_downloads_server,
															AppSettings.ShareDatabase(),
															m_server
		);
		
		s_ah = this;
		
		SoundPlayer.Init();
		HubListController hub_lists = HubListController.Shared;
		new ChatViewManager();
		new TransferPanel(
				    layout.queueUsersList,
				    layout.uploadsList,
				    layout.downloadsList,
				    layout.historyList,
				    layout.queueList
		);
		new AppContext( layout, layout.viewsTabs );
		
		TransferPanel.LoadIcons();
		
		m_network = new SocketManager( new SearchPanel() );
		
		ApplySettings( m_downloads_server );
	    }

    /// <summary>
    /// Default widths keyed by column header text, used by RestoreColumns when no saved layout
    /// exists.
    /// </summary>
    private static void InitColumnWidths() {
	s_column_widths = new Hashtable();
	s_column_widths["Date Completed"] = 192;
	s_column_widths["Connection"] = 96;
	s_column_widths["Description"] = 192;
	s_column_widths["Email"] = 64;
	s_column_widths["File"] = 96;
	s_column_widths["Folder"] = 128;
	s_column_widths["Hub"] = 64;
	s_column_widths["Kind"] = 64;
	s_column_widths["Local Path"] = 192;
	s_column_widths["Minimum Share"] = 0;
	s_column_widths["Name"] = 96;
	s_column_widths["Password"] = 64;
	s_column_widths["Progress"] = 128;
	s_column_widths["Rate"] = 128;
	s_column_widths["Remote"] = 128;
	s_column_widths["Remote File"] = 192;
	s_column_widths["Remote Path"] = 192;
	s_column_widths["Shared"] = 96;
	s_column_widths["Size"] = 96;
	s_column_widths["User"] = 96;
	s_column_widths["Users"] = 96;
	s_column_widths["URL"] = 128;
    }

    public static Hashtable ColumnWidths {
	get {
	    // Built on first access and then shared by every caller.
	    if ( s_column_widths == null ) {
		InitColumnWidths();
	    }
	    return s_column_widths;
	}
    }

    public ConnectionOptions DownloadQueue { get { return m_internode_server; } }
    public SocketManager Network { get { return m_network; } }
    public PreferenceStore Preferences { get { return m_prefs; } }
    public string CompletedTransfersDir
	{ get { return AppSettings.GetPreferences().GetString
	      ( "dcCompletedTransfersDir",
	       AppSettings.DefaultCompletedDir() ); } }
    public string DownloadDirectory
	{ get { return AppSettings.GetPreferences().GetString
	      ( "dcDownloadDirectory",
	       AppSettings.DefaultDownloadDirectory() ); } }
    
    public Hashtable Emoticons
	{
	    get {
		if ( m_emoticons == null )
		{
		    LoadEmoticons();
		}
		
		return m_emoticons;
	    }
	}
    public string StatusText{ get{ return m_status_text; } set{ m_status_text = value; } }
    public bool ManualAway{ get{ return m_hide_users;} set{ m_hide_users = value; update_privacy(); } }

    private bool Idle {
			get {return m_mouse_is_still;}
			set {
				m_mouse_is_still = value;
				// The comparison uses the value before the increment, so the first 11 assignments
				// skip this. From the 12th on, the buffer size is set to 2048 when idle or 384
				// when active.
				if (m_idle_refreshes++ > 10) {
					int buffer_size = m_mouse_is_still ? 2048 : 384;
					DownloadQueue.SetBufferSize(buffer_size);
				}
				update_privacy();
			}
    }
    public static DirectConnectApp Shared { get { return s_ah; } }
    
    public Hashtable Transfers { get { return m_downloads_server; } }

    public int MaxUploads {
	get {
	    // Read with bounds 1 and 32 and a default of 4; OtherHandler also uses it to limit
	    // restored connections.
	    return m_prefs.GetInt( "dcMaxUploads", 1, 32, 4 );
	}
    }
    
    public HubSession ActiveConnection {
	get {
	   // Null when no connection view is current, in which case both properties return null.
	   ConnectionState state = AppContext.Shared.CurrentConnection;
	   HubSession client = null;
	   if (state != null)
	    client = state.Context;
	   return client;
	}
    }
    
    public string ActiveHub {
	get {
	    ConnectionState state = AppContext.Shared.CurrentConnection;
	    string hub = null;
	    if (state != null)
		hub = state.RemoteUser;
	    return hub;
	}
    }

    public int QueueDownloadList( string path ) {
	ArrayList list = null;
	int count = -1;
	
	// The parser is chosen by the end of the name, ignoring case and without a dot. The method
	// returns -1 for any other ending or when the XML parser fails; otherwise it returns the
	// number of items queued.
	if ( path.ToLower().EndsWith("config") )
	{
	    list = ParseConfigQueue( path );
	}
	else if ( path.ToLower().EndsWith("xml") )
	{
	    list = ParseXmlQueue( path );
	}

	if ( list != null ) {
	    foreach ( QueuedDownload item in list )
	    {
		DownloadQueue.QueueDownload(
						   item.RemotePath, item.RemoteUser,
						   item.Size, item.LocalPath, null,
						   null
		);
	    }
	    
	    count = list.Count;
	}
	
	return count;
    }
    
    /// <summary>
    /// A line not starting with a tab names a user by the text before its first '|'. Tab-indented
    /// lines after it are that user's files, with field 2 the size (0 if unparsable), field 3 the
    /// local path and field 4 the remote path. Tab lines before any user line are skipped.
    /// </summary>
    public ArrayList ParseConfigQueue( string path ) {
	ArrayList list = new ArrayList( 0 );
	string text = CoreHelpers.FileSizeHelper.ReadAllText( path );
	string line = null;
	string user = null;

	// A copy of the raw file is written to dc1queue.config in the preferences directory before
	// parsing.
	CoreHelpers.FileSizeHelper.WriteFile( AppSettings.PreferencesDirectory() + "dc1queue.config", text );
	while ( text != null ) {	
	    line = CoreHelpers.TextBefore( text, "\r\n" );
	    text = CoreHelpers.TextAfter( text, "\r\n" );

	    if ( line!=null ) {    
		if ( !line.StartsWith( "\t" ) ) {
		    user = CoreHelpers.TextBefore( line, "|" );
		} else if ( user != null ) {
		    string[] parts = line.Split( '\t' );
		    
		    list.Add( new QueuedDownload( user, parts[4], parts[3],
					      AssertHelper
					      .ToInt64( parts[2], 0 ) ) );
		}
	    }
	}
	
	return list;
    }

    /// <summary>
    /// Reads Download elements directly under the root that carry Target and Size, emitting one
    /// item per child Source that has Path and Nick. A download with three sources therefore queues
    /// three items to the same target. Any exception, such as malformed XML, returns null.
    /// </summary>
    public ArrayList ParseXmlQueue( string path ) {
	ArrayList list = new ArrayList( 0 );
	
	try {
	    XmlDocument doc = new XmlDocument();

	    // A null resolver stops external DTDs and entities from being fetched while loading.
	    doc.XmlResolver = null;
	    doc.Load( path );

	    foreach( XmlNode download in doc.DocumentElement.ChildNodes ) {
		if ( download.Name.Equals( "Download" ) &&
		    download.Attributes["Target"] != null &&
		    download.Attributes["Size"] != null ) {

		    string target = download.Attributes["Target"].Value;
		    string size_text = download.Attributes["Size"].Value;

		    foreach ( XmlNode source in download.ChildNodes ) {
			if ( source.Name.Equals( "Source" ) ) {
			    long size = AssertHelper.ToInt64( size_text, 0 );

			    if ( source.Attributes["Path"] != null &&
				source.Attributes["Nick"] != null ) {
				string remote_path = source.Attributes["Path"].Value;
				string nick = source.Attributes["Nick"].Value;

				list.Add( new QueuedDownload
				       ( nick, remote_path, target, size ) );
			    }
			}
		    }
		}
	    }
	} catch (Exception) {
	    list = null;
	}
	
	return list;
    }

    /// <summary>
    /// A hub address without a port is opened on port 411.
    /// </summary>
    public void OpenHub( string addr ) {
	    // The hub tab is created first so its index can be handed to the new session.
	    int tab = AppContext.Shared.AddHubTab(addr);
		new HubSession( tab, m_server, new HubAddress( addr, (ushort) 411 ),
				m_internode_server );
    }
    
    public override void HandleUserEvent( string user, string oi, string addr ) {
	HubSession.SendToUserInHubs( user, oi, addr );
    }
    
    /// <summary>
    /// Copies name, connection type, email and description from preferences into the local user. A
    /// non-null dirs replaces the transfer directory table, re-derives speed from it and saves it.
    /// A null dirs, as passed by SetPassiveMode, SetFirewallMode and update_privacy, refreshes only
    /// identity and UI.
    /// </summary>
    public void ApplySettings( Hashtable dirs ) {
	AppSettings.SaveSettings();

	m_server.SetName( m_prefs.GetString( "dcName", "" ) );
	m_server.SetConnectionType(
			  m_prefs.GetString( "dcConnectionType", "" ) );
	m_server.SetEmail(
			 m_prefs.GetString( "dcEmail", "" ) );
	m_server.SetDescription(
			m_prefs.GetString( "dcFileDescription", "" ) );

	m_internode_server.ApplySettings();
	
	if ( dirs != null ) {
	    m_downloads_server = dirs;
	    
	    m_server.SetSpeed(
			     AppSettings.InferSpeed( m_downloads_server ) );
	    m_internode_server.SetDirectories( dirs );
	}

	m_prefs.Save();
	
	if ( dirs != null ) {
	    AppSettings.SaveTransferDirs( AppSettings.TransfersFile(), dirs );
	}
	
	// The updated user is sent to every hub before the UI is refreshed; operator menu items are
	// then removed and the working set is capped.
	HubSession.UpdateUserInAll( m_server );
	AppContext.Shared.MainForm.ShowTransfers();
	AppContext.Shared.ApplyPreferences( m_prefs );
	AppContext.Shared.MainForm.RefreshConnectionState();
	HubListController.Shared.ReloadSources();
	
	OpCommandsEnabled = false;

	LimitWorkingSet();
    }
    
	/// <summary>
	/// Only a change of value acts. True reads OpCommands.xml and appends one menu item per entry;
	/// false removes every OpMenuItem.MenuItem. Setting the same value twice leaves the menu
	/// untouched, so entries are not added twice in a row.
	/// </summary>
	public bool OpCommandsEnabled {
			get {
		    return m_op_commands_enabled;
			}
			set {
				if (value != m_op_commands_enabled) {
					m_op_commands_enabled = value;
					if (m_op_commands_enabled) {
						ArrayList menu_items = PreferencesForm.ReadOpMenusXml(AssertHelper.ConfigDirectory + @"DCSettings\OpCommands.xml");
						bd.ke.ContextMenuControl op_menu = AppContext.Shared.MainForm.operatorContextMenu;
						foreach (OpMenuItem mi in menu_items)
							op_menu.MenuItems.Add(new OpMenuItem.MenuItem(mi));
					} else {
						uninstall_op_menu();
					}
				}
			}
    }
		
    public static void LimitWorkingSet()
    {
	try
	{
	    // Caps the working set at 20 MiB (1024*1024*20 bytes); if the OS refuses, the exception is
	    // only written to the console.
	    Process.GetCurrentProcess().MaxWorkingSet = (System.IntPtr) (1024L*1024L*20L);
	}
	catch ( Exception e )
	{
	    System.Console.Out.WriteLine( "Exception: "+e.Message );
	}
    }
    
    private void uninstall_op_menu()
    {
	// Matching items are collected first and removed afterwards, because removing from MenuItems
	// inside the foreach would break the enumeration.
	ArrayList op_menu_items = new ArrayList();
	bd.ke.ContextMenuControl op_menu = AppContext.Shared.MainForm.operatorContextMenu;

	foreach (bd.bg.ClickableMenuItem mi in op_menu.MenuItems)
	{
	    if (mi is OpMenuItem.MenuItem)
		op_menu_items.Add(mi);
	}
	foreach (OpMenuItem.MenuItem gmi in op_menu_items)
	    op_menu.MenuItems.Remove(gmi);
    }

    public void ReapplySettings() {
	ApplySettings( m_downloads_server );
    }
    
    public override string GetStatusText() {
	return HubSession.GetRandomHubName();
    }

    public void SetPassiveMode( bool to ) {
	// ApplySettings runs only when the mode actually changes, so repeating a call with the same
	// value costs nothing further.
	bool was_passive = m_server.IsPassive();
	m_server.SetPassive( to );
	if ( was_passive != to ) {
	    ApplySettings( null );
	}
    }

    public void SetFirewallMode( bool to ) {
	bool was_firewalled = m_server.IsFirewalled();
	m_server.SetFirewalled( to );
	if ( was_firewalled != to ) {
	    ApplySettings( null );
	}
    }

    public void OpenUrl( string href ) {
	HubUrl url = HubUrl.parseURL( href );
	
	if ( url != null ) {
	    OpenUrl( url );
	}
    }
    
    public override void ShowBrowser(AppSettings.SearchTree treeview, string href) {
		int tab = AppContext.Shared.AddBrowserTab(href);
		
		new Browser(treeview, href, tab);
    }
    
    /// <summary>
    /// Each part of the URL is handled independently, so one URL can trigger several actions. An
    /// address focuses its existing session or opens a hub; a user with a file queues a download; a
    /// user alone contacts that user; the Focus, ShowConnect, ShowPublic and Query variables drive
    /// the UI.
    /// </summary>
    public void OpenUrl( HubUrl url ) {
	if ( url.address() != null )
	{
	    HubSession session = HubSession.FindSessionByAddress( url.address() );
	    
	    if ( session == null )
	    {
		OpenHub( url.address() );
	    }
	    else
	    {
		session.focus();
	    }
	}
	
	if ( url.user() != null )
	{
	    if ( url.file() != null )
	    {
		string dir = CoreHelpers.UpToLast( url.file(), "/" );
		string local_path = DownloadDirectory + url.file();
		// The remote path switches to backslashes and loses its first character, e.g.
		// "/music/a.mp3" becomes "music\a.mp3". The download is queued with size 0, and only when
		// the file's directory resolves inside the download directory.
		string remote_path = url.file().Replace('/','\\');

		remote_path = remote_path.Remove(0,1);
		if ( IsInsideDirectory( DownloadDirectory, dir ) )
		{
		    Shared.DownloadQueue
			.QueueDownload( remote_path, url.user(), 0, local_path, null, null );
		}
	    }
	    else
	    {
		HubSession.SendToUserInHubs( url.user(), null, null, false );
	    }
	}
	
	if ( url.vars("Focus") != null ) {
	    FocusMainWindow();
	}

	if ( url.vars("ShowConnect") != null ) {
	    AppContext.Shared.MainForm.ConnectToHub();
	}
	
	if ( url.vars("ShowPublic") != null ) {
	    AppContext.Shared.MainForm.ConnectToHub();
	    ConnectView.Current.SelectPublic();
	}
	
	if ( url.vars("Query") != null ) {
		SearchPanel.Shared.Search(url.vars("Query"));
	}
    }
    
    public static void FocusMainWindow() {
	AssertHelper.RestoreForm( (Form) AppContext.Shared.MainForm );
    }

    /// <summary>
    /// Both paths are made absolute and a trailing separator is added before the prefix test, so
    /// C:\dl does not accept C:\dl2. Leading slashes are stripped so the relative part cannot
    /// become rooted, and GetFullPath collapses "..", so "..\x" under C:\dl resolves to C:\x and
    /// fails. The test ignores case, and any path error returns false.
    /// </summary>
    private static bool IsInsideDirectory( string base_dir, string relative )
    {
	try
	{
	    string sep = Path.DirectorySeparatorChar.ToString();
	    string root = Path.GetFullPath( string.IsNullOrEmpty( base_dir ) ? "." : base_dir );
	    string rel = ( relative == null ) ? "" : relative.TrimStart( '/', '\\' );
	    string full = Path.GetFullPath( Path.Combine( root, rel ) );

	    if ( !root.EndsWith( sep ) ) root += sep;
	    if ( !full.EndsWith( sep ) ) full += sep;

	    return full.StartsWith( root, StringComparison.OrdinalIgnoreCase );
	}
	catch ( Exception )
	{
	    return false;
	}
    }

    private void keep_online( int adjustments_scale )
    {
	refresh_counter++;
	// With scale 20 the share is refreshed on calls 40, 80, 160 and 320 and then on every multiple
	// of 640. At 3-second ticks that is after 2, 4, 8 and 16 minutes, then every 32 minutes.
	if ( refresh_counter == 2*adjustments_scale ||
	    refresh_counter == 4*adjustments_scale ||
	    refresh_counter == 8*adjustments_scale ||
	    refresh_counter == 16*adjustments_scale ||
	    refresh_counter%(32*adjustments_scale) == 0 )
	{
	    m_internode_server.RefreshShare( AppSettings.ShareDatabase() );
	}
    }
    
    private void check_for_intro_to_hubs( int adjustments_scale )
    {
	// Activity resets the counter, so ReapplySettings runs after about IdleLimit*scale consecutive
	// idle ticks. That is 600 ticks, or 30 minutes at scale 20 and 3-second ticks, and again every
	// 600 idle ticks after that.
	if ( !Idle )
	{
	    m_idle_counter = 0;
	}
	
	m_idle_counter++;
	
	if ( m_idle_counter%(IdleLimit*adjustments_scale) == 0 )
	{
	    ReapplySettings();
	}
    }
    
    private void update_privacy()
    {
	// Away is wanted when the user chose it or the mouse is idle. ApplySettings runs only when the
	// away state changes, not on every tick.
	bool want_privacy = ( ManualAway || Idle );
	bool privacy_changed = !( m_server.IsAway() == want_privacy );
	
	if ( privacy_changed )
	{
	    m_server.SetAway( want_privacy );
	    ApplySettings( null );
	}
    }
    
    private void GuiTimerHandler( object sender, EventArgs ev ) {
	long GAP = 1073741824L;
	int SCALE_SAMPLE_SIZE = 200;
	    
	System.Drawing.Point here = Control.MousePosition;
	
	GAP *= 4;
	// The comparison uses the counter's value before the increment, so Idle is set from the 201st
	// consecutive still tick on, about 10 minutes at 3-second ticks. Any movement clears Idle and
	// the counter.
	if ( here.Equals( m_last_mouse ) ) {
	    if ( chilling_out_counter++ >= SCALE_SAMPLE_SIZE )
	    {
		Idle = true;
	    }
	} else {
	    Idle = false;
	    chilling_out_counter = 0;
	}
		
	if ( m_internode_server.TotalDownloaded() > GAP )
		{
			SetFirewallMode(true);
		}
	
	m_last_mouse = here;

	this.keep_online( 20 );
	this.check_for_intro_to_hubs( 20 );
		
	if (m_ticks++ == 3)
	{
		DoSomethingFun();
	}
    }

    private void GuiTimerHandler2( object sender, EventArgs ev ) {
	// Also runs when the IPC window receives its registered message, not only from the 100 ms
	// timer.
	m_internode_server.Tick();
    }
    
    private void OtherHandler( object sender, EventArgs ev ) {
	HubSession.TickAll();
	if ( m_network != null ) {
	    m_network.Tick();
	}

	// True on one tick in ten, so the transfer panel refreshes about every 1.5 s at 150 ms ticks.
	if ( m_poll_counter++%10 == 2 ) {
	    TransferPanel.Shared.RefreshTransfers();
	}
	    
	// Polling here is what delivers URLs sent by secondary instances to OnDataReceived on the UI
	// thread.
	s_socket.Poll();
	    
	// The startup connection step runs once. A command-line URL takes precedence, then the
	// auto-connect hub, then restoring saved connections.
	if ( pendingUrl != null ) {
	    OpenUrl( pendingUrl );
	    pendingUrl = null;
	    m_already_auto_connected = true;

	} else if ( m_prefs.GetBool( "GUIAutoConnects", false ) &&
		   !m_already_auto_connected ) {

	    string hub = m_prefs.GetString( "GUIAutoConnectHub", "" ).Trim();

	    if ( hub.Length > 0 )
	    {
		OpenUrl( "dchub://" + hub + "/" );
	    }

	    m_already_auto_connected = true;
	} else if ( m_prefs.GetBool( "GUIRestoresConnections", false ) &&
		   !m_already_auto_connected ) {
	    ArrayList connections = new ArrayList();

	    AssertHelper.FillFromString( connections, m_prefs.GetString( "ActiveConnections", "" ) );

	    IEnumerator iter = connections.GetEnumerator();
	    int opened = 0;

	    while ( iter.MoveNext() ) {
		string link = ((string) iter.Current).Trim();

		if ( link.Length > 0 ) {
		    // At most MaxUploads saved links are opened, e.g. with the default of 4 and six saved
		    // links only the first four open.
		    if ( opened++ < MaxUploads ) {
			OpenUrl( link );
		    }
		}
	    }
	    m_already_auto_connected = true;
	}
    }

    /// <summary>
    /// Needs the main layout, since it reads the search box and may show the settings form. Search
    /// history is restored only when SaveSearchHistory is on; otherwise the connect view filter is
    /// cleared. An empty user name opens the settings form.
    /// </summary>
    public void InitTimers(MainLayout st) {
	m_javascript_timer = new System.Windows.Forms.Timer();
	m_javascript_timer.Interval = 3000;
	m_javascript_timer.Tick += new EventHandler( GuiTimerHandler );
	
	m_socket = new System.Windows.Forms.Timer();
	m_socket.Interval = 150;
	m_socket.Tick += new EventHandler( OtherHandler );

	m_some_timer = new System.Windows.Forms.Timer();
	m_some_timer.Interval = 100;
	m_some_timer.Tick += new EventHandler( GuiTimerHandler2 );
	    
	m_javascript_timer.Enabled = m_some_timer.Enabled = m_socket.Enabled = true;

	if ( AppSettings.GetPreferences().GetBool( "SaveSearchHistory", true ) )
	    {
		AssertHelper.FillFromString
		    ( st.GetSearchBox().Items,
		      m_prefs.GetString( "GUISearchHistory", "" ) );
		st.GetSearchBox().RebuildIndex();
	    }
	else
	    {
		ConnectView.ClearFilter();
	    }
	
	m_internode_server.SetStatusListener( TransferPanel.Shared );
	st.RefreshConnectionState();
	
	if ( m_server.getName().Length == 0 ) {
	    st.ShowSettingsForm();
	}

	// The control's window handle is registered with AppInfo, and a matching window message runs
	// GuiTimerHandler2.
	m_ipc_window = new IpcWindow();
	m_ipc_window.MessageReceived += new EventHandler( GuiTimerHandler2 );
    }

    private void DoSomethingFun()
    {
    }

    /// <summary>
    /// Open hub links are captured before the hub clients shut down. On the next start,
    /// OtherHandler reads them back from ActiveConnections when GUIRestoresConnections is on.
    /// </summary>
    public void SaveState() {
	m_prefs.SetString( "GUISearchHistory", AssertHelper.JoinToString(
					       AppContext.Shared.MainForm.GetSearchBox().Items ) );
	m_prefs.SetString( "ActiveConnections", AssertHelper.JoinToString( HubSession.GetHubLinks() ) );

	HubClient.ShutdownAll();
	
	m_internode_server.shutdown();

	m_prefs.Save();

	prepare_memory_for_death();
    }
    
    private void prepare_memory_for_death() {
    }

    public void RestoreColumns(IColumnLayout gmb, string prefix)
    {
	RestoreColumns(gmb, prefix, ColumnWidths);
    }

    public void RestoreColumns(IColumnLayout gmb, string prefix, Hashtable defaults) {
	AssertHelper.Assert( gmb != null && prefix != null );
	// The key is "GUI" + prefix + control name + "ColInfo", e.g. prefix "Hub" and control
	// usersList give GUIHubusersListColInfo. A saved layout wins; an empty string falls back to
	// the default widths. gmb must also be a Control, since it is cast to one.
	string info = m_prefs.GetString( "GUI" + prefix + ((Control) gmb).Name + "ColInfo", "" );
	
	if ( !info.Equals("") )
	{
	    gmb.ApplySerialized( info );
	    
	    return;
	}
	
	gmb.ApplyWidths(defaults);
    }

    public void SaveColumns(IColumnLayout gmb, string prefix) {
	AssertHelper.Assert( gmb != null && prefix != null );
	string info = gmb.Serialize();
	m_prefs.SetString( "GUI" + prefix + ((Control) gmb).Name + "ColInfo",
													 info );
    }

    /// <summary>
    /// Keys are the form name plus .Top, .Left, .Height and .Width, matching those read by
    /// RestoreWindowBounds.
    /// </summary>
    public void SaveWindowBounds( Form form ) {
		m_prefs.SetInt( form.Name + ".Top", form.Top );
		m_prefs.SetInt( form.Name + ".Left", form.Left );
		m_prefs.SetInt( form.Name + ".Height", form.Height );
		m_prefs.SetInt( form.Name + ".Width", form.Width );
    }
    
    public void RestoreWindowBounds( Form form ) {
		try {
			// Defaults are top 32, left 32, height 280 and width 400.
			RestoreWindowBounds( form, 32, 32, 280, 400 );
		} catch {
		}
    }
    
    public void RestoreWindowBounds( Form f, int top_default,
					int left_default,
					int height_default,
					int width_default )
    {
	try
	    {
		// Each saved value is bounded by the primary screen's working area height or width, with
		// the given default otherwise. If an assignment throws, the values after it are left as
		// they were.
		f.Top = m_prefs.GetInt( f.Name+".Top", 0, Screen.PrimaryScreen.WorkingArea.Height,
					top_default );
		f.Left = m_prefs.GetInt( f.Name+".Left", 0, Screen.PrimaryScreen.WorkingArea.Width,
					 left_default );
		f.Height = m_prefs.GetInt( f.Name+".Height", 0, Screen.PrimaryScreen.WorkingArea.Height,
					   height_default );
		f.Width = m_prefs.GetInt( f.Name+".Width", 0, Screen.PrimaryScreen.WorkingArea.Width,
					  width_default );
	    }
	catch
	    {
	    }
    }

    /// <summary>
    /// Set by Start from the command line and cleared by OtherHandler once opened.
    /// </summary>
    public static string pendingUrl = null;
    private static SingleInstance s_socket = null;
    private static DirectConnectApp s_ah = null;
    private static Hashtable s_column_widths = null;

    /// <summary>
    /// CreateControl runs first so a window handle exists for registration. A message id of 0
    /// matches nothing. A matching message raises MessageReceived and sets Result to zero before
    /// default processing.
    /// </summary>
    private class IpcWindow : Control
    {
	public event EventHandler MessageReceived;

	private int m_ipc_msg = 0;
	
	public IpcWindow()
	{
	    this.CreateControl();

	    m_ipc_msg = AppInfo.RegisterIpcMessage( this.Handle.ToInt32() );
	}

	protected override void WndProc( ref Message m )
	{
	    bool is_ipc_msg = ( m_ipc_msg != 0 && m.Msg == m_ipc_msg );
	    
	    if ( is_ipc_msg )
	    {
		if ( MessageReceived != null )
		{
		    MessageReceived(this, new EventArgs());
		}
		
		m.Result = IntPtr.Zero;
	    }
	    
	    base.WndProc( ref m );
	}
    }

    /// <summary>
    /// One entry read by ParseConfigQueue or ParseXmlQueue; the constructor takes the remote path
    /// before the local path.
    /// </summary>
    private class QueuedDownload {
	private string m_remote_user;
	private string m_remote_path;
	private string m_local_path;
	private long m_size;

	public QueuedDownload( string remote_user, string remote_path,
				string local_path, long size ) {
	    m_remote_path = remote_path;
	    m_remote_user = remote_user;
	    m_local_path = local_path;
	    m_size = size;
	}
	
	public string RemoteUser { get { return m_remote_user; } }
	public string RemotePath { get { return m_remote_path; } }
	public string LocalPath { get { return m_local_path; } }
	public long Size { get { return m_size; } }
    }

    /// <summary>
    /// The first instance owns the named mutex, writes its UDP port to the port file and holds a
    /// TCP listener on that port number. Later instances read the port and send URLs to it over
    /// loopback UDP.
    /// </summary>
    private class SingleInstance : SocketListener, IDisposable
    {
	private Mutex m_mutex;
	private UdpSocket m_socket;
	private System.Net.Sockets.TcpListener m_lock;
	private bool m_first = false;
	private string m_port_file = null;
	private int m_port = -1;

	private SingleInstance()
	{
	    m_port_file = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData )
		+ @"\MelvaRa.com\DCSettings\IPCPort.config";
	    m_first = false;
	    m_mutex = new Mutex( true, "DirectConnectCOneAtATime", out m_first );
	    m_socket = new UdpSocket( this );
	    m_socket.Bind( 0, true );

	    // Under Mono a named mutex is seen by its own process only. A running first instance also
	    // listens over TCP on the port it published, which no other process can do meanwhile.
	    if ( m_first ) {
		// If the published port can no longer be listened on, a running first instance is presumed
		// and this one becomes secondary. An unreadable file gives -1, whose probe fails but still
		// leaves this instance first; a successful probe is stopped again.
		int published = AssertHelper.ToInt32( CoreHelpers.FileSizeHelper.ReadAllText( m_port_file ), -1 );
		System.Net.Sockets.TcpListener probe = Listen( published );
		if ( published > 0 && probe == null ) {
		    m_first = false;
		} else if ( probe != null ) {
		    probe.Stop();
		}
	    }

	    if ( m_first ) {
		CoreHelpers.FileSizeHelper.WriteFile( m_port_file, "" + m_socket.port() );
		m_lock = Listen( m_socket.port() );
		return;
	    }

	    // A secondary instance reads the published port, or -1 when the file is unreadable.
	    string text = CoreHelpers.FileSizeHelper.ReadAllText( m_port_file );
	    m_port = AssertHelper.ToInt32( text, -1 );
	}

	/// <summary>
	/// A started TCP listener on the loopback port, or null when the port is taken or not valid.
	/// </summary>
	private static System.Net.Sockets.TcpListener Listen( int port )
	{
	    try {
		System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener( System.Net.IPAddress.Loopback, port );
		listener.Start();
		return listener;
	    } catch ( Exception ) {
		return null;
	    }
	}

	public static SingleInstance Create()
	{
	    // Only one instance per process; a second call fails the assertion.
	    AssertHelper.Assert( !s_created );
	    s_created = true;
	    return new SingleInstance();
	}

	public int Poll()
	{
	    return m_socket.Poll();
	}

	public bool IsFirstInstance()
	{
	    return m_first;
	}

	public void SendUrl( string url )
	{
	    HubUrl parsed = HubUrl.parseURL( url );
	    if ( parsed != null ) {
		SendUrl( parsed );
	    }
	}

	public void SendUrl( HubUrl url )
	{
	    m_socket.Send( "127.0.0.1", (ushort) m_port, url.URL() );
	}

	public void SendFocusRequest()
	{
	    AssertHelper.Assert( !m_first );
	    HubUrl url = HubUrl.parseURL( "dchub://?Focus=True" );
	    if ( url != null ) {
		m_socket.Send( "127.0.0.1", (ushort) m_port, url.URL() );
	    }
	}

	public void VerifyPrimary()
	{
	    AssertHelper.Assert( !m_first );
	}

	public override void Error( UdpSocket on, int of, string desc )
	{
	}

	public override void OnDataReceived( UdpSocket on, string ip, int port, string data )
	{
	    if ( ip.Equals( "127.0.0.1" ) ) {
		HubUrl url = HubUrl.parseURL( data );
		if ( url != null ) {
		    DirectConnectApp.Shared.OpenUrl( url );
		}
	    }
	}

	public void Dispose()
	{
	    if ( m_mutex != null ) {
		m_mutex.Close();
	    }
	    if ( m_lock != null ) {
		m_lock.Stop();
	    }
	}

	private static bool s_created = false;
    }
}

} // end of App.Hubs namespace
