// Stand-in for the theme colours of the toolbar library (bd.General.SkinColors): a plain working
// replacement with the one colour the program reads.
using System.Drawing;

namespace bd.General
{
	/// <summary>
	/// Theme colours.
	/// </summary>
	public static class SkinColors
	{
		/// <summary>
		/// Background of the main window and its banner panel.
		/// </summary>
		public static Color MainFormBackColor
		{
			get { return SystemColors.Control; }
		}
	}
}
