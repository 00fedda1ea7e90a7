using System.Collections.Generic;

namespace PRIRONOR
{
	/// <summary>
	/// The columns of a Level II window: those the user picks, then after SEPARATOR those that
	/// follow the window's options (the open orders).
	/// </summary>
	public class L2ColumnList : List<L2Column>
	{
		public L2ColumnList()
		{
			Add(new L2Column("MMID", "Bid MMID", 50));
			Add(new L2Column("PRICE", "Bid Price", 60));
			Add(new L2Column("SIZE", "Bid Size", 50));
			Add(new L2Column("SEPARATOR", "", 0));
			Add(new L2Column("ORDERS", "Bid Orders", 50));
		}

		public L2Column this[string columnID] => Find(c => c.ColumnID == columnID);

		/// <summary>
		/// The view of a new window: participant, price and size.
		/// </summary>
		public ColumnView MakeDefaultView()
		{
			return new ColumnView(new[] { "MMID", "PRICE", "SIZE" });
		}
	}
}
