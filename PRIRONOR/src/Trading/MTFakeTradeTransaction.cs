namespace PRIRONOR.Trading
{
	/// <summary>
	/// An order that is only on the chart so far, not sent to the broker.
	/// </summary>
	public class MTFakeTradeTransaction : TradeTransaction
	{
	}
}
