using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.BZip2;

namespace jk
{
	/// <summary>
	/// Static core utilities: size, rate and duration text, size parsing, text cutting, clocks,
	/// Random, heap figures, bzip2 unpacking, the key/value config files and the password file.
	/// </summary>
	public static class CoreHelpers
	{
		private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB" };
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private static Random random = new Random();

		/// <summary>
		/// Starts the core at program start: a fresh random source seeded from the clock.
		/// </summary>
		public static void init()
		{
			random = new Random(Environment.TickCount);
		}

#region text
		/// <summary>
		/// A byte count as text: "512 B", "1.5 MB" (units of 1024, up to two decimals).
		/// </summary>
		public static string FormatSize(long bytes)
		{
			double value = bytes;
			int unit = 0;
			while (Math.Abs(value) >= 1024 && unit < SizeUnits.Length - 1)
			{
				value /= 1024;
				unit++;
			}
			return value.ToString("0.##", CultureInfo.InvariantCulture) + " " + SizeUnits[unit];
		}

		/// <summary>
		/// A transfer rate as text, e.g. "20 KB/s".
		/// </summary>
		public static string jyb(int bytesPerSecond)
		{
			return FormatSize(bytesPerSecond) + "/s";
		}

		/// <summary>
		/// A duration in seconds as "m:ss", or "h:mm:ss" from one hour on.
		/// </summary>
		public static string pyc(int seconds)
		{
			TimeSpan span = TimeSpan.FromSeconds(seconds);
			int hours = (int) span.TotalHours;
			if (hours > 0)
				return hours + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
			return span.Minutes + ":" + span.Seconds.ToString("00");
		}

		/// <summary>
		/// Parses a size text such as "10 MB", "1.5g" or "700" (bytes) into bytes; 0 when the
		/// text is not a size.
		/// </summary>
		public static long mk(string sizeText)
		{
			string text = (sizeText == null ? "" : sizeText.Trim()).ToUpperInvariant();
			int end = 0;
			while (end < text.Length && (char.IsDigit(text[end]) || text[end] == '.'))
				end++;
			double number;
			if (!double.TryParse(text.Substring(0, end), NumberStyles.AllowDecimalPoint,
				CultureInfo.InvariantCulture, out number))
				return 0;
			string unit = text.Substring(end).Trim();
			if (unit == "BYTES")
				unit = "B";
			for (int i = 0; i < SizeUnits.Length; i++)
			{
				string name = SizeUnits[i];
				if (unit == name || unit == name.Substring(0, 1) || (i == 0 && unit.Length == 0))
					return (long) (number * Math.Pow(1024, i));
			}
			return 0;
		}

		/// <summary>
		/// Rewrites a size text into the standard form of FormatSize ("10mb" gives "10 MB").
		/// </summary>
		public static string qk(string sizeText)
		{
			return FormatSize(mk(sizeText));
		}

