// Stand-in for the ComponentOne Input library (C1.Win.C1Input), a paid WinForms library that no
// package registry serves: a check box drawn as a toggle button.
using System.Windows.Forms;

namespace C1.Win.C1Input
{
	/// <summary>
	/// A check box that looks like a button and stays pressed while checked.
	/// </summary>
	public class C1VisualCheckBox : CheckBox
	{
		public C1VisualCheckBox()
		{
			Appearance = Appearance.Button;
		}
	}
}
