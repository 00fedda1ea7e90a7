using System.Drawing;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// An entry of a chart's options interest tree: its rectangle, strike and side.
	/// </summary>
	public class InterestTreeRect
	{
		public Rectangle Rect;
		public double Price;
		public bool IsCall;
	}
}
