namespace PRIRONOR.Charting
{
	/// <summary>
	/// The price alerts drawn on a chart; its hits are the chart's displayed alerts.
	/// </summary>
	public class Ind_PriceAlerts : Indicator
	{
	}
}
