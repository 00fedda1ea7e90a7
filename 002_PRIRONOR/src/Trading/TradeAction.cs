namespace PRIRONOR.Trading
{
	/// <summary>
	/// The side of an order's leg.
	/// </summary>
	public enum TradeAction
	{
		BUY,
		SELL
	}
}
