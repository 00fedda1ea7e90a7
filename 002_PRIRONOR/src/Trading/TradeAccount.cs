namespace PRIRONOR.Trading
{
	/// <summary>
	/// A trading account at a broker.
	/// </summary>
	public class TradeAccount
	{
	}
}
