using System.Collections.Generic;

namespace PRIRONOR
{
	/// <summary>
	/// The columns a Level II window shows, by ID, and the widths they were last given.
	/// </summary>
	public class ColumnView
	{
		public ColumnView(IEnumerable<string> columnIDs)
		{
			ColumnIDs = new List<string>(columnIDs);
		}

		public List<string> ColumnIDs { get; private set; }

		public Dictionary<string, int> Widths { get; } = new Dictionary<string, int>();

		public bool Contains(string columnID) => ColumnIDs.Contains(columnID);

		/// <summary>
		/// Shows or hides a column; a shown one takes its place in the order of allColumns.
		/// </summary>
		public void Show(string columnID, bool show, L2ColumnList allColumns)
		{
			ColumnIDs.Remove(columnID);
			if (!show) return;
			int index = allColumns.FindIndex(c => c.ColumnID == columnID);
			int at = ColumnIDs.FindIndex(id => allColumns.FindIndex(c => c.ColumnID == id) > index);
			ColumnIDs.Insert(at < 0 ? ColumnIDs.Count : at, columnID);
		}
	}
}
