// Stand-in for the ComponentOne Command library (C1.Win.C1Command), a paid WinForms library that no
// package registry serves: the data of a tab change about to happen.
using System;

namespace C1.Win.C1Command
{
	/// <summary>
	/// Another tab is about to be selected.
	/// </summary>
	public class SelectedIndexChangingEventArgs : EventArgs
	{
	}
}
