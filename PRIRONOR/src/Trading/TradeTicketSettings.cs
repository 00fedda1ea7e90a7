namespace PRIRONOR.Trading
{
	/// <summary>
	/// The trade ticket's settings a chart's order capsules follow: the step of a trailing
	/// order's percent.
	/// </summary>
	public class TradeTicketSettings
	{
		public decimal TrailingParamPercentInc = 0.1m;
	}
}
