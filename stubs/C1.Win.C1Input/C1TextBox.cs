// Stand-in for the ComponentOne Input library (C1.Win.C1Input), a paid WinForms library that no
// package registry serves: its C1TextBox is the plain WinForms TextBox.
using System.Windows.Forms;

namespace C1.Win.C1Input
{
	/// <summary>
	/// A text box.
	/// </summary>
	public class C1TextBox : TextBox
	{
	}
}
