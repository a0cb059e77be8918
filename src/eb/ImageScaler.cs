using System.Drawing;
using System.Drawing.Imaging;

namespace eb
{
	/// <summary>
	/// Image helpers.
	/// </summary>
	public class ImageScaler
	{
		/// <summary>
		/// A greyed copy of the bitmap (grey levels, half faded to white), as used for away users.
		/// </summary>
		public static Bitmap kfb(Bitmap source)
		{
			Bitmap grey = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
			for (int y = 0; y < source.Height; y++)
			{
				for (int x = 0; x < source.Width; x++)
				{
					Color c = source.GetPixel(x, y);
					int level = (c.R * 30 + c.G * 59 + c.B * 11) / 100;
					level = (level + 255) / 2;
					grey.SetPixel(x, y, Color.FromArgb(c.A, level, level, level));
				}
			}
			return grey;
		}
	}
}
