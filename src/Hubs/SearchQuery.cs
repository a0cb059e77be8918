using System;
using System.Collections;

namespace App.Hubs {
	/// <summary>
	/// A file search: text, an optional size limit (at least or at most) and a type, numbered as
	/// the search type list offers them: 1 any, 2 audio, 3 compressed, 4 documents,
	/// 5 executables, 6 pictures, 7 video, 8 folders, 9 exact match (by TTH). A text starting with
	/// "TTH:" always searches by hash. It gives the query part of the $Search command and
	/// filters incoming results.
	/// </summary>
	public class SearchQuery {
		private const int AnyType = 1;
		private const int FolderType = 8;
		private const int HashType = 9;
		private const string HashPrefix = "TTH:";

		// type number (2..7) -> the type name that typeOfExtension gives
		private static readonly string[] typeNames = {
			null, null, "Audio", "Compressed", "Document", "Application", "Picture", "Video"
		};

		private static Hashtable extensionTypes = null;

		private string text;
		private long size = 0;
		private bool sizeRestrict = false;
		private bool atMost = false;
		private int type = AnyType;

		public SearchQuery(string text) {
			this.text = text == null ? "" : text.Trim();
		}

		public void setSize(long size) {
			this.size = size;
		}

		public void setSizeRestrict(bool restrict) {
			sizeRestrict = restrict;
		}

		public void setAtMost(bool atMost) {
			this.atMost = atMost;
		}

		public void setType(int type) {
			this.type = type;
		}

		public int getType() {
			return type;
		}

		/// <summary>The text searched for, as typed.</summary>
		public string GetQueryText() {
			return text;
		}

		private bool IsHashSearch {
			get { return text.StartsWith(HashPrefix) || type == HashType; }
		}

		/// <summary>
		/// The query part of "$Search &lt;address&gt; &lt;query&gt;":
		/// "&lt;restricted T/F&gt;?&lt;at most T/F&gt;?&lt;size&gt;?&lt;type&gt;?&lt;words joined by $&gt;".
		/// </summary>
		public string toString() {
			if (IsHashSearch) {
				string hash = text.StartsWith(HashPrefix) ? text : HashPrefix + text;
				return "F?T?0?" + HashType + "?" + hash;
			}
			string pattern = String.Join("$", Words());
			pattern = pattern.Replace("|", "&#124;");
			return (sizeRestrict ? "T" : "F") + "?" + (atMost ? "T" : "F") + "?" + size + "?" + type + "?" + pattern;
		}

		private string[] Words() {
			return text.Split(new char[] { ' ', '\t', '$' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Whether a search result (see ChatMessage) answers this query: every word in its path,
		/// within the size limit and of the type asked for; a hash search matches results that
		/// carry the same TTH.
		/// </summary>
		public bool matches(ChatMessage result) {
			string path = result.getField(1).ToLower();
			bool folder = result.getField(2).Length == 0;
			if (IsHashSearch) {
				string hash = text.StartsWith(HashPrefix) ? text : HashPrefix + text;
				return !folder && result.getField(4).StartsWith(hash);
			}
			foreach (string word in Words()) {
				if (path.IndexOf(word.ToLower()) == -1) {
					return false;
				}
			}
			if (type == FolderType) {
				return folder;
			}
			if (type > AnyType && type < typeNames.Length) {
				if (folder || !IsOfType(path, type)) {
					return false;
				}
			}
			if (sizeRestrict && !folder) {
				long resultSize;
				long.TryParse(result.getField(2), out resultSize);
				if (atMost ? resultSize > size : resultSize < size) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Whether a file's path is of a search type: by its extension for types 2..7, any file
		/// for the others.
		/// </summary>
		public static bool IsOfType(string path, int type) {
			return type <= AnyType || type >= typeNames.Length || typeNames[type].Equals(typeOfExtension(Extension(path)));
		}

		private static string Extension(string path) {
			int dot = path.LastIndexOf('.');
			return dot == -1 || path.IndexOf('\\', dot) != -1 ? "" : path.Substring(dot + 1);
		}

		/// <summary>
		/// The type name of a file extension: "Audio", "Compressed", "Document", "Application",
		/// "Picture", "Video", or "???" when unknown. A compound extension ("tar.gz") counts by its
		/// last part.
		/// </summary>
		public static string typeOfExtension(string extension) {
			if (extensionTypes == null) {
				Hashtable table = new Hashtable();
				AddTypes(table, "Audio", "mp3 mp2 wav au aif aiff rm ra mid midi sm ogg oga flac wma aac m4a ape mpc");
				AddTypes(table, "Compressed", "zip arj rar lzh lha gz z arc pak 7z bz2 tar tgz cab ace");
				AddTypes(table, "Document", "doc docx txt wri pdf ps tex rtf odt htm html nfo xls ppt");
				AddTypes(table, "Application", "exe com bat msi pm cmd scr dll");
				AddTypes(table, "Picture", "gif jpg jpeg bmp pcx png wmf psd tif tiff ico svg");
				AddTypes(table, "Video", "mpg mpeg avi asf mov mp4 m4v mkv wmv divx ogv ogm rm vob flv webm 3gp");
				extensionTypes = table;
			}
			if (extension == null) {
				return "???";
			}
			string ext = extension.ToLower();
			int dot = ext.LastIndexOf('.');
			if (dot != -1) {
				ext = ext.Substring(dot + 1);
			}
			string name = (string)extensionTypes[ext];
			return name == null ? "???" : name;
		}

		private static void AddTypes(Hashtable table, string name, string extensions) {
			foreach (string ext in extensions.Split(' ')) {
				if (!table.ContainsKey(ext)) {
					table[ext] = name;
				}
			}
		}
	}
}
