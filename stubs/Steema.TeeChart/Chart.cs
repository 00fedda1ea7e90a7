// Stand-in for Steema TeeChart (Steema.TeeChart), a chart renderer that no package registry serves.
using System;
using System.Drawing;

namespace Steema.TeeChart
{
	/// <summary>
	/// The layout of a TChart: where its series are drawn, inside the room its visible axes' labels take.
	/// </summary>
	public class Chart
	{
		/// <summary>
		/// Width of the label room of a visible vertical axis, in pixels.
		/// </summary>
		internal const int LabelWidth = 50;

		readonly TChart tChart;

		internal Chart(TChart tChart)
		{
			this.tChart = tChart;
		}

		/// <summary>
		/// The rectangle the series are drawn in, in the control's client pixels.
		/// </summary>
		public Rectangle AdjustedChartRect
		{
			get
			{
				var axes = tChart.Axes;
				int left = axes.Left.Visible ? LabelWidth : 0;
				int right = axes.Right.Visible ? LabelWidth : 0;
				int bottom = axes.Bottom.Visible ? tChart.Font.Height + 4 : 0;
				var client = tChart.ClientSize;
				return new Rectangle(left, 0, Math.Max(1, client.Width - left - right), Math.Max(1, client.Height - bottom));
			}
		}
	}
}
