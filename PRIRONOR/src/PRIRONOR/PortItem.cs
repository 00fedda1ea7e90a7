using System;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	/// <summary>
	/// A holding of a portfolio: its symbol, quantity, price paid, commission, note and date.
	/// </summary>
	public class PortItem
	{
		/// <summary>
		/// For reading a saved portfolio.
		/// </summary>
		public PortItem()
			: this(null)
		{
		}

		/// <summary>
		/// A holding of the symbol, with a new ItemID.
		/// </summary>
		public PortItem(string symbol)
		{
			ItemID = MTUtil.GenerateShortID();
			Symbol = symbol;
		}

		public string ItemID { get; set; }
		public string Symbol { get; set; }
		public double QTY { get; set; }
		public double Paid { get; set; }
		public double Comm { get; set; }
		public string Note { get; set; }
		public DateTime PurchaseDate { get; set; }
	}
}
