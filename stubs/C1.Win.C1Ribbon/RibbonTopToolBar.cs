// Stand-in for the ComponentOne C1Ribbon library (C1.Win.C1Ribbon), a paid WinForms library that
// no package registry serves. It holds only what the program uses.
namespace C1.Win.C1Ribbon
{
	/// <summary>
	/// The toolbar at the right of the ribbon's top row.
	/// </summary>
	public class RibbonTopToolBar : RibbonToolBar
	{
	}
}
