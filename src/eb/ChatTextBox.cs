using System;
using System.Drawing;
using System.Windows.Forms;

namespace eb
{
	/// <summary>
	/// Chat input line: Enter raises OnSend instead of starting a new line, then empties the line.
	/// </summary>
	public class ChatTextBox : TextBox
	{
		private Color borderColor;

		public event EventHandler OnSend;

		public Color BorderColor
		{
			get { return borderColor; }
			set
			{
				borderColor = value;
				BorderStyle = BorderStyle.FixedSingle;
			}
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == Keys.Enter)
			{
				if (OnSend != null)
					OnSend(this, EventArgs.Empty);
				Clear();
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}
	}
}
