// Stand-in for the ComponentOne FlexGrid library (C1.Win.C1FlexGrid), a paid WinForms library that
// no package registry serves: the grid's columns.
using System.Collections;
using System.Collections.Generic;

namespace C1.Win.C1FlexGrid
{
	/// <summary>
	/// The grid's columns, by place or by name. The first Fixed columns are header columns.
	/// </summary>
	public class ColumnCollection : IEnumerable<Column>
	{
		readonly C1FlexGrid _grid;
		readonly List<Column> _cols = new List<Column>();
		int _fixed;

		internal ColumnCollection(C1FlexGrid grid)
		{
			_grid = grid;
		}

		/// <summary>
		/// The number of columns; setting it adds empty columns at the end or drops the last ones.
		/// </summary>
		public int Count
		{
			get { return _cols.Count; }
			set
			{
				while (_cols.Count < value)
					_cols.Add(new Column(_grid, _grid.Rows.Count));
				if (_cols.Count > value)
					_cols.RemoveRange(value, _cols.Count - value);
				_grid.SizeChanged_RowsCols();
			}
		}

		public int Fixed
		{
			get { return _fixed; }
			set { _fixed = value; _grid.Invalidate(); }
		}

		public Column this[int index] => _cols[index];

		/// <summary>
		/// The column of that name, or null.
		/// </summary>
		public Column this[string name] => _cols.Find(c => c.Name == name);

		internal int IndexOf(Column col) => _cols.IndexOf(col);

		internal void SetRowCount(int rows)
		{
			foreach (Column col in _cols)
			{
				if (col.Values.Count < rows)
					col.Values.AddRange(new object[rows - col.Values.Count]);
				else
					col.Values.RemoveRange(rows, col.Values.Count - rows);
			}
		}

		public IEnumerator<Column> GetEnumerator() => _cols.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
