namespace PRIRONOR.Trading
{
	/// <summary>
	/// What an Order sent to the broker asks for.
	/// </summary>
	public enum TradeCommandType
	{
		New,
		Modify
	}
}
