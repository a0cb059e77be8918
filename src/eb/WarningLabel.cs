using System.Drawing;
using System.Windows.Forms;

namespace eb
{
	/// <summary>
	/// Label drawn as a coloured box (fill, border and text colours) with a tool tip.
	/// </summary>
	public class WarningLabel : Label
	{
		private Color borderColor = Color.DarkRed;
		private Color fillColor = Color.MistyRose;
		private Color textColor = Color.Red;
		private ToolTip tip = new ToolTip();

		public WarningLabel()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
		}

		public Color BorderColor
		{
			get { return borderColor; }
			set { borderColor = value; Invalidate(); }
		}

		public Color FillColor
		{
			get { return fillColor; }
			set { fillColor = value; Invalidate(); }
		}

		/// <summary>
		/// Colour of the text.
		/// </summary>
		public Color epb
		{
			get { return textColor; }
			set { textColor = value; Invalidate(); }
		}

		public string ToolTip
		{
			get { return tip.GetToolTip(this); }
			set { tip.SetToolTip(this, value); }
		}

		/// <summary>
		/// An empty label draws nothing, so the box shows only with a warning in it.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if (Text.Length == 0)
				return;
			Rectangle box = new Rectangle(0, 0, Width - 1, Height - 1);
			using (Brush fill = new SolidBrush(fillColor))
				e.Graphics.FillRectangle(fill, box);
			using (Pen pen = new Pen(borderColor))
				e.Graphics.DrawRectangle(pen, box);
			TextRenderer.DrawText(e.Graphics, Text, Font, box, textColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
		}
	}
}
