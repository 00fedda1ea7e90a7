// Stand-in for the ComponentOne Input library (C1.Win.C1Input), a paid WinForms library that no
// package registry serves: its C1CheckBox is the plain WinForms CheckBox.
using System.Windows.Forms;

namespace C1.Win.C1Input
{
	/// <summary>
	/// A check box.
	/// </summary>
	public class C1CheckBox : CheckBox
	{
	}
}
