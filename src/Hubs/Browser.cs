/*
 * Controls one window that shows a remote user's shared file tree: a folder tree, a file list for
 * the current folder, back, forward and up history, a token search and download queuing. The
 * constructor builds the folder tree from the copy made by CopyFolders and shows the root. Every
 * later folder change goes through the private Navigate, which records history and refills the
 * list. Each instance sits in a static list of open browsers, which the static methods use to
 * reach every open view. Close takes the instance out of that list and detaches it from its view.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using App.HubConnect;
using eb;
using jk;

namespace App.Hubs
{
	public class Browser
	{
		/// <summary>
		/// Shared by all instances. It is created by the first constructor call, so the static
		/// methods that read it without a null check rely on a browser having been built.
		/// </summary>
		private static NodeList openBrowsers = null;
		private jk.AppSettings.SearchTree root;
		private jk.AppSettings.SearchTree folderRoot;
		private BrowseView view;
		private NodeList history;
		private string remoteUser;
		private int handle;

		public Browser( jk.AppSettings.SearchTree tree, string user, int viewHandle )
		{
			if ( openBrowsers == null )
				openBrowsers = new NodeList();
			history = new NodeList();

			root = tree;
			// The folder tree is filled from this copy. FolderItem.GetFolder maps its nodes back
			// through GetOriginal, so navigation and downloads act on the tree held in root.
			folderRoot = jk.AppSettings.SearchTree.CopyFolders(tree);
			handle = viewHandle;
			// The view must exist before FillFolderTree and Navigate, which both write into it.
			view = App.HubConnect.AppContext.Shared.CreateView(handle);
			remoteUser = user;
			view.SetController(this);
			FillFolderTree(folderRoot, ((TreeView)view.folderTree).Nodes);
			// This first navigation pushes root as history entry 0, so CanGoBack starts false.
			Navigate(root);
			view.fileList.ItemComparer = new FileListItem.ItemComparer(view.fileList);
			openBrowsers.Add(this);

			RestoreSearchHistory(view.searchBox);
			SoundPlayer.PlayEventSound(SoundPlayer.SoundEvent.FileListFinished);
		}
		
		public string RemoteUser
		{
			get { return remoteUser; }
		}
		
		/// <summary>
		/// After Close the view field is null, so further navigation or search on this instance
		/// would fail. The remote user's file list is released from the download queue.
		/// </summary>
		public void Close()
		{
			openBrowsers.Remove(this);
			DirectConnectApp.Shared.DownloadQueue.ReleaseFileList(remoteUser);
			view.SetController(null);
			view = null;
		}
		
		public void Navigate( FolderItem f )
		{
			AssertHelper.Assert(f != null);
			Navigate(f.GetFolder());
		}
		
		public void Navigate( FileListItem f )
		{
			AssertHelper.Assert(f != null);
			Navigate(f.GetFolder());
		}
		
		public void Navigate( jk.AppSettings.SearchTree f )
		{
			Navigate(f, false);
		}
		
		/// <summary>
		/// Recursively adds one FolderItem per child, mirroring the whole subtree. FolderItem
		/// asserts each child is a directory.
		/// </summary>
		private void FillFolderTree( jk.AppSettings.SearchTree from, TreeNodeCollection to )
		{
			jk.AppSettings.SearchTree.ChildEnumerator a = new jk.AppSettings.SearchTree.ChildEnumerator(from);
			while ( a.MoveNext() )
			{
				FolderItem b = new FolderItem(a.Current());
				to.Add(b);
				FillFolderTree(a.Current(), b.Nodes);
			}
		}

		/// <summary>
		/// Navigate uses this count to size the array it hands to AddRange in a single call.
		/// </summary>
		private int CountChildren( jk.AppSettings.SearchTree f )
		{
			jk.AppSettings.SearchTree.ChildEnumerator a = new jk.AppSettings.SearchTree.ChildEnumerator(f);
			int b = 0;
			while ( a.MoveNext() )
				b++;
			return b;
		}
		
		/// <summary>
		/// fromHistory is true only from back and forward, so moving through history never rewrites
		/// it. Redraw is suspended while the list is cleared and refilled.
		/// </summary>
		private void Navigate( jk.AppSettings.SearchTree f, bool fromHistory )
		{
			PushHistory(f, fromHistory);
			AssertHelper.Assert(f != null);
			view.fileList.SuspendRedraw();
			((System.Windows.Forms.ListView)view.fileList).Items.Clear();
			int a = 0;
			FileListItem[] b = new FileListItem[CountChildren(f)];
			jk.AppSettings.SearchTree.ChildEnumerator c = new jk.AppSettings.SearchTree.ChildEnumerator(f);
			while ( c.MoveNext() )
				b[a++] = new FileListItem(c.Current());
			((ListView)view.fileList).Items.AddRange(b);
			view.fileList.ResumeRedraw();
		}
		
		public void back()
		{
			AssertHelper.Assert(CanGoBack());
			historyIndex--;
			Navigate((jk.AppSettings.SearchTree)history.Get(historyIndex), true);
		}
		
		public void forward()
		{
			AssertHelper.Assert(CanGoForward());
			historyIndex++;
			Navigate((jk.AppSettings.SearchTree)history.Get(historyIndex), true);
		}
		
		public void up()
		{
			AssertHelper.Assert(CanGoUp());
			jk.AppSettings.SearchTree a = (jk.AppSettings.SearchTree)history.Get(historyIndex);
			// Going up is a normal navigation: it drops forward history and adds the parent as a
			// new entry.
			Navigate(a.getParent());
		}
		 
		public bool CanGoForward()
		{
			return historyIndex < history.Length() - 1;
		}
		
		public bool CanGoBack()
		{
			return historyIndex > 0;
		}
		
		public bool CanGoUp()
		{
			if ( historyIndex == -1 )
				return false;
			return ((jk.AppSettings.SearchTree)history.Get(historyIndex)).getParent() != null;
		}
		
		private int historyIndex = -1;
		
		/// <summary>
		/// Drops every entry after the current index, then appends at position Length. Example:
		/// with history A,B,C at index 0, navigating to D removes C and B, which leaves A,D at
		/// index 1.
		/// </summary>
		private void PushHistory( jk.AppSettings.SearchTree to, bool fromHistory )
		{
			if ( !fromHistory )
			{
				while ( historyIndex < history.Length() - 1 )
					history.RemoveLast();
				history.Add(history.Length(), to);
				historyIndex++;
			}
		}
		
		/// <summary>
		/// An empty subPath makes the folder's own name the first level under the download
		/// directory.
		/// </summary>
		public void OpenSelectedFolder()
		{
			if ( ((TreeView)view.folderTree).SelectedNode != null )
				Download(((FolderItem)((TreeView)view.folderTree).SelectedNode).GetFolder(), "");
		}
		
		public void DownloadSelected()
		{
			foreach( FileListItem a in ((ListView)view.fileList).SelectedItems )
				Download(a.GetFolder(), "");
		}
		
		/// <summary>
		/// Recurses through directories, adding each folder name and a backslash to subPath. Files
		/// are queued with the download directory preference, subPath and name concatenated as is.
		/// Example: a folder Music holding a.mp3 goes to the download directory plus Music\a.mp3.
		/// </summary>
		private void Download( jk.AppSettings.SearchTree f, string subPath )
		{
			AssertHelper.Assert(f != null && subPath != null);
			// A rejected folder name skips its whole subtree.
			if ( !IsPlainFileName(f.getName()) )
				return;
			if ( f.IsDirectory() )
			{
				jk.AppSettings.SearchTree.ChildEnumerator a = new jk.AppSettings.SearchTree.ChildEnumerator(f);
				while ( a.MoveNext() )
					Download(a.Current(), subPath + f.getName() + @"\");
			}
			else
				DirectConnectApp.Shared.DownloadQueue.QueueDownload(f.GetPath(), remoteUser, f.GetSize(), AppSettings.GetPreferences().GetString("dcDownloadDirectory", AppSettings.DefaultDownloadDirectory()) + subPath + f.getName(), null, null);
		}

		/// <summary>
		/// Rejects null, names that are empty once trailing dots and spaces are trimmed (such as
		/// ".."), and names containing characters the platform forbids in file names, which include
		/// path separators.
		/// </summary>
		private static bool IsPlainFileName( string name )
		{
			return name != null
				&& name.TrimEnd('.', ' ').Length > 0
				&& name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
		}
		
		/// <summary>
		/// Lowercases the text and splits it on single spaces. Consecutive spaces give empty
		/// tokens, which every name contains, so they do not narrow the match. The search runs over
		/// root, so files are found as well as folders.
		/// </summary>
		public bool find( string s )
		{
			char[] c = {' '};
			String[] b = (s.ToLower()).Split(c);
			search = new TokenSearch(b, root);
			return FindNext();
		}
		
		private TokenSearch search = null;
		
		/// <summary>
		/// Each call resumes the current search. When it runs out, search is cleared and later
		/// calls return false until find starts a new one. A match is selected in the folder tree,
		/// its parent folder is shown and added to history, and the match is selected in the list.
		/// </summary>
		public bool FindNext()
		{
			bool a = false;
			if ( search != null )
			{
				jk.AppSettings.SearchTree b = search.NextMatch();
				if ( b != null )
				{
					view.folderTree.SelectPath(b.GetPath(), '\\');
					Navigate(b.getParent(), false);
					view.fileList.SelectItem(b.getName());
					view.fileList.Focus();
					a = true;
				}
				else
					search = null;
			}
			return a;
		}
		
		private class TokenSearch
		{
			private NodeList pendingFolders;
			private Stack enumerators;

			private string[] tokens;
			
			public TokenSearch( string[] searchTokens, jk.AppSettings.SearchTree root )
			{
				tokens = searchTokens;
				enumerators = new Stack();
				enumerators.Push(new jk.AppSettings.SearchTree.ChildEnumerator(root));
				pendingFolders = new NodeList();
			}

			/// <summary>
			/// Each popped enumerator is drained, and every child, folder or file, is tested;
			/// folders are held in pendingFolders. On a match the enumerator is pushed back, so the
			/// next call continues after that child. Held folders are queued only once an
			/// enumerator is exhausted, so all of a folder's direct children are tested before any
			/// of its subfolders.
			/// </summary>
			public jk.AppSettings.SearchTree NextMatch()
			{
				while ( enumerators.Count > 0 )
				{
					jk.AppSettings.SearchTree.ChildEnumerator b = (jk.AppSettings.SearchTree.ChildEnumerator)enumerators.Pop();
					while ( b.MoveNext() )
					{
						jk.AppSettings.SearchTree a = b.Current();
						if ( b.dir() )
							pendingFolders.Add(a);
						if ( matches(a) )
						{
							enumerators.Push(b);
							return a;
						}
					}
					QueuePendingFolders();
				}
				return null;
			}
			
			/// <summary>
			/// pendingFolders prepends, so enumerating it yields the reverse order and pushing
			/// reverses it again. The first folder seen therefore ends on top, and it and its
			/// subfolders are searched before its later siblings.
			/// </summary>
			private void QueuePendingFolders()
			{
				NodeList.Enumerator a = pendingFolders.enumerator();
				while ( a.HasNext() )
				{
					jk.AppSettings.SearchTree b = (jk.AppSettings.SearchTree)a.Next();
					enumerators.Push(new jk.AppSettings.SearchTree.ChildEnumerator(b));
				}
				pendingFolders = new NodeList();
			}
			
			/// <summary>
			/// True when every token is a substring of the lowercased name, in any order. Example:
			/// tokens foo and bar match bar_foo.txt.
			/// </summary>
			private bool matches( jk.AppSettings.SearchTree node )
			{
				string a = node.getName().ToLower();
				bool b = true;
				for ( int c = 0; b && c < tokens.Length; c++ )
					if ( a.IndexOf(tokens[c]) == - 1 )
						b = false;
				return b;
			}
		}
		
		public class FolderItem : TreeNode
		{
			private jk.AppSettings.SearchTree entry;
			
			public FolderItem( jk.AppSettings.SearchTree from )
			{
				AssertHelper.Assert(from.IsDirectory());
				entry = from;
				Text = entry.getName();
				ImageIndex = 20;
				SelectedImageIndex = 13;
			}
			
			public jk.AppSettings.SearchTree GetFolder()
			{
				return entry.GetOriginal();
			}
		}
		
		public class FileListItem : ListViewItem
		{
			private jk.AppSettings.SearchTree entry;
			private long size;
			private bool dir;
			private string typeKey;
			
			public class ItemComparer : IColumnLayout.ListItemComparer
			{
				public ItemComparer( IColumnLayout layout ) : base( layout )
				{
				}
			
				/// <summary>
				/// A folder and a file are ordered by the directory flag alone, whatever the
				/// column; this method returns 1 when only the first is a folder. Column 2 compares
				/// raw sizes rather than the formatted text. Column 1 falls back to the extension
				/// when the type names are equal.
				/// </summary>
				protected override int CompareItems( object a, object b )
				{
					int c = 0;
					FileListItem d = (FileListItem)a;
					FileListItem e = (FileListItem)b;
					if ( d.dir != e.dir )
						c = d.dir ? 1 : -1;
					else
						switch ( SortColumn )
						{
							case 2:
								c = CompareNumbers(d.size, e.size);
								break;
							case 1:
								if ( d.SubItems[1].Text.Equals(e.SubItems[1].Text) )
									c = d.typeKey.CompareTo(e.typeKey);
								else
									c = CompareText(a, b);
								break;
							case 0:
								c = CompareText(d, e);
								break;
							default:
								c = CompareText(a, b);
								break;
						}
					return c;
				}
			}
			
			/// <summary>
			/// Subitem 1 holds the type name and subitem 2 the formatted size, matching the
			/// comparer's columns 1 and 2.
			/// </summary>
			public FileListItem( jk.AppSettings.SearchTree from )
			{
				entry = from;
				typeKey = ISearchHandler.FileTypeResolver.GetExtension(entry.getName());
				dir = from.IsDirectory();
				size = from.GetSize();
				Text = entry.getName();

				if ( dir )
				{
					ImageIndex = 20;
					SubItems.Add(ISearchHandler.FileTypeResolver.FolderTypeName);
				}
				else
				{
					ImageIndex = ISearchHandler.FileTypeResolver.GetImageIndex(Text);
					SubItems.Add(ISearchHandler.FileTypeResolver.GetTypeName(Text));
				}
				SubItems.Add(CoreHelpers.FormatSize(size));
			}
			
			public bool IsDirectory()
			{
				return entry.IsDirectory();
			}

			public jk.AppSettings.SearchTree GetFolder()
			{
				return entry;
			}
			
			public long GetSize()
			{
				return size;
			}
		}

		/// <summary>
		/// Does nothing when the SaveSearchHistory preference is off; that preference defaults to
		/// on.
		/// </summary>
		public static void RestoreSearchHistory( HistoryComboBox box )
		{
			if ( ! DirectConnectApp.Shared.Preferences.GetBool("SaveSearchHistory", true) )
				return;
			box.BeginHistoryUpdate();
			AssertHelper.FillFromString(box.Items, DirectConnectApp.Shared.Preferences.GetString("GUIBrowseViewSearchHistory", ""));
			box.EndHistoryUpdate();
		}
		
		/// <summary>
		/// Adds text to every open browser's search box, then saves the items of the last box
		/// visited. Nothing is saved when no browser is open.
		/// </summary>
		public static void AddSearchHistory( string text )
		{
			if ( openBrowsers != null )
			{
				Browser a = null;
				NodeList.Enumerator b = openBrowsers.enumerator();
				if ( b.HasNext() )
				{
					while ( b.HasNext() )
					{
						a = (Browser)b.Next();
						a.view.searchBox.AddRecentItem(text, 40);
					}
					DirectConnectApp.Shared.Preferences.SetString("GUIBrowseViewSearchHistory", AssertHelper.JoinToString(a.view.searchBox.Items));
				}
			}
		}
		
		public static void SetStatus( string text )
		{
			BrowseView a = null;
			NodeList.Enumerator b = openBrowsers.enumerator();
			while ( b.HasNext() )
			{
				a = ((Browser)b.Next()).view;
				a.fileList.ApplySerialized(text);
			}
		}

		public static void SetWidth( int width )
		{
			BrowseView a = null;
			NodeList.Enumerator b = openBrowsers.enumerator();
			while ( b.HasNext() )
			{
				a = ((Browser)b.Next()).view;
				a.folderTree.Width = width;
			}
		}

		/// <summary>
		/// Closes the view of the first open browser for user through the app context and returns
		/// whether one was found.
		/// </summary>
		public static bool CloseForUser( string user )
		{
			Browser a;
			BrowseView b = null;
			if ( openBrowsers != null )
			{
				NodeList.Enumerator c = openBrowsers.enumerator();
				while ( c.HasNext() )
				{
					a = (Browser)c.Next();
					if ( a.remoteUser.Equals(user) )
					{
						b = a.view;
						break;
					}
				}
			}
			if ( b != null )
				App.HubConnect.AppContext.Shared.CloseView(b);
			return b != null;
		}
	}
}
