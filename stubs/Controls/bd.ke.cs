// Stand-in for the menu and toolbar containers of the toolbar library (namespace bd.ke): a plain
// working replacement on System.Windows.Forms with only the members the program calls.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using ToolBarButtonStyle = App.HubConnect.ToolBarButtonStyle;
using bd.bg;

namespace bd.ke
{
	/// <summary>
	/// A context menu made of the items of a MenuItemList, in order.
	/// </summary>
	public class ContextMenuControl : ContextMenu
	{
		public ContextMenuControl(bd.Collections.MenuItemList items)
		{
			foreach (MenuItem item in items)
			{
				MenuItems.Add(item);
			}
		}
	}

	/// <summary>
	/// An ArrayList that tells its owner after every change.
	/// </summary>
	internal class NotifyingList : ArrayList
	{
		private readonly Action changed;

		public NotifyingList(Action changed)
		{
			this.changed = changed;
		}

		public override int Add(object value)
		{
			int index = base.Add(value);
			changed();
			return index;
		}

		public override void AddRange(ICollection c)
		{
			base.AddRange(c);
			changed();
		}

		public override void Insert(int index, object value)
		{
			base.Insert(index, value);
			changed();
		}

		public override void InsertRange(int index, ICollection c)
		{
			base.InsertRange(index, c);
			changed();
		}

		public override void Remove(object obj)
		{
			base.Remove(obj);
			changed();
		}

		public override void RemoveAt(int index)
		{
			base.RemoveAt(index);
			changed();
		}

		public override void RemoveRange(int index, int count)
		{
			base.RemoveRange(index, count);
			changed();
		}

		public override void Clear()
		{
			base.Clear();
			changed();
		}
	}

	/// <summary>
	/// A toolbar showing its Items (ToolBarButtonItem) left to right: a button for a button item
	/// (its Text and its Image, or the ImageList entry at its ImageIndex), a thin line for a
	/// separator, the item's own control for a combo box item. Hidden items take no room. The height
	/// follows the tallest item.
	/// </summary>
	public class GroupToolBarControl : Control
	{
		private const int ButtonHeight = 22;

		private readonly NotifyingList items;
		private readonly Hashtable shown = new Hashtable();
		private readonly ToolTip toolTips = new ToolTip();
		private ImageList imageList;
		private ToolBarAppearance appearance = ToolBarAppearance.Normal;

		public GroupToolBarControl()
		{
			items = new NotifyingList(new Action(RefreshItems));
		}

		/// <summary>
		/// The ToolBarButtonItems, in the order shown.
		/// </summary>
		public ArrayList Items
		{
			get { return items; }
		}

		/// <summary>
		/// Flat: buttons without a frame unless checked. Normal: framed buttons.
		/// </summary>
		public ToolBarAppearance Appearance
		{
			set { appearance = value; RefreshItems(); }
		}

		public ImageList ImageList
		{
			set { imageList = value; RefreshItems(); }
		}

		/// <summary>
		/// Makes the shown controls match the items and lays them out.
		/// </summary>
		internal void RefreshItems()
		{
			foreach (ToolBarButtonItem gone in new ArrayList(shown.Keys))
			{
				if (!items.Contains(gone))
				{
					Forget(gone);
				}
			}
			int x = 2;
			int height = ButtonHeight;
			foreach (ToolBarButtonItem item in items)
			{
				item.SetToolBar(this);
				Control control = ControlFor(item);
				control.Visible = item.Visible;
				if (!item.Visible)
				{
					continue;
				}
				control.Location = new Point(x, 1);
				x += control.Width + 1;
				height = Math.Max(height, control.Height);
			}
			Height = height + 2;
		}

		private void Forget(ToolBarButtonItem item)
		{
			Control control = (Control)shown[item];
			shown.Remove(item);
			Controls.Remove(control);
			if (control != item.ComboBox)
			{
				control.Dispose();
			}
		}

