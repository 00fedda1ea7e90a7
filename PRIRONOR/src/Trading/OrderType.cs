namespace PRIRONOR.Trading
{
	/// <summary>
	/// The kinds of order; TStop and TStopLimit trail the last price.
	/// </summary>
	public enum OrderType
	{
		Limit,
		Stop,
		StopLimit,
		TStop,
		TStopLimit
	}
}
