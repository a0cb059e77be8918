using System.Drawing;
using System.Windows.Forms;

namespace eb
{
	/// <summary>
	/// Numeric spinner with a flat border.
	/// </summary>
	public class SpinnerBox : NumericUpDown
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
