using System.Drawing;
using System.Windows.Forms;

namespace eb
{
	/// <summary>
	/// Panel framed by a one-pixel line of BorderColor.
	/// </summary>
	public class BorderedPanel : Panel
	{
		private Color borderColor = SystemColors.ControlDark;

		public BorderedPanel()
		{
			ResizeRedraw = true;
		}

		public Color BorderColor
		{
			get { return borderColor; }
			set { borderColor = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			using (Pen pen = new Pen(borderColor))
				e.Graphics.DrawRectangle(pen, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
		}
	}
}
