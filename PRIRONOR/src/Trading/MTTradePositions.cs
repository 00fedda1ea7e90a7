using System.Collections.Generic;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// The positions of an account (its key "STREAMERID:ACCOUNTID"), as last reported by the broker.
	/// </summary>
	public class MTTradePositions
	{
		public string AccountKey { get; set; }
		public List<TradePosition> Items { get; set; } = new List<TradePosition>();
	}
}
