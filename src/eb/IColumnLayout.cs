using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace eb
{
	/// <summary>
	/// The list view every list of the program uses (a class despite its name): details view with a
	/// replaceable column sorter, a column layout that can be saved to and restored from a string,
	/// and events for column and selection changes.
	/// </summary>
	public class IColumnLayout : ListView
	{
		/// <summary>
		/// Column sorter of an IColumnLayout. A click on a column header sorts by that column; a second
		/// click on the same column flips the direction. Subclasses override CompareItems, which is
		/// given two ListViewItems and answers in ascending terms: the direction is applied to its
		/// result afterwards.
		/// </summary>
		public class ListItemComparer : IComparer
		{
			private IColumnLayout layout;

			/// <summary>
			/// Index of the column the list is sorted by.
			/// </summary>
			protected int SortColumn;

			/// <summary>
			/// Sort direction: true for ascending.
			/// </summary>
			protected bool xkd = true;

			public ListItemComparer(IColumnLayout layout)
			{
				this.layout = layout;
			}

			int IComparer.Compare(object a, object b)
			{
				int result = CompareItems(a, b);
				return xkd ? result : -result;
			}

			/// <summary>
			/// Compares two ListViewItems in ascending order; by default the texts of the sort column.
			/// </summary>
			protected virtual int CompareItems(object a, object b)
			{
				return CompareText(a, b);
			}

			protected int CompareNumbers(long a, long b)
			{
				return a.CompareTo(b);
			}

			/// <summary>
			/// Compares the texts of the sort column of two ListViewItems, ignoring case.
			/// </summary>
			protected int CompareText(object a, object b)
			{
				return string.Compare(ColumnText((ListViewItem)a), ColumnText((ListViewItem)b), StringComparison.CurrentCultureIgnoreCase);
			}

			private string ColumnText(ListViewItem item)
			{
				return SortColumn < item.SubItems.Count ? item.SubItems[SortColumn].Text : "";
			}

			/// <summary>
			/// Sorts the list by the given column in the current direction (xkd).
			/// </summary>
			protected void ykd(int column)
			{
				SortColumn = column;
				layout.Sort();
			}

			internal void ColumnClicked(int column)
			{
				xkd = column == SortColumn ? !xkd : true;
				ykd(column);
			}
		}

		private ListItemComparer comparer;
		private Color borderColor;
		private bool applying;

		/// <summary>
		/// Raised when the user reorders or resizes the columns.
		/// </summary>
		public event EventHandler OnRefresh;

		public event EventHandler SelectionChanged;

		public IColumnLayout()
		{
			View = View.Details;
		}

		/// <summary>
		/// The column sorter; null leaves the items unsorted.
		/// </summary>
		public ListItemComparer ItemComparer
		{
			get { return comparer; }
			set
			{
				comparer = value;
				ListViewItemSorter = value;
			}
		}

		public Color BorderColor
		{
			get { return borderColor; }
			set
			{
				borderColor = value;
				BorderStyle = BorderStyle.FixedSingle;
			}
		}

		protected override void OnColumnClick(ColumnClickEventArgs e)
		{
			base.OnColumnClick(e);
			if (comparer != null)
				comparer.ColumnClicked(e.Column);
		}

		protected override void OnColumnReordered(ColumnReorderedEventArgs e)
		{
			base.OnColumnReordered(e);
			// The new order is in place only after the event, so the layout is reported later.
			if (IsHandleCreated)
				BeginInvoke(new EventHandler(RaiseRefresh), new object[] { this, EventArgs.Empty });
		}

		protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
		{
			base.OnColumnWidthChanged(e);
			RaiseRefresh(this, EventArgs.Empty);
		}

		private void RaiseRefresh(object sender, EventArgs e)
		{
			if (!applying && OnRefresh != null)
				OnRefresh(this, EventArgs.Empty);
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}

		public void SuspendRedraw()
		{
			BeginUpdate();
		}

		public void ResumeRedraw()
		{
			EndUpdate();
		}

		/// <summary>
		/// The column layout as a string: "width:displayIndex" for each column, comma separated.
		/// </summary>
		public string Serialize()
		{
			StringBuilder text = new StringBuilder();
			foreach (ColumnHeader column in Columns)
			{
				if (text.Length > 0)
					text.Append(',');
				text.Append(column.Width).Append(':').Append(column.DisplayIndex);
			}
			return text.ToString();
		}

		/// <summary>
		/// Applies a string made by Serialize. Widths are applied to as many columns as both have; the
		/// order only when the string has one entry per column.
		/// </summary>
		public void ApplySerialized(string info)
		{
			string[] entries = info.Length == 0 ? new string[0] : info.Split(',');
			int count = Math.Min(entries.Length, Columns.Count);
			int[] order = new int[count];
			applying = true;
			for (int i = 0; i < count; i++)
			{
				string[] parts = entries[i].Split(':');
				Columns[i].Width = int.Parse(parts[0]);
				order[i] = int.Parse(parts[1]);
			}
			if (entries.Length == Columns.Count)
			{
				// Placing the columns by increasing position leaves the ones already placed in front
				// untouched.
				for (int position = 0; position < count; position++)
					Columns[Array.IndexOf(order, position)].DisplayIndex = position;
			}
			applying = false;
		}

		/// <summary>
		/// Sets the width of each column whose title is a key of widths.
		/// </summary>
		public void ApplyWidths(Hashtable widths)
		{
			applying = true;
			foreach (ColumnHeader column in Columns)
			{
				if (widths.ContainsKey(column.Text))
					column.Width = (int)widths[column.Text];
			}
			applying = false;
		}

		/// <summary>
		/// Removes the selected items.
		/// </summary>
		public void csb()
		{
			ListViewItem[] selected = new ListViewItem[SelectedItems.Count];
			SelectedItems.CopyTo(selected, 0);
			foreach (ListViewItem item in selected)
				Items.Remove(item);
		}

		/// <summary>
		/// Selects every item.
		/// </summary>
		public void gbd()
		{
			foreach (ListViewItem item in Items)
				item.Selected = true;
		}

		/// <summary>
		/// Selects the first item with the given text alone and scrolls it into view.
		/// </summary>
		public void SelectItem(string text)
		{
			SelectedItems.Clear();
			foreach (ListViewItem item in Items)
			{
				if (item.Text == text)
				{
					item.Selected = true;
					item.Focused = true;
					item.EnsureVisible();
					return;
				}
			}
		}
	}
}
