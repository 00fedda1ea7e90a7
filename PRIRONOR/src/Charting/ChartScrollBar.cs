using System;
using System.Windows.Forms;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// A chart's horizontal scroll bar over a range of bottom axis values: Position is the first
	/// value shown and Span how many are shown.
	/// </summary>
	public class ChartScrollBar : HScrollBar
	{
		private const int Steps = 10000;
		public double RangeMin { get; private set; }
		public double RangeMax { get; private set; }
		public double Span { get; private set; }
		public double Position => RangeMin + (double)Value / Steps * Math.Max(0, RangeMax - RangeMin - Span);

		/// <summary>
		/// Raised when the position changes by the user or by SetRange with notify.
		/// </summary>
		public event EventHandler PositionChanged;

		public ChartScrollBar()
		{
			Maximum = Steps + LargeChange - 1;
			Scroll += (s, e) => PositionChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Sets the range, the position (clamped into it; toEnd puts it at the end) and the span;
		/// with notify PositionChanged is raised.
		/// </summary>
		public void SetRange(double min, double max, double pos, double span, bool toEnd, bool largeStepIsSpan, bool notify, bool hideWhenAllShown)
		{
			RangeMin = min;
			RangeMax = max;
			Span = span;
			double room = Math.Max(0, max - min - span);
			if (toEnd) pos = max - span;
			if (largeStepIsSpan && max > min)
			{
				// The thumb's last place (Maximum - LargeChange + 1) stays the range's end.
				int largeChange = Math.Max(1, (int)(span / (max - min) * Steps));
				Maximum = Steps + largeChange - 1;
				LargeChange = largeChange;
			}
			Value = room == 0 ? 0 : (int)Math.Round(Math.Max(0, Math.Min(room, pos - min)) / room * Steps);
			if (hideWhenAllShown) Visible = room > 0;
			if (notify) PositionChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
