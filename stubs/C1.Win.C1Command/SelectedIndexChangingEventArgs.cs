// Stand-in for the ComponentOne Command library (C1.Win.C1Command), a paid WinForms library that no
// package registry serves: the data of a tab change about to happen.
using System.ComponentModel;

namespace C1.Win.C1Command
{
	/// <summary>
	/// The tab about to be selected; setting Cancel keeps the current tab.
	/// </summary>
	public class SelectedIndexChangingEventArgs : CancelEventArgs
	{
		public SelectedIndexChangingEventArgs(int newIndex)
		{
			NewIndex = newIndex;
		}

		public int NewIndex { get; }
	}
}
