namespace PRIRONOR.Charting
{
	/// <summary>
	/// Marks a window that shows a chart.
	/// </summary>
	public interface IChartWindow
	{
	}
}
