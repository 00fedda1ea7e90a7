namespace PRIRONOR.Charting
{
	/// <summary>
	/// The kinds of drawing item a user may put on a chart.
	/// </summary>
	public enum DrawType
	{
		Line,
		Channel,
		ParallelChannel,
		Envelope,
		PolyLine,
		ColorMark,
		RiskRewardLong,
		RiskRewardShort,
		HistProfile,
		Text,
		Gann,
		Fibonacci
	}
}
