// Stand-in for the Internet Explorer web browser control (AxSHDocVw.AxWebBrowser): a plain
// replacement that renders nothing; it shows, as text, the address it was last sent to.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AxSHDocVw
{
	/// <summary>
	/// A panel showing the address of the last Navigate call.
	/// </summary>
	public class AxWebBrowser : Control, ISupportInitialize
	{
		private readonly Label addressLabel = new Label();
		private string locationUrl = "";

		public AxWebBrowser()
		{
			addressLabel.Dock = DockStyle.Fill;
			addressLabel.TextAlign = ContentAlignment.MiddleCenter;
			addressLabel.UseMnemonic = false;
			Controls.Add(addressLabel);
		}

		/// <summary>
		/// Saved state of the original control; kept, unused.
		/// </summary>
		public AxHost.State OcxState { get; set; }

		/// <summary>
		/// The form holding the control; kept, unused.
		/// </summary>
		public ContainerControl ContainingControl { get; set; }

		/// <summary>
		/// The address of the last Navigate call.
		/// </summary>
		public string LocationURL
		{
			get { return locationUrl; }
		}

		/// <summary>
		/// Goes to URL: here, shows it. The other arguments are ignored.
		/// </summary>
		public virtual void Navigate(string URL, ref object flags, ref object targetFrameName, ref object postData, ref object headers)
		{
			locationUrl = URL;
			addressLabel.Text = URL;
		}

		void ISupportInitialize.BeginInit()
		{
		}

		void ISupportInitialize.EndInit()
		{
		}
	}
}
