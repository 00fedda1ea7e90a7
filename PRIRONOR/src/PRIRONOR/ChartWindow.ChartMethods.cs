using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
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
        /// Shows VisibleBars bars' worth of the bottom axis from pos in every pane; the main pane's
        /// price axis, fitted to the bars (PreCapsuleMin/Max), takes in the capsules' prices too.
        /// </summary>
        private void ShowRange(double pos)
        {
            if (Charts == null) return;
            _shownFrom = pos;
            double span = VisibleBars * ChartData.XPerBar;
            double half = ChartData.XPerBar / 2;
            foreach (var pane in Charts)
                pane.SetVisibleRange(pos - half, pos + span - half);
            var main = Charts[0];
            double min = main.PreCapsuleMin = main.ValueAxis.Minimum, max = main.PreCapsuleMax = main.ValueAxis.Maximum;
            TradeCapAdjustScaleMinMax(TradeAdjustScaleTrans, TradeAdjustScalePos, mainChart.Chart.AdjustedChartRect, mainChart.Chart.AdjustedChartRect, ref min, ref max);
            main.ValueAxis.Minimum = min;
            main.ValueAxis.Maximum = max;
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
        /// axis; its indicators, drawings, status boxes, alert log, capsules and the zoom rectangle;
        /// with the trace on, its lines, the label of the price under it (moved off the last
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
            PaintIndicators(g, which, rect);
            PaintDrawings(g, which);
            if (which == 0)
            {
                PaintStatusBoxes(g, rect);
                PaintAlertLog(g);
                PaintCapsules(g, rect);
            }
            PaintZoomRectangle(g, chart, which, rect);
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
        /// Paints the pane's indicators and their legends, one under the other at the top, right of
        /// the trace box's room; a paintbar colours the bars in view its script holds for, outlined
        /// when highlighted; the price alerts draw their lines (no legend without alerts). Keeps
        /// each one's legend rectangle and what it drew.
        /// </summary>
        private void PaintIndicators(Graphics g, int which, Rectangle rect)
        {
            var pane = Charts[which];
            var bottom = pane.TheChart.Axes.Bottom;
            float half = (float)Math.Max(2, (bottom.GetXPixelValue(ChartData.XPerBar) - bottom.GetXPixelValue(0)) / 2);
            int y = rect.Top + 4;
            foreach (var ind in pane.Indicators)
            {
                var drawn = new Region();
                drawn.MakeEmpty();
                var highlight = new Pen(Indicator.Chart_IndSelectColor, Indicator.Chart_IndSelectThickness);
                if (ind.Indicator is Ind_Paintbar paintbar)
                    using (var brush = new SolidBrush(paintbar.Color))
                        for (int i = 0; i < ChartData.ChartCandles.Count; i++)
                        {
                            var candle = ChartData.ChartCandles[i];
                            float x = bottom.CalcXPosValue(ChartData.IndexToX(i));
                            if (x < rect.Left || x > rect.Right || !paintbar.Paints(candle)) continue;
                            float top = pane.ValueAxis.CalcYPosValue(candle.High) - 2;
                            var bar = new RectangleF(x - half, top, half * 2, pane.ValueAxis.CalcYPosValue(candle.Low) + 2 - top);
                            g.FillRectangle(brush, bar);
                            if (ind.Indicator.Highlighted) g.DrawRectangle(highlight, bar.X, bar.Y, bar.Width, bar.Height);
                            drawn.Union(bar);
                        }
                if (ind.Indicator is Ind_PriceAlerts) PaintPriceAlerts(g, rect, ind.Indicator.Highlighted ? highlight : null);
                ind.Drawn.TryGetValue(Indicator.Layer.FirstIndLayer, out Region old);
                old?.Dispose();
                ind.Drawn[Indicator.Layer.FirstIndLayer] = drawn;
                if (ind.Indicator is Ind_PriceAlerts && DisplayedAlerts.Count == 0)
                {
                    ind.LegendRect = Rectangle.Empty;
                    highlight.Dispose();
                    continue;
                }
                string legend = ind.Indicator.ToString();
                var size = legend.Measure(OverFontNormal);
                ind.LegendRect = new Rectangle(rect.Left + MinBoxWidth + 10, y, (int)size.Width + 4, (int)size.Height);
                if (ind.Indicator.Highlighted) g.FillRectangle(highlight.Brush, ind.LegendRect);
                g.DrawString(legend, OverFontNormal, OverFontBrush, ind.LegendRect.Left + 2, y);
                highlight.Dispose();
                y = ind.LegendRect.Bottom + 2;
            }
        }

        /// <summary>
        /// Paints the user's range alerts on the symbol at their prices (a range alert's level
        /// lies its percent of the way from the day's low to its high; the one dragged at its
        /// dragged price): a dashed line with a label at the left, whose rectangle finds it, and
        /// keeps them as the chart's displayed alerts.
        /// </summary>
        private void PaintPriceAlerts(Graphics g, Rectangle rect, Pen highlight)
        {
            var sdata = ChartData.Symbol;
            var shown = new List<ChartPriceAlert>();
            foreach (var alert in MTSettings.CurrentApp.AlertMgr.Alerts)
            {
                if ((alert.AlertType & (MTAlertType.CrossingUpRangePercent | MTAlertType.CrossingDownRangePercent)) == 0 || !(alert.GetSymbols() ?? "").Split(',').Any(s => s.Trim() == StrSymbol)) continue;
                var line = DraggingAlert?.Alert == alert ? DraggingAlert : new ChartPriceAlert { Alert = alert, Price = sdata.Low + (sdata.High - sdata.Low) * alert.MainPrice / 100 };
                line.sPrice = line.sPrice ?? line.Price.NiceFormat();
                int y = Charts[0].ValueAxis.CalcYPosValue(line.Price);
                string text = alert.Desc + " " + line.sPrice;
                var size = text.Measure(OverFontNormal);
                line.Rect = new RectangleF(rect.Left + 4, y - size.Height / 2, size.Width + 4, size.Height);
                using (var pen = new Pen(Color.DarkOrange) { DashStyle = DashStyle.Dash })
                    g.DrawLine(highlight ?? pen, rect.Left, y, rect.Right, y);
                g.FillRectangle(Brushes.Moccasin, line.Rect);
                g.DrawString(text, OverFontNormal, OverFontBrush, line.Rect.Left + 2, line.Rect.Top);
                shown.Add(line);
            }
            lock (DisplayedAlerts)
            {
                DisplayedAlerts.Clear();
                DisplayedAlerts.AddRange(shown);
            }
        }

        /// <summary>
        /// Moves a range alert to the price it was dragged to, through the alert manager: it then
        /// holds the percent of the day's range that price is at.
        /// </summary>
        private void MoveAlert(ChartPriceAlert line)
        {
            var sdata = ChartData.Symbol;
            if (sdata.High <= sdata.Low) return;
            var manager = MTSettings.CurrentApp.AlertMgr;
            manager.RemoveAlert(line.Alert.ID);
            line.Alert.MainPrice = (line.Price - sdata.Low) * 100 / (sdata.High - sdata.Low);
            manager.AddAlert(line.Alert);
        }

        /// <summary>
        /// Paints the alerts the symbol triggered (the alert manager's log) as marks over their bars,
        /// kept as the main pane's displayed alert log.
        /// </summary>
        private void PaintAlertLog(Graphics g)
        {
            var display = new AlertLogDisplay();
            foreach (var entry in MTSettings.CurrentApp.AlertMgr.Log.Where(a => a.Symbol == StrSymbol))
            {
                int bar = BarOfTime(entry.LogDT);
                if (bar < 0) continue;
                float x = mainChart.Axes.Bottom.CalcXPosValue(ChartData.IndexToX(bar)) - 5;
                var mark = new RectangleF(x, Charts[0].ValueAxis.CalcYPosValue(ChartData.ChartCandles[bar].High) - 24, 10, 10);
                g.FillEllipse(Brushes.DarkOrange, mark);
                display.DispList.Add(new AlertLogDisplayItem { BarMark = mark, Alert = entry });
            }
            Charts[0].DisplayedAlertLog.Clear();
            Charts[0].DisplayedAlertLog.Add(display);
        }

        /// <summary>
        /// Paints the pane's drawings at their chart values; the selected one (DrawingItem, a copy
        /// in place of its pane's item) as it is being edited.
        /// </summary>
        private void PaintDrawings(Graphics g, int which)
        {
            var pane = Charts[which];
            using (var pen = new Pen(Color.RoyalBlue, 2))
            using (var selected = new Pen(Color.OrangeRed, 2))
                pane.ChartDrawItems.CallLocked(() =>
                {
                    for (int i = 0; i < pane.ChartDrawItems.Count; i++)
                    {
                        var item = pane.ChartDrawItems[i];
                        pane.PlaceDrawingItem(item);
                        bool isSelected = DrawingItem != null && DrawingItemNum == i && DrawingItemSelectedChartNum == which;
                        if (isSelected)
                        {
                            item = DrawingItem;
                            if (!IsDrawingItem) pane.PlaceDrawingItem(item);
                        }
                        item.Paint(g, isSelected ? selected : pen);
                    }
                }, false);
        }

        /// <summary>
        /// Paints the halt box (the symbol is halted) and the borrow box (its borrow state is
        /// known) at the main pane's top right; their rectangles are where they show their hints.
        /// </summary>
        private void PaintStatusBoxes(Graphics g, Rectangle rect)
        {
            int right = rect.Right - 4;
            Charts[0].HaltRect = Halts.GetHint(StrSymbol) != null ? PaintStatusBox(g, "HALT", ref right, rect.Top + 4) : Rectangle.Empty;
            Charts[0].BorrowRect = !string.IsNullOrEmpty(Borrow.Hint) ? PaintStatusBox(g, "B", ref right, rect.Top + 4) : Rectangle.Empty;
        }

        private Rectangle PaintStatusBox(Graphics g, string text, ref int right, int top)
        {
            var size = text.Measure(OverFontBold);
            var box = new Rectangle(right - (int)size.Width - 4, top, (int)size.Width + 4, (int)size.Height);
            g.FillRectangle(OverBackBrush, box);
            g.DrawRectangle(OverBackPen, box);
            g.DrawString(text, OverFontBold, OverFontBrush, box.Left + 2, box.Top);
            right = box.Left - 4;
            return box;
        }

        /// <summary>
        /// Paints the zoom rectangle being dragged on its pane: from its start to its end, on the
        /// main pane from the lowest to the highest price of its bars.
        /// </summary>
        private void PaintZoomRectangle(Graphics g, TChart chart, int which, Rectangle rect)
        {
            if (!DragZooming || MouseActionChart != chart || ZoomStart.X == ZoomEnd.X) return;
            int left = chart.Axes.Bottom.CalcXPosValue(Math.Min(ZoomStart.X, ZoomEnd.X));
            int right = chart.Axes.Bottom.CalcXPosValue(Math.Max(ZoomStart.X, ZoomEnd.X));
            int top = which == 0 ? (int)Math.Max(rect.Top, Math.Min(rect.Bottom, Charts[0].ValueAxis.GetXPixelValue(ZoomEnd.Y))) : rect.Top;
            int bottom = which == 0 ? (int)Math.Max(rect.Top, Math.Min(rect.Bottom, Charts[0].ValueAxis.GetXPixelValue(ZoomStart.Y))) : rect.Bottom;
            using (var pen = new Pen(Color.Black) { DashStyle = DashStyle.Dot })
                g.DrawRectangle(pen, left, top, right - left, bottom - top);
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
        /// Starts dragging the axis pressed (the bottom axis when the press was on it, else the
        /// price axis) at (x, y), from its present range; with continueDrag a drag under way goes on
        /// from where it started.
        /// </summary>
        public void StartAxisDrag(int x, int y, bool continueDrag)
        {
            PendingAxisDragging = false;
            IsAxisDragging = true;
            if (continueDrag) return;
            _axisDragStart = new Point(x, y);
            _axisDragVertical = !BottomAxisRectangle.Contains(LastMouseDown[0], LastMouseDown[1]);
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
        /// A mouse press on a pane: it becomes the pane of the mouse's action, a press of a button
        /// (not one replayed from a move) starts what the mouse drags (StartMouseAction), and the
        /// trace starts when it is off and Shift differs from TraceShowAlways (a trace started with
        /// Shift is a manual one).
        /// </summary>
        private void mainChart_MouseDown(object sender, MouseEventArgs e)
        {
            LastMouseDown[0] = e.X;
            LastMouseDown[1] = e.Y;
            MouseActionChart = sender as TChart;
            DrawingItemSelectedChartNum = MouseActionChart?.Tag is int pane ? pane : 0;
            if (e.Clicks > 0 && IsLoaded && Charts != null && DrawingItemSelectedChartNum < Charts.Count)
                StartMouseAction(DrawingItemSelectedChartNum, e);
            if (_tracing || TraceShowAlways == ShiftPressed) return;
            _tracing = true;
            TraceShowManual = ShiftPressed;
            TraceChartIndex = DrawingItemSelectedChartNum;
            TraceX = e.X;
            TraceY = e.Y;
            TraceIndex = GetCandleFromX(e.X, true);
        }

        /// <summary>
        /// Starts what the pressed button drags: the right button a zoom rectangle on the chart;
        /// the left button the trace box when on it, a capsule or a price alert of the main pane
        /// when on one (StartCapsuleDrag), a drawing when on one (it becomes the selected
        /// drawing; a press elsewhere leaves none selected), an axis of the main pane, else the
        /// chart, to scroll it. A drawing or an axis starts once the mouse leaves a small box
        /// around the press (DragRect).
        /// </summary>
        private void StartMouseAction(int which, MouseEventArgs e)
        {
            var chart = Charts[which].TheChart;
            var rect = chart.Chart.AdjustedChartRect;
            DragRect = new Rectangle(e.X - 3, e.Y - 3, 7, 7);
            if (e.Button == MouseButtons.Right)
            {
                DragZooming = rect.Contains(e.Location);
                ZoomStart.X = ZoomEnd.X = Charts.GetChartXFromPixel(e.X);
                return;
            }
            if (e.Button != MouseButtons.Left) return;
            if (which == TraceChartIndex)
                foreach (var box in DragBoxes)
                    if (box.Visible && box.Bounds.Contains(e.Location) && !box.GearRect.Contains(e.Location))
                    {
                        Dragging = box.BoxType;
                        DraggingRectangle = box.Bounds;
                        DraggingStart = e.Location;
                        return;
                    }
            if (which == 0 && StartCapsuleDrag(e.Location)) return;
            DraggingAlert = which == 0 ? DisplayedAlerts.Detect(e.X, e.Y) : null;
            if (DraggingAlert != null)
            {
                DraggingAlertStartPrice = DraggingAlert.Price;
                DraggingAlertStartY = e.Y;
                return;
            }
            PendingDrawingItem = SelectDrawingItem(which, e.Location);
            Charts.RefreshOverlays();
            if (PendingDrawingItem) return;
            if (which == 0 && (BottomAxisRectangle.Contains(e.Location) || VertAxisRectangle.Contains(e.Location)))
                PendingAxisDragging = true;
            else if (rect.Contains(e.Location))
            {
                DragScrolling = true;
                DragScrollChart = chart;
                DragScrollStartPixX = e.X;
                DragScrollStartPos = MainScrollBar.Position;
                DragScrollSpan = MainScrollBar.Span;
            }
        }

        /// <summary>
        /// Selects the top drawing of the pane under p as a copy to edit (DrawingItem), with the
        /// handle pressed (DrawingItemPoint), its angle and options at the start; false, and none
        /// selected, when there is none there.
        /// </summary>
        private bool SelectDrawingItem(int which, Point p)
        {
            var pane = Charts[which];
            var area = pane.TheChart.Chart.AdjustedChartRect;
            area.Inflate(100, 100);
            DrawingItem = null;
            pane.ChartDrawItems.CallLocked(() =>
            {
                for (int i = pane.ChartDrawItems.Count - 1; i >= 0 && DrawingItem == null; i--)
                {
                    var item = pane.ChartDrawItems[i];
                    pane.PlaceDrawingItem(item);
                    int point = item.Detect(area, p.X, p.Y, out Cursor cursor);
                    if (point < 0) continue;
                    DrawingItem = item.Copy();
                    DrawingItemNum = i;
                    DrawingItemPoint = point;
                }
            }, false);
            if (DrawingItem == null) return false;
            DrawingItemStartPoint = p;
            DrawingItemStartAngle = DrawingItem.RotateAngle;
            DrawingItemOrigFlags = DrawingItem.Flags;
            DrawingItem.WasDragged = false;
            return true;
        }

        /// <summary>
        /// A mouse release finishes what the mouse dragged: an edited drawing goes into its pane and
        /// the chart's layout; a price alert moves to its new price; an order whose price was
        /// dragged is modified at the broker; a bottom axis drag or a zoom rectangle shows its bars
        /// from then on (the view's bars and the scroll bar follow); a drag-scroll or a box drag ends.
        /// </summary>
        private void mainChart_MouseUp(object sender, MouseEventArgs e)
        {
            if (!IsLoaded || Charts == null) return;
            if (IsDrawingItem) CommitDrawingItem();
            if (DraggingAlert != null) MoveAlert(DraggingAlert);
            DraggingAlert = null;
            var cap = Dragging == ChartDragItemType.TradeCapsulePrice ? GetPlacingOrderCapsule() : null;
            if (cap != null && cap.IsModify) SendModifiedOrder(cap);
            IsDrawingItem = PendingDrawingItem = false;
            if (IsAxisDragging && !_axisDragVertical)
                ShowBars(mainChart.Axes.Bottom.Minimum + ChartData.XPerBar / 2, mainChart.Axes.Bottom.Maximum + ChartData.XPerBar / 2);
            IsAxisDragging = PendingAxisDragging = false;
            if (DragZooming && ZoomStart.X != ZoomEnd.X)
                ShowBars(Math.Min(ZoomStart.X, ZoomEnd.X), Math.Max(ZoomStart.X, ZoomEnd.X) + ChartData.XPerBar);
            DragZooming = false;
            MouseActionChart = null;
            if (DragScrolling) DragScrollChart.Cursor = ChartCursor;
            DragScrolling = false;
            Dragging = ChartDragItemType.None;
            Charts.RefreshOverlays();
        }

        /// <summary>
        /// Puts the edited drawing in place of its pane's item (it stays selected, as a new copy)
        /// and keeps the panes' drawings in the chart's layout.
        /// </summary>
        private void CommitDrawingItem()
        {
            var pane = Charts[DrawingItemSelectedChartNum];
            var item = DrawingItem;
            pane.ChartDrawItems.CallLocked(() => pane.ChartDrawItems[DrawingItemNum] = item, false);
            DrawingItem = item.Copy();
            _layout.Drawings = Charts.SelectMany(p => p.ChartDrawItems).ToList();
        }

        /// <summary>
        /// Shows the bottom axis from the bar value from to to (the bars' ends) from now on: as
        /// many bars as fit become the view's bars and the scroll bar moves there.
        /// </summary>
        private void ShowBars(double from, double to)
        {
            VisibleBars = Math.Max(1, (int)Math.Round((to - from) / ChartData.XPerBar));
            double min = 0, max = 0;
            Charts.GetWholeRange(ref min, ref max, AxisParams);
            MainScrollBar.SetRange(min, max, from, VisibleBars * ChartData.XPerBar, false, true, true, false);
        }

        /// <summary>
        /// Ends the hover, as when the mouse leaves the panes: no capsule shows its buttons, no
        /// legend, indicator or interest tree entry is highlighted, the axes are not hovered and
        /// no hint or price tooltip shows.
        /// </summary>
        private void ClearHover()
        {
            CapUnderMouse = null;
            lock (Capsules.TradeCapsuleList)
            {
                foreach (var cap in Capsules.TradeCapsuleList)
                    cap.ButtonShowing = cap.HoverInfo = cap.HoverPeg = cap.HoverCancel = cap.HoverEnter = cap.HoverMove = cap.HoverTransmit = false;
                foreach (var cap in Capsules.PosCapsuleList) cap.HoverClose = false;
            }
            if (MouseOverLegend >= 0 && MouseOverLegendChartNum >= 0 && Charts != null)
                Charts[MouseOverLegendChartNum].Indicators[MouseOverLegend].Indicator.Highlighted = false;
            MouseOverLegend = -1;
            MouseOverLegendChartNum = -100;
            MouseInLegend = false;
            MouseOverAxis = false;
            InterestTreeHighlighted = new Tuple<double, bool>(0, false);
            HintToShow = "";
            ChartTooltipHide();
            PriceTooltipHide();
            Charts?.RefreshOverlays();
        }
        #endregion
    }
}
