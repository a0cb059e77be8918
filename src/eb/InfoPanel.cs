using System;
using System.Drawing;
using System.Windows.Forms;

namespace eb
{
	/// <summary>
	/// Coloured header strip at the top of a view: the subtitle and identity texts on the left, the
	/// description on the right. RequestUpdate asks the owner to fill the texts.
	/// </summary>
	public class InfoPanel : Control
	{
		private string identityText = "";
		private string subtitleText = "";
		private string descriptionText = "";

		/// <summary>
		/// Raised by RequestUpdate; the owner sets the texts in answer.
		/// </summary>
		public event EventHandler UpdateRequested;

		public InfoPanel()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		public string IdentityText
		{
			get { return identityText; }
			set { identityText = value; Invalidate(); }
		}

		public string SubtitleText
		{
			get { return subtitleText; }
			set { subtitleText = value; Invalidate(); }
		}

		public string DescriptionText
		{
			get { return descriptionText; }
			set { descriptionText = value; Invalidate(); }
		}

		public void RequestUpdate()
		{
			if (UpdateRequested != null)
				UpdateRequested(this, EventArgs.Empty);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle area = ClientRectangle;
			area.Inflate(-4, 0);
			string left = subtitleText.Length > 0 && identityText.Length > 0 ? subtitleText + "  " + identityText : subtitleText + identityText;
			TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis;
			TextRenderer.DrawText(e.Graphics, left, Font, area, ForeColor, flags | TextFormatFlags.Left);
			TextRenderer.DrawText(e.Graphics, descriptionText, Font, area, ForeColor, flags | TextFormatFlags.Right);
		}
	}
}
