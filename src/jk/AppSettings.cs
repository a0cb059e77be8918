using System.Collections;
using System.IO;

namespace jk
{
	/// <summary>
	/// The core's settings: where its files live, the shared preferences and the GUI client that
	/// receives the core's callbacks. Initialize comes first.
	/// </summary>
	public static partial class AppSettings
	{
		/// <summary>
		/// Callbacks from the core into the GUI.
		/// </summary>
		public abstract class ClientBase
		{
			/// <summary>
			/// A failed AssertHelper.Assert.
			/// </summary>
			public abstract void ReportAssertion(string message);

			/// <summary>
			/// Opens the user in the hubs (a private chat with user on the hub named hubTitle at address).
			/// </summary>
			public abstract void HandleUserEvent(string user, string hubTitle, string address);

			/// <summary>
			/// The status text the core shows to others.
			/// </summary>
			public abstract string GetStatusText();

			/// <summary>
			/// Shows a received file list of user.
			/// </summary>
			public abstract void ShowBrowser(AppSettings.SearchTree tree, string user);
		}

		private static string configDirectory;
		private static string downloadDirectory;
		private static ClientBase client;
		private static PreferenceStore preferences;

		/// <summary>
		/// Sets the config folder (with a trailing separator) under which the core keeps its
		/// files, and the default download folder.
		/// </summary>
		public static void Initialize(string configDir, string defaultDownloadDir)
		{
			configDirectory = configDir;
			downloadDirectory = defaultDownloadDir;
		}

		public static void SetClient(ClientBase guiClient)
		{
			client = guiClient;
		}

		/// <summary>
		/// The client given to SetClient, or null.
		/// </summary>
		public static ClientBase Client
		{
			get { return client; }
		}

		public static void SetPreferences(PreferenceStore prefs)
		{
			preferences = prefs;
		}

		public static PreferenceStore GetPreferences()
		{
			return preferences;
		}

		/// <summary>
		/// Saves the shared preferences.
		/// </summary>
		public static void SaveSettings()
		{
			if (preferences != null)
				preferences.Save();
		}

		private static string Folder(string name)
		{
			string folder = Path.Combine(CoreHelpers.NativePath(configDirectory), name);
			Directory.CreateDirectory(folder);
			return folder + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// Folder of the preferences, the transfer folders and the passwords.
		/// </summary>
		public static string PreferencesDirectory()
		{
			return Folder("DCSettings");
		}

		/// <summary>
		/// The transfer-folders file (name -> folder).
		/// </summary>
		public static string TransfersFile()
		{
			return PreferencesDirectory() + "Transfers.config";
		}

		/// <summary>
		/// Reads the transfer folders: share or transfer name -> folder path.
		/// </summary>
		public static Hashtable LoadTransferDirs(string path)
		{
			return CoreHelpers.ReadConfig(path);
		}

		public static void SaveTransferDirs(string path, Hashtable dirs)
		{
			CoreHelpers.WriteConfig(path, dirs);
		}

		/// <summary>
		/// The default download folder given to Initialize.
		/// </summary>
		public static string DefaultDownloadDirectory()
		{
			return downloadDirectory;
		}

		/// <summary>
		/// The default folder of finished downloads: Complete beside the download folder (a share
		/// may not lie inside the download folder).
		/// </summary>
		public static string DefaultCompletedDir()
		{
			char[] separators = { '\\', '/' };
			string download = downloadDirectory.TrimEnd(separators);
			return download.Substring(0, download.LastIndexOfAny(separators) + 1) + "Complete\\";
		}

		/// <summary>
		/// Folder of the hub-list files (favorites.config, recent.config, downloaded lists).
		/// </summary>
		public static string ild()
		{
			return Folder("HubLists");
		}

		/// <summary>
		/// The password file (CoreHelpers.eqb/mqb).
		/// </summary>
		public static string fqb()
		{
			return PreferencesDirectory() + "Passwords.config";
		}

		/// <summary>
		/// Folder of the message logs (one &lt;nick&gt;.txt a user).
		/// </summary>
		public static string GetLogFolder()
		{
			return Folder("Logs");
		}
	}
}
