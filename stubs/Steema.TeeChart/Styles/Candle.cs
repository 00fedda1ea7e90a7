// Stand-in for Steema TeeChart (Steema.TeeChart), a chart renderer that no package registry serves.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Steema.TeeChart.Styles
{
	/// <summary>
	/// A candle series: open, high, low and close per x, drawn as a high-low wick and an open-close
	/// body (green when the close is not below the open, else red).
	/// </summary>
	public class Candle : Series
	{
		public List<double> OpenValues { get; } = new List<double>();
		public List<double> HighValues { get; } = new List<double>();
		public List<double> LowValues { get; } = new List<double>();
		public List<double> CloseValues { get; } = new List<double>();

		/// <summary>
		/// Adds a candle at x.
		/// </summary>
		public void Add(double x, double open, double high, double low, double close)
		{
			XValues.Add(x);
			OpenValues.Add(open);
			HighValues.Add(high);
			LowValues.Add(low);
			CloseValues.Add(close);
		}

		/// <summary>
		/// Removes all candles.
		/// </summary>
		public void Clear()
		{
			XValues.Clear();
			OpenValues.Clear();
			HighValues.Clear();
			LowValues.Clear();
			CloseValues.Clear();
		}

		internal override double MinYValue() => LowValues.Min();

		internal override double MaxYValue() => HighValues.Max();

		internal override void Draw(Graphics g, Axis horiz, Axis vert)
		{
			if (Count == 0) return;
			// The body is 60% of the pixel distance between neighbouring x values.
			double step = Count > 1 ? Math.Abs(horiz.GetXPixelValue(XValues[1]) - horiz.GetXPixelValue(XValues[0])) : 10;
			int half = Math.Max(1, (int)(step * 0.3));
			for (int i = 0; i < Count; i++)
			{
				int x = horiz.CalcXPosValue(XValues[i]);
				int open = vert.CalcYPosValue(OpenValues[i]);
				int close = vert.CalcYPosValue(CloseValues[i]);
				var up = CloseValues[i] >= OpenValues[i];
				g.DrawLine(Pens.Black, x, vert.CalcYPosValue(HighValues[i]), x, vert.CalcYPosValue(LowValues[i]));
				var body = new Rectangle(x - half, Math.Min(open, close), half * 2, Math.Max(1, Math.Abs(open - close)));
				g.FillRectangle(up ? Brushes.LimeGreen : Brushes.Red, body);
				g.DrawRectangle(Pens.Black, body);
			}
		}
	}
}
