namespace PRIRONOR.Trading
{
	/// <summary>
	/// The side of an order.
	/// </summary>
	public enum OrderAction
	{
		Buy,
		Sell
	}
}
