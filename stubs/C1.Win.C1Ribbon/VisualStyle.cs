// Stand-in for the ComponentOne C1Ribbon library (C1.Win.C1Ribbon), a paid WinForms library that
// no package registry serves. It holds only what the program uses.
namespace C1.Win.C1Ribbon
{
	/// <summary>
	/// The look of the ribbon and of the windows that follow it.
	/// </summary>
	public enum VisualStyle
	{
		Custom,
		Office2016White,
		Office2016Black
	}
}
