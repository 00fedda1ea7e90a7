namespace PRIRONOR.Trading
{
	/// <summary>
	/// What an order's price follows: nothing, the bid, ask, last or mid, or one of those plus an
	/// offset (Offset: in price, OffsetPT: in percent).
	/// </summary>
	public enum PricePegMode
	{
		None,
		Bid,
		Ask,
		Last,
		Mid,
		Offset,
		OffsetPT
	}
}
