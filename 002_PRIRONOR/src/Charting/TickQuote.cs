namespace PRIRONOR.Charting
{
	/// <summary>
	/// A tick as a chart keeps it: its time on the chart's time axis in milliseconds, its price and size.
	/// </summary>
	public class TickQuote
	{
		public long QuoteTimeTicks;
		public double Price;
		public double Size;
	}
}
