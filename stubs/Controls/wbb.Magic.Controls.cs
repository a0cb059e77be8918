// Stand-in for the tab control of the docking/tabbed-document UI library (namespace
// wbb.Magic.Controls): a plain working replacement on System.Windows.Forms with only the members
// the program calls.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace wbb.Magic.Controls
{
	/// <summary>
	/// A strip of tabs (icon and Title of each page) above the selected page. A click on a tab
	/// selects it, a click on the close button at the strip's right end raises ClosePressed, and any
	/// mouse button released over the control raises MouseUp (so a middle click can close a tab
	/// found with TabPageFromPoint).
	/// </summary>
	public class TabControl : Control
	{
		/// <summary>
		/// Looks of the tab strip; only MultiDocument is used.
		/// </summary>
		public enum VisualAppearance
		{
			MultiDocument,
			MultiForm,
			MultiBox
		}

		private const int RowHeight = 24;
		private const int CloseSize = 14;

		private readonly TabPageCollection pages;
		private TabPage selected;
		private TabPage pendingSelection;
		private ImageList imageList;
		private bool showClose;
		private bool hotTrack;
		private bool multiline;
		private int tabMargin;
		private int hotIndex = -1;
		private Color inactiveBackground = SystemColors.Control;
		private Rectangle[] tabBounds = new Rectangle[0];
		private int stripHeight = RowHeight + 2;

		/// <summary>
		/// Raised after the selected page changed.
		/// </summary>
		public event EventHandler SelectionChanged;

		/// <summary>
		/// Raised when the close button is clicked.
		/// </summary>
		public event EventHandler ClosePressed;

		public TabControl()
		{
			pages = new TabPageCollection(this);
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		public VisualAppearance Appearance { get; set; }

		/// <summary>
		/// Highlights the tab under the mouse.
		/// </summary>
		public bool HotTrack
		{
			set { hotTrack = value; Invalidate(); }
		}

		/// <summary>
		/// Wraps the tabs onto more rows when they do not fit in one.
		/// </summary>
		public bool Multiline
		{
			set { multiline = value; ArrangeTabs(); }
		}

		/// <summary>
		/// Added to the gap between two tabs (a gap is never below zero).
		/// </summary>
		public int TabMargin
		{
			set { tabMargin = value; ArrangeTabs(); }
		}

		/// <summary>
		/// Background of the tabs that are not selected.
		/// </summary>
		public Color TabPageInactiveBackground
		{
			set { inactiveBackground = value; Invalidate(); }
		}

		/// <summary>
		/// A drawing hint of the original control; kept, no effect here.
		/// </summary>
		public bool MinimalDrawingPerformance { get; set; }

		/// <summary>
		/// Designer flag of the original control; kept, no effect here.
		/// </summary>
		public bool tnb { get; set; }

		/// <summary>
		/// Designer flag of the original control; kept, no effect here.
		/// </summary>
		public bool unb { get; set; }

		/// <summary>
		/// Designer flag of the original control; kept, no effect here.
		/// </summary>
		public bool vnb { get; set; }

		/// <summary>
		/// Designer flag of the original control; kept, no effect here.
		/// </summary>
		public bool wnb { get; set; }

		/// <summary>
		/// Icons for pages that have no ImageList of their own.
		/// </summary>
		public ImageList ImageList
		{
			get { return imageList; }
			set { imageList = value; ArrangeTabs(); }
		}

		/// <summary>
		/// Shows a close button at the right end of the tab strip.
		/// </summary>
		public bool ShowClose
		{
			set { showClose = value; ArrangeTabs(); }
		}

		public TabPageCollection TabPages
		{
			get { return pages; }
		}

		/// <summary>
		/// The page shown. Setting a page that is not (yet) in TabPages selects it once it is added.
		/// </summary>
		public TabPage SelectedTab
		{
			get { return selected; }
			set
			{
				if (value != null && !pages.Contains(value))
				{
					pendingSelection = value;
					return;
				}
				Select(value);
			}
		}

		/// <summary>
		/// Index of the selected page, -1 for none; an index out of range is ignored.
		/// </summary>
		public int SelectedIndex
		{
			get { return selected == null ? -1 : pages.IndexOf(selected); }
			set
			{
				if (value >= 0 && value < pages.Count)
				{
					Select(pages[value]);
				}
			}
		}

		/// <summary>
		/// The page whose tab is at the point (client coordinates), or null.
		/// </summary>
		public TabPage TabPageFromPoint(Point point)
		{
			for (int i = 0; i < tabBounds.Length; i++)
			{
				if (tabBounds[i].Contains(point))
				{
					return pages[i];
				}
			}
			return null;
		}

		internal bool Updating { get; set; }

		private void Select(TabPage page)
		{
			if (page == selected)
			{
				return;
			}
			selected = page;
			ShowSelected();
			if (SelectionChanged != null)
			{
				SelectionChanged(this, EventArgs.Empty);
			}
		}

		private void ShowSelected()
		{
			foreach (TabPage page in pages)
			{
				page.Visible = page == selected;
			}
			Invalidate();
		}

		internal void PageAdded(TabPage page)
		{
			page.Visible = false;
			Controls.Add(page);
			page.Bounds = PageArea;
			if (page == pendingSelection)
			{
				pendingSelection = null;
				Select(page);
			}
			else if (selected == null && !Updating)
			{
				Select(page);
			}
			ArrangeTabs();
		}

		internal void PageRemoved(TabPage page, int index)
		{
			Controls.Remove(page);
			if (page == selected && !Updating)
			{
				SelectNear(index);
			}
			ArrangeTabs();
		}

		/// <summary>
		/// After a batch of changes: keeps the selected page if it is still there, else selects the
		/// page nearest to where it was.
		/// </summary>
		internal void UpdateDone(int formerIndex)
		{
			if (selected == null || !pages.Contains(selected))
			{
				SelectNear(formerIndex);
			}
			else
			{
				ShowSelected();
			}
			ArrangeTabs();
		}

		private void SelectNear(int index)
		{
			Select(pages.Count == 0 ? null : pages[Math.Max(0, Math.Min(index, pages.Count - 1))]);
		}

		private Rectangle PageArea
		{
			get { return new Rectangle(0, stripHeight, Width, Math.Max(0, Height - stripHeight)); }
		}

		private Rectangle CloseBounds
		{
			get { return new Rectangle(Width - CloseSize - 4, (RowHeight - CloseSize) / 2 + 1, CloseSize, CloseSize); }
		}

		private ImageList ImagesOf(TabPage page)
		{
			return page.ImageList ?? imageList;
		}

		private bool HasIcon(TabPage page)
		{
			ImageList images = ImagesOf(page);
			return images != null && page.ImageIndex >= 0 && page.ImageIndex < images.Images.Count;
		}

		/// <summary>
		/// Works out where each tab goes, then lays out the pages below the strip.
		/// </summary>
		internal void ArrangeTabs()
		{
			if (Updating)
			{
				return;
			}
			int right = Width - (showClose ? CloseSize + 8 : 2);
			int gap = Math.Max(0, 2 + tabMargin);
			int x = 2;
			int row = 0;
			tabBounds = new Rectangle[pages.Count];
			for (int i = 0; i < pages.Count; i++)
			{
				TabPage page = pages[i];
				int width = TextRenderer.MeasureText(page.Title ?? "", Font).Width + 12 + (HasIcon(page) ? 20 : 0);
				if (multiline && x > 2 && x + width > right)
				{
					row++;
					x = 2;
				}
				tabBounds[i] = new Rectangle(x, 2 + row * RowHeight, width, RowHeight - 2);
				x += width + gap;
			}
			stripHeight = (row + 1) * RowHeight + 2;
			PerformLayout();
			Invalidate();
		}

		/// <summary>
		/// Places the pages below the strip; being a layout, it runs again after the form's scaling
		/// has scaled the pages as children, so they fill the area whatever the scaling did.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			Rectangle area = PageArea;
			foreach (TabPage page in pages)
			{
				page.Bounds = area;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			ArrangeTabs();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			ArrangeTabs();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			g.FillRectangle(SystemBrushes.Control, 0, 0, Width, stripHeight);
			g.DrawLine(SystemPens.ControlDark, 0, stripHeight - 1, Width, stripHeight - 1);
			for (int i = 0; i < tabBounds.Length && i < pages.Count; i++)
			{
				TabPage page = pages[i];
				Rectangle r = tabBounds[i];
				Color back = page == selected ? SystemColors.ControlLightLight : (hotTrack && i == hotIndex ? SystemColors.ControlLight : inactiveBackground);
				using (Brush brush = new SolidBrush(back))
				{
					g.FillRectangle(brush, r);
				}
				g.DrawRectangle(page == selected ? SystemPens.ControlDarkDark : SystemPens.ControlDark, r);
				int textLeft = r.Left + 6;
				if (HasIcon(page))
				{
					ImagesOf(page).Draw(g, r.Left + 4, r.Top + (r.Height - 16) / 2, 16, 16, page.ImageIndex);
					textLeft += 20;
				}
				TextRenderer.DrawText(g, page.Title ?? "", Font, new Rectangle(textLeft, r.Top, r.Right - textLeft, r.Height), SystemColors.ControlText, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.NoPrefix);
			}
			if (showClose)
			{
				Rectangle c = CloseBounds;
				g.DrawRectangle(SystemPens.ControlDark, c);
				g.DrawLine(SystemPens.ControlText, c.Left + 3, c.Top + 3, c.Right - 3, c.Bottom - 3);
				g.DrawLine(SystemPens.ControlText, c.Left + 3, c.Bottom - 3, c.Right - 3, c.Top + 3);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
			{
				TabPage page = TabPageFromPoint(new Point(e.X, e.Y));
				if (page != null)
				{
					Select(page);
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && showClose && CloseBounds.Contains(e.X, e.Y) && ClosePressed != null)
			{
				ClosePressed(this, EventArgs.Empty);
			}
			base.OnMouseUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			int hot = pages.IndexOf(TabPageFromPoint(new Point(e.X, e.Y)));
			if (hot != hotIndex)
			{
				hotIndex = hot;
				Invalidate(new Rectangle(0, 0, Width, stripHeight));
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			hotIndex = -1;
			Invalidate(new Rectangle(0, 0, Width, stripHeight));
		}
	}

	/// <summary>
	/// A page of a TabControl; its tab shows Title and the icon at ImageIndex.
	/// </summary>
	public class TabPage : Panel
	{
		private string title = "";
		private int imageIndex = -1;
		private ImageList imageList;

		public string Title
		{
			get { return title; }
			set { title = value; Changed(); }
		}

		public int ImageIndex
		{
			get { return imageIndex; }
			set { imageIndex = value; Changed(); }
		}

		/// <summary>
		/// Icons for this page's tab; when null the TabControl's ImageList is used.
		/// </summary>
		public ImageList ImageList
		{
			get { return imageList; }
			set { imageList = value; Changed(); }
		}

		/// <summary>
		/// Setting true selects the page in its TabControl.
		/// </summary>
		public bool Selected
		{
			set
			{
				TabControl owner = Parent as TabControl;
				if (value && owner != null)
				{
					owner.SelectedTab = this;
				}
			}
		}

		private void Changed()
		{
			TabControl owner = Parent as TabControl;
			if (owner != null)
			{
				owner.ArrangeTabs();
			}
		}
	}

	/// <summary>
	/// The pages of a TabControl, in tab order.
	/// </summary>
	public class TabPageCollection : IEnumerable
	{
		private readonly TabControl owner;
		private readonly ArrayList list = new ArrayList();
		private int updates;
		private int formerIndex;

		internal TabPageCollection(TabControl owner)
		{
			this.owner = owner;
		}

		public int Count
		{
			get { return list.Count; }
		}

		public TabPage this[int index]
		{
			get { return (TabPage)list[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		public bool Contains(TabPage page)
		{
			return list.Contains(page);
		}

		public int IndexOf(TabPage page)
		{
			return list.IndexOf(page);
		}

		public void Add(TabPage page)
		{
			Insert(list.Count, page);
		}

		public void AddRange(TabPage[] pages)
		{
			foreach (TabPage page in pages)
			{
				Add(page);
			}
		}

		public void Insert(int index, TabPage page)
		{
			list.Insert(index, page);
			owner.PageAdded(page);
		}

		public void Remove(TabPage page)
		{
			int index = list.IndexOf(page);
			if (index < 0)
			{
				return;
			}
			list.RemoveAt(index);
			owner.PageRemoved(page, index);
		}

		public void Clear()
		{
			while (list.Count > 0)
			{
				Remove((TabPage)list[list.Count - 1]);
			}
		}

		/// <summary>
		/// Starts a batch of changes: the selection stays put (even if its page is taken out and put
		/// back) and the strip is redrawn once, at EndUpdate.
		/// </summary>
		public void BeginUpdate()
		{
			if (updates++ == 0)
			{
				formerIndex = owner.SelectedIndex;
				owner.Updating = true;
			}
		}

		public void EndUpdate()
		{
			if (--updates == 0)
			{
				owner.Updating = false;
				owner.UpdateDone(formerIndex);
			}
		}
	}
}
