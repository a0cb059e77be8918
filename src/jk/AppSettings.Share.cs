using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace jk
{
	public static partial class AppSettings
	{
		private static int sizeMessages;

		/// <summary>
		/// The index of the shared folders saved in the preferences (the folders table of
		/// TransfersFile()), read in the background; ConnectionOptions takes it.
		/// </summary>
		public static object ShareDatabase()
		{
			return new ShareIndex(LoadTransferDirs(TransfersFile()));
		}

		/// <summary>
		/// The upload slots announced in our client tag (UserInfo.SetSpeed): those of the
		/// preferences, or "0" while no folder is shared.
		/// </summary>
		public static string InferSpeed(Hashtable dirs)
		{
			if (dirs.Count == 0)
			{
				return "0";
			}
			return "" + GetPreferences().GetInt("dcMaxUploads", 1, 32, 4);
		}

		private static long FolderSize(string folder)
		{
			long total = 0;
			try
			{
				foreach (string file in Directory.GetFiles(CoreHelpers.NativePath(folder), "*", SearchOption.AllDirectories))
				{
					total += new FileInfo(file).Length;
				}
			}
			catch (Exception)
			{
			}
			return total;
		}

		/// <summary>
		/// Computes the size of the folder in the background and returns at once a message number
		/// (0xC000..0xFFFF). When the size is known, the window with the given handle gets that
		/// message through its WndProc, on its UI thread, with the high 32 bits of the byte count in
		/// WParam and the low 32 bits in LParam.
		/// </summary>
		public static int tqb(string folder, int windowHandle)
		{
			int message = 0xc000 + (Interlocked.Increment(ref sizeMessages) & 0x3fff);
			Thread scan = new Thread(delegate ()
			{
				long bytes = FolderSize(folder);
				Control window = Control.FromHandle(new IntPtr(windowHandle));
				if (window == null || window.IsDisposed)
				{
					return;
				}
				try
				{
					window.BeginInvoke((MethodInvoker) delegate ()
					{
						Message m = Message.Create(window.Handle, message, new IntPtr((int) (bytes >> 32)), new IntPtr((int) (uint) bytes));
						typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic)
							.Invoke(window, new object[] { m });
					});
				}
				catch (InvalidOperationException)
				{
				}
			});
			scan.IsBackground = true;
			scan.Start();
			return message;
		}

		/// <summary>
		/// A node of a user's file list as Browser shows it: the root (no name, no parent), folders
		/// and files. CopyFolders makes a copy with the folders only, whose nodes lead back to the
		/// full tree through GetOriginal.
		/// </summary>
		public class SearchTree
		{
			private string name;
			private SearchTree parent;
			private ArrayList children = new ArrayList();
			private long size;
			private bool directory;
			private string hash;
			private SearchTree original;

			internal SearchTree(SearchTree parent, string name, bool directory)
			{
				this.parent = parent;
				this.name = name;
				this.directory = directory;
				this.original = this;
				if (parent != null)
				{
					parent.children.Add(this);
				}
			}

			public static SearchTree CopyFolders(SearchTree tree)
			{
				return CopyFolders(tree, null);
			}

			private static SearchTree CopyFolders(SearchTree from, SearchTree parent)
			{
				SearchTree copy = new SearchTree(parent, from.name, true);
				copy.size = from.size;
				copy.original = from;
				foreach (SearchTree child in from.children)
				{
					if (child.directory)
					{
						CopyFolders(child, copy);
					}
				}
				return copy;
			}

			public string getName()
			{
				return this.name;
			}

			/// <summary>
			/// The path in the user's share: the names from below the root to this node joined by
			/// backslashes ("" for the root).
			/// </summary>
			public string GetPath()
			{
				if (this.parent == null)
				{
					return "";
				}
				string above = this.parent.GetPath();
				return above.Length == 0 ? this.name : above + "\\" + this.name;
			}

			/// <summary>
			/// The file's size, or the total of a folder's files.
			/// </summary>
			public long GetSize()
			{
				return this.size;
			}

			public bool IsDirectory()
			{
				return this.directory;
			}

			public SearchTree getParent()
			{
				return this.parent;
			}

			public SearchTree GetOriginal()
			{
				return this.original;
			}

			internal string Hash
			{
				get
				{
					return this.hash;
				}
			}

			/// <summary>
			/// The node at the given path below this one ("folder\\file"), or null.
			/// </summary>
			internal SearchTree Find(string path)
			{
				SearchTree node = this;
				foreach (string part in path.Split('\\'))
				{
					SearchTree next = null;
					foreach (SearchTree child in node.children)
					{
						if (child.name == part)
						{
							next = child;
							break;
						}
					}
					if (next == null)
					{
						return null;
					}
					node = next;
				}
				return node;
			}

			/// <summary>
			/// The child folder with this name, made when missing.
			/// </summary>
			internal SearchTree Folder(string folderName)
			{
				foreach (SearchTree child in this.children)
				{
					if (child.directory && child.name == folderName)
					{
						return child;
					}
				}
				return new SearchTree(this, folderName, true);
			}

			/// <summary>
			/// Sets a file's size and hash and adds the size to every folder above it.
			/// </summary>
			internal void SetFile(long fileSize, string rootHash)
			{
				this.size = fileSize;
				this.hash = rootHash;
				for (SearchTree up = this.parent; up != null; up = up.parent)
				{
					up.size += fileSize;
				}
			}

			internal void WriteXml(XmlWriter writer)
			{
				foreach (SearchTree child in this.children)
				{
					writer.WriteStartElement(child.directory ? "Directory" : "File");
					writer.WriteAttributeString("Name", child.name);
					if (child.directory)
					{
						child.WriteXml(writer);
					}
					else
					{
						writer.WriteAttributeString("Size", child.size.ToString());
						if (child.hash != null)
						{
							writer.WriteAttributeString("TTH", child.hash);
						}
					}
					writer.WriteEndElement();
				}
			}

			internal void ReadXml(XmlElement element)
			{
				foreach (XmlNode node in element.ChildNodes)
				{
					XmlElement child = node as XmlElement;
					if (child == null)
					{
						continue;
					}
					if (child.Name == "Directory")
					{
						new SearchTree(this, child.GetAttribute("Name"), true).ReadXml(child);
					}
					else if (child.Name == "File")
					{
						long fileSize;
						long.TryParse(child.GetAttribute("Size"), out fileSize);
						string rootHash = child.GetAttribute("TTH");
						new SearchTree(this, child.GetAttribute("Name"), false).SetFile(fileSize, rootHash.Length > 0 ? rootHash : null);
					}
				}
			}

			/// <summary>
			/// Walks the children of a node in list order.
			/// </summary>
			public class ChildEnumerator
			{
				private SearchTree parent;
				private int index = -1;

				public ChildEnumerator(SearchTree parent)
				{
					this.parent = parent;
				}

				public bool MoveNext()
				{
					return ++this.index < this.parent.children.Count;
				}

				public SearchTree Current()
				{
					return (SearchTree) this.parent.children[this.index];
				}

				/// <summary>
				/// True when the current child is a folder.
				/// </summary>
				public bool dir()
				{
					return this.Current().IsDirectory();
				}
			}
		}
	}
}
