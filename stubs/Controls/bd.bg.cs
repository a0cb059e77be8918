// Stand-in for the menu and toolbar items of the toolbar library (namespace bd.bg): a plain working
// replacement on System.Windows.Forms with only the members the program calls.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ToolBarButtonStyle = App.HubConnect.ToolBarButtonStyle;

namespace bd.bg
{
	/// <summary>
	/// An owner-drawn menu item with an icon (Icon, or ImageList and ImageIndex), a description and
	/// a click handler. A text of "-" makes a separator.
	/// </summary>
	public class ClickableMenuItem : MenuItem
	{
		private const int IconColumn = 24;

		private ImageList imageList;
		private int imageIndex = -1;
		private Image icon;
		private Color transparentColor = Color.Empty;
		private EventHandler clickHandler;

		public ClickableMenuItem()
		{
			OwnerDraw = true;
			// A handler, not an override: Mono asks for the size only when one is attached.
			MeasureItem += new MeasureItemEventHandler(OnMeasure);
		}

		public ClickableMenuItem(string text, EventHandler onClick) : this(text, null, -1, Shortcut.None, onClick)
		{
		}

		public ClickableMenuItem(string text, ImageList images, int imageIndex, Shortcut shortcut, EventHandler onClick) : this()
		{
			Text = text;
			imageList = images;
			this.imageIndex = imageIndex;
			Shortcut = shortcut;
			clickHandler = onClick;
		}

		/// <summary>
		/// An image drawn instead of the image list's entry.
		/// </summary>
		public Image Icon
		{
			set { icon = value; }
		}

		public ImageList ImageList
		{
			get { return imageList; }
			set { imageList = value; }
		}

		public int ImageIndex
		{
			get { return imageIndex; }
			set { imageIndex = value; }
		}

		/// <summary>
		/// Called with the item when it is clicked, after the Click event.
		/// </summary>
		public EventHandler ClickHandler
		{
			set { clickHandler = value; }
		}

		/// <summary>
		/// Colour of the Icon that is drawn transparent.
		/// </summary>
		public Color TransparentColor
		{
			set { transparentColor = value; }
		}

		/// <summary>
		/// A longer text for the item; kept, not shown.
		/// </summary>
		public string Description { get; set; }

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (clickHandler != null)
			{
				clickHandler(this, e);
			}
		}

		private bool IsSeparator
		{
			get { return Text == "-"; }
		}

		private string ShortcutText
		{
			get
			{
				if (Shortcut == Shortcut.None || !ShowShortcut)
				{
					return "";
				}
				return TypeDescriptor.GetConverter(typeof(Keys)).ConvertToString((Keys)Shortcut);
			}
		}

		private static StringFormat TextFormat(StringAlignment alignment)
		{
			StringFormat format = new StringFormat();
			format.LineAlignment = StringAlignment.Center;
			format.Alignment = alignment;
			format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
			format.FormatFlags = StringFormatFlags.NoWrap;
			return format;
		}

