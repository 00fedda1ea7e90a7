namespace PRIRONOR.Trading
{
	/// <summary>
	/// The window a trade ticket trades for: its symbol, its account and its last price; the
	/// ticket builds its order into CurrentOrder.
	/// </summary>
	public interface ITradeTicketParent
	{
		string StrSymbol { get; }
		string AccountKey { get; }
		double QuoteLast { get; }
		bool ShowDisplaySize { get; }
		Order CurrentOrder { get; set; }
	}
}
