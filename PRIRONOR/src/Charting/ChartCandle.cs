namespace PRIRONOR.Charting
{
	/// <summary>
	/// One bar of a chart. Timestamp is the bar's start on the chart's time axis, in milliseconds.
	/// </summary>
	public class ChartCandle
	{
		public long Timestamp;
		public double Open;
		public double High;
		public double Low;
		public double Close;
		public double Volume;
		/// <summary>
		/// The number of ticks in the bar.
		/// </summary>
		public int NumTicks;
	}
}
