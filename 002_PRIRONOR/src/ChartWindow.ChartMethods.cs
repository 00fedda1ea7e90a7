using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.Util;
using Steema.TeeChart;

namespace PRIRONOR
{
	// 5. Chart Methods
	public partial class ChartWindow
	{
		private Point _axisDragStart;
		private bool _axisDragVertical;
		private double _axisDragMin, _axisDragMax;
		/// <summary>
		/// The bottom axis value the view starts at.
		/// </summary>
		private double _shownFrom;

		#region Showing bars
		/// <summary>
		/// Scrolls to the last bars, VisibleBars of them (fewer bars end at the right edge too).
		/// </summary>
		private void ShowLatestBars()
		{
			double min = 0, max = 0;
			Charts.GetWholeRange(ref min, ref max, AxisParams);
			double span = VisibleBars * ChartData.XPerBar;
			MainScrollBar.SetRange(min, max, max - span, span, true, true, false, false);
			ShowRange(max - span);
		}

		/// <summary>
		/// Shows VisibleBars bars' worth of the bottom axis from pos in every pane.
		/// </summary>
		private void ShowRange(double pos)
		{
			if (Charts == null) return;
			_shownFrom = pos;
			double span = VisibleBars * ChartData.XPerBar;
			double half = ChartData.XPerBar / 2;
			foreach (var pane in Charts)
				pane.SetVisibleRange(pos - half, pos + span - half);
			ChartData.StartIndex = Math.Max(0, GetCandleFromX(mainChart.Chart.AdjustedChartRect.Left, true));
		}

		/// <summary>
		/// Builds every pane's series again, shows the bars in view and keeps positionPrice (when
		/// above 0) inside the price axis.
		/// </summary>
		public void RecalcAndPaintAllCharts(double positionPrice)
		{
			if (Charts == null) return;
			foreach (var pane in Charts) pane.RefreshChart(true);
			ShowRange(_shownFrom);
			var axis = Charts[0].ValueAxis;
			if (positionPrice > 0 && positionPrice < axis.Minimum) axis.Minimum = positionPrice;
			if (positionPrice > axis.Maximum) axis.Maximum = positionPrice;
		}

		/// <summary>
		/// Scrolls one bar on when the point (screen) is at the chart's right edge, one bar back at
		/// its left edge.
		/// </summary>
		public void ChartAutoScroll(Point screenPoint)
		{
			if (ChartData == null) return;
			var p = mainChart.PointToClient(screenPoint);
			var rect = mainChart.Chart.AdjustedChartRect;
			int bars = p.X >= rect.Right - 5 ? 1 : p.X <= rect.Left + 5 ? -1 : 0;
			if (bars != 0)
				MainScrollBar.SetRange(MainScrollBar.RangeMin, MainScrollBar.RangeMax, _shownFrom + bars * ChartData.XPerBar, MainScrollBar.Span, false, false, true, false);
		}

		/// <summary>
		/// The bar at pixel x: the one drawn nearest to it; with clamp the first or last bar beyond
		/// the bars, else -1 there. -1 without bars.
		/// </summary>
		public int GetCandleFromX(int x, bool clamp)
		{
			if (ChartData == null || ChartData.ChartCandles.Count == 0) return -1;
			int count = ChartData.ChartCandles.Count;
			double value = mainChart.Axes.Bottom.CalcPosPoint(x) + ChartData.XPerBar / 2;
			int index;
			if (ChartData.ChartIsTimeBased)
			{
				int lo = 0, hi = count - 1;
				index = -1;
				while (lo <= hi)
				{
					int mid = (lo + hi) / 2;
					if (ChartData.ChartCandles[mid].Timestamp <= value) { index = mid; lo = mid + 1; }
					else hi = mid - 1;
				}
				if (index == count - 1 && value >= ChartData.IndexToX(count)) index = count;
			}
			else index = (int)Math.Floor(value);
			if (clamp) return Math.Max(0, Math.Min(count - 1, index));
			return index < 0 || index >= count ? -1 : index;
		}
		#endregion

		#region Time of the axis
		/// <summary>
		/// Where the empty room after the last bar starts (pixels); 0 when none is in view.
		/// </summary>
		public int TimePaddingStartX
		{
			get
			{
				if (ChartData == null || ChartData.ChartCandles.Count == 0) return 0;
				int x = mainChart.Axes.Bottom.CalcXPosValue(ChartData.IndexToX(ChartData.ChartCandles.Count - 1) + ChartData.XPerBar / 2);
				return x < mainChart.Chart.AdjustedChartRect.Right ? Math.Max(0, x) : 0;
			}
		}

