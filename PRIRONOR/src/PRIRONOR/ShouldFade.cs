using C1.Win.C1Ribbon;

namespace PRIRONOR
{
	/// <summary>
	/// How much a ribbon item fades toward white in a window style: 0 not at all, 1 or more fully.
	/// </summary>
	public delegate double ShouldFade(VisualStyle theme, RibbonItem item);
}
