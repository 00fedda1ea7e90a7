namespace PRIRONOR.Trading
{
	/// <summary>
	/// How long an order stays in force.
	/// </summary>
	public enum OrderTimeInForce
	{
		Day
	}
}
