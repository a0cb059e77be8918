/*
 * Tests the core helpers on their own: a preference store with defaults and clamped number reads,
 * hub link and address parsing, key=value config files, in-place bzip2 hub-list unpacking, the
 * transfer folders file and a localizer that fills static string fields. xUnit builds a new
 * instance for each test, so each test gets a fresh temp folder from the constructor, and Dispose
 * deletes it afterwards. TempFile places every file a test writes inside that folder. The
 * constructor also points XDG_CONFIG_HOME at one shared temp folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.BZip2;
using eb;
using jk;
using Xunit;

namespace HubConnect.Tests
{
	/// <summary>
	/// The fields are static and writable because the localizer overwrites them. Their starting
	/// values are what remains when no translation applies, as the checks on the missing "fra" file
	/// and on Farewell show.
	/// </summary>
	public static class LocalizerTestStrings
	{
		public static string Greeting = "Hello";
		public static string Farewell = "Bye";
	}

	/// <summary>
	/// The core helpers that settings, links, hub lists and translations rest on.
	/// </summary>
	public class CoreTests : IDisposable
	{
		private readonly string temp;

		public CoreTests()
		{
			// The program's folders live under the application-data folder: keep them out of the
			// real home, in a folder that stays for the whole test run.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME",
				Path.Combine(Path.GetTempPath(), "HubConnect.Tests.config"));
			// The "N" format gives 32 hex digits without dashes, so each test instance gets a
			// folder of its own.
			temp = Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(temp);
		}

		public void Dispose()
		{
			// The recursive delete also removes subfolders that tests create, such as "prefs" and
			// "Localizations".
			Directory.Delete(temp, true);
		}

		private string TempFile(string name)
		{
			return Path.Combine(temp, name);
		}

		[Fact]
		public void PreferencesSurviveSaveAndClampInts()
		{
			string defaults = TempFile("DefaultPrefs.config");
			File.WriteAllText(defaults, "# defaults\nGUIUsesSounds=false\nWidth=300\n");
			string dir = TempFile("prefs");

			PreferenceStore store = new PreferenceStore(dir, defaults, false);
			Assert.False(store.GetBool("GUIUsesSounds", true));
			// The arguments after the name are minimum, maximum and default, as the later reads of
			// Width and Missing show.
			Assert.Equal(300, store.GetInt("Width", 0, 1000, 5));
			store.SetString("dcName", "me");
			store.SetBool("GUIUsesSounds", true);
			// 5000 is above the maximum of 1000 passed on reading, so the store reads it back as
			// 1000. Likewise, the -3 long below the minimum of 0 reads back as 0.
			store.SetInt("Width", 5000);
			store.putLong("GUISearchByteSize", -3);
			store.Save();

			PreferenceStore again = new PreferenceStore(dir, defaults, false);
			Assert.Equal("me", again.GetString("dcName", ""));
			Assert.True(again.GetBool("GUIUsesSounds", false));
			Assert.Equal(1000, again.GetInt("Width", 0, 1000, 5));
			Assert.Equal(0L, again.getLong("GUISearchByteSize", 0, 10, 7));
			Assert.Equal(7, again.GetInt("Missing", 0, 10, 7));
			Assert.Equal("x", again.GetString("Missing", "x"));
		}

		[Fact]
		public void LinkParsesIntoPartsAndBadLinkGivesNull()
		{
			// The user is the part before '@', and the path and query values come back
			// percent-decoded. A query key without '=' (Focus) reads as "", while an absent key
			// reads as null.
			HubUrl url = HubUrl.parseURL("dchub://nick@hub.example:4111/music/a%20b.mp3?Query=two%20words&Focus");
			Assert.Equal("hub.example:4111", url.address());
			Assert.Equal("nick", url.user());
			Assert.Equal("/music/a b.mp3", url.file());
			Assert.Equal("two words", url.vars("Query"));
			Assert.Equal("", url.vars("Focus"));
			Assert.Null(url.vars("ShowPublic"));

			// Rebuilding the link with URL() and parsing it again must give the same parts.
			HubUrl back = HubUrl.parseURL(url.URL());
			Assert.Equal(url.address(), back.address());
			Assert.Equal(url.user(), back.user());
			Assert.Equal(url.file(), back.file());
			Assert.Equal("two words", back.vars("Query"));

			// The scheme matches regardless of case, and a bare "/" path gives a null file.
			HubUrl saved = HubUrl.parseURL("dcHub://hub.example/");
			Assert.Equal("hub.example", saved.address());
			Assert.Null(saved.user());
			Assert.Null(saved.file());

			HubUrl focus = HubUrl.parseURL("dchub://?Focus=True");
			Assert.Null(focus.address());
			Assert.Equal("True", focus.vars("Focus"));

			// A foreign scheme, a port that is not a number and a space in the host each make
			// parseURL return null instead of throwing.
			Assert.Null(HubUrl.parseURL("http://hub.example/"));
			Assert.Null(HubUrl.parseURL("dchub://hub.example:port/"));
			Assert.Null(HubUrl.parseURL("dchub://bad host/"));
		}

		[Fact]
		public void AddressWithoutPortTakesDefault()
		{
			HubAddress plain = new HubAddress("hub.example", 411);
			Assert.Equal("hub.example", plain.address());
			Assert.Equal(411, plain.port());
			Assert.Equal("hub.example:411", plain.toString());

			HubAddress given = new HubAddress(" 127.0.0.1:4012 ", 411);
			Assert.Equal("127.0.0.1", given.address());
			Assert.Equal(4012, given.port());
			Assert.Equal("127.0.0.1:4012", new HubAddress("dchub://127.0.0.1:4012", 411).toString());
		}

		[Fact]
		public void ConfigFileRoundTrips()
		{
			string path = TempFile(@"sub\dir\test.config");
			Hashtable values = new Hashtable();
			// These values cover an '=' inside a value, backslashes, line breaks and the empty
			// string, and each must read back unchanged.
			values["equals"] = "a=b=c";
			values["path"] = @"C:\Downloads\n\";
			values["lines"] = "one\r\ntwo\n";
			values["empty"] = "";
			CoreHelpers.WriteConfig(path, values);

			Hashtable read = CoreHelpers.ReadConfig(path);
			Assert.Equal(values.Count, read.Count);
			foreach (DictionaryEntry entry in values)
				Assert.Equal(entry.Value, read[entry.Key]);

			// The comment line, the blank line and the line without '=' are all skipped, which
			// leaves one entry.
			File.WriteAllText(TempFile("hand.config"), "# comment\r\n\r\nkey=value\r\nno separator\r\n");
			Hashtable hand = CoreHelpers.ReadConfig(TempFile("hand.config"));
			Assert.Single(hand);
			Assert.Equal("value", hand["key"]);

			Assert.Empty(CoreHelpers.ReadConfig(TempFile("missing.config")));
		}

		[Fact]
		public void Bzip2HubListUnpacksInPlace()
		{
			string list = "Hub One|one.example:411|first|12\nHub Two|two.example|second|3\n";
			string path = TempFile("public.config");
			using (MemoryStream plain = new MemoryStream(Encoding.UTF8.GetBytes(list)))
			using (FileStream packed = File.Create(path))
				BZip2.Compress(plain, packed, false, 9);
			// This check confirms the file is really packed before it is unpacked.
			Assert.NotEqual(list, File.ReadAllText(path));

			// The same path is both source and target, so the list is replaced in place.
			CoreHelpers.qkd(path, path);

			Assert.Equal(list, CoreHelpers.FileSizeHelper.ReadAllText(path));
		}

		[Fact]
		public void TransferFoldersFileRoundTrips()
		{
			AppSettings.Initialize(temp + Path.DirectorySeparatorChar, TempFile("Downloads") + @"\");
			Hashtable dirs = new Hashtable();
			dirs["Complete"] = AppSettings.DefaultCompletedDir();
			dirs["My Music"] = TempFile("music");

			AppSettings.SaveTransferDirs(AppSettings.TransfersFile(), dirs);
			Hashtable read = AppSettings.LoadTransferDirs(AppSettings.TransfersFile());

			Assert.StartsWith(temp, AppSettings.TransfersFile());
			Assert.Equal(2, read.Count);
			Assert.Equal(dirs["Complete"], read["Complete"]);
			Assert.Equal(dirs["My Music"], read["My Music"]);
		}

		[Fact]
		public void LocalizerFillsStringFieldsFromTranslationFile()
		{
			string dir = TempFile("Localizations") + @"\";
			// "\\n" puts a literal backslash-n into the file, which the localizer turns into a
			// real line break.
			CoreHelpers.FileSizeHelper.WriteFile(dir + "deu.config", "Greeting=Hallo\\nWelt\n");

			// No fra.config exists, so the fields keep their values.
			Localizer.Initialize(typeof(LocalizerTestStrings), dir, "fra");
			Assert.Equal("Hello", LocalizerTestStrings.Greeting);

			Localizer.Initialize(typeof(LocalizerTestStrings), dir, "deu");
			Assert.Equal("Hallo\nWelt", LocalizerTestStrings.Greeting);
			Assert.Equal("Bye", LocalizerTestStrings.Farewell);
		}
	}
}
