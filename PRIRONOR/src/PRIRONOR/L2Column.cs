namespace PRIRONOR
{
	/// <summary>
	/// A column a Level II window can show, on the bid and the ask side.
	/// </summary>
	public class L2Column
	{
		public L2Column(string columnID, string fullName, int width)
		{
			ColumnID = columnID;
			FullName = fullName;
			Width = width;
		}

		public string ColumnID { get; private set; }

		/// <summary>
		/// The bid side's caption ("Bid Size"); the ask side's has "Ask" in its place.
		/// </summary>
		public string FullName { get; private set; }

		public int Width { get; private set; }
	}
}
