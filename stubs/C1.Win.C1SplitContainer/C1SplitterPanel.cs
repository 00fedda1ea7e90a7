// Stand-in for the ComponentOne SplitContainer library (C1.Win.C1SplitContainer), a paid WinForms
// library that no package registry serves: a panel of a split container.
using System.Windows.Forms;

namespace C1.Win.C1SplitContainer
{
	/// <summary>
	/// A panel of a C1SplitContainer; its Dock gives the side it takes, Fill the rest.
	/// </summary>
	public class C1SplitterPanel : Panel
	{
	}
}
