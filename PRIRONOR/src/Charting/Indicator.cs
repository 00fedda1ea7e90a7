using System;
using System.Collections.Generic;
using System.Drawing;
using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// The base of the chart indicators, with what all of them share: the list of indicators the
	/// user may add and how a selected indicator is drawn.
	/// </summary>
	public class Indicator
	{
		public static readonly IndicatorList Available = new IndicatorList();
		public static bool Chart_IndSelectHighlight = MTSettings.CHART_IndSelectHighlight;
		public static Color Chart_IndSelectColor = MTSettings.CHART_IndSelectColor;
		public static int Chart_IndSelectThickness = MTSettings.CHART_IndSelectThickness;

		/// <summary>
		/// The layers a chart pane draws, from the first indicator layer up to the main chart's.
		/// </summary>
		public enum Layer
		{
			FirstIndLayer,
			MainChartLayer
		}

		/// <summary>
		/// The hint the indicator shows for the point under the mouse ("" for none), with its
		/// images, candle patterns and the rectangle it belongs to (empty: the pointer).
		/// </summary>
		public virtual string HintToShow { get; set; } = "";
		public List<Image> HintImages;
		public List<string> HintCandlePatterns;
		public Rectangle HintRect;
		/// <summary>
		/// Drawn highlighted (the mouse is over it).
		/// </summary>
		public bool Highlighted;

		/// <summary>
		/// The lowest and highest value of the series' points whose X lies from xFrom to xTo (a
		/// candle's low and high, a volume bar's value), into yMin and yMax; with reset, the values
		/// passed in are replaced, else widened. firstIndex is the first point looked at.
		/// </summary>
		public static void GetSeriesMinMaxY(Series series, ref double yMax, ref double yMin, double xFrom, double xTo, bool reset, int firstIndex)
		{
			bool first = reset;
			var candle = series as Candle;
			for (int i = Math.Max(0, firstIndex); i < series.Count; i++)
			{
				if (series.XValues[i] < xFrom || series.XValues[i] > xTo) continue;
				double low = candle != null ? candle.LowValues[i] : ((Volume)series).YValues[i];
				double high = candle != null ? candle.HighValues[i] : low;
				yMin = first ? low : Math.Min(yMin, low);
				yMax = first ? high : Math.Max(yMax, high);
				first = false;
			}
		}
	}
}
