using System.Windows.Forms;
using C1.Win.C1SuperTooltip;

namespace PRIRONOR.RegWin
{
	/// <summary>
	/// The look the program's ribbon windows share: the theme they are drawn with.
	/// </summary>
	public class MTRibbonForm
	{
		/// <summary>
		/// The theme the windows are drawn with instead of a plain visual style; null for none.
		/// </summary>
		public static string ThemeName { get; set; }

		public static bool IsATheme => !string.IsNullOrEmpty(ThemeName);

		/// <summary>
		/// Gives a window's tooltip the window's themed font, when a theme is in use.
		/// </summary>
		public static void ThemeTheControl(Control owner, C1SuperTooltip tooltip)
		{
			if (IsATheme) tooltip.Font = owner.Font;
		}
	}
}
