// Stand-in for the ComponentOne C1Ribbon library (C1.Win.C1Ribbon), a paid WinForms library that
// no package registry serves. It holds only what the program uses.
namespace C1.Win.C1Ribbon
{
	/// <summary>
	/// The quick access toolbar, at the left of the ribbon's top row.
	/// </summary>
	public class RibbonQat : RibbonToolBar
	{
	}
}
