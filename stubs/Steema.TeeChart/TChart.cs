// Stand-in for Steema TeeChart (Steema.TeeChart), a chart renderer that no package registry serves.
// It holds only what the program uses and draws its series plainly.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Steema.TeeChart.Styles;

namespace Steema.TeeChart
{
	/// <summary>
	/// The chart control: its axes, its series and a plain drawing of both. The Paint event is raised
	/// after the chart is drawn, so a handler paints over it.
	/// </summary>
	public class TChart : Control
	{
		public TChart()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			BackColor = System.Drawing.Color.White;
			Chart = new Chart(this);
			Axes = new Axes(this);
		}

		/// <summary>
		/// The chart's layout (the rectangle inside the axes).
		/// </summary>
		public Chart Chart { get; }

		/// <summary>
		/// The Left, Right and Bottom axes.
		/// </summary>
		public Axes Axes { get; }

		/// <summary>
		/// The series drawn, against the Bottom axis and the visible vertical one (Left, else Right).
		/// </summary>
		public List<Series> Series { get; } = new List<Series>();

		protected override void OnPaint(PaintEventArgs e)
		{
			var g = e.Graphics;
			var rect = Chart.AdjustedChartRect;
			g.Clear(BackColor);
			var vert = Axes.Left.Visible ? Axes.Left : Axes.Right;
			g.SetClip(rect);
			foreach (var s in Series)
				s.Draw(g, Axes.Bottom, vert);
			g.ResetClip();
			g.DrawRectangle(Pens.Gray, rect);
			Axes.Left.Draw(g, rect, Font);
			Axes.Right.Draw(g, rect, Font);
			Axes.Bottom.Draw(g, rect, Font);
			base.OnPaint(e);
		}
	}
}