		/// <summary>
		/// The shown time at a pixel of the empty room after the last bar: the last bar's time and
		/// a bar's time for each bar further (a tick chart's bars have no length: the last bar's).
		/// </summary>
		public DateTime GetPaddedDT(int pixelX)
		{
			int last = ChartData.ChartCandles.Count - 1;
			double bars = (mainChart.Axes.Bottom.CalcPosPoint(pixelX) - ChartData.IndexToX(last)) / ChartData.XPerBar;
			long utc = ChartData.ChartXToOrig(ChartData.IndexToX(last));
			long step = ChartData.ChartIsTimeBased ? ChartData.CandleSize : 0;
			return GetShowTimeFromUTC(new DateTime(utc + (long)Math.Round(bars) * step));
		}

		/// <summary>
		/// The time shown for a UTC time: the machine's local time.
		/// </summary>
		public DateTime GetShowTimeFromUTC(DateTime utc)
		{
			return TimeConvert.UTCToLocal(utc, ref OverlayTimeIndex);
		}
		#endregion

		#region Overlay
		/// <summary>
		/// Paints a pane's overlay after its chart: the last price's label on the main pane's price
		/// axis; with the trace on, its lines, the label of the price under it (moved off the last
		/// price's label) and the trace box's values; then the trace's date/time box.
		/// </summary>
		private void Overlay_Paint(object sender, PaintEventArgs e)
		{
			var chart = sender as TChart;
			if (!IsLoaded || ChartData == null || Charts == null || !(chart?.Tag is int)) return;
			int which = (int)chart.Tag;
			var g = e.Graphics;
			var rect = chart.Chart.AdjustedChartRect;
			var candles = ChartData.ChartCandles;
			var lastBox = Rectangle.Empty;
			if (which == 0 && candles.Count > 0)
			{
				double last = candles[candles.Count - 1].Close;
				lastBox = PaintAxisLabel(g, chart, last.NiceFormat(), Charts[0].ValueAxis.CalcYPosValue(last), Brushes.LightGreen, Rectangle.Empty);
			}
			OverlayVertLineX = -1;
			OverlayHorizLineY = -1;
			if (_tracing && TraceIndex >= 0 && TraceIndex < candles.Count)
			{
				OverlayVertLineX = TraceFreestyle ? TraceX : chart.Axes.Bottom.CalcXPosValue(ChartData.IndexToX(TraceIndex));
				using (var pen = new Pen(Color.Gray) { DashStyle = DashStyle.Dash })
				{
					g.DrawLine(pen, OverlayVertLineX, rect.Top, OverlayVertLineX, rect.Bottom);
					if (which == TraceChartIndex)
					{
						OverlayHorizLineY = TraceY;
						g.DrawLine(pen, rect.Left, TraceY, rect.Right, TraceY);
						PaintAxisLabel(g, chart, Charts[which].ValueAxis.CalcPosPoint(TraceY).NiceFormat(), TraceY, OverBackBrush, lastBox);
					}
				}
				UpdateTraceDragBox();
			}
			_overlayPane = which;
			try
			{
				Overlay_PaintTraceBox(g, which, NeedDrawFreeStyle);
			}
			finally
			{
				_overlayPane = -1;
			}
		}

		/// <summary>
		/// Paints a label on the price axis centred at y, moved off other and kept inside the
		/// chart; returns its box.
		/// </summary>
		private Rectangle PaintAxisLabel(Graphics g, TChart chart, string text, int y, Brush back, Rectangle other)
		{
			var size = text.Measure(OverFontNormal);
			var box = new Rectangle(chart.Chart.AdjustedChartRect.Right + 1, y - (int)size.Height / 2, (int)size.Width + 4, (int)size.Height);
			UnOverlap(ref box, other, chart.ClientRectangle);
			g.FillRectangle(back, box);
			g.DrawRectangle(OverBackPen, box);
			g.DrawString(text, OverFontNormal, OverFontBrush, box.Left + 2, box.Top);
			return box;
		}

