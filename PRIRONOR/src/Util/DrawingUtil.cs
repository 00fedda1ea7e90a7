using System.Drawing;
using System.Windows.Forms;

namespace PRIRONOR.Util
{
	/// <summary>
	/// Extension methods for measuring text, picking colours and rectangles.
	/// </summary>
	public static class DrawingUtil
	{
		/// <summary>
		/// The size of the text drawn in the font.
		/// </summary>
		public static SizeF Measure(this string text, Font font)
		{
			return TextRenderer.MeasureText(text, font);
		}

		/// <summary>
		/// Black or white, whichever reads better on the colour.
		/// </summary>
		public static Color GetContrastColor(this Color color)
		{
			double luminance = (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255;
			return luminance > 0.5 ? Color.Black : Color.White;
		}

		/// <summary>
		/// The rectangle's centre point.
		/// </summary>
		public static Point Center(this Rectangle rect)
		{
			return new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
		}
	}
}
