// Stand-in for the ComponentOne FlexGrid library (C1.Win.C1FlexGrid), a paid WinForms library that
// no package registry serves: the grid's built-in looks.
namespace C1.Win.C1FlexGrid
{
	/// <summary>
	/// A built-in look of the grid. Setting one recolours the grid's built-in styles; Custom leaves
	/// the styles as they are.
	/// </summary>
	public enum VisualStyle
	{
		Custom,
		System,
		Office2016White,
		Office2016Black
	}
}
