using System.Drawing;
using System.Windows.Forms;

namespace eb
{
	/// <summary>
	/// Address entry box with a flat border.
	/// </summary>
	public class AddressTextBox : TextBox
	{
		private Color borderColor;

		public Color BorderColor
		{
			get { return borderColor; }
			set
			{
				borderColor = value;
				BorderStyle = BorderStyle.FixedSingle;
			}
		}
	}
}
