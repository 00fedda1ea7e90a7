// Stand-in for the ComponentOne Input library's date box (C1.Win.Calendar), a paid WinForms library
// that no package registry serves: its C1DateEdit is the plain WinForms DateTimePicker.
using System.Windows.Forms;

namespace C1.Win.Calendar
{
	/// <summary>
	/// A date box with a drop-down calendar.
	/// </summary>
	public class C1DateEdit : DateTimePicker
	{
	}
}
