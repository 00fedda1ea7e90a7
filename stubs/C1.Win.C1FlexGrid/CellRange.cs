// Stand-in for the ComponentOne FlexGrid library (C1.Win.C1FlexGrid), a paid WinForms library that
// no package registry serves: a block of cells.
using System;

namespace C1.Win.C1FlexGrid
{
	/// <summary>
	/// A block of cells between two corners, given in either order.
	/// </summary>
	public struct CellRange
	{
		public CellRange(int row, int col, int rowSel, int colSel)
		{
			TopRow = Math.Min(row, rowSel);
			BottomRow = Math.Max(row, rowSel);
			LeftCol = Math.Min(col, colSel);
			RightCol = Math.Max(col, colSel);
		}

		public int TopRow { get; }
		public int BottomRow { get; }
		public int LeftCol { get; }
		public int RightCol { get; }

		public bool Contains(int row, int col)
		{
			return row >= TopRow && row <= BottomRow && col >= LeftCol && col <= RightCol;
		}
	}
}
