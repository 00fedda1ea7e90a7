namespace PRIRONOR.Trading
{
	/// <summary>
	/// The balances of an account (its key "STREAMERID:ACCOUNTID"), as last reported by the broker.
	/// </summary>
	public class MTTradeBalances
	{
		public string AccountKey { get; set; }
		public double Cash { get; set; }
		public double MarketValue { get; set; }
		public double Equity { get; set; }
		public double RealizedPL { get; set; }
	}
}
