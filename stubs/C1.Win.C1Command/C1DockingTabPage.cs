// Stand-in for the ComponentOne Command library's docking tab page (C1.Win.C1Command), a paid
// WinForms library that no package registry serves: the plain WinForms tab page.
using System.Windows.Forms;

namespace C1.Win.C1Command
{
	/// <summary>
	/// A page of a C1DockingTab.
	/// </summary>
	public class C1DockingTabPage : TabPage
	{
	}
}
