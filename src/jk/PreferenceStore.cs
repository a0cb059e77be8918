using System;
using System.Collections;
using System.Globalization;
using System.IO;

namespace jk
{
	/// <summary>
	/// Typed key/value preferences, kept in Preferences.config (config format) in the preferences
	/// folder. A key that was never set reads from the defaults file, then from the caller's default.
	/// </summary>
	public class PreferenceStore
	{
		private const string FileName = "Preferences.config";

		private readonly string file;
		private readonly Hashtable defaults;
		private readonly Hashtable values;
		private readonly bool autoSave;

		/// <summary>
		/// Loads the saved preferences from directory and the defaults from defaultsFile. With
		/// autoSave, every change is saved at once; otherwise only Save writes.
		/// </summary>
		public PreferenceStore(string directory, string defaultsFile, bool autoSave)
		{
			file = Path.Combine(CoreHelpers.NativePath(directory), FileName);
			defaults = CoreHelpers.ReadConfig(defaultsFile);
			values = CoreHelpers.ReadConfig(file);
			this.autoSave = autoSave;
		}

		public void Save()
		{
			CoreHelpers.WriteConfig(file, values);
		}

		private string Lookup(string key)
		{
			return (string) (values.ContainsKey(key) ? values[key] : defaults[key]);
		}

		private void Store(string key, string value)
		{
			values[key] = value;
			if (autoSave)
				Save();
		}

		public bool GetBool(string key, bool defaultValue)
		{
			bool value;
			return bool.TryParse(Lookup(key), out value) ? value : defaultValue;
		}

		public void SetBool(string key, bool value)
		{
			Store(key, value ? "true" : "false");
		}

		public string GetString(string key, string defaultValue)
		{
			return Lookup(key) ?? defaultValue;
		}

		public void SetString(string key, string value)
		{
			Store(key, value);
		}

		/// <summary>
		/// A stored int clamped to min..max, or defaultValue when none is stored or it is not a number.
		/// </summary>
		public int GetInt(string key, int min, int max, int defaultValue)
		{
			return (int) getLong(key, min, max, defaultValue);
		}

		public void SetInt(string key, int value)
		{
			putLong(key, value);
		}

		/// <summary>
		/// A stored long clamped to min..max, or defaultValue when none is stored or it is not a number.
		/// </summary>
		public long getLong(string key, long min, long max, long defaultValue)
		{
			long value;
			if (!long.TryParse(Lookup(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				return defaultValue;
			return Math.Max(min, Math.Min(max, value));
		}

		public void putLong(string key, long value)
		{
			Store(key, value.ToString(CultureInfo.InvariantCulture));
		}
	}
}
