namespace PRIRONOR.Charting
{
	/// <summary>
	/// A straight line between two points.
	/// </summary>
	public class ChartDrawItem_Line : ChartDrawItem
	{
		public ChartDrawItem_Line() : base(DrawType.Line, 2)
		{
		}
	}
}
