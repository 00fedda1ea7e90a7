using System;
using System.Collections.Generic;
using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// The panes of a chart window, the main price pane first.
	/// </summary>
	public class ChartPaneList : List<ChartPane>
	{
		/// <summary>
		/// The main pane's candle series.
		/// </summary>
		public Series MainSeries => this[0].Series;

		/// <summary>
		/// The bottom axis value at a pixel of the panes (they share the bottom axis).
		/// </summary>
		public double GetChartXFromPixel(int pixel)
		{
			return this[0].TheChart.Axes.Bottom.CalcPosPoint(pixel);
		}

		/// <summary>
		/// The bottom axis range of all the bars, with the padding after the last one.
		/// </summary>
		public void GetWholeRange(ref double min, ref double max, ChartAxisParams axisParams)
		{
			var data = this[0].Data;
			int count = data.ChartCandles.Count;
			if (count == 0)
			{
				min = max = 0;
				return;
			}
			min = data.IndexToX(0);
			max = data.IndexToX(count - 1) + axisParams.RightPaddingBars * data.XPerBar;
		}

		/// <summary>
		/// Repaints the overlays of all panes.
		/// </summary>
		public void RefreshOverlays()
		{
			foreach (var pane in this)
				pane.Overlay.Refresh();
		}
	}
}