		/// <summary>
		/// Fills the trace box with the traced bar's time, prices and volume, and shows it.
		/// </summary>
		private void UpdateTraceDragBox()
		{
			var candle = ChartData.ChartCandles[TraceIndex];
			var dt = GetShowTimeFromUTC(new DateTime(ChartData.ChartXToOrig(ChartData.IndexToX(TraceIndex))));
			var culture = MTSettings.AppCulture;
			TraceDragBox.Lines.Clear();
			TraceDragBox.Lines.Add(Tuple.Create("Date", dt.ToString(culture.DateTimeFormat.ShortDatePattern, culture)));
			if (Intraday) TraceDragBox.Lines.Add(Tuple.Create("Time", dt.ToString("HH:mm:ss", culture)));
			TraceDragBox.Lines.Add(Tuple.Create("Open", candle.Open.NiceFormat()));
			TraceDragBox.Lines.Add(Tuple.Create("High", candle.High.NiceFormat()));
			TraceDragBox.Lines.Add(Tuple.Create("Low", candle.Low.NiceFormat()));
			TraceDragBox.Lines.Add(Tuple.Create("Close", candle.Close.NiceFormat()));
			TraceDragBox.Lines.Add(Tuple.Create("Volume", candle.Volume.ToString(MTSettings.QuantityFormat, culture)));
			TraceDragBox.Visible = true;
		}

		/// <summary>
		/// Turns the trace off on every chart window.
		/// </summary>
		public void HideTraceWindowOnAllCharts()
		{
			foreach (var window in Application.OpenForms.OfType<ChartWindow>().ToList())
			{
				window._tracing = false;
				window.TraceIndex = -1;
				window.TraceDragBox.Visible = false;
				window.Charts?.RefreshOverlays();
			}
		}

		/// <summary>
		/// Puts the trace box at (x, y) (below 0: its default place) with a minimum size.
		/// </summary>
		public void ResetDragBox(int x, int y, int minWidth, int minHeight)
		{
			TraceDragBox.Reset(x, y, minWidth, minHeight);
			Charts?.RefreshOverlays();
		}

		public void ResetDragBoxMaxWidths()
		{
			foreach (var box in DragBoxes) box.ResetMaxWidths();
		}

		/// <summary>
		/// Whether the point is on the gear of a shown drag box.
		/// </summary>
		public bool DragBoxesInGearBox(Point p)
		{
			return DragBoxes.Any(box => box.Visible && box.GearRect.Contains(p));
		}
		#endregion

		#region Drawing items
		/// <summary>
		/// The other end of a drawing's point.
		/// </summary>
		public int OppositePoint(int point)
		{
			return point == 0 ? 1 : 0;
		}

		/// <summary>
		/// The drawing the mouse went down for starts being drawn.
		/// </summary>
		public void StartDrawItem()
		{
			PendingDrawingItem = false;
			IsDrawingItem = DrawingItem != null;
		}

		/// <summary>
		/// Snaps (px, py) to the bar at px and its open, high, low or close nearest py when that is
		/// within 10 pixels; strike is the price snapped to. False when nothing was near.
		/// </summary>
		public bool SnapDrawToCandles(ref int px, ref int py, out double strike)
		{
			strike = 0;
			int index = GetCandleFromX(px, false);
			if (index < 0) return false;
			var candle = ChartData.ChartCandles[index];
			var axis = Charts[0].ValueAxis;
			int y = py;
			double nearest = new[] { candle.Open, candle.High, candle.Low, candle.Close }.OrderBy(v => Math.Abs(axis.CalcYPosValue(v) - y)).First();
			if (Math.Abs(axis.CalcYPosValue(nearest) - py) > 10) return false;
			strike = nearest;
			px = mainChart.Axes.Bottom.CalcXPosValue(ChartData.IndexToX(index));
			py = axis.CalcYPosValue(nearest);
			return true;
		}

		/// <summary>
		/// Whether a drawing's bar can take a hint at pixel x: on an intraday chart the bar must be
		/// one the chart holds; x must be inside the pane's chart.
		/// </summary>
		public bool PointIsInRightPlaceForIntraday(ChartPane pane, int index, int x)
		{
			var rect = pane.TheChart.Chart.AdjustedChartRect;
			if (x < rect.Left || x > rect.Right) return false;
			return !Intraday || (index >= 0 && index < ChartData.ChartCandles.Count);
		}

