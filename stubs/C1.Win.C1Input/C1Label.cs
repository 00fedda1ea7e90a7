// Stand-in for the ComponentOne Input library (C1.Win.C1Input), a paid WinForms library that no
// package registry serves: its C1Label is the plain WinForms Label.
using System.Windows.Forms;

namespace C1.Win.C1Input
{
	/// <summary>
	/// A text label.
	/// </summary>
	public class C1Label : Label
	{
	}
}
