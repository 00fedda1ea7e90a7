using System.Collections.Generic;
using System.Drawing;

namespace PRIRONOR
{
	/// <summary>
	/// The colours of a grid, by ID: LIIDEFAULT, the Level II windows' own (light on dark), and
	/// LII-PRINT, for printing them (dark on white).
	/// </summary>
	public class GridColorScheme
	{
		public static readonly Dictionary<string, GridColorScheme> Schemes = new Dictionary<string, GridColorScheme>
		{
			{ "LIIDEFAULT", new GridColorScheme { Back = Color.Black, Fore = Color.White, FixedBack = Color.FromArgb(48, 48, 48), FixedFore = Color.Gainsboro, Highlight = Color.FromArgb(0, 70, 140), Positive = Color.LimeGreen, Negative = Color.Red } },
			{ "LII-PRINT", new GridColorScheme { Back = Color.White, Fore = Color.Black, FixedBack = Color.Gainsboro, FixedFore = Color.Black, Highlight = Color.LightGray, Positive = Color.DarkGreen, Negative = Color.DarkRed } },
		};

		public Color Back, Fore, FixedBack, FixedFore, Highlight, Positive, Negative;

		/// <summary>
		/// The scheme of the ID; LIIDEFAULT for an unknown one.
		/// </summary>
		public static GridColorScheme Get(string id)
		{
			return id != null && Schemes.TryGetValue(id, out GridColorScheme scheme) ? scheme : Schemes["LIIDEFAULT"];
		}
	}
}
