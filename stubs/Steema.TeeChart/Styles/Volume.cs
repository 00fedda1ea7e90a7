// Stand-in for Steema TeeChart (Steema.TeeChart), a chart renderer that no package registry serves.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Steema.TeeChart.Styles
{
	/// <summary>
	/// A volume series: one vertical bar from zero up to the value per x.
	/// </summary>
	public class Volume : Series
	{
		public List<double> YValues { get; } = new List<double>();

		/// <summary>
		/// Adds a bar at x.
		/// </summary>
		public void Add(double x, double value)
		{
			XValues.Add(x);
			YValues.Add(value);
		}

		public void Clear()
		{
			XValues.Clear();
			YValues.Clear();
		}

		internal override double MinYValue() => 0;

		internal override double MaxYValue() => YValues.Max();

		internal override void Draw(Graphics g, Axis horiz, Axis vert)
		{
			int zero = vert.CalcYPosValue(0);
			for (int i = 0; i < Count; i++)
			{
				int x = horiz.CalcXPosValue(XValues[i]);
				g.DrawLine(Pens.SteelBlue, x, zero, x, vert.CalcYPosValue(YValues[i]));
			}
		}
	}
}