		private Control ControlFor(ToolBarButtonItem item)
		{
			Control control = (Control)shown[item];
			bool hosted = (item.Style == ToolBarButtonStyle.ComboBox || item.Style == ToolBarButtonStyle.DropDownCombo) && item.ComboBox != null;
			bool fits = hosted ? control == item.ComboBox
				: item.Style == ToolBarButtonStyle.Separator ? control is SeparatorLine
				: control is ItemButton;
			if (control != null && !fits)
			{
				Forget(item);
				control = null;
			}
			if (control == null)
			{
				control = hosted ? item.ComboBox : item.Style == ToolBarButtonStyle.Separator ? (Control)new SeparatorLine() : new ItemButton(item);
				shown[item] = control;
				Controls.Add(control);
			}
			ItemButton button = control as ItemButton;
			if (button != null)
			{
				button.ApplyItem(imageList, appearance);
			}
			toolTips.SetToolTip(control, item.ToolTip);
			return control;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				toolTips.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The button shown for a button item; a click goes to the item.
		/// </summary>
		private class ItemButton : Button
		{
			private readonly ToolBarButtonItem item;

			public ItemButton(ToolBarButtonItem item)
			{
				this.item = item;
				FlatStyle = FlatStyle.Flat;
				TextImageRelation = TextImageRelation.ImageBeforeText;
				FlatAppearance.BorderColor = SystemColors.ControlDark;
				// As a toolbar button, it takes no focus, by click or Tab: the focus stays on the
				// control the item acts on (the transfer menus ask for the focused list).
				SetStyle(ControlStyles.Selectable, false);
			}

			public void ApplyItem(ImageList images, ToolBarAppearance appearance)
			{
				Text = item.Text ?? "";
				Enabled = item.Enabled;
				bool hasImage = item.Image != null || (images != null && item.ImageIndex >= 0 && item.ImageIndex < images.Images.Count);
				if (item.Image != null)
				{
					ImageList = null;
					Image = item.Image;
				}
				else if (hasImage)
				{
					Image = null;
					ImageList = images;
					ImageIndex = item.ImageIndex;
				}
				else
				{
					Image = null;
					ImageList = null;
				}
				FlatAppearance.BorderSize = (appearance == ToolBarAppearance.Normal || item.Checked) ? 1 : 0;
				BackColor = item.Checked ? SystemColors.ControlLightLight : SystemColors.Control;
				int width = Text.Length > 0 ? TextRenderer.MeasureText(Text, Font).Width + 6 : 6;
				Size = new Size(width + (hasImage ? 18 : 0), ButtonHeight);
			}

			protected override void OnClick(EventArgs e)
			{
				base.OnClick(e);
				item.PerformClick(this);
			}

			/// <summary>
			/// Alt and the item's underlined letter click it (Mono's Button.PerformClick does
			/// nothing for a button that is not selectable).
			/// </summary>
			protected override bool ProcessMnemonic(char charCode)
			{
				if (!Enabled || !Visible || !IsMnemonic(charCode, Text))
				{
					return false;
				}
				OnClick(EventArgs.Empty);
				return true;
			}
		}

		/// <summary>
		/// The thin vertical line shown for a separator item.
		/// </summary>
		private class SeparatorLine : Control
		{
			public SeparatorLine()
			{
				Size = new Size(6, ButtonHeight);
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				base.OnPaint(e);
				e.Graphics.DrawLine(SystemPens.ControlDark, 2, 2, 2, Height - 3);
				e.Graphics.DrawLine(SystemPens.ControlLightLight, 3, 2, 3, Height - 3);
			}
		}
	}

	/// <summary>
	/// A band container stacking its Bands (controls, usually toolbars) top to bottom at their own
	/// heights across its width; its height follows theirs.
	/// </summary>
	public class RebarControl : Control
	{
		private readonly NotifyingList bands;

		public RebarControl()
		{
			bands = new NotifyingList(new Action(BandsChanged));
		}

		public ArrayList Bands
		{
			get { return bands; }
		}

		private void BandsChanged()
		{
			foreach (Control control in new ArrayList(Controls))
			{
				if (!bands.Contains(control))
				{
					Controls.Remove(control);
				}
			}
			foreach (Control band in bands)
			{
				if (band.Parent != this)
				{
					Controls.Add(band);
				}
			}
			PerformLayout();
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			// The bands are placed here, not by their Dock setting.
			int y = 0;
			foreach (Control band in bands)
			{
				band.SetBounds(0, y, Width, band.Height);
				y += band.Height;
			}
			if (bands.Count > 0 && Height != y)
			{
				Height = y;
			}
		}
	}
}
