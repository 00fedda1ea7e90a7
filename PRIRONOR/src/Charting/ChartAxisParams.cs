namespace PRIRONOR.Charting
{
	/// <summary>
	/// How a chart lays out its bottom axis: the empty bars left after the last bar.
	/// </summary>
	public class ChartAxisParams
	{
		public int RightPaddingBars = 3;
	}
}
