// Stand-in for Steema TeeChart (Steema.TeeChart), a chart renderer that no package registry serves.
using System;
using System.Drawing;
using System.Linq;

namespace Steema.TeeChart
{
	/// <summary>
	/// An axis of a TChart. It maps values to pixels linearly over the chart's AdjustedChartRect:
	/// Minimum at the left (Bottom axis) or at the bottom (Left/Right axes, values grow upwards).
	/// Minimum and Maximum follow the series until they are set.
	/// </summary>
	public class Axis
	{
		readonly TChart tChart;
		readonly bool horizontal;
		readonly bool rightSide;
		double minimum, maximum;
		bool minimumSet, maximumSet;

		internal Axis(TChart tChart, bool horizontal, bool rightSide)
		{
			this.tChart = tChart;
			this.horizontal = horizontal;
			this.rightSide = rightSide;
		}

		public bool Visible { get; set; } = true;

		/// <summary>
		/// The value at the start of the axis; the series' lowest value while not set.
		/// </summary>
		public double Minimum
		{
			get { return minimumSet ? minimum : SeriesRange().Item1; }
			set { minimum = value; minimumSet = true; }
		}

		/// <summary>
		/// The value at the end of the axis; the series' highest value while not set.
		/// </summary>
		public double Maximum
		{
			get { return maximumSet ? maximum : SeriesRange().Item2; }
			set { maximum = value; maximumSet = true; }
		}

		/// <summary>
		/// The pixel of a value along this axis (x for Bottom, y for Left/Right), unrounded.
		/// </summary>
		public double GetXPixelValue(double value)
		{
			var rect = tChart.Chart.AdjustedChartRect;
			double min = Minimum, span = Span(min);
			if (horizontal) return rect.Left + (value - min) * rect.Width / span;
			return rect.Bottom - (value - min) * rect.Height / span;
		}

		/// <summary>
		/// The pixel of a value along this axis; a value far off the axis is held at pixel
		/// -1000000 or 1000000, off the chart, where the drawing clips it.
		/// </summary>
		public int CalcPosValue(double value)
		{
			return Convert.ToInt32(Math.Max(-1e6, Math.Min(1e6, Math.Round(GetXPixelValue(value)))));
		}

		/// <summary>
		/// The x pixel of a value (Bottom axis).
		/// </summary>
		public int CalcXPosValue(double value)
		{
			return CalcPosValue(value);
		}

		/// <summary>
		/// The y pixel of a value (Left/Right axis).
		/// </summary>
		public int CalcYPosValue(double value)
		{
			return CalcPosValue(value);
		}

		/// <summary>
		/// The value at a pixel along this axis.
		/// </summary>
		public double CalcPosPoint(int pixel)
		{
			var rect = tChart.Chart.AdjustedChartRect;
			double min = Minimum, span = Span(min);
			if (horizontal) return min + (pixel - rect.Left) * span / rect.Width;
			return min + (rect.Bottom - pixel) * span / rect.Height;
		}

		double Span(double min)
		{
			double span = Maximum - min;
			return span == 0 ? 1 : span;
		}

		/// <summary>
		/// Lowest and highest value of the chart's series along this axis (0, 0 with no points).
		/// </summary>
		Tuple<double, double> SeriesRange()
		{
			var withPoints = tChart.Series.Where(s => s.Count > 0).ToList();
			if (withPoints.Count == 0) return Tuple.Create(0D, 0D);
			if (horizontal) return Tuple.Create(withPoints.Min(s => s.XValues.Min()), withPoints.Max(s => s.XValues.Max()));
			return Tuple.Create(withPoints.Min(s => s.MinYValue()), withPoints.Max(s => s.MaxYValue()));
		}

		/// <summary>
		/// Draws the axis line beside the chart rectangle with five ticks, labelled on a vertical axis.
		/// </summary>
		internal void Draw(Graphics g, Rectangle rect, Font font)
		{
			if (!Visible) return;
			double min = Minimum, max = Maximum;
			for (int i = 0; i <= 4; i++)
			{
				double value = min + (max - min) * i / 4;
				int p = CalcPosValue(value);
				if (horizontal)
					g.DrawLine(Pens.Black, p, rect.Bottom, p, rect.Bottom + 4);
				else
				{
					int x = rightSide ? rect.Right : rect.Left - 4;
					g.DrawLine(Pens.Black, x, p, x + 4, p);
					string text = value.ToString("G6");
					var size = g.MeasureString(text, font);
					float tx = rightSide ? rect.Right + 5 : rect.Left - 5 - size.Width;
					g.DrawString(text, font, Brushes.Black, tx, Math.Max(0, p - size.Height / 2));
				}
			}
		}
	}
}
