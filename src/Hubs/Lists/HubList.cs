/*
 * Defines the hub list model behind the controller: an abstract list type, the ListView rows that
 * hold hubs, typed columns and a comparer for sorting them. FileHubList keeps one hub per line as
 * pipe-separated fields. DownloadHubList refreshes that file from a URL once the cache check
 * fails. XmlHubList does the same for an XML file whose Column elements define the columns.
 * Downloads run on a worker thread in HubListDownloader and report through a
 * DownloadCompletedHandler marshalled back to the thread that created it. Each Load either calls
 * that handler directly with a null result or starts a download that calls it later with a
 * non-null one.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Net;
using System.Windows.Forms;
using jk;
using eb;
using bd.bg;
using App.HubConnect;
using System.Runtime;

namespace App.Hubs.Lists
{
	public abstract class HubList
	{
		/// <summary>
		/// 86400 seconds. Load downloads again once the time difference it computes exceeds this.
		/// </summary>
		protected const long CacheLifetimeSeconds = 24*60*60;
		protected ArrayList hubItems;
		/// <summary>
		/// Set by Reload and cleared by ResetHubs and StartDownload. Load skips reading while it is
		/// true, and the file and XML saves write only while it is true.
		/// </summary>
		protected bool isLoaded;
		protected string name;

		protected HubList(string name)
		{
			this.hubItems = new ArrayList(0);
			this.name = name;
		}

		public virtual void RemoveSelected(IColumnLayout view)
		{
			// The capacity is only an estimate. Each item is kept or dropped by its own Selected
			// flag, and dropped items are also removed from their ListView.
			ArrayList list = new ArrayList(this.Hubs.Count - view.SelectedIndices.Count);
			foreach(HubItem item in hubItems)
			{
				if(item.Selected)
					item.Remove();
				else
					list.Add(item);
			}

			this.hubItems = list;
		}

		public virtual HubColumnSorter CreateSorter(IColumnLayout view)
		{
			return new HubColumnSorter(view);
		}

		public abstract void Load(HubListDownloader.DownloadCompletedHandler callback);
		public abstract void Reload();
		public abstract void save();

		public virtual bool IsDownloadable
		{
			get { return false; }
		}

		public virtual bool CanEdit
		{
			get { return false; }
		}

		public virtual string Name
		{
			get { return this.name; }
		}

		public virtual HubColumn[]  Columns
		{
			get { return new HubColumn[0]; }
		}

		public virtual ArrayList Hubs
		{
			get { return this.hubItems; }
		}

		public string ColumnInfo
		{
			get
			{
				// Example key: "HubListController.HubList.Favorites.ColumnInfo".
				string key = "HubListController.HubList." + this.Name + ".ColumnInfo";
				return DirectConnectApp.Shared.Preferences.GetString(key, "");
			}

			set
			{
				string key = "HubListController.HubList." + this.Name + ".ColumnInfo";
				DirectConnectApp.Shared.Preferences.SetString(key, value);
			}
		}

		public abstract string Caption
		{
			get;
		}

		/// <summary>
		/// The base never calls the callback. File, download and XML lists override this.
		/// </summary>
		public virtual void ForceReload(HubListDownloader.DownloadCompletedHandler callback)
		{
		}

		public virtual HubList filter(string[] terms)
		{
			// The result shares the same HubItem objects. Count/4 is only the initial capacity.
			ArrayList subItems = new ArrayList(Hubs.Count/4);
			foreach(HubItem item in Hubs)
			{
				if(item.matches(terms))
					subItems.Add(item);
			}

			return new FilteredHubList(subItems);
		}

		public virtual void ResetHubs()
		{
			this.hubItems = new ArrayList();
			this.isLoaded = false;
		}
	}

	public class HubColumn : ColumnHeader
	{
		private DataType type;

		public enum DataType
		{
			STRING,
			INT,
			BYTES,
			FLOAT,
			PERCENT
		}

		public HubColumn(string name, string type)
		{
			// Matching is case-insensitive and anything unrecognised becomes STRING. So "INT", as
			// written by XmlHubList.writeFile, reads back as INT.
			string str = type.ToLower();
			if(str.Equals("int"))
				this.type = DataType.INT;
			else if(str.Equals("bytes"))
				this.type = DataType.BYTES;
			else if(str.Equals("float"))
				this.type = DataType.FLOAT;
			else if(str.Equals("percent"))
				this.type = DataType.PERCENT;
			else
				this.type = DataType.STRING;

			this.Text = name;

			// Text columns are left-aligned; numeric ones are right-aligned.
			if(this.type == DataType.STRING)
				this.TextAlign = HorizontalAlignment.Left;
			else
				this.TextAlign = HorizontalAlignment.Right;
		}

		public string format(string val)
		{
			string strVal = val;
			// Only BYTES and PERCENT values are reformatted; every other type is shown as given.
			if(Type == DataType.BYTES)
				strVal = CoreHelpers.FormatSize(CoreHelpers.wid(val));
			else if(type == DataType.PERCENT)
				strVal = CoreHelpers.wid(val)+"%";

			return strVal;
		}

		public DataType Type
		{
			get { return type; }
		}
	}

	public class HubColumnSorter : IColumnLayout.ListItemComparer
	{
		public HubColumnSorter(IColumnLayout view): base(view)
		{
		}

		public HubColumnSorter(IColumnLayout view, int column, bool ascending): base(view)
		{
			// DownloadHubList and XmlHubList use this with ascending set to false for their users
			// column.
			this.SortColumn = column;
			this.xkd = ascending;
			this.ykd(SortColumn);
		}

		protected override int CompareItems(object a, object b)
		{
			HubItem xa = (HubItem)a;
			HubItem xb = (HubItem)b;
			// The column type is looked up through the first item's ListView, so both items must
			// already be in a view.
			HubColumn c = (HubColumn)xa.ListView.Columns[SortColumn];

			int result = 0;

			switch(c.Type)
			{
				case HubColumn.DataType.INT:
				case HubColumn.DataType.BYTES:
				case HubColumn.DataType.PERCENT:
				{
					// Only the sign of the difference is kept, e.g. 150 users against 40 gives +1.
					long diff = xa.GetLongValue(SortColumn) - xb.GetLongValue(SortColumn);
					if(diff < 0)
						result = -1;
					if(diff > 0)
						result = +1;
					break;
				}
				case HubColumn.DataType.FLOAT:
				{
					float diff = xa.GetFloatValue(SortColumn) - xb.GetFloatValue(SortColumn);
					if(diff < 0.0f)
						result = -1;
					if(diff > 0.0f)
						result = +1;
					break;
				}
				default:
					// STRING columns fall back to the base text comparison.
					result = base.CompareText(a, b);
					break;
			}

			return result;
		}
	}

	public class FilteredHubList : HubList
	{
		/// <summary>
		/// This is an in-memory search result with an empty name. It has nothing to save or reload,
		/// and Load reports at once with a null result.
		/// </summary>
		public FilteredHubList(ArrayList hubItems)
			: base("")
		{
			this.hubItems = hubItems;
		}

		public override void  save()
		{
		}

		public override void  Load(HubListDownloader.DownloadCompletedHandler callback)
		{
			callback(this, null);
		}

		public override void  Reload()
		{
		}

		public override string  Caption
		{
			// Example: 7 matches give "7 Hubs Matched Your Query".
			get { return hubItems.Count + " Hubs Matched Your Query"; }
		}
	}

	public class HubItem: ListViewItem
	{
		protected string address;
		protected string name;
		protected string description;
		protected int userCount;

		public HubItem(string name, string address, string description, int userCount)
		{
			this.address = address;
			this.name = name;
			this.description = description;
			this.userCount = userCount;
		}

		public string Address
		{
			get { return address; }
			set { address = value; }
		}

		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public int Users
		{
			get { return userCount; }
			set { userCount = value; }
		}

		/// <summary>
		/// Base items return 0 here, so they compare equal in numeric columns.
		/// </summary>
		public virtual float GetFloatValue(int index)
		{
			return 0;
		}

		public virtual long GetLongValue(int index)
		{
			return 0;
		}

		protected virtual string[] GetLowerCaseFields()
		{
			string[] result = new string[3];
			result[0] = address.ToLower();
			result[1] = name.ToLower();
			result[2] = description.ToLower();
			return result;
		}

		public virtual bool matches(string[] terms)
		{
			// Every term must occur as a substring of at least one field, and the loop stops at
			// the first term that fails. With no terms the result is true. Example: {"dc","music"}
			// against the name "dc music hub" gives true, while {"dc","jazz"} gives false.
			bool result = true;
			string[] vals = GetLowerCaseFields();

			for(int i = 0; i < terms.Length && result != false; i++)
			{
				bool cur = false;
				for(int j = 0; j < vals.Length && !cur; j++)
					if(vals[j].IndexOf(terms[i]) != -1)
						cur = true;

				result = result && cur;
			}

			return result;
		}

		public virtual bool edit()
		{
			// Base items report success without showing anything. StoredHub opens a dialog, and
			// XmlHub always refuses.
			return true;
		}
	}

	public class StoredHub : HubItem
	{
		public StoredHub(string name, string address, string description) :
			base(name, address, description, 0)
		{
			// Together with the item's own Text, the two added sub-items give indexes 0 to 2,
			// matching FileHubList's Name, Description and Users columns.
			this.SubItems.Add("");
			this.SubItems.Add("");
			refresh();
		}

		public StoredHub(string name, string address, string description, int userCount) :
			base(name, address, description, userCount)
		{
			this.SubItems.Add("");
			this.SubItems.Add("");
			refresh();
		}

		public static StoredHub Deserialize(string from)
		{
			StoredHub result = null;
			char[] div;
			string[] items;


			div = new char[1];
			div[0] = '|';
			items = from.Split(div);

			// A line needs at least four fields, and extra fields are ignored. The empty piece
			// after the final newline that save writes yields null and is skipped. Only the name
			// is trimmed.
			if(items.Length >= 4)
				result = new StoredHub(items[0].Trim(), items[1], items[2], (int)CoreHelpers.wid(items[3]));

			return result;
		}

		public string Serialize()
		{
			// The separator is stripped from the free text, so the line splits into the same
			// fields on reload.
			return name.Replace("|", "") + "|" + address + "|" + description.Replace("|", "") + "|" + userCount;
		}

		public override long GetLongValue(int col)
		{
			long result = 0;
			// Index 2 is the Users column in FileHubList.Columns.
			if(col == 2)
				result = userCount;
			else
				result = base.GetLongValue(col);

			return result;
		}

		public override bool edit()
		{
			HubInfoEditor box = new HubInfoEditor(this);
			// This needs ConnectView.Current to be set. The dialog is disposed whether or not it
			// was accepted.
			box.ShowDialog(ConnectView.Current.ParentForm);
			bool edited = box.DialogResult == DialogResult.OK;
			if(edited)
			{
				box.write(this);
				this.refresh();
			}

			box.Dispose();
			return edited;
		}

		protected void refresh()
		{
			this.Text = name;
			this.SubItems[1].Text = description;
			this.SubItems[2].Text = "" + userCount;
		}
	}

	public class FileHubList: HubList
	{
		protected string path;

		protected FileHubList(string name, string path): base(name)
		{
			this.path = path;
			this.hubItems = new ArrayList(0);
		}

		public override void Load(HubListDownloader.DownloadCompletedHandler callback)
		{
			// The file is read only the first time. The null result tells the controller there is
			// nothing to reread.
			if(!this.isLoaded)
				this.Reload();

			callback(this, null);
		}

		public override void Reload()
		{
			this.hubItems = new ArrayList();

			// The list is replaced entirely from the file, one StoredHub per line that splits into
			// enough fields.
			string blob = CoreHelpers.FileSizeHelper.ReadAllText(path);
			string[] lines = blob.Split('\n');

			StoredHub item;
			foreach(string line in lines)
				if( (item = StoredHub.Deserialize(line)) != null)
					hubItems.Add(item);

			this.isLoaded = true;
		}

		public override void save()
		{
			// Skipped while unloaded, so a reset or downloading list cannot overwrite its file
			// with an empty list. When it runs, the whole file is rewritten.
			if(this.isLoaded)
			{
				string blob = "";
				foreach(StoredHub item in hubItems)
					blob += item.Serialize()+"\n";

				CoreHelpers.FileSizeHelper.WriteFile(path, blob);
			}
		}

		public override void ForceReload(HubListDownloader.DownloadCompletedHandler callback)
		{
			// Rereads the local file synchronously, with no download.
			this.Reload();
			callback(this, null);
		}

		public override bool CanEdit
		{
			get { return true; }
		}

		public override HubColumn[] Columns
		{
			get
			{
				HubColumn[] result = new HubColumn[3];
				result[0] = new HubColumn("Name", "String");
				result[1] = new HubColumn("Description", "String");
				result[2] = new HubColumn("Users", "int");
				return result;
			}
		}

		public override string Caption
		{
			get
			{
				int users = 0;
				foreach(StoredHub item in this.Hubs)
					users += item.Users;

				// Example: three hubs with 10, 20 and 5 users give "3 Hubs Connecting 35 Users".
				return hubItems.Count+" Hubs Connecting "+users+" Users";
			}
		}
	}

	public class FavoritesHubList: FileHubList
	{
		public FavoritesHubList(string path): base("Favorites", path)
		{
			// Reading at construction leaves Favorites and Recent loaded, so they can be saved
			// from the start.
			this.Reload();
		}
	}

	public class RecentHubList: FileHubList
	{
		public RecentHubList(string path): base("Recent", path)
		{
			this.Reload();
		}

		public override HubColumnSorter CreateSorter(IColumnLayout view)
		{
			// With a null sorter, PopulateView keeps the stored order, newest first, since
			// AddRecentHub inserts at index 0.
			return null;
		}
	}

	public class DownloadHubList: FileHubList
	{
		protected string url;

		public DownloadHubList(string url, string name, string path): base(name, path)
		{
			this.url = url;
		}

		public override void Load(HubListDownloader.DownloadCompletedHandler callback)
		{
			if(!this.isLoaded)
			{
				// Example: a difference of 90000 exceeds 86400 and starts a download, while 3600
				// reads the cached file. Abs makes a negative difference count the same way, and a
				// missing file always downloads.
				long diff = (long)System.Math.Abs(CoreHelpers.GetTimeSeconds()-CoreHelpers.FileSizeHelper.vjd(path));
				if(diff > CacheLifetimeSeconds || !CoreHelpers.FileSizeHelper.fileExists(path))
				{
					StartDownload(callback);
					return;
				}
				this.Reload();
				callback(this, null);
			}
			else
				callback(this, null);
		}

		protected virtual void StartDownload(HubListDownloader.DownloadCompletedHandler callback)
		{
			// While the download runs the list counts as unloaded, so save writes nothing. The
			// downloader object is not kept; its thread runs on its own.
			isLoaded = false;
			new HubListDownloader(callback,this, this.url, path);
		}

		public override void ForceReload(HubListDownloader.DownloadCompletedHandler callback)
		{
			StartDownload(callback);
		}

		public override HubColumnSorter CreateSorter(IColumnLayout view)
		{
			// Column 2 is Users, sorted with ascending set to false.
			return new HubColumnSorter(view, 2, false);
		}

		public override bool IsDownloadable
		{
			get { return true; }
		}
	}

	public class HubListDownloader
	{
		public delegate void DownloadCompletedHandler(object sender, object result);

		private DownloadCompletedHandler callback;
		private string url;
		private string path;
		private Control invoker;
		private object state;

		public HubListDownloader(DownloadCompletedHandler callback, object state, string URL, string file)
		{
			this.callback = callback;
			this.path = file;
			this.url = URL;
			this.state = state;
			// CreateControl creates the handle on the calling thread, so BeginInvoke later runs
			// the callback on that thread. That thread needs a message loop.
			invoker = new Control();
			invoker.CreateControl();

			System.Threading.Thread thrd;
			thrd = new System.Threading.Thread(new System.Threading.ThreadStart(this.DownloadWorker));
			thrd.Start();
		}

		protected virtual void DownloadWorker()
		{
			try
			{
				// The file is emptied before downloading. On any exception it is emptied again and
				// the error is logged, so it holds either the fetched content or nothing.
				CoreHelpers.FileSizeHelper.WriteFile(path, "");
				System.Net.WebClient cl;
				cl = new System.Net.WebClient();

				cl.DownloadFile(this.url, path);
				// URLs ending in ".bzip2" or ".bz2" have the file passed through CoreHelpers.qkd
				// in place.
				if(url.EndsWith(".bzip2")||url.EndsWith(".bz2"))
				{
					CoreHelpers.qkd(path, path);
				}
			}
			catch(System.Exception e)
			{
				AssertHelper.LogError(e, path);
				CoreHelpers.FileSizeHelper.WriteFile(path, "");
			}

			// The result is a new non-null object whether the download succeeded or failed, so
			// OnListLoaded always rereads the file. The state passed along is the list.
			invoker.BeginInvoke(this.callback, new object[] {state, new object()});
			// Queued after the callback, so the control is released once that has run.
			invoker.BeginInvoke(new MethodInvoker(invoker.Dispose));
		}
	}

	public class XmlHub: HubItem
	{
		/// <summary>
		/// Parallel to the column array: the raw strings and cached numeric values used for
		/// sorting.
		/// </summary>
		string[] values;
		long[] longValues;
		float[] floatValues;

		public XmlHub(Hashtable fields, HubColumn[] columns, string address)
			:base("", address, "", 0)
		{
			// GetAttribute returns null when the Hub element has no Address attribute.
			if(this.address == null)
				this.address = "";
			values = new string[columns.Length];
			longValues = new long[columns.Length];
			floatValues = new float[columns.Length];
			for(int i = 0; i < columns.Length; i++)
				this.values[i] = (string)fields[columns[i].Text];

			// Column 0 becomes the item Text, so the sub-item loop below starts at index 1.
			if(values.Length != 0)
				this.Text = columns[0].format(values[0]);

			for(int i = 1; i < values.Length; i++)
			{
				this.SubItems.Add(columns[i].format(values[i]));
				if(columns[i].Type==HubColumn.DataType.INT ||
					columns[i].Type==HubColumn.DataType.BYTES ||
					columns[i].Type==HubColumn.DataType.PERCENT)
					longValues[i] = CoreHelpers.wid(values[i]);
				else if(columns[i].Type == HubColumn.DataType.FLOAT)
					floatValues[i] = AssertHelper.xid(values[i], 0.0f);
			}

			// Name, Description and Users are taken from columns with exactly those titles. If no
			// such column exists, the base values "" and 0 remain.
			for(int i = 0; i < values.Length; i++)
			{
				if(columns[i].Text.Equals("Name"))
					name = values[i];
				else if(columns[i].Text.Equals("Description"))
					description = values[i];
				else if(columns[i].Text.Equals("Users"))
					userCount = (int)longValues[i];
			}
		}

		protected override string[] GetLowerCaseFields()
		{
			// The search covers every column value but not the address, unlike the base fields.
			string[] users = new string[values.Length];
			for(int i = 0; i < values.Length; i++)
				users[i] = values[i].ToLower();
			return users;
		}

		public virtual void write(XmlTextWriter writer, HubColumn[] columns)
		{
			writer.WriteStartElement("Hub");
			// Address is written as its own attribute. parse drops any column named "Address", so
			// it is not duplicated on reload.
			writer.WriteAttributeString("Address", this.Address);
			for(int i = 0; i < columns.Length; i++)
				writer.WriteAttributeString(columns[i].Text, values[i]);
			writer.WriteEndElement();
		}

		public override float GetFloatValue(int index)
		{
			return this.floatValues[index];
		}

		public override long GetLongValue(int index)
		{
			return this.longValues[index];
		}

		public override bool edit()
		{
			// XML hubs cannot be edited.
			return false;
		}
	}

	public class XmlHubList: HubList
	{
		protected HubColumn[] columnDefs;

		protected string path;
		protected string url;
		protected string error;
		/// <summary>
		/// The hub count at the last Reload. save compares against it to decide whether to write.
		/// </summary>
		protected int savedHubCount = 0;

		public XmlHubList(string name, string url, string path) : base(name)
		{
			this.path = path;
			this.url = url;
			this.name = name;
			this.error = null;
			columnDefs = new HubColumn[0];
		}

		public override string Caption
		{
			get
			{
				// A parse error replaces the usual count text.
				string str = this.error;
				if(this.error == null)
				{
					int index = this.UsersColumnIndex;
					long users = 0;
					if(index != -1)
					{
						foreach(XmlHub item in hubItems)
							users += item.GetLongValue(index);
					}

					// {[numHubs(int)] Hubs Connecting [numUsers(int)] Users}
					str = hubItems.Count+" Hubs Connecting "+users+" Users";
				}
				return str;
			}
		}

		protected virtual int UsersColumnIndex
		{
			get
			{
				// The first column titled exactly "Users", or -1 if there is none.
				int index = -1;
				for(int i = 0; i < columnDefs.Length; i++)
				{
					if(columnDefs[i].Text.Equals("Users"))
					{
						index = i;
						break;
					}
				}
				return index;
			}
		}

		public override HubColumn[] Columns
		{
			get
			{
				// A new array is returned, but it holds the same HubColumn objects.
				HubColumn[] icolHeader = new HubColumn[columnDefs.Length];
				for(int i = 0; i < columnDefs.Length; i++)
					icolHeader[i] = columnDefs[i];
				return icolHeader;
			}
		}

		public override HubColumnSorter CreateSorter(IColumnLayout view)
		{
			int id = this.UsersColumnIndex;
			HubColumnSorter result = null;
			if(id == -1)
				result = base.CreateSorter(view);
			else
				result = new HubColumnSorter(view, this.UsersColumnIndex, false);
			return result;
		}

		public override void save()
		{
			if(this.isLoaded)
			{
				// Example: 120 hubs loaded and 3 removed leaves 117, which differs from 120, so
				// the file is rewritten.
				if(this.savedHubCount!=this.Hubs.Count)
					writeFile();
			}
		}

		private void writeFile()
		{
			AssertHelper.Assert(this.isLoaded);
			StreamWriter stream = null;
			XmlTextWriter writer = null;
			try
			{
				// The file is written as UTF-8 text, as parse reads it.
				stream = new StreamWriter(path, false, new System.Text.UTF8Encoding(false));
				writer = new XmlTextWriter(stream);
				writer.Formatting = Formatting.Indented;
				writer.IndentChar = '\t';

				// Layout: Hublist (Name, Url) contains Hubs, which holds a Columns element and
				// then one Hub element per hub.
				writer.WriteStartElement("Hublist");
				writer.WriteAttributeString("Name", this.Name);
				writer.WriteAttributeString("Url", url);
				writer.WriteStartElement("Hubs");
				writer.WriteStartElement("Columns");
				for(int i = 0; i < columnDefs.Length; i++)
				{
					writer.WriteStartElement("Column");
					writer.WriteAttributeString("Name", columnDefs[i].Text);
					// Written as the enum name, e.g. INT, which the HubColumn constructor reads
					// back case-insensitively.
					writer.WriteAttributeString("Type", columnDefs[i].Type.ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();

				foreach(XmlHub item in Hubs)
					item.write(writer, columnDefs);

				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.Close();
				stream.Close();
			}
			catch(System.Exception e)
			{
				AssertHelper.LogError(e, path);
			}
			finally
			{
				// Closing again here covers the path where an exception skipped the closes inside
				// try.
				if(writer != null)
					writer.Close();
				if(stream != null)
					stream.Close();
			}
		}

		public override void Load(HubListDownloader.DownloadCompletedHandler callback)
		{
			if(!this.isLoaded)
			{
				long diff = (long)System.Math.Abs(CoreHelpers.GetTimeSeconds()-CoreHelpers.FileSizeHelper.vjd(path));
				if(diff > CacheLifetimeSeconds || !CoreHelpers.FileSizeHelper.fileExists(path))
				{
					StartDownload(callback);
					return;
				}
				this.Reload();
				callback(this, null);
			}
			else
				callback(this, null);
		}

		public override void Reload()
		{
			// parse acts only while isLoaded is false, as after construction, ResetHubs or
			// StartDownload. The count and flag are set even when parse recorded an error.
			parse();
			this.savedHubCount = hubItems.Count;
			this.isLoaded = true;
		}

		protected virtual void StartDownload(HubListDownloader.DownloadCompletedHandler callback)
		{
			isLoaded = false;
			new HubListDownloader(callback, this, this.url, path);
		}

		protected void parse()
		{
			// When parsing fails, hubItems and columnDefs keep their previous contents, because
			// parse(reader) assigns them only at its end.
			if(!isLoaded)
			{
				XmlTextReader xrd = null;
				this.error = null;
				try
				{
					string fullBlob = AssertHelper.zjd(CoreHelpers.FileSizeHelper.ReadAllText(path));
					xrd = new XmlTextReader(new StringReader(fullBlob));
					// With no resolver, external resources such as DTDs are not fetched.
					xrd.XmlResolver = null;

					parse(xrd);
				}
				catch(HubListParseException e)
				{
					error = e.Message;
				}
				catch(Exception)
				{
					error = "Could not parse XML";
				}
				finally
				{
					if(xrd != null)
						xrd.Close();
				}
			}
		}

		private void parse(XmlTextReader reader)
		{
			HubColumn[] columns = null;
			ArrayList columnList = new ArrayList(16);
			ArrayList list = new ArrayList();

			while (reader.Read())
			{
				// MoveToContent skips whitespace, comments and processing instructions.
				reader.MoveToContent();

				if(reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Column"))
				{
					// Columns are fixed at the first Hub, so a Column that appears later aborts
					// the parse with this message.
					if(columns != null)
						throw new HubListParseException("XML Error: columns must preceed hubs");

					string name = reader.GetAttribute("Name");
					string type = reader.GetAttribute("Type");
					// A missing Type means String. A missing Name or a column named "Address" is
					// ignored.
					if(type == null)
						type = "String";

					if(name != null && !name.Equals("Address"))
						columnList.Add(new HubColumn(name, type));
				}

				if(reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Hub"))
				{
					if(columns == null)
					{
						columns = (HubColumn[])columnList.ToArray(typeof(HubColumn));
					}

					XmlHub item = readHub(reader, columns);
					if(item != null)
						list.Add(item);
				}
			}

			System.GC.Collect(1);
			this.hubItems = list;
			// If the file has no Hub element, columns is never built and the list ends with no
			// columns, even when Column elements were present.
			if(columns == null)
				this.columnDefs = new HubColumn[0];
			else
				this.columnDefs = columns;
		}

		private XmlHub readHub(XmlReader reader, HubColumn[] columnDefs)
		{
			XmlHub hub = null;
			Hashtable block = new Hashtable(columnDefs.Length);

			for(int j = 0; j < columnDefs.Length; j++)
			{
				HubColumn column = columnDefs[j];
				string val = reader.GetAttribute(column.Text);
				// Missing attributes become "", so XmlHub never holds a null value.
				if(val == null)
					block[column.Text] = "";
				else
					block[column.Text] = val;
			}

			if(block != null)
				hub = new XmlHub(block, columnDefs, reader.GetAttribute("Address"));

			return hub;
		}

		public override void ForceReload(HubListDownloader.DownloadCompletedHandler callback)
		{
			// Always downloads, ignoring the cache age.
			StartDownload(callback);
		}

		public override bool IsDownloadable
		{
			get { return true; }
		}

		public class HubListParseException: Exception
		{
			public HubListParseException(string message)
				: base(message)
			{
			}
		}
	}
}
