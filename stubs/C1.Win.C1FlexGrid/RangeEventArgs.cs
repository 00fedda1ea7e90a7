// Stand-in for the ComponentOne FlexGrid library (C1.Win.C1FlexGrid), a paid WinForms library that
// no package registry serves: the data of a selection change.
using System;

namespace C1.Win.C1FlexGrid
{
	/// <summary>
	/// A selection change: the selection after it. Setting Cancel in BeforeSelChange keeps the old
	/// selection.
	/// </summary>
	public class RangeEventArgs : EventArgs
	{
		public RangeEventArgs(CellRange newRange)
		{
			NewRange = newRange;
		}

		public CellRange NewRange { get; }
		public bool Cancel { get; set; }
	}
}