		/// <summary>
		/// The distance from p to the segment from a to b.
		/// </summary>
		public static double DistanceOfPointToLine(PointF a, PointF b, PointF p)
		{
			double dx = b.X - a.X, dy = b.Y - a.Y, length = dx * dx + dy * dy;
			double t = length == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / length));
			double x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
			return Math.Sqrt(x * x + y * y);
		}

		/// <summary>
		/// Whether a drawing's hatch is the default one (empty); a hatch is written "name|pattern|#colour".
		/// </summary>
		public bool IsDefaultHatch(string hatch, out Steema.TeeChart.Drawing.Color color, out string name, out string pattern)
		{
			var parts = (hatch ?? "").Split('|');
			name = parts[0];
			pattern = parts.Length > 1 ? parts[1] : "";
			color = parts.Length > 2 ? ColorTranslator.FromHtml(parts[2]) : Color.Empty;
			return string.IsNullOrEmpty(hatch);
		}
		#endregion

		#region Axis dragging and beads
		/// <summary>
		/// The bottom axis's strip under the main chart and the price axis's strip beside it.
		/// </summary>
		public Rectangle BottomAxisRectangle
		{
			get
			{
				var rect = mainChart.Chart.AdjustedChartRect;
				return new Rectangle(rect.Left, rect.Bottom, rect.Width, mainChart.Height - rect.Bottom);
			}
		}

		public Rectangle VertAxisRectangle
		{
			get
			{
				var rect = mainChart.Chart.AdjustedChartRect;
				return new Rectangle(rect.Right, rect.Top, mainChart.Width - rect.Right, rect.Height);
			}
		}

		/// <summary>
		/// Starts dragging the axis at (x, y): the bottom axis there, else the price axis, from its
		/// present range; with continueDrag a drag under way goes on from where it started.
		/// </summary>
		public void StartAxisDrag(int x, int y, bool continueDrag)
		{
			PendingAxisDragging = false;
			IsAxisDragging = true;
			if (continueDrag) return;
			_axisDragStart = new Point(x, y);
			_axisDragVertical = !BottomAxisRectangle.Contains(x, y);
			var axis = _axisDragVertical ? Charts[0].ValueAxis : mainChart.Axes.Bottom;
			_axisDragMin = axis.Minimum;
			_axisDragMax = axis.Maximum;
		}

		/// <summary>
		/// Rescales the dragged axis by 1% a pixel from the drag's start: dragging the price axis
		/// down widens its range about its middle, dragging the bottom axis right shows fewer bars,
		/// keeping the last one in place.
		/// </summary>
		public void DoAxisDragging()
		{
			if (!IsAxisDragging || Charts == null) return;
			if (_axisDragVertical)
			{
				double half = (_axisDragMax - _axisDragMin) / 2 * Math.Pow(1.01, AxisDraggingPoint.Y - _axisDragStart.Y);
				double mid = (_axisDragMax + _axisDragMin) / 2;
				Charts[0].ValueAxis.Minimum = mid - half;
				Charts[0].ValueAxis.Maximum = mid + half;
				mainChart.Invalidate();
				return;
			}
			double min = _axisDragMax - (_axisDragMax - _axisDragMin) * Math.Pow(1.01, _axisDragStart.X - AxisDraggingPoint.X);
			foreach (var pane in Charts)
			{
				pane.TheChart.Axes.Bottom.Minimum = min;
				pane.TheChart.Axes.Bottom.Maximum = _axisDragMax;
				pane.TheChart.Invalidate();
			}
		}

		/// <summary>
		/// The trade bead drawn at (x, y) (its price within 4 pixels): CurrentTradeBead and
		/// BeadAreaUnderMouse, -1 for none.
		/// </summary>
		public void DetectTradeBead(int x, int y)
		{
			var axis = Charts[0].ValueAxis;
			CurrentTradeBead = TradeBeads.FindLastIndex(bead => Math.Abs(axis.CalcYPosValue(bead.Price) - y) <= 4);
			BeadAreaUnderMouse = CurrentTradeBead;
		}
		#endregion

		#region Mouse
		/// <summary>
		/// A mouse press on a pane: it becomes the pane of the mouse's action, and the trace starts
		/// when it is off and Shift differs from TraceShowAlways (a trace started with Shift is a
		/// manual one).
		/// </summary>
		private void mainChart_MouseDown(object sender, MouseEventArgs e)
		{
			LastMouseDown[0] = e.X;
			LastMouseDown[1] = e.Y;
			MouseActionChart = sender as TChart;
			DrawingItemSelectedChartNum = MouseActionChart?.Tag is int pane ? pane : 0;
			if (_tracing || TraceShowAlways == ShiftPressed) return;
			_tracing = true;
			TraceShowManual = ShiftPressed;
			TraceChartIndex = DrawingItemSelectedChartNum;
			TraceX = e.X;
			TraceY = e.Y;
			TraceIndex = GetCandleFromX(e.X, true);
		}
		#endregion
	}
}