		/// <summary>
		/// Parses a whole number; text that is not one gives 0 (a decimal is cut to its whole part).
		/// </summary>
		public static long wid(string text)
		{
			long value;
			if (long.TryParse(text == null ? "" : text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				return value;
			double real;
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
				return (long) real;
			return 0;
		}

		/// <summary>
		/// The text before the first separator, or null when there is none.
		/// </summary>
		public static string TextBefore(string text, string separator)
		{
			int at = text == null ? -1 : text.IndexOf(separator, StringComparison.Ordinal);
			return at < 0 ? null : text.Substring(0, at);
		}

		/// <summary>
		/// The text after the first separator, or null when there is none.
		/// </summary>
		public static string TextAfter(string text, string separator)
		{
			int at = text == null ? -1 : text.IndexOf(separator, StringComparison.Ordinal);
			return at < 0 ? null : text.Substring(at + separator.Length);
		}

		/// <summary>
		/// The text before the last separator (the folder of a path), or null when there is none.
		/// </summary>
		public static string UpToLast(string text, string separator)
		{
			int at = text == null ? -1 : text.LastIndexOf(separator, StringComparison.Ordinal);
			return at < 0 ? null : text.Substring(0, at);
		}

		/// <summary>
		/// The text after the last separator (the file name of a path), or null when there is none.
		/// </summary>
		public static string AfterLast(string text, string separator)
		{
			int at = text == null ? -1 : text.LastIndexOf(separator, StringComparison.Ordinal);
			return at < 0 ? null : text.Substring(at + separator.Length);
		}

		/// <summary>
		/// The text between the last close delimiter and the open delimiter before it: "nick" from
		/// "&lt;nick&gt;", "b" from @"C:\a\b\". Null when there is no such pair.
		/// </summary>
		public static string TagValue(string text, string open, string close)
		{
			int end = text == null ? -1 : text.LastIndexOf(close, StringComparison.Ordinal);
			if (end <= 0)
				return null;
			int start = text.LastIndexOf(open, end - 1, StringComparison.Ordinal);
			if (start < 0)
				return null;
			return text.Substring(start + open.Length, end - start - open.Length);
		}
#endregion

#region process
		/// <summary>
		/// Unmanaged memory of the process: private bytes less the managed heap.
		/// </summary>
		public static long mvc()
		{
			return Math.Max(0, Process.GetCurrentProcess().PrivateMemorySize64 - GC.GetTotalMemory(false));
		}

		/// <summary>
		/// Unmanaged memory in the working set: working set less the managed heap.
		/// </summary>
		public static long nvc()
		{
			return Math.Max(0, Process.GetCurrentProcess().WorkingSet64 - GC.GetTotalMemory(false));
		}

		/// <summary>
		/// The /crash command: a deliberate crash through the unhandled-exception path.
		/// </summary>
		public static void ovc()
		{
			throw new InvalidOperationException("User requested crash");
		}

		/// <summary>
		/// A random number from min up to, not including, max.
		/// </summary>
		public static int Random(int min, int max)
		{
			return random.Next(min, max);
		}

		/// <summary>
		/// Now in whole seconds since 1970-01-01 UTC; file times (FileSizeHelper.vjd) use the same clock.
		/// </summary>
		public static long GetTimeSeconds()
		{
			return ToSeconds(DateTime.UtcNow);
		}

		internal static long ToSeconds(DateTime utc)
		{
			return (long) (utc - Epoch).TotalSeconds;
		}

		internal static DateTime FromSeconds(long seconds)
		{
			return Epoch.AddSeconds(seconds);
		}
#endregion

#region files
		/// <summary>
		/// Unpacks the bzip2 file source into destination; both may be the same file.
		/// </summary>
		public static void qkd(string source, string destination)
		{
			MemoryStream unpacked = new MemoryStream();
			using (Stream input = File.OpenRead(NativePath(source)))
				BZip2.Decompress(input, unpacked, false);
			FileSizeHelper.CreateFolderOf(destination);
			File.WriteAllBytes(NativePath(destination), unpacked.ToArray());
		}

		/// <summary>
		/// Reads a config file (UTF-8, one key=value a line, split at the first '='; empty lines
		/// and lines starting with '#' ignored; \\, \n and \r escapes). A missing file reads as an
		/// empty table.
		/// </summary>
		public static Hashtable ReadConfig(string path)
		{
			Hashtable values = new Hashtable();
			foreach (string raw in FileSizeHelper.ReadAllText(path).Split('\n'))
			{
				string line = raw.TrimEnd('\r');
				int at = line.IndexOf('=');
				if (line.Length == 0 || line.StartsWith("#") || at < 0)
					continue;
				values[Unescape(line.Substring(0, at))] = Unescape(line.Substring(at + 1));
			}
			return values;
		}

		/// <summary>
		/// Writes a table as a config file (see ReadConfig), keys in sorted order.
		/// </summary>
		public static void WriteConfig(string path, Hashtable values)
		{
			ArrayList keys = new ArrayList(values.Keys);
			keys.Sort(StringComparer.Ordinal);
			StringBuilder text = new StringBuilder();
			foreach (object key in keys)
			{
				object value = values[key];
				text.Append(Escape(key.ToString())).Append('=')
					.Append(Escape(value == null ? "" : value.ToString())).Append('\n');
			}
			FileSizeHelper.WriteFile(path, text.ToString());
		}

		/// <summary>
		/// Reads the password file: hub address -> "succeeded|user|password".
		/// </summary>
		public static IDictionary eqb(string path)
		{
			return ReadConfig(path);
		}

		/// <summary>
		/// Writes the password file read by eqb.
		/// </summary>
		public static void mqb(string path, Hashtable values)
		{
			WriteConfig(path, values);
		}

		private static string Escape(string text)
		{
			return text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		private static string Unescape(string text)
		{
			if (text.IndexOf('\\') < 0)
				return text;
			StringBuilder result = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				char next = i + 1 < text.Length ? text[i + 1] : '\0';
				if (c == '\\' && (next == '\\' || next == 'n' || next == 'r'))
				{
					result.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : '\\');
					i++;
				}
				else
					result.Append(c);
			}
			return result.ToString();
		}

		/// <summary>
		/// The callers write Windows paths with backslashes; off Windows they become '/'.
		/// </summary>
		internal static string NativePath(string path)
		{
			return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
		}
#endregion

		/// <summary>
		/// Whole-file helpers; paths may use backslashes on any system.
		/// </summary>
		public static class FileSizeHelper
		{
			/// <summary>
			/// Writes text to a file as UTF-8, creating its folders.
			/// </summary>
			public static void WriteFile(string path, string text)
			{
				CreateFolderOf(path);
				File.WriteAllText(NativePath(path), text, new UTF8Encoding(false));
			}

			/// <summary>
			/// The whole text of a file; a missing file reads as "".
			/// </summary>
			public static string ReadAllText(string path)
			{
				return fileExists(path) ? File.ReadAllText(NativePath(path), Encoding.UTF8) : "";
			}

			public static bool fileExists(string path)
			{
				return File.Exists(NativePath(path));
			}

			/// <summary>
			/// Moves the file at oldPath to newPath; gives newPath, or null when the move fails.
			/// </summary>
			public static string cbd(string newPath, string oldPath)
			{
				try
				{
					File.Move(NativePath(oldPath), NativePath(newPath));
					return newPath;
				}
				catch (Exception)
				{
					return null;
				}
			}

			/// <summary>
			/// Deletes a file.
			/// </summary>
			public static void dbd(string path)
			{
				File.Delete(NativePath(path));
			}

			/// <summary>
			/// The file's last write time in seconds, on the clock of CoreHelpers.GetTimeSeconds.
			/// </summary>
			public static long vjd(string path)
			{
				return ToSeconds(File.GetLastWriteTimeUtc(NativePath(path)));
			}

			/// <summary>
			/// The file's size in bytes, 0 when it does not exist.
			/// </summary>
			public static long dvb(string path)
			{
				FileInfo info = new FileInfo(NativePath(path));
				return info.Exists ? info.Length : 0;
			}

			internal static void CreateFolderOf(string path)
			{
				string folder = Path.GetDirectoryName(Path.GetFullPath(NativePath(path)));
				Directory.CreateDirectory(folder);
			}
		}
	}
}
