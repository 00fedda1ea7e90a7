using System;
using System.Collections.Generic;
using System.Drawing;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// A box of text lines painted over a chart that the user can drag, such as the trace box
	/// with the values of the bar under the trace. It grows to its widest line (no narrower than
	/// its minimum size) and keeps a gear icon at its top right.
	/// </summary>
	public class ChartBoxBase
	{
		public ChartBoxBase(ChartDragItemType boxType)
		{
			BoxType = boxType;
		}

		public ChartDragItemType BoxType { get; }
		public bool Visible { get; set; }
		/// <summary>
		/// The lines shown, each a label and its value.
		/// </summary>
		public List<Tuple<string, string>> Lines { get; } = new List<Tuple<string, string>>();
		public Font Font { get; set; } = new Font("Arial", 8f);
		public Brush BackBrush { get; set; } = Brushes.LightYellow;
		public Brush TextBrush { get; set; } = Brushes.Black;
		public Pen BorderPen { get; set; } = Pens.Gray;
		/// <summary>
		/// The box's top left corner in the chart's pixels.
		/// </summary>
		public Point Location { get; private set; }
		public Size MinSize { get; private set; }
		public Rectangle Bounds { get; private set; }
		/// <summary>
		/// The gear icon's rectangle, at the box's top right.
		/// </summary>
		public Rectangle GearRect => new Rectangle(Bounds.Right - 11, Bounds.Top + 1, 10, 10);
		private int _labelWidth, _valueWidth;

		/// <summary>
		/// Moves the box; x or y below 0 puts it at the default place, 4 pixels from the top left.
		/// </summary>
		public void SetLocationAndPosition(int x, int y)
		{
			Location = new Point(x < 0 ? 4 : x, y < 0 ? 4 : y);
		}

		/// <summary>
		/// Puts the box at (x, y) (see SetLocationAndPosition) with a new minimum size, and lets it
		/// shrink to its lines again.
		/// </summary>
		public void Reset(int x, int y, int minWidth, int minHeight)
		{
			SetLocationAndPosition(x, y);
			MinSize = new Size(minWidth, minHeight);
			ResetMaxWidths();
		}

		/// <summary>
		/// Forgets the widest label and value seen, so the box fits its present lines.
		/// </summary>
		public void ResetMaxWidths()
		{
			_labelWidth = _valueWidth = 0;
		}

		/// <summary>
		/// Paints the box with its lines, labels left and values right aligned, when visible.
		/// </summary>
		public void Paint(Graphics g)
		{
			if (!Visible) return;
			int lineHeight = Font.Height;
			foreach (var line in Lines)
			{
				_labelWidth = Math.Max(_labelWidth, (int)Math.Ceiling(g.MeasureString(line.Item1, Font).Width));
				_valueWidth = Math.Max(_valueWidth, (int)Math.Ceiling(g.MeasureString(line.Item2, Font).Width));
			}
			int width = Math.Max(MinSize.Width, _labelWidth + _valueWidth + 16);
			int height = Math.Max(MinSize.Height, lineHeight * Lines.Count + 14);
			Bounds = new Rectangle(Location, new Size(width, height));
			g.FillRectangle(BackBrush, Bounds);
			g.DrawRectangle(BorderPen, Bounds);
			g.DrawEllipse(BorderPen, GearRect);
			for (int i = 0; i < Lines.Count; i++)
			{
				int y = Bounds.Top + 12 + i * lineHeight;
				g.DrawString(Lines[i].Item1, Font, TextBrush, Bounds.Left + 3, y);
				var valueWidth = g.MeasureString(Lines[i].Item2, Font).Width;
				g.DrawString(Lines[i].Item2, Font, TextBrush, Bounds.Right - 3 - valueWidth, y);
			}
		}
	}
}
