namespace PRIRONOR.Trading
{
	/// <summary>
	/// The kind of an order's leg: market or limit.
	/// </summary>
	public enum TradeOrderType
	{
		MKT,
		LMT
	}
}
