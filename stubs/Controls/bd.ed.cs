// Stand-in for the themed basic controls of the toolbar library (namespace bd.ed): a plain working
// replacement on System.Windows.Forms with only the members the program calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace bd.ed
{
	/// <summary>
	/// A control whose border colour can be set; PasswordDialog casts a ComboBoxBase to it.
	/// </summary>
	public interface IBorderable
	{
		Color BorderColor { set; }
	}

	/// <summary>
	/// A flat button that may draw its border, with a busy state (the Search button while searching).
	/// </summary>
	public class ActionButton : Button
	{
		private bool busy;
		private bool painting;

		public ActionButton()
		{
			FlatStyle = FlatStyle.Flat;
		}

		/// <summary>
		/// Reads empty while the base button paints: Mono lays a label out 4 px inside each edge and
		/// leaves it out when that is lower than a line (the 20 px buttons of the preferences), so
		/// OnPaint draws the label itself, centred on the whole button.
		/// </summary>
		public override string Text
		{
			get { return painting ? "" : base.Text; }
			set { base.Text = value; }
		}

		/// <summary>
		/// Whether the flat button draws a one-pixel border.
		/// </summary>
		public bool DrawBorder
		{
			set { FlatAppearance.BorderSize = value ? 1 : 0; }
		}

		/// <summary>
		/// Sets the busy ('searching') state.
		/// </summary>
		public void tj(bool searching)
		{
			busy = searching;
			Invalidate();
		}

		/// <summary>
		/// Whether the button is in its busy ('searching') state.
		/// </summary>
		public bool nh()
		{
			return busy;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			painting = true;
			base.OnPaint(e);
			painting = false;
			TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
		}
	}

	/// <summary>
	/// A check box with a colour for its box frame.
	/// </summary>
	public class ColoredCheckBox : CheckBox
	{
		/// <summary>
		/// Colour of the frame drawn round the flat check box.
		/// </summary>
		public Color yi
		{
			set
			{
				FlatAppearance.BorderColor = value;
				Invalidate();
			}
		}
	}

	/// <summary>
	/// A combo box with a settable border colour. With autoSelect its whole text is selected when it
	/// gets the focus.
	/// </summary>
	public class ComboBoxBase : ComboBox, IBorderable
	{
		private readonly bool autoSelect;

		public ComboBoxBase() : this(false)
		{
		}

		public ComboBoxBase(bool autoSelect)
		{
			this.autoSelect = autoSelect;
		}

		/// <summary>
		/// Accepted and not drawn: the combo box keeps the frame the platform draws.
		/// </summary>
		Color IBorderable.BorderColor
		{
			set { }
		}

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);
			if (autoSelect)
			{
				SelectAll();
			}
		}
	}
}
