using System;
using System.Collections;
using System.IO;
using jk;

namespace HubConnect.Tests
{
	/// <summary>
	/// What the tests that build a second party share: its folders, shared files and settings.
	/// </summary>
	internal static class PeerSetup
	{
		public static byte[] Content(int length, int seed)
		{
			byte[] data = new byte[length];
			new Random(seed).NextBytes(data);
			return data;
		}

		public static Hashtable Files(params object[] pairs)
		{
			Hashtable files = new Hashtable();
			for (int i = 0; i < pairs.Length; i += 2)
				files[pairs[i]] = pairs[i + 1];
			return files;
		}

		/// <summary>
		/// Writes the files (name -> bytes) into folder/share and the peer's DefaultPrefs.config
		/// (download and completed folders, then the given key=value lines), and points AppSettings
		/// at the peer's own config folder and preferences. Returns the shared folder.
		/// </summary>
		public static string Prepare(string folder, Hashtable files, string downloads, string complete, string prefs)
		{
			string shared = Path.Combine(folder, "share");
			Directory.CreateDirectory(shared);
			foreach (DictionaryEntry file in files)
			{
				string path = Path.Combine(shared, (string) file.Key);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, (byte[]) file.Value);
			}
			string defaults = Path.Combine(folder, "DefaultPrefs.config");
			File.WriteAllText(defaults, "dcDownloadDirectory=" + downloads + "\ndcCompletedTransfersDir=" + complete + "\n" + prefs);
			AppSettings.Initialize(Path.Combine(folder, "config") + Path.DirectorySeparatorChar, downloads);
			AppSettings.SetPreferences(new PreferenceStore(AppSettings.PreferencesDirectory(), defaults, false));
			return shared;
		}

		/// <summary>
		/// A party named nick in folder: its settings and shared folder "Share" as Prepare writes
		/// them (prefs: extra key=value lines), its engine and its hub client, not yet connected.
		/// </summary>
		public static AppFixture.Peer Build(string folder, string nick, bool passive, string prefs, Hashtable files)
		{
			AppFixture.Peer peer = new AppFixture.Peer();
			peer.Folder = folder;
			string shared = Prepare(peer.Folder, files, peer.Downloads, peer.Complete,
				"ActiveMode=" + (passive ? "false" : "true") + "\n" + prefs);
			UserInfo user = new UserInfo(nick);
			user.SetPassive(passive);
			Hashtable dirs = new Hashtable();
			dirs["Share"] = shared;
			peer.Engine = new ConnectionOptions(dirs, null, user);
			peer.Engine.SetDirectories(dirs);
			peer.Engine.SetStatusListener(peer.Listener);
			peer.Hub = new HubClient(peer.Events, user, peer.Engine);
			return peer;
		}
	}
}
