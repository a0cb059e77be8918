using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace eb
{
	/// <summary>
	/// Owner-drawn combo box whose items can carry an icon from an image list. Items made through hg
	/// are FilterItems; plain strings may be added through Items as well.
	/// </summary>
	public class FilterComboBox : ComboBox
	{
		/// <summary>
		/// One entry: its text and the image drawn before it.
		/// </summary>
		public class FilterItem
		{
			private string text;
			internal ImageList Images;
			internal int ImageIndex;

			internal FilterItem(string text, ImageList images, int imageIndex)
			{
				this.text = text;
				Images = images;
				ImageIndex = imageIndex;
			}

			public string Text
			{
				get { return text; }
			}

			public override string ToString()
			{
				return text;
			}
		}

		/// <summary>
		/// Adds FilterItems to the box's list.
		/// </summary>
		public class FilterItemCollection
		{
			private FilterComboBox owner;

			internal FilterItemCollection(FilterComboBox owner)
			{
				this.owner = owner;
			}

			public FilterItem add(string text)
			{
				return add(text, -1);
			}

			/// <summary>
			/// Adds an item showing the image of that index in the box's ImageList.
			/// </summary>
			public FilterItem add(string text, int imageIndex)
			{
				return add(text, null, imageIndex);
			}

			/// <summary>
			/// Adds an item showing the image of that index in the given image list (or the box's when
			/// null).
			/// </summary>
			public FilterItem add(string text, ImageList images, int imageIndex)
			{
				FilterItem item = new FilterItem(text, images, imageIndex);
				owner.Items.Add(item);
				return item;
			}

			public void clear()
			{
				owner.Items.Clear();
			}

			public IList Children
			{
				get { return owner.Items; }
			}
		}

		private FilterItemCollection items;
		private ImageList imageList;

		public event EventHandler SelectionChanged;

		/// <summary>
		/// Raised when the list drops down, so the owner can refill it; the selected text is kept.
		/// </summary>
		public event EventHandler tg;

		public FilterComboBox() : this(false)
		{
		}

		/// <summary>
		/// An editable box when editable is true, else a fixed list.
		/// </summary>
		public FilterComboBox(bool editable)
		{
			items = new FilterItemCollection(this);
			DropDownStyle = editable ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
			DrawMode = DrawMode.OwnerDrawFixed;
			ItemHeight = 18;
		}

		public FilterItemCollection hg
		{
			get { return items; }
		}

		public new FilterItem SelectedItem
		{
			get { return base.SelectedItem as FilterItem; }
			set { base.SelectedItem = value; }
		}

		public ImageList ImageList
		{
			get { return imageList; }
			set { imageList = value; Invalidate(); }
		}

		/// <summary>
		/// Sorts the items by their text.
		/// </summary>
		public void Sort()
		{
			object[] all = new object[Items.Count];
			Items.CopyTo(all, 0);
			Array.Sort(all, delegate(object a, object b) { return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture); });
			BeginUpdate();
			Items.Clear();
			Items.AddRange(all);
			EndUpdate();
		}

		public void Remove(string text)
		{
			Items.Remove(text);
		}

		public void Insert(int index, string text)
		{
			Items.Insert(index, text);
		}

		/// <summary>
		/// Empties the list.
		/// </summary>
		public void Reset()
		{
			Items.Clear();
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}

		protected override void OnDropDown(EventArgs e)
		{
			if (tg != null)
			{
				string text = Text;
				tg(this, e);
				int index = FindStringExact(text);
				if (index >= 0)
					SelectedIndex = index;
			}
			base.OnDropDown(e);
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			e.DrawBackground();
			if (e.Index >= 0)
			{
				object item = Items[e.Index];
				FilterItem filterItem = item as FilterItem;
				ImageList images = filterItem == null ? null : (filterItem.Images != null ? filterItem.Images : imageList);
				Rectangle bounds = e.Bounds;
				if (images != null && filterItem.ImageIndex >= 0 && filterItem.ImageIndex < images.Images.Count)
					images.Draw(e.Graphics, bounds.Left + 1, bounds.Top + (bounds.Height - images.ImageSize.Height) / 2, filterItem.ImageIndex);
				if (imageList != null || images != null)
					bounds.X += 20;
				TextRenderer.DrawText(e.Graphics, item.ToString(), e.Font, bounds, e.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.SingleLine);
			}
			e.DrawFocusRectangle();
		}
	}
}