		private void OnMeasure(object sender, MeasureItemEventArgs e)
		{
			if (IsSeparator)
			{
				e.ItemHeight = 7;
				e.ItemWidth = IconColumn;
				return;
			}
			Font font = SystemInformation.MenuFont;
			SizeF text = e.Graphics.MeasureString(Text + "    " + ShortcutText, font);
			e.ItemWidth = IconColumn + (int)text.Width + 24;
			e.ItemHeight = Math.Max(20, font.Height + 6);
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			base.OnDrawItem(e);
			Graphics g = e.Graphics;
			Rectangle r = e.Bounds;
			bool selected = Enabled && (e.State & DrawItemState.Selected) != 0;
			g.FillRectangle(selected ? SystemBrushes.Highlight : SystemBrushes.Menu, r);
			if (IsSeparator)
			{
				int y = r.Top + r.Height / 2;
				g.DrawLine(SystemPens.ControlDark, r.Left + IconColumn, y, r.Right - 2, y);
				return;
			}
			int iconTop = r.Top + (r.Height - 16) / 2;
			if (icon != null)
			{
				ImageAttributes attributes = new ImageAttributes();
				if (transparentColor != Color.Empty)
				{
					attributes.SetColorKey(transparentColor, transparentColor);
				}
				g.DrawImage(icon, new Rectangle(r.Left + 4, iconTop, 16, 16), 0, 0, icon.Width, icon.Height, GraphicsUnit.Pixel, attributes);
				attributes.Dispose();
			}
			else if (imageList != null && imageIndex >= 0 && imageIndex < imageList.Images.Count)
			{
				imageList.Draw(g, r.Left + 4, iconTop, 16, 16, imageIndex);
			}
			else if (Checked)
			{
				ControlPaint.DrawMenuGlyph(g, new Rectangle(r.Left + 4, iconTop, 16, 16), MenuGlyph.Checkmark);
			}
			Brush brush = !Enabled ? SystemBrushes.GrayText : selected ? SystemBrushes.HighlightText : SystemBrushes.MenuText;
			Font font = SystemInformation.MenuFont;
			RectangleF textArea = new RectangleF(r.Left + IconColumn + 2, r.Top, r.Width - IconColumn - 10, r.Height);
			using (StringFormat left = TextFormat(StringAlignment.Near))
			{
				g.DrawString(Text, font, brush, textArea, left);
			}
			using (StringFormat right = TextFormat(StringAlignment.Far))
			{
				g.DrawString(ShortcutText, font, brush, textArea, right);
			}
		}
	}

	/// <summary>
	/// An item of a bd.ke.GroupToolBarControl: a button, a separator, a hosted combo box, or a
	/// drop-down (an item with MenuItems or DropDown handlers: a click raises DropDown, then shows
	/// MenuItems below the button). A click on a plain button calls ClickHandler and raises Click.
	/// </summary>
	public class ToolBarButtonItem : Component
	{
		private string text;
		private Image image;
		private int imageIndex = -1;
		private string toolTip;
		private bool enabled = true;
		private bool visible = true;
		private bool isChecked;
		private ToolBarButtonStyle style = ToolBarButtonStyle.PushButton;
		private Control comboBox;
		private bd.ke.GroupToolBarControl toolBar;
		private EventHandler clickHandler;
		private readonly ContextMenu menu = new ContextMenu();

		public event EventHandler Click;
		public event EventHandler DropDown;

		public ToolBarButtonItem()
		{
		}

		public ToolBarButtonItem(string text)
		{
			this.text = text;
		}

		public ToolBarButtonItem(ToolBarButtonStyle style, Control comboBox)
		{
			this.style = style;
			this.comboBox = comboBox;
		}

		public ToolBarButtonItem(string text, EventHandler clickHandler, Keys shortcut, string toolTip, int imageIndex)
		{
			this.text = text;
			this.clickHandler = clickHandler;
			Shortcut = shortcut;
			this.toolTip = toolTip;
			this.imageIndex = imageIndex;
		}

		public string Text
		{
			get { return text; }
			set { text = value; Changed(); }
		}

		/// <summary>
		/// An image shown instead of the toolbar image list's entry.
		/// </summary>
		public Image Image
		{
			get { return image; }
			set { image = value; Changed(); }
		}

		/// <summary>
		/// Index in the toolbar's ImageList; -1 for none.
		/// </summary>
		public int ImageIndex
		{
			get { return imageIndex; }
			set { imageIndex = value; Changed(); }
		}

		public string ToolTip
		{
			get { return toolTip; }
			set { toolTip = value; Changed(); }
		}

		/// <summary>
		/// Key shown for the item; kept, not bound.
		/// </summary>
		public Keys Shortcut { get; set; }

		/// <summary>
		/// Whether the item can be clicked; for a hosted combo box, whether the box is enabled.
		/// </summary>
		public bool Enabled
		{
			get { return enabled; }
			set
			{
				enabled = value;
				if (comboBox != null)
				{
					comboBox.Enabled = value;
				}
				Changed();
			}
		}

		public bool Visible
		{
			get { return visible; }
			set { visible = value; Changed(); }
		}

		/// <summary>
		/// Shows the button pressed in.
		/// </summary>
		public bool Checked
		{
			get { return isChecked; }
			set { isChecked = value; Changed(); }
		}

		/// <summary>
		/// True while the item's menu is shown.
		/// </summary>
		public bool Dropped { get; set; }

		/// <summary>
		/// Position given by the designer; the order of the toolbar's Items decides the layout.
		/// </summary>
		public int Index { get; set; }

		public object Tag { get; set; }

		public ToolBarButtonStyle Style
		{
			get { return style; }
			set { style = value; Changed(); }
		}

		/// <summary>
		/// The control hosted by a ComboBox or DropDownCombo item.
		/// </summary>
		public Control ComboBox
		{
			get { return comboBox; }
			set { comboBox = value; Changed(); }
		}

		/// <summary>
		/// The toolbar showing the item (set also when the item is added to its Items).
		/// </summary>
		public bd.ke.GroupToolBarControl ToolBar
		{
			get { return toolBar; }
			set { toolBar = value; Changed(); }
		}

		/// <summary>
		/// Called with the item when it is clicked, before the Click event.
		/// </summary>
		public EventHandler ClickHandler
		{
			set { clickHandler = value; }
		}

		/// <summary>
		/// Items of the menu that drops down from the item.
		/// </summary>
		public Menu.MenuItemCollection MenuItems
		{
			get { return menu.MenuItems; }
		}

		internal void SetToolBar(bd.ke.GroupToolBarControl owner)
		{
			toolBar = owner;
		}

		private void Changed()
		{
			if (toolBar != null)
			{
				toolBar.RefreshItems();
			}
		}

		/// <summary>
		/// Does what a user's click on the item's button does; source is that button.
		/// </summary>
		internal void PerformClick(Control source)
		{
			if (DropDown != null || menu.MenuItems.Count > 0)
			{
				if (DropDown != null)
				{
					DropDown(this, EventArgs.Empty);
				}
				if (menu.MenuItems.Count > 0)
				{
					Dropped = true;
					menu.Show(source, new Point(0, source.Height));
					Dropped = false;
				}
				return;
			}
			if (clickHandler != null)
			{
				clickHandler(this, EventArgs.Empty);
			}
			if (Click != null)
			{
				Click(this, EventArgs.Empty);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				menu.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
