// Stand-in for the ComponentOne List library (C1.Win.C1List), a paid WinForms library that no
// package registry serves: its C1Combo is the plain WinForms ComboBox.
using System.Windows.Forms;

namespace C1.Win.C1List
{
	/// <summary>
	/// A combo box.
	/// </summary>
	public class C1Combo : ComboBox
	{
	}
}
