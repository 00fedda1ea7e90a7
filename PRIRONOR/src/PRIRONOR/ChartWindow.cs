/*
 * Paints the date and time readout boxes along the bottom edge of the main chart while the
 * crosshair traces, while the horizontal line is dragged, or while a freestyle drawing point is
 * placed, and provides a helper that shifts one rectangle clear of another. The paint routine
 * first checks the traced candle or tick index, then derives three times: shownDT for display,
 * cursorDT for the traced or dragged point on the raw axis, and oppositeDT for the other end of
 * the drawing item. Intraday charts get a date, a time and, while drawing, a duration-and-bar
 * delta. Other charts get dates and a whole-day delta. It reads shared window state such as
 * TraceIndex, TraceX, OverlayVertLineX and DrawingItem, and updates OverlayTimeIndex through ref
 * calls to UTCToLocal.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Steema.TeeChart;
using Steema.TeeChart.Styles;

using PRIRONOR.Util;
using PRIRONOR.StoredData;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.Trading;

namespace PRIRONOR
{
    public partial class ChartWindow : TradeWindowBase, IChartWindow, IMTLinkTraceWindow, ISharableObject
    {
        /// <summary>
        /// Draws up to two boxes. Index 0 is the opposite drawing point's box and is built only
        /// when DrawFreeStyle is set. Index 1 is the cursor's box. When Which is 0 and the
        /// horizontal line is being dragged, the freestyle path is forced off. Any exception thrown
        /// while painting is swallowed, so a failed lookup only leaves the boxes undrawn for that
        /// paint.
        /// </summary>
        void Overlay_PaintTraceBox(Graphics g, int Which, bool DrawFreeStyle)
        {
            if (DraggingNonHorizontalLine) return; // Bad juju if being dragged anyhow
            // DraggingBead -1 means no bead is being dragged, and any other value skips painting.
            if (DraggingBead != -1) return;
            bool IsDrawingHorizontal = (Which == 0 && DraggingHorizontalLine);
            if (IsDrawingHorizontal) DrawFreeStyle = false;
            try
            {
                // Nothing is drawn unless the horizontal line is being dragged, tracing is on, or
                // a freestyle point is being placed.
                if ((IsDrawingHorizontal || Tracing) || DrawFreeStyle)
                {
                    // Guards the index used below, so an out-of-range TraceIndex or
                    // TracePointIndex, or a missing list, leaves the overlay blank instead of
                    // throwing.
                    if (!IsLineChart)
                    {
                        if (!(TraceIndex >= 0 && ChartData.ChartCandles != null && TraceIndex < ChartData.ChartCandles.Count)) return;
                    }
                    else
                    {
                        if (!(TracePointIndex >= 0 && ChartData.ChartTicks != null && TracePointIndex < ChartData.ChartTicks.Count)) return;
                    }

                    // CRect.Right caps every box's X below, so each box's right edge stays at or
                    // left of the plotted area's right edge.
                    var CRect = Charts[0].TheChart.Chart.AdjustedChartRect;
                    var C = new ChartCandle();
                    var T = new TickQuote();
                    DateTime dt, shownDT, cursorDT, oppositeDT;
                    // Zero-tick defaults keep both times assigned when neither freestyle branch
                    // below sets them. Their comparisons further down happen only on freestyle
                    // paths.
                    cursorDT = new DateTime(0); oppositeDT = new DateTime(0);
                    var HBottom = mainChart.Axes.Bottom;
                    if (IsLineChart)
                    {
                        T = ChartData.ChartTicks[TracePointIndex];
                        // Stored times are in milliseconds. TimeSpan.TicksPerMillisecond turns them into
                        // DateTime ticks of 100 ns, so 1 ms becomes 10000 ticks.
                        dt = new DateTime(T.QuoteTimeTicks * TimeSpan.TicksPerMillisecond);
                    }
                    else
                    {
                        C = ChartData.ChartCandles[TraceIndex];
                        dt = new DateTime(C.Timestamp * TimeSpan.TicksPerMillisecond);
                    }
                    // On intraday charts ChartToOrig maps the chart-axis time back to its original
                    // ticks before UTCToLocal converts it for display.
                    if (Intraday)
                    {
                        dt = new DateTime(ChartData.ChartToOrig(dt.Ticks));
                        dt = TimeConvert.UTCToLocal(dt, ref OverlayTimeIndex);
                    }
                    shownDT = dt;
                    long axisTicks;
                    int candleIndex;
                    // On a time-based axis CalcPosPoint turns a pixel X into an axis value in
                    // milliseconds, which is scaled to DateTime ticks. The readout therefore
                    // follows the line or mouse position instead of snapping to a candle.
                    if ((DrawFreeStyle || TraceFreestyle) && ChartData.ChartIsTimeBased)
                    {
                        if (DrawFreeStyle)
                            axisTicks = Convert.ToInt64(HBottom.CalcPosPoint(OverlayVertLineX)) * TimeSpan.TicksPerMillisecond;
                        else
                            axisTicks = Convert.ToInt64(HBottom.CalcPosPoint(TraceX)) * TimeSpan.TicksPerMillisecond;
                        cursorDT = new DateTime(axisTicks);
                        // cursorDT keeps the raw chart-axis time for the delta and the bar count.
                        // shownDT is the converted local time used only for display.
                        shownDT = new DateTime(ChartData.ChartToOrig(axisTicks));
                        shownDT = TimeConvert.UTCToLocal(shownDT, ref OverlayTimeIndex);

                        // The opposite end of the drawing item is read from its stored pixel X, so
                        // the delta compares two positions on the same raw axis.
                        if (DrawFreeStyle)
                        {
                            axisTicks = Convert.ToInt64(HBottom.CalcPosPoint(Convert.ToInt32(DrawingItem.PixelCoord[OppositePoint(DrawingItemPoint)].X))) * TimeSpan.TicksPerMillisecond;
                            oppositeDT = new DateTime(axisTicks);
                        }
                    }
                    else if (DrawFreeStyle)
                    {
                        // On an index-based axis CalcPosPoint yields a candle position, so each
                        // end is rounded and clamped to 0..Count-1 before its timestamp is taken.
                        // Example: 41.6 on a 40-candle chart rounds to 42 and clamps to 39.
                        candleIndex = Convert.ToInt32(Math.Round(HBottom.CalcPosPoint(Convert.ToInt32(DrawingItem.PixelCoord[OppositePoint(DrawingItemPoint)].X))));
                        candleIndex = Math.Min(Math.Max(candleIndex, 0), ChartData.ChartCandles.Count - 1);
                        C = ChartData.ChartCandles[candleIndex];
                        oppositeDT = new DateTime(C.Timestamp * TimeSpan.TicksPerMillisecond);

                        candleIndex = Convert.ToInt32(Math.Round(HBottom.CalcPosPoint(Convert.ToInt32(DrawingItem.PixelCoord[DrawingItemPoint].X))));
                        candleIndex = Math.Min(Math.Max(candleIndex, 0), ChartData.ChartCandles.Count - 1);
                        C = ChartData.ChartCandles[candleIndex];
                        cursorDT = new DateTime(C.Timestamp * TimeSpan.TicksPerMillisecond);
                    }

                    // Outside free tracing, shownDT is recomputed from the series data and
                    // overrides the value set above, so the box shows the snapped point's time.
                    if (!TraceFreestyle)
                    {
                        // For Historical or non-time-based charts TraceIndex itself is passed to
                        // ChartXToOrig. Otherwise the candle's timestamp is passed. Historical
                        // times are shown without GetShowTimeFromUTC.
                        if ((Charts.MainSeries is Candle || Historical) || !ChartData.ChartIsTimeBased)
                        {
                            if (Historical || !ChartData.ChartIsTimeBased)
                                shownDT = new DateTime(ChartData.ChartXToOrig(TraceIndex)); // Recalculating from TraceIndex
                            else
                                shownDT = new DateTime(ChartData.ChartXToOrig(ChartData.ChartCandles[TraceIndex].Timestamp));
                            if (!Historical)
                                shownDT = GetShowTimeFromUTC(shownDT);
                        }
                        else if (IsLineChart)
                        {
                            if (TracePointIndex < 0 || TracePointIndex >= ChartData.ChartTicks.Count) return;
                            shownDT = new DateTime(ChartData.ChartXToOrig(ChartData.ChartTicks[TracePointIndex].QuoteTimeTicks));
                            shownDT = GetShowTimeFromUTC(shownDT);
                        }
                        else if (ChartType == MTChartType.Points)
                        {
                            // Points charts read X straight from the main series, so the index is
                            // checked against that series' count instead of the candle list.
                            if (TraceIndex < 0 || TraceIndex >= Charts.MainSeries.Count) return;
                            shownDT = new DateTime(ChartData.ChartXToOrig(Charts.MainSeries.XValues[TraceIndex]));
                            shownDT = GetShowTimeFromUTC(shownDT);
                        }
                    }

                    // One bold "A" sets the row height for every box, so rows stack at the same
                    // pitch even though their text is drawn in the normal font.
                    int LineHeight = Convert.ToInt32("A".Measure(OverFontBold).Height);

                    if (Intraday)
                    {
                        // Box 0 is painted before box 1, so where they overlap the cursor box lies
                        // on top.
                        for (int i = 0; i < 2; i++)
                        {
                            if (!DrawFreeStyle && i == 0) continue;
                            string DateTxt;
                            string TimeTxt;
                            string AdjustTxt;
                            switch (i)
                            {
                                case 1:
                                    DateTxt = string.Format("{0} {1}", MTSettings.AppCulture.DateTimeFormat.GetShortestDayName(shownDT.DayOfWeek), shownDT.ToString(MTSettings.AppCulture.DateTimeFormat.ShortDatePattern));
                                    TimeTxt = shownDT.ToString("HH:mm:ss");
                                    AdjustTxt = null;
                                    break;
                                default:
                                    // If the opposite point lies past TimePaddingStartX, its date
                                    // and time come from GetPaddedDT for that pixel. Otherwise
                                    // oppositeDT is mapped back and converted for display. Any
                                    // exception here skips box 0 only, and box 1 is still drawn.
                                    try
                                    {
                                        int TheX = Convert.ToInt32((DrawingItem.PixelCoord[OppositePoint(DrawingItemPoint)]).X);
                                        if (TimePaddingStartX > 0 && TheX > (TimePaddingStartX))
                                        {
                                            var sDT = GetPaddedDT(TheX);
                                            DateTxt = string.Format("{0} {1}", MTSettings.AppCulture.DateTimeFormat.GetShortestDayName(sDT.DayOfWeek), sDT.ToString(MTSettings.AppCulture.DateTimeFormat.ShortDatePattern));
                                            TimeTxt = sDT.ToString("HH:mm:ss");
                                            AdjustTxt = null;
                                        }
                                        else
                                        {
                                            var newDT = GetShowTimeFromUTC(new DateTime(ChartData.ChartToOrig(oppositeDT.Ticks)));
                                            DateTxt = string.Format("{0} {1}", MTSettings.AppCulture.DateTimeFormat.GetShortestDayName(newDT.DayOfWeek), newDT.ToString(MTSettings.AppCulture.DateTimeFormat.ShortDatePattern));
                                            TimeTxt = newDT.ToString("HH:mm:ss");
                                            AdjustTxt = null;
                                        }
                                    }
                                    catch (Exception) { continue; }
                                    break;
                            }

                            int DateWidth = Convert.ToInt32(DateTxt.Measure(OverFontNormal).Width);
                            int TimeWidth = Convert.ToInt32(TimeTxt.Measure(OverFontNormal).Width);
                            int AdjustWidth = 0;

                            if (DrawFreeStyle && i == 1)
                            {
                                // The span is taken as an absolute value. The sign is restored in
                                // the text below by comparing cursorDT with oppositeDT.
                                TimeSpan ts = (cursorDT < oppositeDT) ? oppositeDT - cursorDT : cursorDT - oppositeDT;
                                string bars;
                                // On a time-based axis the bar count is the span's ticks divided
                                // by CandleSize. Example: 45 minutes is 27,000,000,000 ticks, so
                                // with CandleSize 9,000,000,000 the text is "3", and 50 minutes
                                // gives "3.3".
                                if (ChartData.ChartIsTimeBased)
                                    bars = ((double)ts.Ticks / ChartData.CandleSize).ToString("#0.#", MTSettings.AppCulture);
                                else
                                {
                                    // On an index-based axis the two points' axis values already
                                    // count candles, so the bar count is their absolute
                                    // difference.
                                    var oppositeX = HBottom.CalcPosPoint(Convert.ToInt32((DrawingItem.PixelCoord[OppositePoint(DrawingItemPoint)]).X));
                                    var pointX = HBottom.CalcPosPoint(Convert.ToInt32((DrawingItem.PixelCoord[DrawingItemPoint]).X));
                                    bars = Math.Abs(pointX - oppositeX).ToString("#0.#", MTSettings.AppCulture);
                                }
                                // Spans of an hour or more fold days into hours, so 1 day 2 h 5
                                // min 7 s becomes "26:05:07". Shorter spans show minutes and
                                // seconds only, so 4 min 9 s becomes "4:09".
                                if (ts.Hours > 0 || ts.Days > 0) AdjustTxt = String.Format("{0}:{1}", (ts.Days * 24) + ts.Hours, ts.ToString(@"mm\:ss"));
                                else AdjustTxt = ts.ToString(@"m\:ss");

                                int MousePaintX = TraceX;
                                // When the mouse is in the padding beyond TimePaddingStartX, the
                                // cursor box's date and time come from GetPaddedDT for TraceX
                                // instead of shownDT.
                                if (i == 1 && ChartData.ChartIsTimeBased && TimePaddingStartX > 0 && MousePaintX > TimePaddingStartX)
                                {
                                    var mDT = GetPaddedDT(MousePaintX);
                                    DateTxt = string.Format("{0} {1}", MTSettings.AppCulture.DateTimeFormat.GetShortestDayName(mDT.DayOfWeek), mDT.ToString(MTSettings.AppCulture.DateTimeFormat.ShortDatePattern));
                                    TimeTxt = mDT.ToString("HH:mm:ss");
                                }
                                // A cursor earlier than the opposite point puts a minus sign on
                                // both parts, for example "Δ -26:05:07 (-3b)".
                                if (cursorDT < oppositeDT) AdjustTxt = String.Format("Δ -{0} (-{1}b)", AdjustTxt, bars);
                                else AdjustTxt = String.Format("Δ {0} ({1}b)", AdjustTxt, bars);
                                AdjustWidth = Convert.ToInt32(AdjustTxt.Measure(OverFontNormal).Width);
                            }

                            // The box is as wide as its widest row plus 3 px of margin.
                            int Width = Math.Max(AdjustWidth, Math.Max(DateWidth, TimeWidth)) + 3;
                            int X, Y;
                            if (DrawFreeStyle)
                            {
                                if (i == 1)
                                {   // Vertical
                                    // The box is centred on the vertical overlay line and clamped
                                    // to start at 0 or later and end at CRect.Right or earlier. It
                                    // starts three rows above the chart's bottom edge, so all
                                    // three rows fit.
                                    X = Math.Min(Math.Max(0, (OverlayVertLineX) - (Width / 2)), CRect.Right - Width);
                                    Y = (mainChart.Height - (LineHeight * 3));
                                }
                                else
                                {   // Horizontal
                                    // Box 0 sits on the side of the opposite point that faces away
                                    // from the cursor. It ends at that X when the opposite point
                                    // is earlier than the cursor, and starts there otherwise.
                                    int oppositeX = Convert.ToInt32(DrawingItem.PixelCoord[OppositePoint(DrawingItemPoint)].X);
                                    if (oppositeDT < cursorDT) X = Math.Min(Math.Max(0, (oppositeX - Width)), CRect.Right - Width);
                                    else X = Math.Min(Math.Max(0, (oppositeX)), CRect.Right - Width);
                                    Y = mainChart.Height - (LineHeight * 3);
                                }
                                var Pos = mainChart.PointToScreen(new Point(X, Y));
                                // The box jumps to row 0 when the mouse is less than 6 px above
                                // the box's top or below it on screen. It also jumps when the
                                // horizontal overlay line is at or below the box's top.
                                if (!(Cursor.Position.Y < Pos.Y - 6)) Y = 0; // Instead of flicker, move to off-chart row
                                if (!(OverlayHorizLineY < Y)) Y = 0; // Instead of flicker, move to off-chart row
                            }
                            else
                            {
                                // Plain tracing uses a two-row box centred on the vertical line,
                                // sitting two rows above the bottom edge.
                                X = Math.Min(Math.Max(0, (OverlayVertLineX) - (Width / 2)), CRect.Right - Width);
                                Y = (mainChart.Height - (LineHeight * 2));
                                var Pos = mainChart.PointToScreen(new Point(X, Y));
                                if (!(Cursor.Position.Y < Pos.Y - 6)) Y = 0; // Instead of flicker, move to off-chart row
                            }
                            // Freestyle boxes are three rows high and are drawn whatever
                            // CHART_TraceShowXYValues holds. Each row is centred using its own
                            // measured width.
                            if (DrawFreeStyle)
                            {
                                g.FillRectangle(OverBackBrush, X, Y, Width, LineHeight * 3);
                                g.DrawRectangle(OverBackPen, X, Y, Width, LineHeight * 3);
                                g.DrawString(DateTxt, OverFontNormal, OverFontBrush, X + ((Width - DateWidth) / 2), Y);
                                g.DrawString(TimeTxt, OverFontNormal, OverFontBrush, X + ((Width - TimeWidth) / 2), Y + (LineHeight));
                                g.DrawString(AdjustTxt, OverFontNormal, OverFontBrush, X + ((Width - AdjustWidth) / 2), Y + (LineHeight * 2));
                            }
                            else
                            {
                                // Plain tracing draws only when the XY-values setting is on. Past
                                // TimePaddingStartX the text is swapped for GetPaddedDT of the
                                // vertical line's X.
                                if (MTSettings.CHART_TraceShowXYValues)
                                {
                                    g.FillRectangle(OverBackBrush, X, Y, Width, LineHeight * 2);
                                    g.DrawRectangle(OverBackPen, X, Y, Width, LineHeight * 2);
                                    if (i == 1 && ChartData.ChartIsTimeBased && TimePaddingStartX > 0 && OverlayVertLineX > TimePaddingStartX)
                                    {
                                        var sDT = GetPaddedDT(OverlayVertLineX);
                                        DateTxt = string.Format("{0} {1}", MTSettings.AppCulture.DateTimeFormat.GetShortestDayName(sDT.DayOfWeek), sDT.ToString(MTSettings.AppCulture.DateTimeFormat.ShortDatePattern));
                                        TimeTxt = sDT.ToString("HH:mm:ss");
                                    }
                                    g.DrawString(DateTxt, OverFontNormal, OverFontBrush, X + ((Width - DateWidth) / 2), Y);
                                    g.DrawString(TimeTxt, OverFontNormal, OverFontBrush, X + ((Width - TimeWidth) / 2), Y + (LineHeight));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-intraday charts show dates only, so the delta is a whole-day count.
                        // The same two-box scheme applies: box 0 for the opposite point, box 1 for
                        // the cursor.
                        for (int i = 0; i < 2; i++)
                        {
                            if (!DrawFreeStyle && i == 0) continue;
                            string DateTxt;
                            if (i == 1) DateTxt = shownDT.ToString(MTSettings.AppCulture.DateTimeFormat.ShortDatePattern);
                            else DateTxt = oppositeDT.ToString(MTSettings.AppCulture.DateTimeFormat.ShortDatePattern);
                            int DateWidth = Convert.ToInt32(DateTxt.Measure(OverFontNormal).Width);
                            int AdjustWidth = 0;
                            string AdjustTxt = null;

                            if (DrawFreeStyle && i == 1)
                            {
                                // TimeSpan.Days truncates, so a span of 2 days 23 hours shows "2".
                                // The bar count again comes from the axis-value difference of the
                                // two points, giving text such as "Δ -2d (-2b)".
                                AdjustTxt = ((cursorDT < oppositeDT) ? oppositeDT - cursorDT : cursorDT - oppositeDT).Days.ToString();
                                var oppositeX = HBottom.CalcPosPoint(Convert.ToInt32((DrawingItem.PixelCoord[OppositePoint(DrawingItemPoint)]).X));
                                var pointX = HBottom.CalcPosPoint(Convert.ToInt32((DrawingItem.PixelCoord[DrawingItemPoint]).X));
                                var bars = Math.Abs(pointX - oppositeX).ToString("#0.#", MTSettings.AppCulture);
                                if (cursorDT < oppositeDT) AdjustTxt = String.Format("Δ -{0}d (-{1}b)", AdjustTxt, bars);
                                else AdjustTxt = String.Format("Δ {0}d ({1}b)", AdjustTxt, bars);
                                AdjustWidth = Convert.ToInt32(AdjustTxt.Measure(OverFontNormal).Width);
                            }

                            // No margin is added here, unlike the intraday boxes.
                            int Width = Math.Max(DateWidth, AdjustWidth);
                            int X;
                            // The cursor box centres on TraceX, whereas the intraday branch
                            // centres on OverlayVertLineX.
                            if (i == 1) X = Math.Min(Math.Max(0, TraceX - (Width / 2)), CRect.Right - Width);
                            else
                            {
                                X = Convert.ToInt32(DrawingItem.PixelCoord[OppositePoint(DrawingItemPoint)].X);
                                if (oppositeDT < cursorDT) X = Math.Min(Math.Max(0, X - Width), CRect.Right - Width);
                                else X = Math.Min(Math.Max(0, X), CRect.Right - Width);
                            }
                            // Here the XY-values setting gates the freestyle boxes as well as
                            // plain tracing.
                            if (MTSettings.CHART_TraceShowXYValues)
                            {
                                if (DrawFreeStyle)
                                {
                                    int Y = mainChart.Height - (LineHeight * 2);
                                    var Pos = mainChart.PointToScreen(new Point(X, Y));
                                    if (!(Cursor.Position.Y < Pos.Y - 6)) Y = 0; // Instead of flicker, move to off-chart row
                                    if (!(OverlayHorizLineY < Y)) Y = 0; // Instead of flicker, move to off-chart row
                                    // Box 0 has no delta text, so it moves down one row and is one
                                    // row high, level with the bottom row of box 1.
                                    if (string.IsNullOrEmpty(AdjustTxt))
                                    {
                                        Y += LineHeight;
                                        g.FillRectangle(OverBackBrush, X, Y, Width, LineHeight);
                                        g.DrawRectangle(OverBackPen, X, Y, Width, LineHeight);
                                        g.DrawString(DateTxt, OverFontNormal, OverFontBrush, X + ((Width - DateWidth) / 2), Y);
                                    }
                                    else
                                    {
                                        g.FillRectangle(OverBackBrush, X, Y, Width, LineHeight * 2);
                                        g.DrawRectangle(OverBackPen, X, Y, Width, LineHeight * 2);
                                        // Past TimePaddingStartX the cursor box switches to the
                                        // padded date with its day name, and its second row shows
                                        // that time in place of the delta.
                                        if (ChartData.ChartIsTimeBased && TimePaddingStartX > 0 && TraceX > TimePaddingStartX)
                                        {
                                            var sDT = GetPaddedDT(TraceX);
                                            DateTxt = string.Format("{0} {1}", MTSettings.AppCulture.DateTimeFormat.GetShortestDayName(sDT.DayOfWeek), sDT.ToString(MTSettings.AppCulture.DateTimeFormat.ShortDatePattern));
                                            AdjustTxt = sDT.ToString("HH:mm:ss");
                                        }
                                        g.DrawString(DateTxt, OverFontNormal, OverFontBrush, X + ((Width - DateWidth) / 2), Y);
                                        g.DrawString(AdjustTxt, OverFontNormal, OverFontBrush, X + ((Width - AdjustWidth) / 2), Y + (LineHeight));
                                    }
                                }
                                else
                                {
                                    // Plain tracing uses a single row on the bottom edge. Width
                                    // equals DateWidth there, so the text starts at X with no
                                    // centring.
                                    int Y = mainChart.Height - LineHeight;
                                    var Pos = mainChart.PointToScreen(new Point(X, Y));
                                    if (!(Cursor.Position.Y < Pos.Y - 6)) Y = 0; // Instead of flicker, move to off-chart row
                                    g.FillRectangle(OverBackBrush, X, Y, Width, LineHeight);
                                    g.DrawRectangle(OverBackPen, X, Y, Width, LineHeight);
                                    g.DrawString(DateTxt, OverFontNormal, OverFontBrush, X, Y);
                                }
                            }
                        }
                    }

                    if (!Tracing) return; // Don't want to draw for indi panes
                    // The drag box is painted last, on top of the time boxes, and only while
                    // Tracing is set.
                    TraceDragBox.Paint(g);
                }
            } catch(Exception) { }
        }

		/// <summary>
		/// Moves box off other to the nearest spot, among four candidates, that lies fully inside
		/// CRect. The candidates sit 1 px clear to the left, below, right and above. If none fits,
		/// box is left unchanged.
		/// </summary>
		private void UnOverlap(ref Rectangle box, Rectangle other, Rectangle CRect)
		{
            Rectangle candidate = new Rectangle();
			// 9999 is the no-candidate sentinel. A candidate fits only if its move distance is
			// 9998 or less.
			int best = 9999;
			var BestBox = box;

            for (int i = 0; i < 4; i++) {
                // Box is not changed inside the loop, so this test either ends the loop on the
                // first pass, when the boxes don't overlap, or lets all four candidates be tried.
                // Rectangles that only touch intersect with zero width and count as clear.
                if (Rectangle.Intersect(box, other).Width == 0) break;
                int Rating = 9999;
                // The case numbers run left 0, below 1, right 2, above 3. Only a strictly lower
                // rating replaces best, so ties go to the earlier index, and below beats above at
                // equal distance.
                switch (i) {
                    // Left
                    case 0: candidate = new Rectangle(other.Left - box.Width - 1, box.Top, box.Width, box.Height); break;
                    // Right
                    case 2: candidate = new Rectangle(other.Right + 1, box.Top, box.Width, box.Height); break;
                    // Below
                    case 1: candidate = new Rectangle(box.Left, other.Bottom + 1, box.Width, box.Height); break;
                    // Above
                    case 3: candidate = new Rectangle(box.Left, other.Top - box.Height - 1, box.Width, box.Height); break;
				}
				// A candidate counts only if its intersection with CRect keeps its full size,
				// which means it lies wholly inside CRect.
				var intersection = Rectangle.Intersect(candidate, CRect);
				if (intersection.Width == box.Width && intersection.Height == box.Height) {
				    // Rating is the Manhattan distance moved. Example: box (100,50,40x20) over
				    // other (110,45,50x30) rates left 31, below 26, right 61 and above 26, so below
				    // wins.
				    Rating = Math.Abs(candidate.Left - box.Left) + Math.Abs(candidate.Top - box.Top); // Proximity to original
				    if (Rating < best) {
					    best = Rating;
					    BestBox = candidate;
				    }
				}
			}
            // box is written only when at least one candidate fitted, so a box with nowhere to go
            // keeps its position.
            if (best < 9999) box = BestBox;
		}
    }
}
