using System;
using System.Drawing;
using System.Windows.Forms;

namespace eb
{
	/// <summary>
	/// Borderless popup window with a companion form (zub) that lies behind it as its shadow and
	/// follows it; controls hooked with cyb drag the popup.
	/// </summary>
	public class PopupFormBase : Form
	{
		private const int ShadowOffset = 4;

		/// <summary>
		/// The shadow form behind the popup; it is shown with the popup and closed with it.
		/// </summary>
		protected Form zub;

		/// <summary>
		/// Window handle of zub, set by the subclass once zub exists on screen.
		/// </summary>
		protected IntPtr ivb;

		private Point dragOffset;

		/// <summary>
		/// showInTaskbar: whether the popup has a taskbar button.
		/// </summary>
		public PopupFormBase(bool showInTaskbar)
		{
			FormBorderStyle = FormBorderStyle.None;
			ShowInTaskbar = showInTaskbar;
			zub = new Form();
			zub.FormBorderStyle = FormBorderStyle.None;
			zub.ShowInTaskbar = false;
			zub.StartPosition = FormStartPosition.Manual;
			zub.BackColor = Color.Black;
			zub.Opacity = 0.35;
			// An owned window stays above its owner, so the popup is always in front of its shadow.
			Owner = zub;
		}

		private void PlaceShadow()
		{
			zub.Bounds = new Rectangle(Left + ShadowOffset, Top + ShadowOffset, Width, Height);
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			base.OnLocationChanged(e);
			PlaceShadow();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			PlaceShadow();
		}

		protected override void SetVisibleCore(bool value)
		{
			// The shadow is shown first, so the popup comes on screen above it.
			if (value && !zub.Visible)
			{
				PlaceShadow();
				zub.Show();
			}
			base.SetVisibleCore(value);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			zub.Close();
		}

		/// <summary>
		/// Lets a press and drag with the left button on control move the popup.
		/// </summary>
		protected void cyb(Control control)
		{
			control.MouseDown += new MouseEventHandler(DragStart);
			control.MouseMove += new MouseEventHandler(DragMove);
		}

		private void DragStart(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
				dragOffset = new Point(Cursor.Position.X - Left, Cursor.Position.Y - Top);
		}

		private void DragMove(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
				Location = new Point(Cursor.Position.X - dragOffset.X, Cursor.Position.Y - dragOffset.Y);
		}
	}
}
