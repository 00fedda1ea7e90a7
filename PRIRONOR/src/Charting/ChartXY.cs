namespace PRIRONOR.Charting
{
	/// <summary>
	/// A point in chart values: X on the bottom axis, Y on the price axis.
	/// </summary>
	public struct ChartXY
	{
		public double X;
		public double Y;
	}
}
