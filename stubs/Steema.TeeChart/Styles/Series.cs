// Stand-in for Steema TeeChart (Steema.TeeChart), a chart renderer that no package registry serves.
using System.Collections.Generic;
using System.Drawing;

namespace Steema.TeeChart.Styles
{
	/// <summary>
	/// A series of points of a TChart, one x value each.
	/// </summary>
	public abstract class Series
	{
		public List<double> XValues { get; } = new List<double>();

		/// <summary>
		/// The number of points.
		/// </summary>
		public int Count => XValues.Count;

		/// <summary>
		/// Lowest and highest y value of the points, for the vertical axes' automatic range.
		/// </summary>
		internal abstract double MinYValue();
		internal abstract double MaxYValue();

		/// <summary>
		/// Draws the points against the given horizontal and vertical axes.
		/// </summary>
		internal abstract void Draw(Graphics g, Axis horiz, Axis vert);
	}
}
