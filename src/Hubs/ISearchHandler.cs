/*
 * Holds two pieces of the search and operator-command interface. The first is a tree of operator
 * commands that can be read from and written to matching "OperatorCommand"/"Children" XML. It is
 * shown as indented rows in a list view, and each entry becomes a clickable menu entry that sends
 * chat text to the current connection's remote user. ISearchHandler drives one search tab.
 * RunSearch turns the tab's controls into a SearchQuery stored as current, and AddResult admits
 * only incoming results that match it. Each admitted result becomes a FileTypeResolver row and is
 * also grouped by user, so later ping times can update all of that user's rows.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using App.HubConnect;
using AppContext = App.HubConnect.AppContext;
using eb;
using jk;

namespace App.Hubs
{
	//
	// An operator command
	//
	public class OpMenuItem : ListViewItem
	{
		//
		// An operator menu item
		//

		public class MenuItem : bd.bg.ClickableMenuItem
		{
			/// <summary>
			/// Copied from the command when the menu entry is built, so later edits to the
			/// OpMenuItem do not reach an existing menu.
			/// </summary>
			string message;
			string user;
			bool privateMessage;
			bool container;

			public MenuItem(OpMenuItem cmd) : base()
			{
				Icon = AssertHelper.LoadImage(cmd.IconPath);
				Text = cmd.Name;
				user = cmd.TargetUser;
				message = cmd.Command;
				// Only the exact type "Private Message" sends privately; any other type goes to
				// the main chat.
				privateMessage = cmd.messageType.Equals("Private Message");
				// A non-null child list marks a group: it gets one submenu entry per child, built
				// recursively, and its own click sends nothing.
				container = cmd.Children != null;
				if (container)
				{
					foreach (OpMenuItem item in cmd.Children)
					{
						MenuItems.Add(new MenuItem(item));
					}
				}
			}
			
			protected override void OnClick(EventArgs e)
			{
				// Sending needs the current connection, its remote user name and its session; if
				// any is missing nothing is sent, but the base click still runs.
				if (!container)
				{
					ConnectionState host = AppContext.Shared.CurrentConnection;
					if (host != null)
					{
						string name = host.RemoteUser;
						HubSession session = host.Context;
						if (session != null && name != null)
						{
							// For private messages the target user also goes through cleanup, so a
							// target of "<selected>" addresses the selected user.
							if (privateMessage)
								session.SendPrivate(cleanup(user, name), cleanup(message, name));
							else
								session.SendChat(cleanup(message, name));
						}
					}
				}
				base.OnClick(e);
			}

			private String cleanup(string message, string user)
			{
				// Substitution runs before the bar replacement, so a bar inside the inserted name
				// is changed too; e.g. "!kick <selected> a|b" with user "bob" gives "!kick bob
				// a_b".
				return message.Replace("<selected>", user).Replace("|", "_");
			}
		}

		string name;
		string targetUser;
		string command;
		string messageType;
		string iconPath;
		Image image;
		/// <summary>
		/// Indentation level, used only to build the display text.
		/// </summary>
		int depth;
		/// <summary>
		/// Null for leaf commands and separators and a list for groups; this null test is what
		/// tells the two apart in display, XML writing, list filling, clearing and menu building.
		/// </summary>
		ArrayList children;

		/// <summary>
		/// Name "-" with empty fields is exactly what Separator recognises.
		/// </summary>
		public OpMenuItem() : base()
		{
			children = null;
			init("-", "", "", "", "");
		}

		public OpMenuItem(string name) : base()
		{
			children = new ArrayList();
			init(name, "", "", "", "");
		}

		public OpMenuItem(string name, string iconPath, string command, string targetUser, string messageType) : base()
		{
			children = null;
			init(name, iconPath, command, targetUser, messageType);
		}

		private void init(string name, string iconPath, string command, string targetUser, string messageType)
		{
			// Creates the second column that the TargetUser setter writes into; without it the
			// setter would index past the item's sub-items.
			SubItems.Add("");

			// Order matters: Name is set last because its setter calls updateName, which for
			// leaves reads TargetUser, IconPath and Command through Separator.
			depth    = 0;
			IconPath  = iconPath;
			Command  = command;
			TargetUser = targetUser;
			Name = name;
			MessageType = messageType;
		}

		//
		// Accessors
		//

		public bool Separator { get {
			// A group named "-" is not drawn as a separator, because updateName checks Children
			// first.
			return TargetUser.Length == 0 &&
				IconPath.Length  == 0 &&
				Command.Length    == 0 && Name.Equals("-"); } }
		
		public int Depth { get {
			return depth; } set {
			depth = value;
			updateName(); } }

		public new string Name { get {
			return name; } set {
			name = value;
			updateName(); } }

		/// <summary>
		/// Builds the row text as four spaces per depth level followed by the name; e.g. a group
		/// "Kick" at depth 2 shows as eight spaces then "&lt;Kick&gt;".
		/// </summary>
		internal void updateName()
		{
			string s = "";
			for (int x = 0; x < depth; x++)
			{
				s += "    ";
			}
			if (Children != null)
			{
				s += ("<" + name + ">");
			}
			else if (Separator)
			{
				s += "------------";
			}
			else
			{
				s += name;
			}
			Text = s;
		}
		
		public Image Image { get {
			return image; } }
		
		public string IconPath { get {
			return iconPath; } set {
			iconPath = value;
			// The previous image is disposed before a new one is loaded, so each change of path
			// releases the old image; a null path leaves no image.
			if (image != null)
			{
				image.Dispose();
				image = null;
			}
			if (iconPath != null)
			{
				image = AssertHelper.LoadImage(iconPath);
			}
		}}

		public string MessageType { get {
			return messageType; } set {
			messageType = value; } }
			
		public string Command { get {
			return command; } set {
			command = value; } }
		
		public string TargetUser { get {
			return targetUser; } set {
			targetUser = value;
			// The target user is mirrored into the second column.
			SubItems[1].Text = targetUser; } }

		public ArrayList Children { get {
			return children; } }

		//
		// Write out to XML
		//
		
		public void write(XmlWriter w)
		{
			w.WriteStartElement("OperatorCommand");
			w.WriteAttributeString("Name", Name);
				
			// Leaves write all their attributes; groups write only Name and a nested Children
			// element, which is the split ReadTree expects when reading back.
			if (children == null)
			{
				w.WriteAttributeString("TargetUser", TargetUser);
				w.WriteAttributeString("Command", Command);
				w.WriteAttributeString("IconPath", IconPath);
				w.WriteAttributeString("MessageType", messageType);
			}
			else
			{
				w.WriteStartElement("Children");
				foreach (OpMenuItem child in children)
				{
					child.write(w);
				}
				w.WriteEndElement();
			}
			w.WriteEndElement();
		}

		//
		// Add Ourself and all children to a ListView
		//

		public void AddTo(IColumnLayout l)
		{
			((ListView)l).Items.Add(this);
			// Adds in pre-order, so each group row comes right before its descendants and the
			// depth indentation shows the tree in a flat list.
			if (children != null)
			{
				foreach (OpMenuItem child in children)
				{
					child.AddTo(l);
				}
			}
		}

		//
		// Remove all children
		//

		public void ClearTree()
		{
			// Empties descendants depth-first, then this node's own list; the node itself remains
			// a group because its list stays non-null.
			if (children != null)
			{
				foreach (OpMenuItem child in children)
				{
					child.ClearTree();
				}
				children.Clear();
			}
		}

		/// <summary>
		/// Each Depth assignment refreshes the row text, so a whole subtree is re-indented in one
		/// pass.
		/// </summary>
		private void reset(int d)
		{
			Depth = d;
			if (children != null)
			{
				foreach (OpMenuItem child in children)
				{
					child.reset(d + 1);
				}
			}
		}
			
		//
		// Recursively read from an XmlNode
		//

		public static OpMenuItem ReadTree(XmlNode node)
		{
			OpMenuItem newCommand = ReadTree(node, null);
			
			// Depths are assigned only once the tree is complete, starting at 0 for the root; null
			// means the node was not a usable command.
			if (newCommand != null)
				newCommand.reset(0);
				
			return newCommand;
		}

		private static OpMenuItem ReadTree(XmlNode node, OpMenuItem parent)
		{
			OpMenuItem newCommand = null;
			
			// Any other element name yields null, and such nodes (including text or comment nodes
			// under Children) are skipped without being attached.
			if (node.Name.Equals("OperatorCommand"))
			{
				XmlNode name       = node.Attributes["Name"];
				XmlNode targetUser = node.Attributes["TargetUser"];
				XmlNode command    = node.Attributes["Command"];
				XmlNode path       = node.Attributes["IconPath"];
				XmlNode messageType= node.Attributes["MessageType"];
				
				// A leaf needs all five attributes; without them, a node with a Name and any child
				// nodes becomes a group, and anything else yields null.
				if (name != null && path != null && command != null && targetUser != null && messageType != null)
				{
					newCommand = new OpMenuItem(name.Value, path.Value, command.Value, targetUser.Value, messageType.Value);
					// Each new node attaches itself to its parent, so the recursive calls below
					// build the child lists without using their return values.
					if (parent != null)
						parent.Children.Add(newCommand);
				}
				else if (name != null && node.ChildNodes.Count > 0)
				{
					newCommand = new OpMenuItem(name.Value);
					
					if (parent != null)
						parent.Children.Add(newCommand);

					newCommand.children = new ArrayList();

					foreach(XmlNode childNode in node.ChildNodes)
					{
						// Only the Children element is read; other child nodes are ignored, so a
						// group with no valid commands inside stays an empty group.
						if (childNode.Name.Equals("Children"))
						{
							foreach(XmlNode child in childNode.ChildNodes)
							{
								ReadTree(child, newCommand);
							}
						}
					}
				}
			}
			return newCommand;
		}
	}

	//
	// Class to Display Search User Interface
	//

	public class ISearchHandler
	{
		/// <summary>
		/// The type combo index plus one gives the query type, so index 0 maps to AnyType and index
		/// 7 maps to FolderType.
		/// </summary>
		private const int AnyType = 1;
		/// <summary>
		/// Compared with the query type to decide folder results and the tab name.
		/// </summary>
		private const int FolderType = 8;

		private SearchView view;
		/// <summary>
		/// Identifies this tab when it asks the shared context to rename it.
		/// </summary>
		int handle;

		/// <summary>
		/// Maps the user name (result field 0) to a NodeList of that user's result rows, so ping
		/// times can update every row of a user.
		/// </summary>
		Hashtable resultsByUser;

		public string QueryText { set { AssertHelper.Assert(value != null); view.SearchBox.Text = value; } }

		private SearchQuery Query { get {
			// Built anew on every read from the controls' current state; the type comes from the
			// combo only while the type box is checked.
			SearchQuery query = new SearchQuery(view.SearchBox.Text);
			query.setSize(view.GetSizeLimit());
			query.setSizeRestrict(view.SizeCheckBox.Checked);
			query.setAtMost(view.SizeTypeCombo.Text.Equals("At most"));
			if (view.TypeCheckBox.Checked)
				query.setType(view.TypeCombo.SelectedIndex + 1);
			else
				query.setType(AnyType);

			return query;
		} }

		/// <summary>
		/// Query of the last search; null until RunSearch runs, and while null AddResult drops
		/// every result.
		/// </summary>
		private SearchQuery current = null;

		//
		// Initialize me
		//

		public ISearchHandler(int h)
		{
			handle = h;
			resultsByUser = new Hashtable();

			view = AppContext.Shared.createSearchTab(h);
			view.SetSearchHandler(this);
			// The info panel's update event is routed to resetSearch, so each RequestUpdate
			// recomputes the panel text.
			view.InfoPanel.UpdateRequested += new EventHandler(onDrop);

			// Copies the main search box's history into this tab, appending at the end so the
			// order is kept.
			IEnumerator e = AppContext.Shared.MainForm.GetSearchBox().Items.GetEnumerator();
			while (e.MoveNext())
				view.SearchBox.InsertItem(view.SearchBox.Items.Count, (string) e.Current);

			LoadSettings();

			view.ResultsList.SelectedIndexChanged += new EventHandler(OnResultSelectionChanged);
			view.ResultsList.ItemComparer = new FileTypeResolver.ResultListSorter(view.ResultsList);

			view.InfoPanel.RequestUpdate();
		}

		//
		// Called when a new item is selected
		//

		public void OnResultSelectionChanged(Object o, EventArgs e)
		{
			view.InfoPanel.RequestUpdate();
		}


		//
		// Called when Text is Dropped
		//

		private void onDrop(Object o, EventArgs e)
		{
			resetSearch();
		}

		//
		// Refresh the view
		//

		public void Show()
		{
			view.RefreshSearchState();
		}

		public void ShowQuery(ISearchHandler search, SearchQuery query)
		{
			// The search argument is not used; only the query text is added to this tab's history.
			SearchPanel.Shared.AddHistoryItem(view.SearchBox, query.GetQueryText());
			view.InfoPanel.RequestUpdate();
		}

		public void UpdateUserTime(string user, long time)
		{
			AssertHelper.Assert(user != null);
			// Ignored unless ping display is on and the user has results; then every row of that
			// user gets the time.
			if (view.PingCheckBox.Checked && resultsByUser.Contains(user))
			{
				NodeList.Enumerator e = new NodeList.Enumerator((NodeList)resultsByUser[user]);
				while (e.HasNext())
				{
					((FileTypeResolver)e.Next()).SetResponseTime(time);
				}
			}
		}

		//
		// Unregister
		//

		public void Detach()
		{
			// After this the view is gone, so any later call that touches the view fails; Detach
			// must be the last call.
			SearchPanel.Shared.RemoveTab(this);
			view.InfoPanel.UpdateRequested -= new EventHandler(onDrop);
			view.ResultsList.SelectedIndexChanged -= new EventHandler(OnResultSelectionChanged);
			view = null;
		}

		//
		// Save settings for next time
		//

		public void SaveSettings()
		{
			// Writes the same keys that LoadSettings reads; the type combo is kept by its text
			// rather than its index.
			PreferenceStore prefs = AppSettings.GetPreferences();
			prefs.SetBool("GUISearchCHKPing.checked", view.PingCheckBox.Checked);
			prefs.SetBool("GUISearchCHKSize.checked", view.SizeCheckBox.Checked);
			prefs.SetBool("GUISearchCHKSlots.checked", view.SlotsCheckBox.Checked);
			prefs.SetBool("GUISearchCHKType.checked", view.TypeCheckBox.Checked);
			prefs.SetString("GUISearchCMBSizeType.text", view.SizeTypeCombo.Text);
			prefs.SetString("GUISearchCMBType.text", view.TypeCombo.Text);
			prefs.putLong("GUISearchByteSize", view.GetSizeLimit());
		}


		//
		// Restore settings from previously
		//

		public void LoadSettings()
		{
			PreferenceStore prefs = AppSettings.GetPreferences();
			view.SizeTypeCombo.Text = prefs.GetString("GUISearchCMBSizeType.text", "At least");
			view.TypeCombo.Text = prefs.GetString("GUISearchCMBType.text", "Any");
			view.SetSizeLimit(prefs.getLong("GUISearchByteSize", 0L, 1099511627776L, 1048576L));
			// The boxes come last: changing the combos and the size text checks them.
			view.PingCheckBox.Checked = prefs.GetBool("GUISearchCHKPing.checked", true);
			view.SizeCheckBox.Checked = prefs.GetBool("GUISearchCHKSize.checked", false);
			view.SlotsCheckBox.Checked = prefs.GetBool("GUISearchCHKSlots.checked", true);
			view.TypeCheckBox.Checked = prefs.GetBool("GUISearchCHKType.checked", false);
		}

		//
		// Clear the size and type filters
		//

		public void ResetFilters()
		{
			view.SizeCheckBox.Checked = false;
			view.TypeCheckBox.Checked = false;
		}

		//
		// Search for an exact match
		//

		public void SetExactMatch()
		{
			view.TypeCheckBox.Checked = true;
			view.TypeCombo.Text = "Exact Match";
		}

		private void resetSearch() 
		{
			// Checks run in priority order: a connected but disabled search asks to wait, no
			// connection asks to connect, results or a retry show counts, otherwise a prompt.
			if (view.IsSearchDisabled() && SearchView.Connected)
			{
				view.InfoPanel.IdentityText = "Please Wait Before Searching Again";
				view.InfoPanel.DescriptionText = "";
			}
			else if (!SearchView.Connected)
			{
				view.InfoPanel.IdentityText = "Please Connect to a Hub Before Searching";
				view.InfoPanel.DescriptionText = "";
			}
			else if (view.CanRetrySearch() || view.ResultsList.Items.Count > 0)
			{
				int count = 0;
				IEnumerator i = view.ResultsList.SelectedItems.GetEnumerator();
				if (i.MoveNext())
				{
					long size = 0;
					do
					{
						// Sums the sizes of the selected rows; e.g. two selected rows of 1 KB and
						// 3 KB give "2 Items " followed by the formatted 4 KB.
						size += ((FileTypeResolver)i.Current).Size;
					}
					while (i.MoveNext());
					count = view.ResultsList.SelectedItems.Count;
					view.InfoPanel.DescriptionText = count + (count == 1 ? " Item " : " Items ") + CoreHelpers.FormatSize(size);
				}
				else
				{
					view.InfoPanel.DescriptionText = "";
				}
				count = view.ResultsList.Items.Count;
				// Shows the total row count, singular only for exactly one.
				view.InfoPanel.IdentityText = (view.ResultsList.Items.Count + (count == 1 ? " Result" : " Results"));
			}
			else
			{
				view.InfoPanel.IdentityText = "Enter Your Query";
				view.InfoPanel.DescriptionText = "";
			}
		}
		
		public bool AnySelectedUserConnected() {
            // Stops at the first selected row whose user is found in any hub; an empty selection
            // gives false.
            bool pingable = false;

            IEnumerator e = view.ResultsList.SelectedItems.GetEnumerator();
            while (e.MoveNext()) {
	            FileTypeResolver rs = (FileTypeResolver) e.Current;
	            if (HubSession.UserExistsAnywhere(rs.RemoteUser)) {
		            pingable = true;
		            break;
	            }
            }
            return pingable;
        }

		public void AddResult(ChatMessage result)
		{
			// Results not matching the last query are dropped, and with the slots box checked, so
			// are results with zero or unparsable free slots.
			if (current != null && current.matches(result))
			{
				if (!view.SlotsCheckBox.Checked || FileTypeResolver.ParseSlots(result) > 0)
				{
					// Whether the row is treated as a folder result follows the current query's
					// type, not the result itself.
					FileTypeResolver r = new FileTypeResolver(result, view.PingCheckBox.Checked, current.getType() == FolderType);
					
					string user = result.getField(0);
					if (!resultsByUser.Contains(user))
						resultsByUser.Add(user, new NodeList());
					((NodeList)resultsByUser[user]).Add(r);
					view.ResultsList.Items.Add(r);
					
					view.InfoPanel.RequestUpdate();
					
					view.RequestDock(69);
				}
			}
		}

		public void ClearQuery() 
		{
			view.SearchBox.Text = "";
			// Clears the text first and then the stored history entries.
			view.SearchBox.Clear();
		}
		
		public void SetSearchState(bool enabled, bool retry)
		{
			view.SetSearchEnabled(enabled, retry);
		}
		
		private string imposeLimit()
		{
			bool isFolder = current != null && current.getType() == FolderType;
			string query  = "";
			if (isFolder)
				query  = "Searching";
			else
				query = view.SearchBox.Text;
			
			// Tab names keep at most 10 characters; e.g. "holiday photos" becomes "holiday ph".
			if (query.Length > 10)
				query = query.Substring(0, 10);
		
			return query;
		}

		//
		// Search	
		//

		public void RunSearch()
		{		
			// Blank or whitespace text starts no search, but the settings are saved either way.
			if (view.SearchBox.Text.Trim().Length > 0)
			{
				resultsByUser.Clear();
				view.ResultsList.Items.Clear();
				resetSearch();
				
				// Old rows and groups are cleared before current is replaced, so results for the
				// new query never mix with the previous ones.
				current = Query;
				AppContext.Shared.setSearchTabName(handle, imposeLimit());
				SearchPanel.Shared.execute(this, current, view.HubFilter);
	
				view.InfoPanel.RequestUpdate();
				
				DirectConnectApp.Shared.Preferences.SetBool("pingSearchResults", view.PingCheckBox.Checked);
			}
			SaveSettings();
		}
		
		//
		// Select the users of the results in their hubs
		//

		public void MessageSelected()
		{
			IEnumerator e = view.ResultsList.SelectedItems.GetEnumerator();
			while (e.MoveNext())
			{
				FileTypeResolver rs = (FileTypeResolver) e.Current;
				// Users not found in any hub are skipped.
				if (HubSession.UserExistsAnywhere(rs.RemoteUser)) {
					HubSession.SelectUserAcrossHubs(rs.RemoteUser);
				}
			}
		}

		//
		// Download
		//

		public void DownloadSelected()
		{
			IEnumerator i = view.ResultsList.SelectedItems.GetEnumerator();
			while (i.MoveNext())
				download((FileTypeResolver) i.Current);
		}

		//
		//  Browse
		//
		public void BrowseSelected()
		{
			IEnumerator i = view.ResultsList.SelectedItems.GetEnumerator();
			while (i.MoveNext())
			{
				FileTypeResolver rs = (FileTypeResolver) i.Current;
				// Sent for every selected row, with no check that the user is present.
				HubSession.SendToUserInHubs(rs.RemoteUser, null, rs.RemotePath, true);
			}
		}
		
		private void download(FileTypeResolver r)
		{
			// Directory rows are requested the same way as browsing instead of being queued.
			if (r.Directory)
			{
				HubSession.SendToUserInHubs(r.RemoteUser, null, r.RemotePath, true);
			}
			else
			{
				// The file name is appended directly with no separator, so the stored directory
				// must end with one. A name holding "/" keeps only its last part, so the file stays
				// in that directory.
				string destination = AppSettings.GetPreferences().GetString("dcDownloadDirectory",
					AppSettings.DefaultDownloadDirectory()) + r.FileName.Substring(r.FileName.LastIndexOf('/') + 1);

				DirectConnectApp.Shared.DownloadQueue.QueueDownload(r.SourcePath, r.RemoteUser, r.Size, destination,
						                     r.Detail, r.RemotePath); 
			}
		}

		//
		// A formated search result
		//

		public class FileTypeResolver : ListViewItem
		{
			public static int ParseSlots(ChatMessage result)
			{
				// Takes the text before "/" in field 3 (e.g. "3/5" gives 3); a null part gives 0,
				// and a non-numeric one is converted with 0 as fallback.
				string f = result.getField(3);
				f = CoreHelpers.TextBefore(f, "/");
				if (f == null)
					return 0;
				return AssertHelper.ToInt32(f, 0);
			}

			//
			// Hash codes for each category
			//

			public static void InitializeTypeIndexes()
			{
				// Builds the shared table from type name to image index; it may run only once and
				// is called lazily by GetImageIndex.
				AssertHelper.Assert(type == null);
				type = new Hashtable();
				type.Add(UnknownTypeName, 25);
				type.Add("Audio", 27);
				type.Add("Compressed", 28);
				type.Add("Document", 19);
				type.Add("Application", 26);
				type.Add("Picture", 29);
				type.Add("Video", 52);
				type.Add(FolderTypeName, 20);
			}
			
			//
			// Retune an ImageIndex depending on the type of the file
			//
			
			public static int GetImageIndex(ChatMessage result)
			{
				AssertHelper.Assert(result != null);

				if (type == null)
					InitializeTypeIndexes();
				
				string s = GetTypeName(result);
				if (type.Contains(s))
					return (int) type[s];

				// Names missing from the table get the same index as UnknownTypeName.
				return 25;
			}

			public static int GetImageIndex(string fileName)
			{
				AssertHelper.Assert(fileName != null);

				if (type == null)
					InitializeTypeIndexes();
				
				string s = GetTypeName(fileName);
				if (type.Contains(s))
					return (int) type[s];

				return 25;
			}

			//
			// Get content type of a file
			//

			public static string GetTypeName(string fileName)
			{
				return SearchQuery.typeOfExtension(GetExtension(fileName));
			}

			//
			// Return the content type
			//
			
			public static string GetTypeName(ChatMessage result)
			{
				AssertHelper.Assert(result != null);

				// A non-empty size field means a file, typed by the extension of its path; an
				// empty one means a folder, matching the dir flag set in the constructor.
				if (result.getField(2).Length != 0)
					return GetTypeName(result.getField(1));

				return FolderTypeName;
			}

			//
			// Return the extension of a file
			//

			public static string GetExtension(string fileName)
			{
				string s = "";
				if (fileName.IndexOf("\\") != -1)
					fileName = CoreHelpers.TextAfter(fileName, "\\");
				// A name without a dot gives an empty extension.
				if (fileName.IndexOf(".") != -1)
					s = CoreHelpers.TextAfter(fileName, ".");
				return s;
			}

			public FileTypeResolver(ChatMessage result, bool ping, bool folder)
			{
				string s = result.getField(1);
				string t = s;

				extension = GetExtension(s);
				// The row text becomes the name after the last backslash and the path column the
				// part before it, or empty when there is none.
				if (s.IndexOf("\\") != -1)
				{
					s = CoreHelpers.AfterLast(s, "\\");
					t = CoreHelpers.UpToLast(t, "\\");
				}
				else
				{
					t = "";
				}

				ImageIndex  = GetImageIndex(result);
				// Field 4 holds the detail text followed by the remote path in parentheses; the
				// two are split at " (" and the closing ")".
				remotePath = CoreHelpers.TextAfter(result.getField(4), " (");
				if (remotePath != null)
					remotePath = CoreHelpers.TextBefore(remotePath, ")");
				
				// Folder results keep an empty detail.
				if (!folder)
					detail = CoreHelpers.TextBefore(result.getField(4), " (");
				if (detail == null)
					detail = "";
				
				user          = result.getField(0);
				sourcePath    = result.getField(1);
				size          = AssertHelper.ToInt64(result.getField(2), 0L);
				fileName      = s;
				dir           = result.getField(2).Length == 0;
				connection    = HubSession.FindUserConnection(user);
				if (connection == null)
					connection = "";

				//
				// Set some text and create some sub items
				//
				
				Text = s;
				// Column order is name, user, size, path, type, slot text, ping, detail,
				// connection; SetResponseTime and the sorter rely on these positions.
				SubItems.Add(result.getField(0));
				SubItems.Add(CoreHelpers.FormatSize(AssertHelper.ToInt64(result.getField(2), 0L)));
				SubItems.Add(t);
				SubItems.Add(GetTypeName(result));
				SubItems.Add(result.getField(3));
				SubItems.Add("");
				SubItems.Add(detail);
				SubItems.Add(connection);

				slots = ParseSlots(result);

				if (ping)
					pingOther();
			}

			//
			// Look up the known ping time of the remote user
			//

			private void pingOther()
			{
				// Reads the time by the user column; -1 means no known time, and the ping column
				// then stays empty.
				pingTime = DirectConnectApp.Shared.Network.getPingTime(SubItems[1].Text);
				if (pingTime != -1)
					SetResponseTime(pingTime);
			}

			//
			// Set the ping time
			//
			
			public void SetResponseTime(long time)
			{
				pingTime = time;
				SubItems[6].Text = "" + time;
			}

			//
			// Rest of the columns
			//

			long size = 0;
			int slots = 0;
			/// <summary>
			/// Stays -1 until a time is known, and the sorter compares that value as it is.
			/// </summary>
			long pingTime = -1;
			string extension;
			string remotePath;
			string detail;
			string user;
			string sourcePath;
			string fileName;
			string connection;
			bool dir;

			public string SourcePath { get { return sourcePath; } }
			public string RemoteUser { get { return user; } }
			public long Size { get {return size; } }
			public string Detail {get { return detail; } }
			public string RemotePath { get { return remotePath; } }
			public string FileName { get { return fileName; } }
			public bool Directory { get { return dir; } }

			//
			// A directory
			//

			public static string FolderTypeName = "Folder";
			public static string UnknownTypeName = "???";

			/// <summary>
			/// Shared by all rows and filled on first use.
			/// </summary>
			private static Hashtable type = null;

			public class ResultListSorter : IColumnLayout.ListItemComparer
			{
				public ResultListSorter(IColumnLayout view) : base(view) {}

				protected override int CompareItems(Object a, Object b)
				{
					int w = 0;
					FileTypeResolver a_ = (FileTypeResolver) a;
					FileTypeResolver b_ = (FileTypeResolver) b;

					// Rows of different kinds are ordered before any column is checked: this
					// method puts directories after files.
					if (a_.dir != b_.dir)
					{
						w = a_.dir ? 1 : -1;
					}
					else
					{
						switch (SortColumn)
						{
							case 4: 
							{
								// Rows with the same type text are ordered by extension instead.
								if (a_.SubItems[4].Text.Equals(b_.SubItems[4].Text))
								{
									w = a_.extension.CompareTo(b_.extension);
								}
								else
								{
									w = base.CompareText(a, b);
								}
								break;
							}
							case 2: w = base.CompareNumbers(a_.size, b_.size); break;
							// Slot counts are compared by subtraction, so more free slots sort
							// later.
							case 5: w = a_.slots - b_.slots; break;
							case 6: w = base.CompareNumbers(a_.pingTime, b_.pingTime); break;
							default: w = base.CompareText(a, b); break;
						}
					}
					return w;
				}
			}
		}
	}

}
