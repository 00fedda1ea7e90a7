// Stand-in for the ComponentOne FlexGrid library (C1.Win.C1FlexGrid), a paid WinForms library that
// no package registry serves: the grid's rows.
namespace C1.Win.C1FlexGrid
{
	/// <summary>
	/// The grid's rows. The first Fixed rows are header rows that do not scroll.
	/// </summary>
	public class RowCollection
	{
		readonly C1FlexGrid _grid;
		int _count = 1;

		internal RowCollection(C1FlexGrid grid)
		{
			_grid = grid;
		}

		/// <summary>
		/// The number of rows, fixed ones included; setting it adds empty rows at the end or drops
		/// the last ones.
		/// </summary>
		public int Count
		{
			get { return _count; }
			set
			{
				_count = value;
				_grid.Cols.SetRowCount(value);
				_grid.SizeChanged_RowsCols();
			}
		}

		public int Fixed { get; } = 1;
	}
}
