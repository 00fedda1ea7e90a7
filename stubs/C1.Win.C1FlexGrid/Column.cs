// Stand-in for the ComponentOne FlexGrid library (C1.Win.C1FlexGrid), a paid WinForms library that
// no package registry serves: a grid column and the values of its cells.
using System.Collections.Generic;

namespace C1.Win.C1FlexGrid
{
	/// <summary>
	/// A column of the grid: its name, header caption, width, visibility and one value per row.
	/// </summary>
	public class Column
	{
		readonly C1FlexGrid _grid;
		internal readonly List<object> Values = new List<object>();
		string _caption = "";
		bool _visible = true;
		int _width = 80;

		internal Column(C1FlexGrid grid, int rows)
		{
			_grid = grid;
			Values.AddRange(new object[rows]);
		}

		/// <summary>The column's place in Cols.</summary>
		public int Index => _grid.Cols.IndexOf(this);

		/// <summary>The name Cols[name] finds the column by.</summary>
		public string Name { get; set; }

		/// <summary>The header text, shown in the first fixed row where that cell holds nothing.</summary>
		public string Caption
		{
			get { return _caption; }
			set { _caption = value; _grid.Invalidate(); }
		}

		public bool Visible
		{
			get { return _visible; }
			set { _visible = value; _grid.Invalidate(); }
		}

		public int Width
		{
			get { return _width; }
			set { _width = value; _grid.Invalidate(); }
		}

		/// <summary>
		/// The value of the cell in this column on that row.
		/// </summary>
		public object this[int row]
		{
			get { return Values[row]; }
			set { Values[row] = value; _grid.Invalidate(); }
		}
	}
}
