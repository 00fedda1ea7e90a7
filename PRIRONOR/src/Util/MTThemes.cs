using System.Collections.Generic;
using System.Drawing;

namespace PRIRONOR.Util
{
	/// <summary>
	/// The colours of the current theme.
	/// </summary>
	public static class MTThemes
	{
		/// <summary>
		/// The current theme's colours; the program's defaults until a theme sets them.
		/// </summary>
		public static readonly Dictionary<Theme_Color, Color> Colors = new Dictionary<Theme_Color, Color>
		{
			{ Theme_Color.Window_ErrorTooltipBG, Color.FromArgb(192, 0, 0) },
			{ Theme_Color.Window_ErrorTooltipBG_Good, Color.FromArgb(0, 122, 61) },
			{ Theme_Color.BACKGROUND, Color.FromArgb(32, 32, 32) },
			{ Theme_Color.TEXT, Color.Gainsboro },
			{ Theme_Color.VALUE_NEGATIVE, Color.Tomato },
			{ Theme_Color.VALUE_POSITIVE_ALT, Color.LimeGreen },
		};

		public static Color GetColor(Theme_Color color)
		{
			return Colors[color];
		}
	}
}
