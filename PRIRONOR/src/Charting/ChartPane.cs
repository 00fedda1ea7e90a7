using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.Shared;
using Steema.TeeChart;
using Steema.TeeChart.Styles;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// One pane of a chart window: the main price pane (index 0, the candles) or an indicator pane
	/// below it (the volume). Its TChart's Tag is the pane's index, and its overlay (trace, labels,
	/// drawings) is painted on the TChart after the chart itself.
	/// </summary>
	public class ChartPane
	{
		public ChartPane(int index, TChart chart, ChartDataObject data)
		{
			TheChart = chart;
			TheChart.Tag = index;
			Data = data;
			if (index == 0) Series = new Candle();
			else Series = new Volume();
			TheChart.Series.Clear();
			TheChart.Series.Add(Series);
		}

		public TChart TheChart { get; }
		public ChartDataObject Data { get; }
		/// <summary>
		/// The pane's series: candles in the main pane, volume bars in the volume pane.
		/// </summary>
		public Series Series { get; }
		/// <summary>
		/// What paints over the chart; its Refresh repaints the chart and the overlay.
		/// </summary>
		public Control Overlay => TheChart;
		public ChartDrawItemList ChartDrawItems { get; } = new ChartDrawItemList();
		public List<ChartIndicator> Indicators { get; } = new List<ChartIndicator>();
		public List<AlertLogDisplay> DisplayedAlertLog { get; } = new List<AlertLogDisplay>();
		/// <summary>
		/// The price axis range before a dragged order capsule rescaled it.
		/// </summary>
		public double PreCapsuleMin, PreCapsuleMax;
		public Rectangle NewsRect, BorrowRect, HaltRect;

		/// <summary>
		/// The visible price (or volume) axis.
		/// </summary>
		public Axis ValueAxis => TheChart.Axes.Left.Visible ? TheChart.Axes.Left : TheChart.Axes.Right;

		/// <summary>
		/// Puts the item (a copy being edited) in place of the pane's item at index: with
		/// updateCoords its chart values follow its pixels, with add it is added when new, with
		/// refresh the overlay is repainted.
		/// </summary>
		public void SetDrawingItem(ChartDrawItem item, bool updateCoords, bool add, bool refresh)
		{
			if (updateCoords)
				for (int i = 0; i < item.RelevantCoords; i++)
				{
					item.Coords[i].X = TheChart.Axes.Bottom.CalcPosPoint((int)Math.Round(item.PixelCoord[i].X));
					item.Coords[i].Y = ValueAxis.CalcPosPoint((int)Math.Round(item.PixelCoord[i].Y));
				}
			if (add) ChartDrawItems.CallLocked(() => { if (!ChartDrawItems.Contains(item)) ChartDrawItems.Add(item); }, false);
			if (refresh) Overlay.Invalidate();
		}

		/// <summary>
		/// Puts the item's pixels where its chart values are on the pane's axes, with its rotation.
		/// </summary>
		public void PlaceDrawingItem(ChartDrawItem item)
		{
			if (item.PixelCoord?.Length != item.RelevantCoords)
			{
				item.PixelCoord = new PointF[item.RelevantCoords];
				item.RotatedPixelCoord = new PointF[item.RelevantCoords];
			}
			for (int i = 0; i < item.RelevantCoords; i++)
				item.PixelCoord[i] = new PointF((float)TheChart.Axes.Bottom.GetXPixelValue(item.Coords[i].X), (float)ValueAxis.GetXPixelValue(item.Coords[i].Y));
			item.CalcRotation();
			for (int i = 0; i < item.RelevantCoords; i++)
				item.ResetPixelCoords(i);
		}

		/// <summary>
		/// Fills the series from the chart's bars (full) or updates its last bar, then repaints.
		/// </summary>
		public void RefreshChart(bool full)
		{
			var candles = Data.ChartCandles;
			if (full)
			{
				(Series as Candle)?.Clear();
				(Series as Volume)?.Clear();
			}
			else if (Series.Count > 0 && Series.Count <= candles.Count)
				RemoveLast();
			for (int i = Series.Count; i < candles.Count; i++)
			{
				var c = candles[i];
				if (Series is Candle candle) candle.Add(Data.IndexToX(i), c.Open, c.High, c.Low, c.Close);
				else ((Volume)Series).Add(Data.IndexToX(i), c.Volume);
			}
			TheChart.Invalidate();
		}

		private void RemoveLast()
		{
			int last = Series.Count - 1;
			Series.XValues.RemoveAt(last);
			if (Series is Candle candle)
			{
				candle.OpenValues.RemoveAt(last);
				candle.HighValues.RemoveAt(last);
				candle.LowValues.RemoveAt(last);
				candle.CloseValues.RemoveAt(last);
			}
			else ((Volume)Series).YValues.RemoveAt(last);
		}

		/// <summary>
		/// Shows the bottom axis from xMin to xMax and fits the value axis to the bars there.
		/// </summary>
		public void SetVisibleRange(double xMin, double xMax)
		{
			TheChart.Axes.Bottom.Minimum = xMin;
			TheChart.Axes.Bottom.Maximum = xMax;
			double yMax = 0, yMin = 0;
			Indicator.GetSeriesMinMaxY(Series, ref yMax, ref yMin, xMin, xMax, true, 0);
			double margin = Math.Max((yMax - yMin) * 0.05, Math.Abs(yMax) * 0.001);
			ValueAxis.Minimum = Series is Volume ? 0 : yMin - margin;
			ValueAxis.Maximum = yMax + margin;
		}
	}
}
