// Stand-in for the ComponentOne C1Ribbon library (C1.Win.C1Ribbon), a paid WinForms library that
// no package registry serves. It holds only what the program uses.
namespace C1.Win.C1Ribbon
{
	/// <summary>
	/// The toolbar at the bottom of the ribbon, shown while the ribbon is not minimized.
	/// </summary>
	public class RibbonBottomToolBar : RibbonToolBar
	{
	}
}
