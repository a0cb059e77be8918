using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using jk;

namespace eb
{
	/// <summary>
	/// Assertions, the program's folders, protocol registration, window helpers, list and number
	/// text helpers, images and fonts.
	/// </summary>
	public static class AssertHelper
	{
		private const string ProgramFolder = "HubConnect";
		private static readonly object logLock = new object();

		public static void Assert(bool condition)
		{
			Assert(condition, "Assertion failed");
		}

		/// <summary>
		/// A false condition is reported to the GUI client (AppSettings.Client), when there is one.
		/// </summary>
		public static void Assert(bool condition, string message)
		{
			if (!condition && AppSettings.Client != null)
				AppSettings.Client.ReportAssertion(message);
		}

#region folders and files
		private static string Folder(string root, string name)
		{
			string folder = Path.Combine(root, name);
			Directory.CreateDirectory(folder);
			return folder + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// The program's config folder in the user's application-data folder, with a trailing
		/// separator; created on use.
		/// </summary>
		public static string ConfigDirectory
		{
			get { return Folder(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProgramFolder); }
		}

		/// <summary>
		/// The folder of the user's own data (notes) in the config folder, with a trailing
		/// separator; created on use.
		/// </summary>
		public static string DataPath
		{
			get { return Folder(ConfigDirectory, "Data"); }
		}

		/// <summary>
		/// The reader of key/value config files used by the controls.
		/// </summary>
		public static ReadConfigDelegate ReadConfigHandler { get; set; }

		/// <summary>
		/// The writer of key/value config files used by the controls.
		/// </summary>
		public static WriteConfigDelegate WriteConfigHandler { get; set; }

		/// <summary>
		/// Registers this program for scheme:// links for the current user.
		/// </summary>
		public static void RegisterProtocol(string scheme, string description)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + scheme))
			{
				key.SetValue("", "URL:" + description);
				key.SetValue("URL Protocol", "");
				using (RegistryKey command = key.CreateSubKey(@"shell\open\command"))
					command.SetValue("", "\"" + Application.ExecutablePath + "\" \"%1\"");
			}
		}

		/// <summary>
		/// Appends an error with its context (e.g. the file concerned) to Errors.log in the config folder.
		/// </summary>
		public static void LogError(Exception e, string context)
		{
			lock (logLock)
			{
				File.AppendAllText(ConfigDirectory + "Errors.log",
					DateTime.Now.ToString("s") + " " + context + ": " + e + Environment.NewLine);
			}
		}

		/// <summary>
		/// Prepares a downloaded XML hub list for parsing: drops anything before the first '&lt;'
		/// and the characters that XML does not allow.
		/// </summary>
		public static string zjd(string text)
		{
			int start = text.IndexOf('<');
			StringBuilder result = new StringBuilder(text.Length);
			for (int i = Math.Max(start, 0); i < text.Length; i++)
			{
				char c = text[i];
				if (c >= 0x20 || c == '\t' || c == '\n' || c == '\r')
					result.Append(c);
			}
			return result.ToString();
		}
#endregion

#region windows
		/// <summary>
		/// Shows a window again, from minimized or hidden in the tray, and brings it to the front.
		/// </summary>
		public static void RestoreForm(Form form)
		{
			form.Show();
			if (form.WindowState == FormWindowState.Minimized)
				form.WindowState = FormWindowState.Normal;
			form.Activate();
		}

		/// <summary>
		/// Keeps a popup on top of other windows and out of the taskbar.
		/// </summary>
		public static void gvb(Form form)
		{
			form.ShowInTaskbar = false;
			form.TopMost = true;
		}

		/// <summary>
		/// Shows a popup prepared by gvb at its place.
		/// </summary>
		public static void hvb(Form form)
		{
			form.Show();
		}

		/// <summary>
		/// Shifts a sample history one step to the left; the last slot is then free for the newest value.
		/// </summary>
		public static void kyb(float[] history)
		{
			Array.Copy(history, 1, history, 0, history.Length - 1);
		}

		/// <summary>
		/// DateTime ticks (local time) of a time in seconds on the clock of CoreHelpers.GetTimeSeconds.
		/// </summary>
		public static long ToTicks(long time)
		{
			return CoreHelpers.FromSeconds(time).ToLocalTime().Ticks;
		}
#endregion

#region text
		/// <summary>
		/// Adds each non-empty line of text to items.
		/// </summary>
		public static void FillFromString(IList items, string text)
		{
			foreach (string line in text.Split('\n'))
			{
				string item = line.TrimEnd('\r');
				if (item.Length > 0)
					items.Add(item);
			}
		}

		/// <summary>
		/// The items as text, one a line (read back by FillFromString).
		/// </summary>
		public static string JoinToString(IList items)
		{
			StringBuilder text = new StringBuilder();
			foreach (object item in items)
				text.Append(item).Append('\n');
			return text.ToString();
		}

		public static long ToInt64(string text, long defaultValue)
		{
			long value;
			return long.TryParse(Trimmed(text), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public static int ToInt32(string text, int defaultValue)
		{
			int value;
			return int.TryParse(Trimmed(text), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public static short ToInt16(string text, short defaultValue)
		{
			short value;
			return short.TryParse(Trimmed(text), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		/// <summary>
		/// Parses a decimal number ("1.5"), or gives defaultValue.
		/// </summary>
		public static float xid(string text, float defaultValue)
		{
			float value;
			return float.TryParse(Trimmed(text), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		private static string Trimmed(string text)
		{
			return text == null ? null : text.Trim();
		}
#endregion

#region images and fonts
		/// <summary>
		/// An image file, or null when it cannot be read. The file is not kept open.
		/// </summary>
		public static Image LoadImage(string path)
		{
			try
			{
				using (Stream stream = File.OpenRead(CoreHelpers.NativePath(path)))
				using (Image image = Image.FromStream(stream))
					return new Bitmap(image);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static Font CreateFont(string family, float size, FontStyle style)
		{
			return new Font(family, size, style);
		}

		/// <summary>
		/// A font from the text made by orb ("Tahoma;8.25;Bold"), or null for empty or bad text.
		/// </summary>
		public static Font vbb(string serializedFont)
		{
			string[] parts = serializedFont.Split(';');
			float size;
			FontStyle style;
			if (parts.Length != 3 ||
				!float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out size) ||
				!Enum.TryParse(parts[2], out style))
				return null;
			return new Font(parts[0], size, style);
		}

		/// <summary>
		/// A font as text "family;size;style", read back by vbb.
		/// </summary>
		public static string orb(Font font)
		{
			return font.FontFamily.Name + ";" + font.Size.ToString(CultureInfo.InvariantCulture) + ";" + font.Style;
		}
#endregion
	}
}
