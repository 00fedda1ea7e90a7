// Stand-in for the ComponentOne C1Ribbon library (C1.Win.C1Ribbon), a paid WinForms library that
// no package registry serves. It holds only what the program uses.
using System.Windows.Forms;

namespace C1.Win.C1Ribbon
{
	/// <summary>
	/// The timing of the tooltips of the ribbon's items.
	/// </summary>
	public class RibbonToolTipSettings
	{
		private readonly ToolTip _toolTip;

		internal RibbonToolTipSettings(ToolTip toolTip)
		{
			_toolTip = toolTip;
		}

		public int AutomaticDelay { get => _toolTip.AutomaticDelay; set => _toolTip.AutomaticDelay = value; }
		public int AutoPopDelay { get => _toolTip.AutoPopDelay; set => _toolTip.AutoPopDelay = value; }
		public int ReshowDelay { get => _toolTip.ReshowDelay; set => _toolTip.ReshowDelay = value; }
	}
}
