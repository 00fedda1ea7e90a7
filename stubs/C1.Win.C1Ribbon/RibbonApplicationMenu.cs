// Stand-in for the ComponentOne C1Ribbon library (C1.Win.C1Ribbon), a paid WinForms library that
// no package registry serves. It holds only what the program uses.
namespace C1.Win.C1Ribbon
{
	/// <summary>
	/// The application menu: a button ("Menu") at the left of the ribbon's top row that drops down
	/// its Items.
	/// </summary>
	public class RibbonApplicationMenu : RibbonToolBar
	{
	}
}
