using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using App.Hubs;
using ICSharpCode.SharpZipLib.BZip2;

namespace jk
{
	/// <summary>
	/// The index of the shared folders (AppSettings.ShareDatabase): every shared file under its
	/// share path "ShareName\sub\file", the file list that peers download (files.xml.bz2) and the
	/// answers to searches. The folders are read on a background thread (readers wait for it), then
	/// the files are hashed there.
	/// </summary>
	internal class ShareIndex
	{
		/// <summary>
		/// Name of the file list in transfer requests.
		/// </summary>
		internal const string ListName = "files.xml.bz2";

		internal class SharedFile
		{
			internal string SharePath;
			internal string LocalPath;
			internal long Size;
			internal string Hash;
		}

		private readonly ManualResetEvent ready = new ManualResetEvent(false);
		private readonly Hashtable byPath = new Hashtable(StringComparer.OrdinalIgnoreCase);
		private readonly ArrayList files = new ArrayList();
		private readonly ArrayList folderPaths = new ArrayList();
		private readonly Hashtable folders;
		private long totalSize;
		private byte[] listBytes;
		private volatile bool hashed;

		internal ShareIndex(Hashtable folders)
		{
			this.folders = folders == null ? new Hashtable() : (Hashtable) folders.Clone();
			Thread scan = new Thread(this.Scan);
			scan.IsBackground = true;
			scan.Priority = ThreadPriority.BelowNormal;
			scan.Start();
		}

		private void Scan()
		{
			try
			{
				foreach (DictionaryEntry entry in this.folders)
				{
					this.ScanFolder(CoreHelpers.NativePath((string) entry.Value), (string) entry.Key);
				}
			}
			finally
			{
				this.ready.Set();
			}
			foreach (SharedFile file in this.files)
			{
				file.Hash = TigerTree.HashFile(file.LocalPath, file.Size);
			}
			this.hashed = true;
		}

		private void ScanFolder(string folder, string sharePath)
		{
			string[] names;
			this.folderPaths.Add(sharePath);
			try
			{
				foreach (string dir in Directory.GetDirectories(folder))
				{
					this.ScanFolder(dir, sharePath + "\\" + Path.GetFileName(dir));
				}
				names = Directory.GetFiles(folder);
			}
			catch (Exception)
			{
				return;
			}
			foreach (string name in names)
			{
				SharedFile file = new SharedFile();
				file.LocalPath = name;
				file.SharePath = sharePath + "\\" + Path.GetFileName(name);
				try
				{
					file.Size = new FileInfo(name).Length;
				}
				catch (Exception)
				{
					continue;
				}
				this.files.Add(file);
				this.byPath[file.SharePath] = file;
				this.totalSize += file.Size;
			}
		}

		/// <summary>
		/// Waits (at most the given time) until the folders are read; false if they are not yet.
		/// </summary>
		internal bool WaitReady(int milliseconds)
		{
			return this.ready.WaitOne(milliseconds);
		}

		internal long TotalSize
		{
			get
			{
				return this.WaitReady(0) ? this.totalSize : 0;
			}
		}

		/// <summary>
		/// The shared file with this share path, or null.
		/// </summary>
		internal SharedFile Find(string sharePath)
		{
			this.WaitReady(Timeout.Infinite);
			return (SharedFile) this.byPath[sharePath.Replace('/', '\\')];
		}

		/// <summary>
		/// The file list as peers receive it: bzip2-compressed XML, a Directory element per folder
		/// and a File element (Name, Size, TTH once hashed) per file. It is kept once all files
		/// are hashed.
		/// </summary>
		internal byte[] FileList()
		{
			this.WaitReady(Timeout.Infinite);
			lock (this)
			{
				byte[] list = this.listBytes;
				if (list == null)
				{
					bool complete = this.hashed;
					AppSettings.SearchTree root = new AppSettings.SearchTree(null, "", true);
					foreach (SharedFile file in this.files)
					{
						string[] parts = file.SharePath.Split('\\');
						AppSettings.SearchTree folder = root;
						for (int i = 0; i < parts.Length - 1; i++)
						{
							folder = folder.Folder(parts[i]);
						}
						new AppSettings.SearchTree(folder, parts[parts.Length - 1], false).SetFile(file.Size, file.Hash);
					}
					MemoryStream xml = new MemoryStream();
					XmlWriterSettings settings = new XmlWriterSettings();
					settings.Encoding = new UTF8Encoding(false);
					using (XmlWriter writer = XmlWriter.Create(xml, settings))
					{
						writer.WriteStartElement("FileListing");
						writer.WriteAttributeString("Version", "1");
						root.WriteXml(writer);
						writer.WriteEndElement();
					}
					MemoryStream packed = new MemoryStream();
					BZip2.Compress(new MemoryStream(xml.ToArray()), packed, true, 9);
					list = packed.ToArray();
					if (complete)
					{
						this.listBytes = list;
					}
				}
				return list;
			}
		}

		/// <summary>
		/// Parses a file list made by FileList() into a tree.
		/// </summary>
		internal static AppSettings.SearchTree ParseFileList(byte[] data)
		{
			MemoryStream xml = new MemoryStream();
			BZip2.Decompress(new MemoryStream(data), xml, true);
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(new MemoryStream(xml.ToArray()));
			AppSettings.SearchTree root = new AppSettings.SearchTree(null, "", true);
			root.ReadXml(doc.DocumentElement);
			return root;
		}

		/// <summary>
		/// Files matching a $Search: every word in the share path (case folded) and of the search
		/// type (SearchQuery.IsOfType), or the given TTH, within the size limit (sizeLimit 0 = none,
		/// atMost true = at most that size). The folder type (8) gives the share paths of the
		/// folders whose path holds every word.
		/// </summary>
		internal ArrayList Search(string[] words, int type, string tth, long sizeLimit, bool atMost, int max)
		{
			ArrayList found = new ArrayList();
			if (!this.WaitReady(0))
			{
				return found;
			}
			if (type == 8)
			{
				foreach (string folder in this.folderPaths)
				{
					if (found.Count < max && HasWords(folder, words))
					{
						found.Add(folder);
					}
				}
				return found;
			}
			foreach (SharedFile file in this.files)
			{
				if (found.Count >= max)
				{
					break;
				}
				if (tth != null)
				{
					if (tth == file.Hash)
					{
						found.Add(file);
					}
					continue;
				}
				if (sizeLimit > 0 && (atMost ? file.Size > sizeLimit : file.Size < sizeLimit))
				{
					continue;
				}
				if (SearchQuery.IsOfType(file.SharePath, type) && HasWords(file.SharePath, words))
				{
					found.Add(file);
				}
			}
			return found;
		}

		private static bool HasWords(string sharePath, string[] words)
		{
			string path = sharePath.ToLowerInvariant();
			foreach (string word in words)
			{
				if (word.Length > 0 && path.IndexOf(word.ToLowerInvariant(), StringComparison.Ordinal) < 0)
				{
					return false;
				}
			}
			return true;
		}
	}
}
