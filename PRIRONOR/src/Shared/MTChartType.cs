namespace PRIRONOR.Shared
{
	/// <summary>
	/// How a chart draws its data: candles, points, lines with a histogram, or a Kagi chart.
	/// </summary>
	public enum MTChartType
	{
		Candle,
		Points,
		LINE_HISTOGRAM,
		LINE_POINT_HISTOGRAM,
		KAGIdouble
	}
}
