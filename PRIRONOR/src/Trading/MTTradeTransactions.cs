using System.Collections.Generic;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// The orders of an account (its key "STREAMERID:ACCOUNTID"), as last reported by the broker.
	/// </summary>
	public class MTTradeTransactions
	{
		public string AccountKey { get; set; }
		public List<TradeTransaction> Items { get; set; } = new List<TradeTransaction>();
	}
}
