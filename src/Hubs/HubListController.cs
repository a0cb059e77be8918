/*
 * Keeps the application's hub lists in a table keyed by list name and drives a column view and
 * status panel from whichever list is selected. The table holds the built-in Recent, Favorites and
 * Public lists plus the sources named in the "UserHubListSources" preference. SelectList stores
 * the outgoing list's column layout, rebuilds the view's columns and asks the new list to load.
 * Every load ends in OnListLoaded, which rereads a freshly downloaded file and fills the view only
 * if that list is still the current one. Favorite and recent hubs are added here and saved at
 * once. The single instance is created lazily by Shared.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using App.Hubs.Lists;
using bd.bg;
using App.HubConnect;
using jk;
using eb;

namespace App.Hubs
{
	public class HubListController
	{
		/// <summary>
		/// AddRecentHub trims the recent list to this many entries, dropping them from the end,
		/// where the oldest sit.
		/// </summary>
		private const int maxRecentHubs = 10;
		private static HubListController shared;
		private Hashtable lists = null;
		private RecentHubList recentList = null;
		private FavoritesHubList favoritesList = null;
		private DownloadHubList publicList = null;
		/// <summary>
		/// Null until the first SelectList and again after ResetLists; every member that uses it
		/// checks for null first.
		/// </summary>
		private HubList currentList = null;

		/// <summary>
		/// Holds only the address captured at construction, so clicking opens that address even if
		/// the hub is later edited.
		/// </summary>
		public class HubMenuItem : ClickableMenuItem
		{
			private string address;

			public HubMenuItem(HubItem item)
			{
				this.Text = item.Name;
				this.address = item.Address;
			}

			protected override void OnClick(EventArgs e)
			{
				DirectConnectApp.Shared.OpenHub(address);
			}
		}

		public HubListController()
		{
			// Shared stores the instance only after this constructor returns, so the assertion
			// fires once Shared has already created one.
			AssertHelper.Assert(shared == null, "Only one hub list controller allowed");

			this.lists = new Hashtable();

			string loc = AppSettings.ild();
			favoritesList = new FavoritesHubList(loc+"favorites.config");
			recentList = new RecentHubList(loc+"recent.config");
			publicList = new DownloadHubList("http://www.hublist.example/PublicHubList.config.bz2", "Public", loc+"public.config");

			// ReloadSources below replaces this table with a new one and re-adds these three lists
			// under the same names.
			lists.Add(recentList.Name, recentList);
			lists.Add(favoritesList.Name, favoritesList);
			lists.Add(publicList.Name, publicList);
			ReloadSources();
		}

		public static HubListController Shared
		{
			get
			{
				if(shared == null)
					shared = new HubListController();

				return shared;
			}
		}

		public void AddRecentHubsToMenu(ClickableMenuItem menu)
		{
			foreach(StoredHub item in recentList.Hubs)
			{
				// Hubs recorded from a bare address use the address as their name, so they still
				// appear here.
				if(item.Name.Length > 0)
					menu.MenuItems.Add(new HubMenuItem(item));
			}
		}

		public void ReloadSources()
		{
			this.lists = new Hashtable();

			PreferencesForm.HubListSourceItem[] sources;
			sources = PreferencesForm.ParseHubList(DirectConnectApp.Shared.Preferences.GetString("UserHubListSources", ""));
			lists.Clear();
			string loc = AppSettings.ild();

			// The built-ins go in first, so a user source named like one of them is skipped by the
			// ContainsKey check below. A second source with an already used name is skipped the
			// same way.
			lists[recentList.Name] = recentList;
			lists[publicList.Name] = publicList;
			lists[favoritesList.Name] = favoritesList;

			for(int i = 0; i < sources.Length; i++)
			{
				if(!lists.ContainsKey(sources[i].Name))
				{

					HubList lst;
					string url = sources[i].URL;
					// Cache file name example: a source "Euro" with XML set is stored at loc +
					// "Euro.user.xml.config"; without XML it is stored at loc +
					// "Euro.user.config".
					string file = loc + sources[i].Name+".user";
					if(sources[i].XML)
					{
						file += ".xml.config";
						lst = new XmlHubList(sources[i].Name, url, file);
					}
					else
					{
						file += ".config";
						lst = new DownloadHubList(url, sources[i].Name, file);
					}
					// User lists are new, unloaded objects on every reload, while the three
					// built-ins keep their loaded contents.
					lists[sources[i].Name] = lst;
				}
			}

			if(ConnectView.Current != null)
				ConnectView.Current.ReloadHubGroups();
		}

		public System.Collections.ICollection Names
		{
			// Hashtable keys come back in hash order, not in insertion order.
			get { return lists.Keys; }
		}

		public void SelectList(string name, IColumnLayout view, InfoPanel status)
		{
			this.SelectList(name, view, status, false);
		}

		private void SelectList(string name, IColumnLayout view, InfoPanel status, bool refresh)
		{
			// ColumnInfo writes to preferences, so the outgoing list's column widths and order
			// survive the switch.
			if(this.currentList != null)
				this.currentList.ColumnInfo = view.Serialize();

			this.currentList = (HubList)lists[name];
			PrepareView(view, status, this.currentList);

			// Both paths report through OnListLoaded: file lists call it before returning, and
			// downloads call it later from HubListDownloader.
			if(refresh)
				this.currentList.ForceReload(new HubListDownloader.DownloadCompletedHandler(this.OnListLoaded));
			else
				this.currentList.Load(new HubListDownloader.DownloadCompletedHandler(this.OnListLoaded));
		}

		public void filter(IColumnLayout view, InfoPanel status, string[] terms)
		{
			if(this.currentList != null)
			{
				this.currentList.ColumnInfo = view.Serialize();
				// HubItem.matches compares against lower-cased fields, so lowering the terms here
				// makes the search case-insensitive. The filtered list is only displayed and never
				// becomes currentList.
				string[] lower = new string[terms.Length];
				for(int i = 0; i < lower.Length; i++)
					lower[i] = terms[i].ToLower();

				HubList filterList = this.currentList.filter(lower);
				this.PrepareView(view, status, filterList);
				this.PopulateView(view, status, filterList);

				// The count comes from the view's rows and replaces the Caption that PopulateView
				// has just written, e.g. 1 row gives "1 Hub Matched Your Query".
				if(view.Items.Count == 0)
					status.IdentityText = "No Hubs Matched Your Query";
				else if(view.Items.Count == 1)
					status.IdentityText = "1 Hub Matched Your Query";
				else
					status.IdentityText = view.Items.Count+" Hubs Matched Your Query";
			}
		}

		public void refresh(IColumnLayout view, InfoPanel status)
		{
			if(currentList != null)
				SelectList(currentList.Name, view, status, true);
		}

		private void OnListLoaded(object o, object result)
		{
			HubList lst = (HubList)o;
			// Only HubListDownloader passes a non-null result, so a finished download is read back
			// from its file. File loads pass null and are already read.
			if(result != null)
			{
				lst.Reload();
			}

			// The user may have switched lists while a download ran. In that case only the list's
			// data is refreshed and the view is left alone.
			if(lst == this.currentList && ConnectView.Current != null)
				PopulateView(ConnectView.Current.hubListView, ConnectView.Current.statusLabel, lst);
		}

		public bool IsDownloadable
		{
			get { return this.currentList != null && this.currentList.IsDownloadable; }
		}

		public bool CanEdit
		{
			get { return this.currentList != null && this.currentList.CanEdit; }
		}

		public string Caption
		{
			get
			{
				string result = "";
				if(this.currentList != null)
					result = currentList.Caption;
				return result;
			}
		}

		public void RemoveSelected(IColumnLayout view)
		{
			if(currentList != null)
				currentList.RemoveSelected(view);
		}

		public void AddFavorite(HubItem item)
		{
			// The values are copied into a new StoredHub, so the favorites list owns its own row
			// object. The list file is rewritten at once.
			StoredHub val = new StoredHub(item.Name, item.Address, item.Description, item.Users);

			this.favoritesList.Hubs.Add(val);
			val.Selected = true;
			favoritesList.save();
		}

		public void AddHub(string name, string address, string description, int userCount)
		{
			// AddFavorite copies these values again into the stored entry.
			this.AddFavorite(new StoredHub(name, address, description, userCount));

			if(ConnectView.Current != null)
				ConnectView.Current.SelectFavoritesIfActive();
		}

		public bool PromptNewFavorite(IColumnLayout view)
		{
			StoredHub hub = new StoredHub("", "", "", 0);

			// The blank hub is filled in through its edit dialog and added only when that dialog
			// returns OK.
			bool edited = hub.edit();
			if(edited)
			{
				AddFavorite(hub);
			}

			return edited;
		}

		public void AddRecentHub(IColumnLayout view, InfoPanel status, HubItem item)
		{
			StoredHub val = new StoredHub(item.Name, item.Address, item.Description, item.Users);
			ArrayList list = new ArrayList(1);

			// Entries with the same address are collected first and removed afterwards, because
			// removing from an ArrayList while enumerating it throws. Each removed entry also
			// leaves its ListView.
			foreach(StoredHub curItem in recentList.Hubs)
				if(curItem.Address.Equals(val.Address))
					list.Add(curItem);

			foreach(StoredHub rem in list)
			{
				recentList.Hubs.Remove(rem);
				rem.Remove();
			}

			recentList.Hubs.Insert(0, val);
			val.Selected = true;

			// Example: with 10 entries, adding a new address gives 11, and RemoveAt(10) drops the
			// last one, leaving 10.
			while(recentList.Hubs.Count > maxRecentHubs)
				recentList.Hubs.RemoveAt(maxRecentHubs);

			// Reselecting the list runs Load, which calls back with a null result and repopulates
			// the view.
			if(this.currentList == recentList)
				SelectList(currentList.Name, view, status);

			recentList.save();
		}

		public void AddRecentHub(IColumnLayout view, InfoPanel status, string address)
		{
			// A bare address serves as name, address and description, with a user count of 0.
			AddRecentHub(view, status, new StoredHub(address, address, address));
		}

		public void SaveAll(IColumnLayout view)
		{
			if(this.currentList != null)
				this.currentList.ColumnInfo = view.Serialize();

			// Lists that were never loaded or have been reset skip their own save, so their files
			// stay untouched.
			foreach(string key in lists.Keys)
			{
				HubList lst = (HubList)lists[key];
				lst.save();
			}
		}

		public void ResetLists()
		{
			// Recent and Favorites keep their entries. The other lists are emptied and marked
			// unloaded, so their next Load reads or downloads again.
			foreach(HubList lst in lists.Values)
				if(lst!=this.recentList && lst != this.favoritesList)
					lst.ResetHubs();

			// With no current list, the next SelectList does not write a column layout.
			this.currentList = null;
		}

		protected void PrepareView(IColumnLayout view, InfoPanel status, HubList list)
		{
			status.IdentityText = "Loading...";
			// Refresh paints "Loading..." at once, before a file list reads its file on this
			// thread.
			status.Refresh();
			view.SuspendRedraw();

			view.SelectedItems.Clear();
			view.Clear();
			// Columns and layout come from currentList, so a filtered result is shown with the
			// current list's columns.
			view.Columns.AddRange(currentList.Columns);
			view.ApplySerialized(currentList.ColumnInfo);
			view.ResumeRedraw();
		}

		protected void PopulateView(IColumnLayout view, InfoPanel status, HubList list)
		{
			view.SuspendRedraw();

			view.SelectedItems.Clear();
			view.Clear();
			view.Columns.AddRange(currentList.Columns);
			view.ApplySerialized(currentList.ColumnInfo);

			// The comparer is cleared while rows are added and set afterwards. A null sorter, as
			// Recent returns, leaves rows in stored order.
			view.ItemComparer = null;
			HubItem[] items = (HubItem[])list.Hubs.ToArray(typeof(HubItem));
			view.Items.AddRange(items);
			view.ItemComparer = list.CreateSorter(view);
			view.ResumeRedraw();

			status.IdentityText = Caption;
		}
	}
}
