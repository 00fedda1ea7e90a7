using System.Drawing;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// The base of the chart indicators, with what all of them share: the list of indicators the
	/// user may add and how a selected indicator is drawn.
	/// </summary>
	public class Indicator
	{
		public static readonly IndicatorList Available = new IndicatorList();
		public static bool Chart_IndSelectHighlight;
		public static Color Chart_IndSelectColor;
		public static int Chart_IndSelectThickness;
	}
}
