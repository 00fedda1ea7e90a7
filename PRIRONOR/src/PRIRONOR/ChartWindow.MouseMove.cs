/*
 * Handles mouse movement over the window's TChart panes and turns each event into changes of
 * hover, trace, drag and tooltip state kept in shared instance fields. The early checks and
 * drag-scrolling return before the try block. Inside it, any active drag (alert line, trade bead,
 * axis, drawing-item point, zoom range, chart box, position or trade capsule, capsule price, max
 * box) is advanced from the mouse offset since the drag began, and the box, capsule and max-box
 * drags return straight after. Otherwise the handler probes, in order, alert and drawing-item
 * hints, order and position pills, fill squares, news-log marks, legends and indicator hits, and
 * the options interest tree, picking a cursor and a hint as it goes. Chart indices needing an
 * overlay refresh or a full redraw are gathered in two sets, and the finally block flushes them,
 * applies the chosen cursor and schedules the tooltip.
 */
#define USE_GETINPUT

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1Command;
using C1.Win.C1SuperTooltip;
using Steema.TeeChart;
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Charting;
using PRIRONOR.Util;
using System.Security.AccessControl;

// There are several sections to ChartWindow:
//  1. ChartWindow class and instance variable definitions
//  2. Basic WinForm methods
//  3. Trading Capsule methods
//  4. Chart TabBar Methods
//  5. Chart Methods
//  6. ToolTip methods
//  7. PostResult and GetResult
//  8. CGT Methods

namespace PRIRONOR
{
    public partial class ChartWindow : TradeWindowBase, IChartWindow, IMTLinkTraceWindow, ISharableObject
    {
        #region How the coordinates work

        /// When a TChart control is first created several mandatory events are fired in the first frame of rendering:
        /// Resize
        /// Resize
        /// Systemed
        /// onbeforedraw
        /// onafterdraw
        /// onafterdraw  (a second identical pass)
        /// and during AfterDraw the Formats are calculated.

        /// The """first Y point""" is the point closest to the TOP. Y+ is upwards.
        /// This is Formats[i].Y0
        /// The """last Y point""" is the point closest to the BOT. Y+ is upwards.
        /// This is Formats[i].Y1
        /// The Y chart region is between Formats[i].Y0 and Formats[i].Y1.

        /// The """first X point""" is the point closest to the LEFT. X+ is rightwards.
        /// This is Formats[i].X0
        /// The """last X point""" is the point closest to the RIGHT. X+ is rightwards.
        /// This is Formats[i].X1
        /// The X chart region is between Formats[i].X0 and Formats[i].X1.

        /// The pixel-rectangle that contains the whole chart is defined by PanelX1, PanelX2, PanelY1, PanelY2
        /// The pixel-rectangle that contains inner chart (axes) is defined by InnerX1, InnerX2, InnerY1, InnerY2
        /// The Trading capsules overflow the InnerChart, so we use ClipX1, ClipX2 (ClipY1==InnerY1, ClipY2==InnerY2)

        /// Touching Formats[i].Y0 puts the OCL and OCH at the top of the Chart region
        /// Touching Formats[i].Y1 puts the OCL and OCH at the bottom of the Chart region

        /// Apppearance.Margin.Bottom is 0, top is 0, left is 0, right is 0

        /// Bottom.MinMax corresponds to the x-axis and is a range of candles; 0 .. how many
        /// Right.MinMax corresponds to the y-axis and is a value range; OCLow .. OCHigh

        /// OCLow is the Lowest of Open and Close.
        /// OCHigh is the Highest of Open and Close.

        /// Right Axis:     Left Axis:
        ///  Maximum         Minimum
        ///  Minimum         Maximum

        /// Bottom Axis Maximum is the last candle
        /// Bottom Axis Minimum is the first candle

        /// With regards to maximum and minimum, the chart lies in the 4th quadrant
        /// so the ordering is different. Right Axis Maximum corresponds to rectangle.Top, and minimum to rectangle.Bottom.
        /// Bottom Axis Maximum corresponds to rectangle.Left and minimum to rectangle.Right

        /// Be aware: the DPI awareness is switched off for TeeChart controls by overriding OnCreateControl since 24.2
        /// This means if a user in Windows has chosen a scaling (text/graphics size) e.g. 125%, TeeChart will adapt
        /// and you will see 125% scaling.

        /// WINFORMS in .NET 4.8 is capable of rendering per-monitor DPI aware.

        #endregion

        #region Event Handlers

        private void mainChart_MouseMove(object sender, MouseEventArgs e)
        {
            // Cleared on every event before any early return, so a stale capsule never stays
            // marked as under the mouse; only the order-pill and price-line hover checks further
            // down set it again, and only when the mouse is over a non-old-copy capsule with no
            // button held.
            CapUnderMouse = null;
            // Returning here happens outside the try/finally below, so an unloaded window gets no
            // overlay refresh, no cursor change and no hint scheduling from this event.
            if (!IsLoaded) return;

            // Check if we are hoveringover a hint in which case don't remove it
            var pos = mainChart.PointToClient(Cursor.Position);
            // The cursor position is read again from Cursor.Position in chart client coordinates
            // rather than taken from e. A zero-width HintRect means no hint area is set, so
            // nothing is hidden; a visible tip is hidden only once the mouse has left its
            // rectangle, which lets the user move onto a hint without it vanishing.
            if (HintRect.Width != 0 && !HintRect.Contains(pos) && tipshown != null)
                ChartTooltipHide();

            // A hover hint when mouse goes away
            HintDuration = 3000;

            // With neither ticks nor candles there is nothing to map pixels onto; like the earlier
            // returns this one skips the finally block, so no refresh or cursor work happens.
            if (ChartData == null || (ChartData.ChartTicks == null && ChartData.ChartCandles == null)) return;

            // Drag-scrolling takes over the whole event: the view is moved and the handler returns
            // before any trace, hover or cursor logic, and before the try/finally.
            if (DragScrolling)
            {
                if (IsAxisDragging)
                {
                    // AxisDraggingPoint must hold the current mouse position before DoAxisDragging
                    // runs, since that position is what the axis drag works from.
                    AxisDraggingPoint = new System.Drawing.Point(e.X, e.Y);
                    DoAxisDragging();
                }
                // The delta is always measured from the pixel where the drag began, not from the
                // previous event, so rounding in one event does not pile up over many. Example: if
                // DragScrollStartPixX maps to chart X 120.0 and e.X maps to 115.0, scrollDelta is
                // 5.0 and the scrollbar is set to DragScrollStartPos + 5.0.
                double scrollDelta = Charts.GetChartXFromPixel(DragScrollStartPixX) - Charts.GetChartXFromPixel(e.X);
                double rangeMin = 0;
                double rangeMax = 0;
                // The whole range is fetched again on each move so the scrollbar limits stay in
                // step with the data, while the span passed below stays at DragScrollSpan, keeping
                // the zoom level fixed during the drag.
                Charts.GetWholeRange(ref rangeMin, ref rangeMax, AxisParams);
                MainScrollBar.SetRange(rangeMin, rangeMax, DragScrollStartPos + scrollDelta, DragScrollSpan, false, false, true, false);
                DragScrollChart.Cursor = HandGrabCursor;
                return;
            }

            // The hover price tooltip is considered only when the mouse actually moved since the
            // last recorded position, no button is held and the setting is on; a repeated event at
            // the same pixel falls through both branches and leaves the tooltip as it is.
            if ((e.X != prevmousemovex || e.Y != prevmousemovey) && e.Button == MouseButtons.None && MTSettings.CHART_HoverPriceTooltip)
            {
                // While drawing, placing or dragging a capsule, dragging any chart item, or
                // holding Alt, Shift or Control, the price tooltip is hidden instead of shown.
                if (IsDrawingItem || IsDraggingCapsulePlacement || Dragging != ChartDragItemType.None || AltPressed || ShiftPressed || ControlPressed)
                    PriceTooltipHide();
                else
                {
                    // The sender and position are recorded so PriceTooltipShow can refer to the
                    // pane, and so the next event at the same pixel is recognised as no movement.
                    LastPriceTooltipSender = sender;
                    PriceToolTipShown = true;
                    prevmousemovex = e.X;
                    prevmousemovey = e.Y;
                    PriceTooltipShow();
                }
            }
            else if (e.X != prevmousemovex || e.Y != prevmousemovey)
            {
                // Reached when the mouse moved but the tooltip does not apply (a button is down or
                // the setting is off). Setting prevmousemovex to -1 makes the next event count as
                // a change whatever its position.
                prevmousemovex = -1;
                PriceTooltipHide();
            }

            // A local snapshot of DrawingItem used throughout this event, so all branches work on
            // the same item.
            var dItem = DrawingItem;
            // ChartsToRefresh collects chart indices whose overlay needs Overlay.Refresh;
            // ChartsToRedraw collects indices needing a full RefreshChart(true). Both are flushed
            // in the finally block, and index 0 is the main chart. Using sets means a chart added
            // many times is still refreshed once.
            var ChartsToRefresh = new System.Collections.Generic.HashSet<int>(); // which Charts needed refreshes
            var ChartsToRedraw = new System.Collections.Generic.HashSet<int>(); // which Charts need a full redraw
            // When true, the finally block refreshes every overlay through Charts.RefreshOverlays
            // and ignores ChartsToRefresh.
            bool TraceMouse = false; // what changed on the chart requires Trace refresh
            // InFilled and HoverInfoNew are read in the finally block, where either can stop a
            // hint from being scheduled.
            bool InFilled = false;
            bool HoverInfoNew = false;
            // Only TChart senders whose Tag holds an int chart index are handled; anything else
            // returns before the try/finally.
            var tChart = sender as TChart;
            if (tChart == null || !(tChart.Tag is int)) return;

            // which indexes Charts; many branches below act only when it is 0, the main chart.
            int which = (int)tChart.Tag;

            // Leaves the cursor alone while an item is being drawn, so the drawing cursor chosen
            // earlier in the event is not replaced.
            void SetToGeneralCursor()
            {
                if (IsDrawingItem)
                    return;
                SetToCursor = GeneralChartCursor;
            }

            // Used while a max box is dragged: the point is converted to screen coordinates for
            // ChartAutoScroll, the anchor follows the mouse, the main chart is queued for refresh
            // and the cursor becomes the horizontal-resize arrow.
            void DragbarAutoScroll() {
                ChartAutoScroll(mainChart.PointToScreen(e.Location));
                AnchorShowingX = e.X;
                AnchorShowingY = e.Y;
                ChartsToRefresh.Add(0);
                SetToCursor = Cursors.SizeWE;
            }

            // The finally block runs on every return from inside this try, so even the drag
            // branches that return early still get their overlay refreshes, cursor update and hint
            // scheduling.
            try
            {
                try
                {
                    // MouseXY keeps the raw event point for later use, such as finding the candle
                    // under the mouse when the legend value display is on.
                    MouseXY = new Point(e.X,e.Y);
                    WindowIsTraceActivated = true;
                    // A change in Alt state queues a main-chart refresh because Alt changes what
                    // some later checks do (line extension, drawing-item hints).
                    if (AltPressed != prevAltPressed)
                    {
                        prevAltPressed = AltPressed;
                        ChartsToRefresh.Add(0);
                    }

                    // During capsule placement the trace point follows the mouse even if the trace
                    // is frozen.
                    if (IsDraggingCapsulePlacement)
                    {
                        TraceX = e.X; TraceY = e.Y;
                    }

                    // Cursors.No acts as a "not set" marker: the finally block applies
                    // OverrideCursor only when it differs from No and Shift is held. SetToCursor
                    // starts at the general cursor and later steps overwrite it.
                    OverrideCursor = Cursors.No;
                    SetToCursor = GeneralChartCursor;
                    // A pending drawing only starts once the mouse leaves DragRect, so a small
                    // wobble after the button press does not begin a drawing.
                    if (PendingDrawingItem && !DragRect.Contains(e.Location))
                        StartDrawItem();
                    // Axis dragging waits for the same DragRect threshold before it starts from
                    // the current point.
                    if (PendingAxisDragging && !DragRect.Contains(e.Location)) {
                        AxisDraggingPoint = new System.Drawing.Point(e.X, e.Y);
                        StartAxisDrag(e.X, e.Y, false);
                    }
                    // ShouldTrace is true whenever DraggingHorizontalLine is false. When it is
                    // true, tracing continues only on the main chart while a line item is being
                    // drawn and the whole item is not being moved (point 5).
                    bool ShouldTrace = which == 0 && IsDrawingItem && dItem is ChartDrawItem_Line && DrawingItemPoint != 5;
                    if (!DraggingHorizontalLine)
                        ShouldTrace = true;
                    MouseOnChart = true;

                    // The finally block checks Charts for null itself, so returning here only
                    // skips the refresh work.
                    if (Charts == null) return;

                    // With MouseActionChart missing or its Tag not an int, the trace is attributed
                    // to chart 0.
                    if (ShouldTrace && !IsTraceFrozen)
                    {
                        TraceX = e.X; TraceY = e.Y;
                        if (ChartData != null)
                        {
                            TraceIndex = GetCandleFromX(e.X, true);
                        }
                        if (MouseActionChart != null && MouseActionChart.Tag is int) TraceChartIndex = (int)MouseActionChart.Tag;
                        else TraceChartIndex = 0;
                    }

                    // Shift inverts the TraceShowAlways setting, so the trace is due whenever the
                    // two differ. If it is due and not running, and no capsule or stop-limit price
                    // is being dragged, the mouse-down handler is called with this event to start
                    // it; the saved chart number is put back and LastMouseDown is zeroed after
                    // that call.
                    if ((TraceShowAlways != ShiftPressed) && !Tracing && !PlacingOrderDraggingCapsule && !PlacingOrderDraggingStopLimitPrice)
                    {
                        var selectedChartNum = DrawingItemSelectedChartNum;
                        //We want to pump in a ctrl mouse down to where it will cause the trace off instead of the draggable dividing line.
                        mainChart_MouseDown(sender, e);
                        // For some reason this resets to zero - so we put back the old value.
                        DrawingItemSelectedChartNum = selectedChartNum;
                        LastMouseDown[0] = 0;
                        LastMouseDown[1] = 0;
                    } else
                    {
                        // Redo the hover
                        if (HasRiskRewardHover)
                            Charts[0].Overlay.Refresh();
                    }
                    // When Shift cancels the always-on setting and the trace was shown manually,
                    // the manual flag is cleared and hiding is posted to the UI rather than done
                    // inline.
                    if (TraceShowAlways == ShiftPressed && TraceShowManual)
                    {
                        TraceShowManual = false;
                        UIPost(i => HideTraceWindowOnAllCharts());
                    }
                    else if (TraceShowAlways && ShiftPressed && TraceDragBox.Visible)
                    {
                        // Holding Shift with always-on tracing resets a visible trace box to its
                        // minimum size, passing -1, -1 for its position.
                        UIPost(i => ResetDragBox(-1, -1, MinBoxWidth, MinBoxHeight));
                    }

                    // When the trace is no longer wanted and its box is still visible, the manual
                    // flag is cleared and, if not tracing, the box widths are reset, all overlays
                    // are marked for refresh and any linked tab group value is set to 0.
                    if (!ShouldTrace && (TraceShowAlways == ShiftPressed) && TraceDragBox.Visible)
                    {
                        TraceShowManual = false;
                        if (!Tracing)
                        {
                            if (!IsDrawingItem)
                                SetToCursor = GeneralChartCursor;
                            ResetDragBoxMaxWidths();
                            TraceMouse = true;

                            // unhighlight the linked tabs.
                            if (TraceLinkColor != 0)
                            {
                                MTSettings.TraceLinkMgr.SetGroupValue(TraceLinkColor, 0);
                            }
                        }
                    }

                    // The anchor marker snaps to AnchorXPos when the mouse is within 10 pixels of
                    // it, with Y following the mouse; otherwise it is hidden with int.MinValue.
                    // Example: AnchorXPos 200 and e.X 207 gives a distance of 7, so AnchorShowingX
                    // is 200; e.X 212 gives 12, so it becomes int.MinValue. The main chart is
                    // refreshed only when the shown anchor moved.
                    var lastShowingX = AnchorShowingX;
                    var lastShowingY = AnchorShowingY;

                    if (AnchorXPos != int.MinValue && Math.Abs(e.X - AnchorXPos) < 10)
                    {
                        AnchorShowingX = AnchorXPos;
                        AnchorShowingY = e.Y;
                    }
                    else AnchorShowingX = int.MinValue;
                    if ((lastShowingX != AnchorShowingX) || (lastShowingY != AnchorShowingY))
                        ChartsToRefresh.Add(0);

                    // The previous legend, legend-chart and axis-dragger states are kept so that,
                    // near the end of the event, only charts whose hover state really changed are
                    // refreshed or redrawn.
                    var oldMouseOverLegend = MouseOverLegend;
                    var oldMouseOverLegendChartNum = MouseOverLegendChartNum;
                    var oldMouseOverAxisDragger = MouseOverAxisDragger;

                    if (!(tChart.Tag is int))
                    {
                        return;
                    }

                    CursorChart = which;
                    // Axis hover is checked only on the main chart and not while an axis or
                    // capsule is being dragged. Over either axis rectangle the cursor becomes a
                    // hand; a refresh is queued only on entering or leaving axis hover, not on
                    // every move inside it.
                    if (!IsAxisDragging &&
                        Dragging != ChartDragItemType.TradeCapsule &&
                        Dragging != ChartDragItemType.PosCapsule &&
                        Dragging != ChartDragItemType.TradeCapsulePrice &&
                        which == 0)
                    {
                        if (BottomAxisRectangle.Contains(new Point(e.X, e.Y)))
                        {
                            MouseOverAxisRect = BottomAxisRectangle;
                            if (!MouseOverAxis) ChartsToRefresh.Add(0); MouseOverAxis = true; SetToCursor = Cursors.Hand;
                        }
                        else if (VertAxisRectangle.Contains(new Point(e.X, e.Y)))
                        {
                            MouseOverAxisRect = VertAxisRectangle;
                            if (!MouseOverAxis) ChartsToRefresh.Add(0); MouseOverAxis = true; SetToCursor = Cursors.Hand;
                        }
                        else
                        {
                            if (MouseOverAxis) ChartsToRefresh.Add(0);
                            MouseOverAxis = false;
                        }
                    }

                    // Stays -1 unless a drawing item detects a coordinate under the mouse; a
                    // non-negative value later stops legend and indicator hover detection.
                    var coordIndex = -1; // if one of the Rotated Pixel Coordinates gets changed
                    // The alert price follows the mouse in pixel space: the pixel of the price
                    // where the drag began is shifted by the mouse's Y offset since then and
                    // turned back into a price, then snapped to the tick size (for crypto, an
                    // increment derived from the axis maximum). Example: start price at pixel 300
                    // and e.Y 12 pixels below DraggingAlertStartY gives pixel 312, whose price is
                    // snapped and stored.
                    if (DraggingAlert != null) {
                        // The price scale is read from the left axis when it is visible, otherwise
                        // from the right axis; the bead, envelope and capsule-price code use the
                        // same choice.
                        var ax = tChart.Axes.Left.Visible ? tChart.Axes.Left : tChart.Axes.Right;
                        var fromPixel = ax.CalcPosValue(DraggingAlertStartPrice);
                        var newPixel = fromPixel + e.Y - DraggingAlertStartY;
                        var newPrice = ax.CalcPosPoint(newPixel);
                        var tickSize = PlacingOrderTickSize;
                        if (IsCryptoCurrency)
                            tickSize = MTUtil.CryptoTradeIncrement(ax.Maximum);
                        newPrice = GetAdjustedPrice(newPrice, 0, tickSize);
                        // Price and its formatted string sPrice are both updated so the numeric
                        // value and the displayed label stay in step.
                        DraggingAlert.Price = newPrice;
                        DraggingAlert.sPrice = newPrice.NiceFormat();
                        ChartsToRefresh.Add(0);
                        SetToCursor = Cursors.SizeNS;
                    }
                    else if (DraggingBead != -1) {
                        var ax = tChart.Axes.Left.Visible ? tChart.Axes.Left : tChart.Axes.Right;
                        // Same scheme as the alert drag. The bead's own price gives the base
                        // pixel, and the tick-snapped result is kept apart in
                        // CurrentTradeBeadDragPrice.
                        var fromPixel = ax.CalcPosValue(TradeBeads[DraggingBead].Price);
                        var newPixel = fromPixel + e.Y - BeadStartDragY;
                        CurrentTradeBeadDragPrice = ax.CalcPosPoint(newPixel);
                        var tickSize = PlacingOrderTickSize;
                        if (IsCryptoCurrency)
                            tickSize = MTUtil.CryptoTradeIncrement(ax.Maximum);
                        CurrentTradeBeadDragPrice = GetAdjustedPrice(CurrentTradeBeadDragPrice, 0, tickSize);
                        ChartsToRefresh.Add(0);
                        // The hand cursor shows the bead is being dragged; the bead's stored Price
                        // is left untouched here and only CurrentTradeBeadDragPrice changes.
                        SetToCursor = Cursors.Hand;
                    }

                    else if (IsAxisDragging) {
                        AxisDraggingPoint = new System.Drawing.Point(e.X, e.Y);
                        DoAxisDragging();
                        SetToCursor = Cursors.Hand;
                    }

                    else if (IsDrawingItem)
                    {
                        // A drawing can only be edited on the pane where the mouse action began;
                        // events from other panes, or with no item, end the handler (the finally
                        // block still runs).
                        if (!(MouseActionChart != null && MouseActionChart.Chart != null && dItem != null))
                            return;

                        if (MouseActionChart != sender as TChart) return;

                        // px and py start at the mouse position and may be snapped or clamped
                        // below before being written into the item.
                        int px = e.X;
                        int py = e.Y;

                        // This stops the profile from snapping
                        if (dItem != null && dItem.DrawType == DrawType.Envelope)
                        {
                            var ax = tChart.Axes.Left.Visible ? tChart.Axes.Left : tChart.Axes.Right;
                            var priceValue = ax.CalcPosPoint(py);
                            var tickSize = PlacingOrderTickSize;
                            if (IsCryptoCurrency)
                                tickSize = MTUtil.CryptoTradeIncrement(ax.Maximum);
                            priceValue = GetAdjustedPrice(priceValue, 0, tickSize);

                            py = Convert.ToInt32(ax.CalcYPosValue(priceValue));
                        }

                        // Candle snapping applies only on the main chart when a single point is
                        // moved (not the whole item at point 5, nor rotation at point 10) and not
                        // for polylines, colour marks or risk/reward items. The strike output is
                        // not used here.
                        bool FirstPointWasSnapped = false;
                        // do some special processing/snapping
                        if (DrawSnapToCandles && DrawingItemPoint != 5 && DrawingItemPoint != 10 && which == 0
                            && dItem.DrawType != DrawType.PolyLine && dItem.DrawType != DrawType.ColorMark
                            && dItem.DrawType != DrawType.RiskRewardLong && dItem.DrawType != DrawType.RiskRewardShort)
                        {
                            FirstPointWasSnapped = SnapDrawToCandles(ref px, ref py, out var strike);
                        }
                        // On line histogram charts the X pixel is clamped between the pixels of
                        // the first and last candle, so points cannot be dragged past the data.
                        if (DrawingItemPoint != 5 && DrawingItemPoint != 10 &&
                            (ChartType == MTChartType.LINE_HISTOGRAM || ChartType == MTChartType.LINE_POINT_HISTOGRAM))
                        {
                            var xLeft = tChart.Axes.Bottom.CalcXPosValue(0);
                            var xRight = tChart.Axes.Bottom.CalcXPosValue(ChartData.ChartCandles.Count - 1);
                            px = Math.Max(Math.Min(px, xRight), xLeft);
                        }
                        // Point 5 moves the whole item: every relevant coordinate of the item
                        // stored in ChartDrawItems is shifted by the mouse offset from
                        // DrawingItemStartPoint. Example: stored (100, 50), start (110, 60), mouse
                        // (115, 58) gives (105, 48). WasDragged is set as soon as any coordinate
                        // differs from its stored value.
                        if (DrawingItemPoint == 5)
                        {
                            for (int i = 0; i < dItem.RelevantCoords; i++)
                            {
                                try
                                {
                                    var pcX = Charts[DrawingItemSelectedChartNum].ChartDrawItems[DrawingItemNum].PixelCoord[i].X;
                                    var pcY = Charts[DrawingItemSelectedChartNum].ChartDrawItems[DrawingItemNum].PixelCoord[i].Y;
                                    var newX = pcX - DrawingItemStartPoint.X + e.X;
                                    var newY = pcY - DrawingItemStartPoint.Y + e.Y;
                                    if (pcX != newX || pcY != newY)
                                        dItem.WasDragged = true;
                                    dItem.PixelCoord[i].X = newX;
                                    dItem.PixelCoord[i].Y = newY;
                                }
                                catch (Exception ex)
                                {
                                    var errorText = $"CHART.MAIN_MOUSEMOVE {DrawingItemSelectedChartNum} {DrawingItemNum} ";
                                    if (Charts == null) errorText += " Charts = null ";
                                    else if (Charts[DrawingItemSelectedChartNum] == null) errorText += " Charts[n] = null ";
                                    else if (Charts[DrawingItemSelectedChartNum].ChartDrawItems == null) errorText += " Charts[n].ChartDrawItems = null ";
                                    else if (Charts[DrawingItemSelectedChartNum].ChartDrawItems == null) errorText += " Charts[n].ChartDrawItems = null ";
                                    else if (DrawingItemNum < 0 || DrawingItemNum >= Charts[DrawingItemSelectedChartNum].ChartDrawItems.Count) errorText += " DrawingItemNum is out of range";
                                    else if (Charts[DrawingItemSelectedChartNum].ChartDrawItems[DrawingItemNum] == null) errorText += " Charts[n].ChartDrawItems[m] = null ";

                                    var er = new MTErrorObj(MTErrorObj.ErrorTypes.MT,
                                                        MTErrorObj.Severities.Notification, MTErrorObj.Actions.Log, null, null, ex, errorText);
                                    MTError.AddError(er);
                                    return;
                                }
                            }
                            // After the move the item is written back to its chart, its rotation
                            // recalculated and the rotated coordinates rebuilt from the unrotated
                            // ones; on line histogram charts the pixels are then clipped between
                            // the first and last candle.
                            Charts[DrawingItemSelectedChartNum].SetDrawingItem(dItem, true, false, true);
                            dItem.CalcRotation();
                            for (int i = 0; i < dItem.RelevantCoords; i++)
                                dItem.RotatedPixelCoord[i] = dItem.RotatePoint(dItem.PixelCoord[i]);
                            var xLeft = tChart.Axes.Bottom.CalcXPosValue(0);
                            var xRight = tChart.Axes.Bottom.CalcXPosValue(ChartData.ChartCandles.Count - 1);
                            if (ChartType == MTChartType.LINE_HISTOGRAM || ChartType == MTChartType.LINE_POINT_HISTOGRAM)
                                dItem.ClipPixels(xLeft, xRight);
                            OverrideCursor = CopyCursor;
                        }
                        else if (DrawingItemPoint == 10)
                        {
                            float cx = dItem.CenterPoint.X;
                            float cy = dItem.CenterPoint.Y;
                            float px0 = DrawingItemStartPoint.X;
                            float py0 = DrawingItemStartPoint.Y;
                            float px1 = e.X;
                            float py1 = e.Y;
                            // A point lying exactly on the centre has no direction, so it is moved
                            // one pixel down before Atan2 is applied.
                            if (py0 == cy && px0 == cx) py0 = cy + 1;
                            if (py1 == cy && px1 == cx) py1 = cy + 1;
                            float angleDelta = (float)(Math.Atan2(py0 - cy, px0 - cx) - Math.Atan2(py1 - cy, px1 - cx));
                            dItem.RotateAngle = (DrawingItemStartAngle - angleDelta);
                            // A single add or subtract of 2π brings an angle that crossed ±2π back
                            // into range.
                            if (dItem.RotateAngle < -2 * Math.PI) dItem.RotateAngle += (float)(2 * Math.PI);
                            if (dItem.RotateAngle > 2 * Math.PI) dItem.RotateAngle -= (float)(2 * Math.PI);
                            dItem.CalcRotation();
                            for (int i = 0; i < dItem.RelevantCoords; i++)
                            {
                                dItem.RotatedPixelCoord[i] = dItem.RotatePoint(dItem.PixelCoord[i]);
                            }
                        }
                        else
                        {
                            // The DrawingItem is a strike line connected to one or more alerts which are showing.
                            bool StrikeAlertShowing = DrawingItemSelectedChartNum == 0 && Intraday && !ChartData.ChartIsTimeBased && SelectedDrawAlert;

                            // this will make return a line when:
                            // 1. the shift key is held down, and
                            // 2. (it's not a Parallelogram, or a Channel Width anchor point)
                            // 3. or the DrawingItem is a strike line connected to one or more alerts which are showing.
                            if (((dItem.DrawType == DrawType.Line || ((dItem.DrawType == DrawType.Channel || dItem.DrawType == DrawType.ParallelChannel)
                                && DrawingItemPoint <= 1)) && ShiftPressed && !ControlPressed) || StrikeAlertShowing)
                            {
                                // With Shift the dragged point is locked to a horizontal or
                                // vertical line through the opposite point, whichever the mouse is
                                // nearer to. Example: opposite point (100, 100) and mouse (180,
                                // 120): the X distance 80 exceeds the Y distance 20, so py becomes
                                // 100 and the line stays horizontal.
                                int otherP = OppositePoint(DrawingItemPoint);
                                if (Math.Abs(px - dItem.PixelCoord[otherP].X) > Math.Abs(py - dItem.PixelCoord[otherP].Y))
                                {
                                    py = Convert.ToInt32(dItem.PixelCoord[otherP].Y);
                                }
                                else
                                {
                                    px = Convert.ToInt32(dItem.PixelCoord[otherP].X);
                                }
                            }

                            // With Shift on an existing envelope, the handle keeps the Y of its
                            // strike row and moves only horizontally. The table maps each handle
                            // index (0 to 8) to the strike row 0, 1 or 2 that it belongs to.
                            if (DrawingItemNum != -1 && dItem.DrawType == DrawType.Envelope && ShiftPressed && !ControlPressed)
                            {
                                int[] AllStrikePositions = new int[] { 0, 1, 2, 0, 0, 0, 0, 1, 2 };
                                int strikeRow = AllStrikePositions[DrawingItemPoint];
                                py = Convert.ToInt32(dItem.PixelCoord[strikeRow].Y);
                            }
                            // DrawingItemNum of -1 means the item is still being created, so the
                            // point goes straight to the mouse-derived pixel and ResetPixelCoords
                            // is called for that point.
                            if (DrawingItemNum == -1)
                            {
                                dItem.PixelCoord[DrawingItemPoint].X = px;
                                dItem.PixelCoord[DrawingItemPoint].Y = py;
                                dItem.ResetPixelCoords(DrawingItemPoint);
                                // For lines being created, Alt sets the extend flag on the side
                                // away from the dragged point: dragged point to the right of the
                                // other point sets IntradayExtendLeft, otherwise
                                // IntradayExtendRight. Without Alt that flag is cleared again
                                // unless it was set in DrawingItemOrigFlags. The 1 -
                                // DrawingItemPoint index works because a line has points 0 and 1.
                                if (dItem.DrawType == DrawType.Line)
                                {
                                    if (AltPressed)
                                    {
                                        if (dItem.PixelCoord[DrawingItemPoint].X > dItem.PixelCoord[1 - DrawingItemPoint].X)
                                            dItem.Flags |= DrawItemFlags.IntradayExtendLeft;
                                        else
                                            dItem.Flags |= DrawItemFlags.IntradayExtendRight;
                                    }
                                    else
                                    {
                                        if (dItem.PixelCoord[DrawingItemPoint].X > dItem.PixelCoord[1 - DrawingItemPoint].X && (DrawingItemOrigFlags & DrawItemFlags.IntradayExtendLeft) == 0)
                                            dItem.Flags &= ~DrawItemFlags.IntradayExtendLeft;
                                        else if (dItem.PixelCoord[DrawingItemPoint].X <= dItem.PixelCoord[1 - DrawingItemPoint].X && (DrawingItemOrigFlags & DrawItemFlags.IntradayExtendRight) == 0)
                                            dItem.Flags &= ~DrawItemFlags.IntradayExtendRight;
                                    }
                                }
                            }
                            else
                            {
                                float newX = 0;
                                float newY = 0;
                                // Envelope handles below index 5 move the leftmost of the three X
                                // coordinates and the others move the rightmost; whichever row
                                // holds that extreme X is changed. The strike row picked by the
                                // table takes the new Y, and isInverted records whether row 0's
                                // price Y is below row 1's.
                                if (dItem.DrawType == DrawType.Envelope) {
                                    newX = px;
                                    newY = py;
                                    int[] AllStrikePositions = new int[] { 0, 1, 2, 0, 0, 0, 0, 1, 2 };
                                    int strikeRow = AllStrikePositions[DrawingItemPoint];
                                    var isLeftEnd = DrawingItemPoint < 5;
                                    if (isLeftEnd) {
                                        // pixel value is upper index y
                                        int leftmostIndex = 0;
                                        if (dItem.PixelCoord[1].X < dItem.PixelCoord[leftmostIndex].X)
                                            leftmostIndex = 1;
                                        if (dItem.PixelCoord[2].X < dItem.PixelCoord[leftmostIndex].X)
                                            leftmostIndex = 2;
                                        dItem.PixelCoord[leftmostIndex].X = newX;
                                    } else {
                                        int rightmostIndex = 0;
                                        if (dItem.PixelCoord[1].X > dItem.PixelCoord[rightmostIndex].X)
                                            rightmostIndex = 1;
                                        if (dItem.PixelCoord[2].X > dItem.PixelCoord[rightmostIndex].X)
                                            rightmostIndex = 2;
                                        dItem.PixelCoord[rightmostIndex].X = newX;
                                    }
                                    dItem.PixelCoord[strikeRow].Y = newY;
                                    var isInverted = dItem.Coords[0].Y < dItem.Coords[1].Y;

                                    dItem.ResetPixelCoords(strikeRow);

                                    // Up to two passes: the item is written to its chart and
                                    // rotated coordinates rebuilt, then the loop stops if row 0's
                                    // Y lies between rows 1 and 2 (inclusive). Otherwise one row
                                    // is adjusted and the second pass writes the adjusted item;
                                    // after two passes the loop ends either way.
                                    for (int a = 0; a < 2; a++) {
                                        try {
                                            Charts[DrawingItemSelectedChartNum].SetDrawingItem(dItem, true, false, true);
                                        } catch (Exception ex) {
                                            var errorText = $"CHART.MAIN_MOUSEMOVE bad DrawingItemSelectedChartNum? {Charts == null} {DrawingItemSelectedChartNum}";

                                            var er = new MTErrorObj(MTErrorObj.ErrorTypes.MT,
                                                                MTErrorObj.Severities.Notification, MTErrorObj.Actions.Log, null, null, ex, errorText);
                                            MTError.AddError(er);
                                        }
                                        dItem.CalcRotation();
                                        for (int i = 0; i < dItem.RelevantCoords; i++)
                                            dItem.RotatedPixelCoord[i] = dItem.RotatePoint(dItem.PixelCoord[i]);
                                        for (int i = 0; i < dItem.RelevantCoords; i++)
                                            dItem.RotatedPixelCoord[i] = dItem.RotatePoint(dItem.PixelCoord[i]);
                                        float pix2 = dItem.PixelCoord[2].Y;
                                        float pix0 = dItem.PixelCoord[0].Y;
                                        float pix1 = dItem.PixelCoord[1].Y;
                                        var done = (pix0 >= pix2 && pix0 <= pix1) || (pix0 <= pix2 && pix0 >= pix1);
                                        // Check if all the points are aligned
                                        if (done)
                                            break;

                                        if (strikeRow == 0) {
                                            // When row 0 was dragged out of the band, the outer
                                            // row whose Y is nearer row 0 is stepped 10 pixels,
                                            // upward or downward depending on isInverted and on
                                            // which row it is.
                                            var movePointIndex = Math.Abs(pix2 - pix0) < Math.Abs(pix1 - pix0) ? 2 : 1;

                                            if (isInverted) {
                                                if (movePointIndex == 1) {
                                                    dItem.PixelCoord[1].Y -= 10;
                                                } else {
                                                    dItem.PixelCoord[2].Y += 10;
                                                }
                                            } else {
                                                if (movePointIndex == 1) {
                                                    dItem.PixelCoord[1].Y += 10;
                                                } else {
                                                    dItem.PixelCoord[2].Y -= 10;
                                                }
                                            }
                                        }

                                        // When row 1 was dragged, row 2 is placed at the same
                                        // distance from row 0 on the side set by isInverted.
                                        // Example, not inverted: pix0 200 and pix2 170 give a
                                        // distance of 30, so row 2 moves to 230. Row 2 is handled
                                        // the same way for row 1, with the opposite side.
                                        if (strikeRow == 1) {
                                            if (isInverted)
                                                dItem.PixelCoord[2].Y = pix0 - Math.Abs(pix2 - pix0);
                                            else
                                                dItem.PixelCoord[2].Y = pix0 + Math.Abs(pix2 - pix0);
                                        }

                                        if (strikeRow == 2) {
                                            if (isInverted)
                                                dItem.PixelCoord[1].Y = pix0 + Math.Abs(pix1 - pix0);
                                            else
                                                dItem.PixelCoord[1].Y = pix0 - Math.Abs(pix1 - pix0);
                                        }
                                    }
                                } else {
                                    // After candle snapping, with Shift, or on line histogram
                                    // charts the point goes to the absolute pixel px, py;
                                    // otherwise it is the stored rotated coordinate plus the mouse
                                    // offset since the drag began. Example: stored (300, 150),
                                    // start (305, 152), mouse (310, 149) gives (305, 147).
                                    if (FirstPointWasSnapped || ShiftPressed || ChartType == MTChartType.LINE_HISTOGRAM ||
                                        ChartType == MTChartType.LINE_POINT_HISTOGRAM)
                                    {
                                        newX = px;
                                        newY = py;
                                    }
                                    else
                                    {
                                        newX = Charts[DrawingItemSelectedChartNum].ChartDrawItems[DrawingItemNum].RotatedPixelCoord[DrawingItemPoint].X -
                                                DrawingItemStartPoint.X + e.X;
                                        newY = Charts[DrawingItemSelectedChartNum].ChartDrawItems[DrawingItemNum].RotatedPixelCoord[DrawingItemPoint].Y -
                                                DrawingItemStartPoint.Y + e.Y;
                                    }
                                    // Movement of more than 2 pixels on either axis from the
                                    // item's current rotated point counts as a real drag; smaller
                                    // changes do not set WasDragged.
                                    if (Math.Abs(dItem.RotatedPixelCoord[DrawingItemPoint].X - newX) > 2 ||
                                        Math.Abs(dItem.RotatedPixelCoord[DrawingItemPoint].Y - newY) > 2)
                                        dItem.WasDragged = true;
                                    dItem.RotatedPixelCoord[DrawingItemPoint].X = newX;
                                    dItem.RotatedPixelCoord[DrawingItemPoint].Y = newY;
                                    // The new point is stored in rotated space, then the unrotated
                                    // coordinate is derived from it with UnrotatePoint, so a
                                    // rotated item follows the mouse on screen.
                                    dItem.PixelCoord[DrawingItemPoint] = dItem.UnrotatePoint(dItem.RotatedPixelCoord[DrawingItemPoint]);

                                    dItem.ResetPixelCoords(DrawingItemPoint);

                                    // An exception while writing the item to its chart is logged
                                    // as a notification and not rethrown, so rotation is still
                                    // recalculated below.
                                    try {
                                        Charts[DrawingItemSelectedChartNum].SetDrawingItem(dItem, true, false, true);
                                    } catch (Exception ex) {
                                        var errorText = $"CHART.MAIN_MOUSEMOVE bad DrawingItemSelectedChartNum? {Charts == null} {DrawingItemSelectedChartNum}";

                                        var er = new MTErrorObj(MTErrorObj.ErrorTypes.MT,
                                                            MTErrorObj.Severities.Notification, MTErrorObj.Actions.Log, null, null, ex, errorText);
                                        MTError.AddError(er);
                                    }
                                    dItem.CalcRotation();
                                    for (int i = 0; i < dItem.RelevantCoords; i++)
                                        dItem.RotatedPixelCoord[i] = dItem.RotatePoint(dItem.PixelCoord[i]);
                                    for (int i = 0; i < dItem.RelevantCoords; i++)
                                    {
                                        dItem.RotatedPixelCoord[i] = dItem.RotatePoint(dItem.PixelCoord[i]);
                                    }
                                }
                            }
                        }
                        // The chart holding the drawing, which may not be the main chart, is
                        // queued for refresh; moving the whole item shows the copy cursor as the
                        // override, and the general cursor becomes the drawing cursor.
                        ChartsToRefresh.Add(DrawingItemSelectedChartNum);
                        if (IsDrawingItem && DrawingItemPoint == 5)
                            OverrideCursor = CopyCursor;
                        SetToCursor = DrawCursor;

                    }
                    else if (DragZooming)
                    {
                        if (MouseActionChart != null)
                        {
                            var theRect = MouseActionChart.Chart.AdjustedChartRect;
                            // The zoom end is clamped to the pane's adjusted chart rectangle
                            // before being turned into a chart X.
                            int px = Math.Max(Math.Min(e.X, theRect.Right), theRect.Left);
                            ZoomEnd.X = Charts.GetChartXFromPixel(px);

                            // Find the current Y max/mins for the currently displayed x range
                            // and put them into the zoom region so the users does not have to scroll the y axis.
                            var YMax = double.MaxValue;
                            // YMax and YMin start at the extremes and are filled in by
                            // GetSeriesMinMaxY over the X range between ZoomStart.X and ZoomEnd.X,
                            // taken in either order; when both X values are equal the Y range and
                            // refresh are skipped.
                            var YMin = double.MinValue;

                            // Now fix the Y axis to the new X positions
                            // and set zoom start and finish (recenter the dotted line)
                            if (ZoomStart.X != ZoomEnd.X)
                            {
                                Indicator.GetSeriesMinMaxY(Charts.MainSeries, ref YMax, ref YMin, Math.Min(ZoomStart.X, ZoomEnd.X), Math.Max(ZoomStart.X, ZoomEnd.X), true, 0);
                                ZoomStart.Y = YMin;
                                ZoomEnd.Y = YMax;
                                ChartsToRefresh.Add(0); // which Charts needed refreshes
                            }

                        }
                        else MouseActionChart = null;
                    }

                    // The trace chart becomes this pane. While tracing or drawing freestyle, the
                    // trace point and candle index follow the mouse unless frozen, and overlays
                    // are marked for refresh even when frozen; otherwise TraceIndex is set to -1.
                    TraceChartIndex = which;
                    if (Tracing || NeedDrawFreeStyle)
                    {
                        if (!IsTraceFrozen)
                        {
                            TraceX = e.X; TraceY = e.Y;

                            if (ChartData != null)
                            {
                                TraceIndex = GetCandleFromX(e.X, true);
                            }
                            TraceChartIndex = which;
                        }
                        TraceMouse = true; // we need to refresh the Tracing
                    }
                    else TraceIndex = -1;

                    // The dragged chart box is the visible one whose BoxType equals Dragging. Its
                    // new position is the drag-start rectangle moved by the mouse offset. Example:
                    // rectangle left 40, DraggingStart.X 100, e.X 130 gives X 70. The handler then
                    // returns, skipping all hover detection, with every overlay marked for
                    // refresh.
                    foreach (ChartBoxBase cb in DragBoxes)
                    {
                        if (cb.Visible && Dragging == cb.BoxType)
                        {
                            var rect = DraggingRectangle;
                            var locationX = rect.Left + e.X - DraggingStart.X;
                            rect = DraggingRectangle;
                            var locationY = rect.Top + e.Y - DraggingStart.Y;
                            cb.SetLocationAndPosition(locationX, locationY);

                            SetToCursor = Cursors.SizeAll;
                            TraceMouse = true;

                            return;
                        }
                    }

                    #region Trade Beads Stuff
                    // Trade beads are probed only on the main chart, when shown, and when neither
                    // a bead nor a capsule placement is being dragged. The area, line-click and
                    // bead values read after DetectTradeBead are compared with their values from
                    // before it, and a change queues a refresh.
                    if (which == 0 && ShowTradeBeads && DraggingBead == -1 && !IsDraggingCapsulePlacement) {
                        var tradeBeadLast = CurrentTradeBead;

                        var beadAreaLast = BeadAreaUnderMouse;
                        var tradeBeadLineClick = CurrentTradeBeadLineClick != 0;
                        DetectTradeBead(e.X, e.Y);
                        if (beadAreaLast != BeadAreaUnderMouse || tradeBeadLineClick != (CurrentTradeBeadLineClick != 0))
                            ChartsToRefresh.Add(0);
                        // Over a bead arrow, a bead line or a bead, the cursor becomes a hand and
                        // the main chart is refreshed on each move so the hover drawing keeps up.
                        if (BeadArrowUnderMouse) {
                            SetToCursor = Cursors.Hand;
                            ChartsToRefresh.Add(0);
                        } else if (CurrentTradeBeadLineClick != 0) {
                            SetToCursor = Cursors.Hand;
                            ChartsToRefresh.Add(0);
                        } else {
                            if (CurrentTradeBead != tradeBeadLast)
                                ChartsToRefresh.Add(0);
                            if (CurrentTradeBead != -1) {
                                SetToCursor = Cursors.Hand;
                                ChartsToRefresh.Add(0);
                            }
                        }
                    }
                    #endregion

                    // Outside drawing mode, the gear box area gets a hand cursor; otherwise the
                    // general cursor is restored unless an earlier step already chose the
                    // vertical-resize or hand cursor.
                    if (!IsDrawingItem) {
                        if (DragBoxesInGearBox(e.Location))
                            SetToCursor = Cursors.Hand;
                        else if (SetToCursor != Cursors.SizeNS && SetToCursor != Cursors.Hand)
                            SetToGeneralCursor();
                    }
                    #region Dragging a position capsule.

                    // Position capsule drag. The cached PlacingOrderDragIndex is checked against
                    // the list size and the capsule ID, and looked up again by ID if stale; no
                    // match ends the drag. The new pixel is the centre of the drag-start rectangle
                    // plus the mouse X offset. Example: left 400, width 60, DraggingStart.X 430,
                    // e.X 450 gives 450.
                    if (which == 0 && Dragging == ChartDragItemType.PosCapsule)
                    {
                        lock (Capsules.TradeCapsuleList)
                        {
                            if (PlacingOrderDragIndex < 0 || PlacingOrderDragIndex >= Capsules.PosCapsuleList.Count || Capsules.PosCapsuleList[PlacingOrderDragIndex].ID != PlacingOrderDragID)
                            {
                                PlacingOrderDragIndex = Capsules.PosCapsuleList.FindIndex(i => i.ID == PlacingOrderDragID);
                            }

                            if (PlacingOrderDragIndex == -1)
                                Dragging = ChartDragItemType.None;
                            else
                            {
                                var rect = DraggingRectangle;
                                var pixelPosition  = rect.Left;
                                rect = DraggingRectangle;
                                pixelPosition += rect.Width / 2;
                                pixelPosition += e.X - DraggingStart.X;

                                try
                                {
                                    // The pixel becomes an axis value and then an original X
                                    // through ChartXToOrig; both the capsule and the cached
                                    // _lastPosCapsuleXPos and PositionXPixPos get the values, and
                                    // PositionWasSet is raised. If the conversion throws, the
                                    // earlier values stay.
                                    _lastPosCapsuleXPos =
                                        Capsules.PosCapsuleList[PlacingOrderDragIndex].XPos =
                                            ChartData.ChartXToOrig(Charts[0].TheChart.Axes.Bottom.CalcPosPoint(pixelPosition));
                                    PositionXPixPos = Capsules.PosCapsuleList[PlacingOrderDragIndex].XPixPos = pixelPosition;
                                    PositionWasSet = true;
                                }
                                catch
                                {

                                }
                            }
                        }
                        // The drag returns after queuing the refresh, so no other hover or hint
                        // logic runs while a position capsule is moved.
                        ChartsToRefresh.Add(0);
                        SetToCursor = Cursors.SizeWE;
                        return;
                    }

                    #endregion

                    #region Dragging a "regular" trade capsule

                    // Regular trade capsules move horizontally with the same centre-plus-offset
                    // pixel rule; a missing placing-order capsule ends the drag. A conversion
                    // failure keeps the capsule's old position, and the handler returns after
                    // queuing the refresh.
                    if (which == 0 && Dragging == ChartDragItemType.TradeCapsule)
                    {
                        lock (Capsules.TradeCapsuleList)
                        {
                            var cap = GetPlacingOrderCapsule();
                            if (cap == null)
                            {
                                Dragging = ChartDragItemType.None;
                            }
                            else
                            {
                                int pixelPosition;
                                var rect = DraggingRectangle;
                                pixelPosition = rect.Left;
                                rect = DraggingRectangle;
                                pixelPosition += rect.Width / 2;
                                pixelPosition += e.X - DraggingStart.X;
                                try
                                {
                                    cap.XPos = ChartData.ChartXToOrig(Charts[0].TheChart.Axes.Bottom.CalcPosPoint(pixelPosition));
                                    cap.XPixPos = pixelPosition;
                                }
                                catch
                                {
                                }
                            }
                        }
                        ChartsToRefresh.Add(0);
                        SetToCursor = Cursors.SizeWE;
                        return;
                    }
                    #endregion

                    #region Dragging a trade capsule's price
                    // Dragging a capsule's price. The Y limits begin from the chart's
                    // PreCapsuleMin and PreCapsuleMax, adjusted by TradeCapAdjustScaleMinMax, and
                    // the minimum is raised to 1e-10 so it stays positive.
                    if (which == 0 && Dragging == ChartDragItemType.TradeCapsulePrice) {
                        var rectangle = mainChart.Chart.AdjustedChartRect;
                        var tAxis = Charts[0].TheChart.Axes.Left.Visible ? Charts[0].TheChart.Axes.Left : Charts[0].TheChart.Axes.Right;

                        double YMin = Charts[0].PreCapsuleMin;
                        double YMax = Charts[0].PreCapsuleMax;
                        double newPrice = 0;
                        var draggedPrice = 0.0; // since when scaling, we want the priceMidpoint to correspond to the same y position on the screen as it did before.

                        TradeCapAdjustScaleMinMax(TradeAdjustScaleTrans, TradeAdjustScalePos, rectangle, rectangle, ref YMin, ref YMax);
                        if (YMin < 0.0000000001)
                            YMin = 0.0000000001;

                        // Stays true unless the price is clamped to one of the drag limits below;
                        // only then does the edge-scroll and rescale logic further down run.
                        var thisIsInsideAdjustingDragLoop = true; // this bool will turn off when the user selects a mouse position that will cause the y-axis to be scaled.

                        // tLast starts as the symbol's last price and is replaced by the capsule's
                        // reference price for trailing stops once the capsule is found.
                        var tLast = ChartData.Symbol.Last;

                        lock (Capsules.TradeCapsuleList)
                        {
                            try
                            {
                                var draggedCapsule = GetPlacingOrderCapsule();
                                // this can happen with tends examples when after dragging drops the capsle immediately clearing the capsule
                                if (draggedCapsule == null)
                                {
                                    Dragging = ChartDragItemType.None;
                                    Capsules.TradeCapsuleList.RemoveAll(i => i.DragWasSnapped);
                                }
                                else
                                {
                                    tLast = draggedCapsule.GetReferencePriceForTSTOP(ChartData.Symbol.Last, Capsules.TradeCapsuleList);

                                    // Changing from focus cap to TSTOP cap will not let us move the price without doing this
                                    if (TradeJustPlaced < 5)
                                    {
                                        // We had a code error here where the mouse moves were sent to the wrong monitor.
                                        var pY = tAxis.CalcPosValue(draggedCapsule.PositionPrice);
                                        var newPosition = mainChart.PointToScreen(new Point(DraggingRectangle.Center().X, pY));

                                        if (DraggingRectangle.Width != 0)     // if this is a new tstop close taken from the list.
                                        {
                                            LogSettingMousePosition("MouseMove " + TradeJustPlaced.ToString(), newPosition);
                                            Cursor.Position = newPosition;
                                        }

                                        DraggingRectangle = new Rectangle(DraggingRectangle.X, pY - DraggingRectangle.Height / 2, DraggingRectangle.Width, DraggingRectangle.Height);
                                        DraggingStart = DraggingRectangle.Center();
                                        TradeJustPlaced++;
                                    }

                                    // Limits reset on every event: the maximum is unbounded and
                                    // the minimum is 1e-10.
                                    PlacingOrderDraggingMaxPrice = double.MaxValue;
                                    PlacingOrderDraggingMinPrice = 0.0000000001;
                                    switch (draggedCapsule.OrderType)
                                    {
                                        case OrderType.StopLimit:
                                        case OrderType.Stop:
                                        case OrderType.TStop:
                                        case OrderType.TStopLimit:
                                            // They can't move the price passed the trigger
                                            // unless they are also modifying the transaction order quantity by dragging, in which
                                            // case its a real order, and Tmax exists, so we set PlacingOrderDragging Max/Min to tLast.

                                            if (draggedCapsule.TheTransaction == null ||
                                                draggedCapsule.TheTransaction.ConditionalType == OrderConditionalType.None ||
                                                (draggedCapsule.TheTransaction.ConditionalType == OrderConditionalType.OCO &&
                                                 draggedCapsule.TheTransaction is MTFakeTradeTransaction) ||
                                                draggedCapsule.TheTransaction.ParentOrder == null)
                                            {
                                                if (tLast == 0)
                                                    return;

                                                if (draggedCapsule.Action == OrderAction.Buy)
                                                {
                                                    PlacingOrderDraggingMinPrice = tLast;
                                                    if (draggedCapsule.OrderType == OrderType.TStop)
                                                        PlacingOrderDraggingMinPrice += tLast * (double)CurrentTradeTicketSettings.TrailingParamPercentInc / 100;
                                                    else if (draggedCapsule.OrderType == OrderType.TStopLimit)
                                                        PlacingOrderDraggingMinPrice += MinTickSize;
                                                    break;
                                                }
                                                PlacingOrderDraggingMaxPrice = tLast;
                                                if (draggedCapsule.OrderType == OrderType.TStop)
                                                    PlacingOrderDraggingMaxPrice -= tLast * (double)CurrentTradeTicketSettings.TrailingParamPercentInc / 100;
                                                else if (draggedCapsule.OrderType == OrderType.TStopLimit)
                                                    PlacingOrderDraggingMaxPrice -= MinTickSize;
                                                break;
                                            }
                                            break;
                                    }

                                    var rect = DraggingRectangle;
                                    // The new pixel is the drag rectangle's centre Y plus the
                                    // mouse offset since the drag began, turned into a price
                                    // (negated when IsInverted). A non-zero ForceMouseMovePrice
                                    // replaces that price once and is then cleared.
                                    var newPixelPosition = rect.Top + rect.Height/2 + e.Y - DraggingStart.Y;
                                    newPrice = 0;
                                    if (ForceMouseMovePrice != 0) // this is set when an external event (new price...) wants to force the price to a certain value.
                                        newPrice = ForceMouseMovePrice;
                                    else newPrice = IsInverted ? -tAxis.CalcPosPoint(newPixelPosition) : tAxis.CalcPosPoint(newPixelPosition);

                                    ForceMouseMovePrice = 0;

                                    // For TStop the price is clamped, then its percentage distance
                                    // from tLast is passed through GetAdjustedPrice with the
                                    // trailing increment as step and the price rebuilt from it.
                                    // Example: tLast 100 and newPrice 101.3 give 1.3 percent; if
                                    // that becomes 1.5, the price is 101.5.
                                    if (draggedCapsule.OrderType == OrderType.TStop)
                                    {
                                        if (newPrice < PlacingOrderDraggingMinPrice)
                                        {
                                            newPrice = GetAdjustedPrice(PlacingOrderDraggingMinPrice, 1); thisIsInsideAdjustingDragLoop = false;
                                        }
                                        else if (newPrice > PlacingOrderDraggingMaxPrice)
                                        {
                                            newPrice = GetAdjustedPrice(PlacingOrderDraggingMaxPrice, -1); thisIsInsideAdjustingDragLoop = false;
                                        }

                                        var differencePercentInCurrent = Math.Abs((newPrice - tLast) * 100 / tLast);
                                        differencePercentInCurrent = GetAdjustedPrice(differencePercentInCurrent, 0, (double)CurrentTradeTicketSettings.TrailingParamPercentInc);
                                        if (newPrice < tLast)
                                            newPrice = tLast * (100 - differencePercentInCurrent) / 100;
                                        else
                                            newPrice = tLast * (100 + differencePercentInCurrent) / 100;
                                    }
                                    else if (draggedCapsule.OrderType == OrderType.TStopLimit)
                                    {
                                        if (newPrice < PlacingOrderDraggingMinPrice)
                                        {
                                            newPrice = GetAdjustedPrice(PlacingOrderDraggingMinPrice, 1); thisIsInsideAdjustingDragLoop = false;
                                        }
                                        else if (newPrice > PlacingOrderDraggingMaxPrice)
                                        {
                                            newPrice = GetAdjustedPrice(PlacingOrderDraggingMaxPrice, -1); thisIsInsideAdjustingDragLoop = false;
                                        }

                                        var ticksInCurrent = Math.Round(Math.Abs(newPrice - tLast) / MinTickSize);
                                        if (newPrice < tLast)
                                            newPrice = tLast - ticksInCurrent * MinTickSize;
                                        else
                                            newPrice = tLast + ticksInCurrent * MinTickSize;
                                    }
                                    else
                                    {
                                        // Other order types are snapped with GetAdjustedPrice and
                                        // then clamped into the drag limits.
                                        newPrice = GetAdjustedPrice(newPrice);

                                        // these aren't capped differently because the mouse movement is already capped in the legit Y range
                                        if (newPrice < PlacingOrderDraggingMinPrice)
                                        {
                                            newPrice = GetAdjustedPrice(PlacingOrderDraggingMinPrice, 1); thisIsInsideAdjustingDragLoop = false;
                                        }
                                        else if (newPrice > PlacingOrderDraggingMaxPrice)
                                        {
                                            newPrice = GetAdjustedPrice(PlacingOrderDraggingMaxPrice, -1); thisIsInsideAdjustingDragLoop = false;
                                        }
                                    }

                                    // A dragged price is no longer pegged, so the peg mode is
                                    // cleared before the new price is applied.
                                    draggedCapsule.Peg = PricePegMode.None;

                                    // draggedPrice holds the chosen price. It is captured by the
                                    // posted repaint.
                                    draggedPrice = newPrice;
                                    // The chosen price goes to the capsule through
                                    // ModifyToNewPositionPrice with the snapped last price; fake
                                    // transactions then recompute their position price and derive
                                    // the price back from the position.
                                    draggedCapsule.ModifyToNewPositionPrice(Capsules.TradeCapsuleList, draggedPrice, GetAdjustedPrice(tLast),
                                            PlacingOrderDraggingStopLimitPrice, PlacingOrderDraggingCapsule, MinTickSize);
                                    if (draggedCapsule.IsFakeTransaction)
                                    {
                                        draggedCapsule.CalcPositionPrice(Capsules.TradeCapsuleList, ChartData.Symbol.Last, GetAdjustedPrice(ChartData.Symbol.Last),
                                            MinTickSize, CapIsBeingPlaced(draggedCapsule));
                                        lock (Capsules.TradeCapsuleList)
                                        {
                                            draggedCapsule.CalcPriceFromPosition(ChartData.Symbol.Last, MinTickSize, Capsules.TradeCapsuleList);
                                        }
                                    }

                                    ChartsToRefresh.Add(0);
                                    // A capsule being placed also follows the mouse horizontally,
                                    // using the same centre-plus-offset pixel rule as the trade
                                    // capsule drag.
                                    if (PlacingOrderDraggingCapsule)
                                    {
                                        rect = DraggingRectangle;
                                        var pixelPosition = rect.Left;
                                        rect = DraggingRectangle;
                                        pixelPosition += rect.Width / 2;
                                        pixelPosition += e.X - DraggingStart.X;
                                        try
                                        {
                                            draggedCapsule.XPos = ChartData.ChartXToOrig(Charts[0].TheChart.Axes.Bottom.CalcPosPoint(pixelPosition));
                                            draggedCapsule.XPixPos = pixelPosition;
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // cap sometimes becomes null - causing the app to crash
                                var error = new MTErrorObj(MTErrorObj.ErrorTypes.MT, MTErrorObj.Severities.Notification, MTErrorObj.Actions.Log,
                                                    null, null, ex, "CHART.MAIN_MOUSEMOVE Unexpected Exception");
                                MTError.AddError(error);
                            }
                        } // lock (Capsules.TradeCapsuleList)

                        var edgeStepped = false; // an edge step keeps its one-pixel nudge of OldMouseXY past this event
                        // When the price was clamped, only a refresh is queued; no rescaling or
                        // edge stepping happens for this event.
                        if (!thisIsInsideAdjustingDragLoop)
                        {
                            // The old code here would be in an infin loop and never give a chance for the UI thread to run
                            // causing the UI thread to lock up. This fixes that problem.

                            ChartsToRefresh.Add(0); // do this so pp price matches the screen
                        }
                        else if (OldMouseXY.Y != e.Y && thisIsInsideAdjustingDragLoop)
                        {
                            // The padding step comes from GetCustomPriceIncrement; if it exceeds
                            // the price itself it is cut to one thousandth of the price. Example:
                            // price 0.05 with an increment of 0.1 becomes 0.00005.
                            var customPriceIncrement = Convert.ToDouble(GetCustomPriceIncrement(draggedPrice));

                            if (customPriceIncrement > draggedPrice) // do better job if stock price is below 50
                            {
                                customPriceIncrement = draggedPrice/1000;
                            }

                            // A fresh Y range is computed for the new capsule price,
                            // DraggedTradeCapAdjustScaleMinMax may ask for a forced chart update,
                            // and the minimum is kept above zero.
                            double NewYMin = Charts[0].PreCapsuleMin;
                            double NewYMax = Charts[0].PreCapsuleMax;

                            TradeCapAdjustScaleMinMax(TradeAdjustScaleTrans, TradeAdjustScalePos, rectangle, rectangle, ref NewYMin, ref NewYMax);

                            bool checkIfPlacingOrderAllowForcedChart = DraggedTradeCapAdjustScaleMinMax(ref NewYMin, ref NewYMax);

                            if (NewYMin < 0.0000000001)
                                NewYMin = 0.0000000001;

                            if (Charts != null)
                            {
                                // A repaint is needed when one is forced or the new range passes
                                // the earlier one by more than a fiftieth of the increment.
                                // Example: an increment of 0.5 gives a threshold of 0.01 on either
                                // side.
                                if (checkIfPlacingOrderAllowForcedChart || NewYMax > YMax + (customPriceIncrement) / 50 || NewYMin < YMin - (customPriceIncrement) / 50)
                                {
                                    // we have to do this cause TF lets us move the graph even though its still in the graph height range.
                                    // and the trades window (PT) only allow yMax and yMin, so moving earlier won't allow us to go back
                                    // to recenter the graphic, and we get a weird disconnection between capsule y position and pt y position
                                    // assuming that the customPriceIncrement is a reasonable amount of padding in Y before moving, glad it is
                                    // since its small, so capsule won't go offscreen much before triggering.

                                    if (NewYMin < tAxis.Minimum || NewYMax > tAxis.Maximum)
                                    {
                                        var maxChartY = tAxis.CalcPosValue(tAxis.Minimum);
                                        var maxCapY = tAxis.CalcPosValue(NewYMin);
                                        var minChartY = tAxis.CalcPosValue(tAxis.Maximum);
                                        var minCapY = tAxis.CalcPosValue(NewYMax);

                                        // due to rounding, adjust by a small amount
                                        if (maxCapY > maxChartY + 6 || minCapY < minChartY - 6)
                                        {
                                            // Recording the mouse position here, then sleeping 10
                                            // ms, bumping ScrollBarCounter and posting a full
                                            // recalculation with the dragged price, lets the
                                            // posted repaint place the axis around the capsule's
                                            // price.
                                            OldMouseXY = new Point(e.X, e.Y); // this will make this block not get hit when paintrouting, which means we will not modify to the Positionprice again
                                            Thread.Sleep(10); // try to allow the UI thread to get caught up with the changes.
                                            this.ScrollBarCounter++;
                                            if (MTLogging.Level(10))
                                                Trace.WriteLine($"Calling RecalcAndPaintAllCharts with PosPrice = {draggedPrice} " +
                                                                $"Current Price = {ChartData.Symbol.Last} NewYMin = {NewYMin} " +
                                                                $"AxV.Minimum = {tAxis.Minimum} NewYMax = {NewYMax} AxV.Maximum = {tAxis.Maximum}", "~INF~");

                                            UIPost(i => RecalcAndPaintAllCharts(draggedPrice));
                                        }
                                    }
                                }
                                // we are in the dragging range
                                else if (e.Y < 10 && e.Y < OldMouseXY.Y) // mouse is moving up
                                {
                                    OldMouseXY = new Point(e.X, e.Y); // this will make this block not get hit when paintrouting, which means we will not modify to the Positionprice again
                                    lock (Capsules.TradeCapsuleList)
                                    {
                                        var cap = GetPlacingOrderCapsule();
                                        if (customPriceIncrement == 0) customPriceIncrement = PlacingOrderTickSize;
                                        draggedPrice += customPriceIncrement;

                                        // this corrects for SnapToTick
                                        draggedPrice = GetAdjustedPrice(draggedPrice);

                                        if (draggedPrice < PlacingOrderDraggingMinPrice)
                                        {
                                            draggedPrice = GetAdjustedPrice(PlacingOrderDraggingMinPrice, 1);
                                        }
                                        else if (draggedPrice > PlacingOrderDraggingMaxPrice)
                                        {
                                            draggedPrice = GetAdjustedPrice(PlacingOrderDraggingMaxPrice, -1);
                                        }
                                        if (cap != null)
                                        {
                                            if (cap.OrderType == OrderType.TStop)
                                            {
                                                var diff = cap.Price;
                                                diff += (double)CurrentTradeTicketSettings.TrailingParamPercentInc;
                                                diff = GetAdjustedPrice(diff, 0, (double)CurrentTradeTicketSettings.TrailingParamPercentInc);
                                                if (draggedPrice < tLast)
                                                    draggedPrice = tLast * (100 - diff) / 100;
                                                else
                                                    draggedPrice = tLast * (100 + diff) / 100;
                                            }
                                            else if (cap.OrderType == OrderType.TStopLimit)
                                            {
                                                var ticksInCurrent = cap.Price;
                                                if (draggedPrice < tLast)
                                                    draggedPrice = tLast - ticksInCurrent * MinTickSize;
                                                else
                                                    draggedPrice = tLast + ticksInCurrent * MinTickSize;
                                            }
                                            cap.ModifyToNewPositionPrice(Capsules.TradeCapsuleList, draggedPrice, GetAdjustedPrice(tLast), PlacingOrderDraggingStopLimitPrice, PlacingOrderDraggingCapsule, MinTickSize);
                                            if (cap.IsFakeTransaction)
                                            {
                                                cap.CalcPositionPrice(Capsules.TradeCapsuleList, ChartData.Symbol.Last, GetAdjustedPrice(ChartData.Symbol.Last),
                                                    MinTickSize, CapIsBeingPlaced(cap));
                                                cap.CalcPriceFromPosition(ChartData.Symbol.Last, MinTickSize, Capsules.TradeCapsuleList);
                                            }
                                        }
                                    }

                                    Thread.Sleep(10); // try to allow the UI thread to get caught up with the changes.
                                    // Because edgeStepped is set, the final assignment to
                                    // OldMouseXY is skipped, so a later event at the same e.Y
                                    // still passes the changed-Y test and can step again.
                                    OldMouseXY.Y += 1; // this fixes a problem where if the thread moved a candle off the screen, and the cap was at the top of the screen, then the OldMouseXY would not update, so we move it by one.
                                    edgeStepped = true;
                                    this.ScrollBarCounter++;
                                    if (MTLogging.Level(10))
                                        Trace.WriteLine($"Calling RecalcAndPaintAllCharts with PosPrice = {draggedPrice} Current Price = {ChartData.Symbol.Last} e.Y = {e.Y} OldMouseXY.Y = {OldMouseXY.Y}", "~INF~");
                                    UIPost(i => RecalcAndPaintAllCharts(draggedPrice));
                                }
                                else if (e.Y > rectangle.Height - 2 && e.Y > OldMouseXY.Y) // mouse is moving down
                                {
                                    OldMouseXY = new Point(e.X, e.Y); // this will make this block not get hit when paintrouting, which means we will not modify to the Positionprice again
                                    lock (Capsules.TradeCapsuleList)
                                    {
                                        var cap = GetPlacingOrderCapsule();
                                        if (customPriceIncrement == 0) customPriceIncrement = PlacingOrderTickSize;
                                        draggedPrice -= customPriceIncrement;

                                        // this corrects for SnapToTick
                                        draggedPrice = GetAdjustedPrice(draggedPrice);

                                        if (draggedPrice < PlacingOrderDraggingMinPrice)
                                        {
                                            draggedPrice = GetAdjustedPrice(PlacingOrderDraggingMinPrice, 1);
                                        }
                                        else if (draggedPrice > PlacingOrderDraggingMaxPrice)
                                        {
                                            draggedPrice = GetAdjustedPrice(PlacingOrderDraggingMaxPrice, -1);
                                        }
                                        if (cap != null)
                                        {
                                            if (cap.OrderType == OrderType.TStop)
                                            {
                                                var diff = cap.Price;
                                                diff += (double)CurrentTradeTicketSettings.TrailingParamPercentInc;
                                                diff = GetAdjustedPrice(diff, 0, (double)CurrentTradeTicketSettings.TrailingParamPercentInc);
                                                if (draggedPrice < tLast)
                                                    draggedPrice = tLast * (100 - diff) / 100;
                                                else
                                                    draggedPrice = tLast * (100 + diff) / 100;
                                            }
                                            else if (cap.OrderType == OrderType.TStopLimit)
                                            {
                                                var ticksInCurrent = cap.Price;
                                                if (draggedPrice < tLast)
                                                    draggedPrice = tLast - ticksInCurrent * MinTickSize;
                                                else
                                                    draggedPrice = tLast + ticksInCurrent * MinTickSize;
                                            }
                                            cap.ModifyToNewPositionPrice(Capsules.TradeCapsuleList, draggedPrice, GetAdjustedPrice(tLast), PlacingOrderDraggingStopLimitPrice, PlacingOrderDraggingCapsule, MinTickSize);
                                            if (cap.IsFakeTransaction)
                                            {
                                                cap.CalcPositionPrice(Capsules.TradeCapsuleList, ChartData.Symbol.Last, GetAdjustedPrice(ChartData.Symbol.Last),
                                                    MinTickSize, CapIsBeingPlaced(cap));
                                                cap.CalcPriceFromPosition(ChartData.Symbol.Last, MinTickSize, Capsules.TradeCapsuleList);
                                            }
                                        }
                                    }

                                    Thread.Sleep(10); // try to allow the UI thread to get caught up with the changes.
                                    OldMouseXY.Y -= 1; // this fixes a problem where if the thread moved a candle off the screen, and the cap was at the top of the screen, then the OldMouseXY would not update, so we move it by one.
                                    edgeStepped = true;

                                    this.ScrollBarCounter++; // artificially change the ScrollBarCounter so next thread call to PaintRoutine will sure work
                                    if (MTLogging.Level(10))
                                        Trace.WriteLine($"Calling RecalcAndPaintAllCharts with PosPrice = {draggedPrice} Current Price = {ChartData.Symbol.Last} e.Y = {e.Y} OldMouseXY.Y = {OldMouseXY.Y} CRect.Height = {rectangle.Height}", "~INF~");
                                    UIPost(i => RecalcAndPaintAllCharts(draggedPrice));
                                }
                                else
                                    ChartsToRefresh.Add(0); // do this so pp price matches the screen
                            }

                            SetToCursor = Cursors.SizeNS;
                        }
                        else
                            ChartsToRefresh.Add(0); // do this so pp price matches the screen

                        // Without an edge step the current position becomes the reference for the
                        // next event's changed-Y test; the drag returns without hover detection.
                        if (!edgeStepped) OldMouseXY = new Point(e.X, e.Y);
                        return;
                    }
                    #endregion

                    #region Dragging a Max Box

                    // Dragging a max box scrolls the chart through the local helper and returns.
                    if (which == 0 && Dragging == ChartDragItemType.MaxBoxIndex) {
                        DragbarAutoScroll();
                        return;
                    }
                    #endregion

                    #region Detect any Alert hover
                    // Alert and hint detection runs only when no earlier step chose a hand or
                    // vertical-resize cursor, no drawing item is active, annotations are shown and
                    // no zoom is in progress. An alert under the mouse gives the vertical-resize
                    // cursor; otherwise, unless Alt is held, the pane's drawing items are scanned
                    // under their own lock.
                    if (SetToCursor != Cursors.Hand && SetToCursor != Cursors.SizeNS && dItem == null && ShowAnnotations && !IsDrawingItem && !DragZooming)
                    {
                        var foundAlert = DisplayedAlerts.Detect(e.X,e.Y);
                        if (foundAlert != null) {
                            SetToCursor = Cursors.SizeNS;
                        } else {
                            var CRect = Charts[which].TheChart.Chart.AdjustedChartRect;
                            if (!AltPressed)
                            {
                                Charts[which].ChartDrawItems.CallLocked(() =>
                                {
                                    for (int i = 0; i < Charts[which].ChartDrawItems.Count; i++)
                                    {
                                        HintCandlePatterns = null;
                                        var item = Charts[which].ChartDrawItems[i];
                                        // Only histogram profiles, channels, text, Gann and
                                        // Fibonacci items can show a hint here; other types are
                                        // skipped.
                                        if (item.DrawType != DrawType.HistProfile && item.DrawType != DrawType.Channel && item.DrawType != DrawType.Text && item.DrawType != DrawType.Gann && item.DrawType != DrawType.Fibonacci)
                                            continue;

                                        var ChartDrawItemIndex = i;
                                        var ChartDrawItemHint = item.Hint;
                                        var ChartDrawItemHintImages = item.HintImages;
                                        var ChartDrawItemHintPatterns = item.HintPatterns;

                                        int dIndexStart = DrawingItemStartIndex;
                                        int dIndexEnd = DrawingItemEndIndex;

                                        // The index range comes from DrawingItemStartIndex and
                                        // DrawingItemEndIndex; an empty or reversed range, a point
                                        // outside the intraday placement, or an end index outside
                                        // ElementCountSetting skips the item.
                                        if (dIndexEnd <= dIndexStart)
                                            continue;

                                        if (!PointIsInRightPlaceForIntraday(Charts[which], dIndexStart, e.X)) continue;
                                        if (!PointIsInRightPlaceForIntraday(Charts[which], dIndexEnd, e.X)) continue;

                                        if (dIndexEnd < 0 || dIndexEnd >= ChartData.ElementCountSetting)
                                        {
                                            if (MTLogging.Level(10))
                                                Debug.WriteLine("Chart.EventsSetUp MouseDown anomaly");
                                            continue;
                                        }

                                        // Each index becomes the middle of its bar: IndexToX plus
                                        // the bars past StartIndex times BarSpace plus
                                        // HalfBarSpace, then a pixel. Example: StartIndex 10,
                                        // BarSpace 8, HalfBarSpace 4 and index 12 gives
                                        // IndexToX(12) + 20.
                                        var x = ChartData.IndexToX(dIndexEnd) +
                                                (dIndexEnd - ChartData.StartIndex) * ChartData.BarSpace + ChartData.HalfBarSpace;
                                        var drawingEndX = TheBaseChart.Axes.Bottom.CalcXPosValue(x);

                                        x = ChartData.IndexToX(dIndexStart) +
                                            (dIndexStart - ChartData.StartIndex) * ChartData.BarSpace + ChartData.HalfBarSpace;
                                        var drawingStartX = TheBaseChart.Axes.Bottom.CalcXPosValue(x);
                                        var lastX = TheBaseChart.Axes.Bottom.CalcXPosValue(ChartData.HasLastBar ? ChartData.ChartCandles.Count - 1 : ChartData.ChartCandles.Count - 2);
                                        if (lastX > TheBaseChart.Axes.Bottom.CalcXPosValue(ChartData.ChartCandles.Count - 1))
                                            lastX = TheBaseChart.Axes.Bottom.CalcXPosValue(ChartData.ChartCandles.Count - 1);
                                        // Items ending left of the chart rectangle cannot be under
                                        // the mouse and are skipped.
                                        if (drawingEndX < CRect.Left)
                                            continue;

                                        // Sorting puts the smaller X first, so leftX[0] is the
                                        // left edge whatever the order of the start and end
                                        // indices.
                                        float[] leftX = new float[] { drawingStartX, drawingEndX };
                                        Array.Sort(leftX);

                                        // A histogram profile hint fires within 3 pixels of the
                                        // vertical line at its left edge, running from its first
                                        // rotated Y to 10 pixels below the chart top. The hint
                                        // text is used only with the default hatch, otherwise it
                                        // is empty while images and patterns are still set; the
                                        // tip shows after 500 ms without fading.
                                        if (item.DrawType == DrawType.HistProfile)
                                        {
                                            var dist = DistanceOfPointToLine(
                                                new PointF(leftX[0], item.RotatedPixelCoord[0].Y),
                                                new PointF(leftX[0], CRect.Top + 10), new PointF(e.X, e.Y));
                                            if (dist < 3 && item.Hint != null) {
                                                HintControl = TheBaseChart;
                                                Steema.TeeChart.Drawing.Color dummy;
                                                string hatchName, hatchPattern;
                                                if (IsDefaultHatch(item.DrawingHatch, out dummy, out hatchName, out hatchPattern))
                                                    HintToShow = item.Hint;
                                                else HintToShow = "";
                                                HintImages = item.HintImages;
                                                HintCandlePatterns = item.HintPatterns;
                                                HintDelay = 500;
                                                ChartToolTip.UseFading = false;
                                                HintDuration = 500;
                                                HintUpRight = true;
                                                HintControl = mainChart;
                                                ChartTooltipShow();
                                            }
                                        }
                                        else
                                        {
                                            // The other item types show the same kind of hint
                                            // whenever the mouse X lies within the item's
                                            // horizontal span.
                                            if (e.X >= leftX[0] && e.X <= leftX[1])
                                            {
                                                HintControl = TheBaseChart;
                                                Steema.TeeChart.Drawing.Color dummy;
                                                string hatchName, hatchPattern;
                                                if (IsDefaultHatch(item.DrawingHatch, out dummy, out hatchName, out hatchPattern))
                                                    HintToShow = item.Hint;
                                                else HintToShow = "";
                                                HintImages = item.HintImages;
                                                HintCandlePatterns = item.HintPatterns;
                                                HintDelay = 500;
                                                ChartToolTip.UseFading = false;
                                                HintDuration = 500;
                                                HintUpRight = true;
                                                HintControl = mainChart;
                                                ChartTooltipShow();
                                            }
                                        }
                                    }
                                }, false);
                            }
                        }
                    } else if (dItem != null)
                    {
                        // PixelCoord is saved before Detect and copied back after it, so the
                        // item's coordinates after this block match those before it. The search
                        // area is the chart rectangle grown by 100 pixels on every side, and over
                        // an existing item the cross cursor becomes a hand.
                        var ptsCopy = new System.Drawing.PointF[dItem.PixelCoord.Length];
                        Array.Copy(dItem.PixelCoord, ptsCopy, ptsCopy.Length);
                        var area = Charts[which].TheChart.Chart.AdjustedChartRect;
                        area.Inflate(100, 100);
                        coordIndex = dItem.Detect(area, e.X, e.Y, out SetToCursor);
                        if (SetToCursor == Cursors.Cross && DrawingItemNum != -1) SetToCursor = Cursors.Hand;
                        Array.Copy(ptsCopy, dItem.PixelCoord, ptsCopy.Length);
                    }
                    #endregion

                    // Once any order, position, fill or news hint is chosen, this flag blocks the
                    // legend and indicator hover checks below.
                    bool ShouldPlaceOrderHint = false;
                    if (which == 0)
                    {
                        lock (Capsules.TradeCapsuleList)
                        {
                            // HintToShow is cleared at the start of the capsule scan, so only
                            // hints set by this scan or later steps survive.
                            HintToShow = "";
                            bool ButtonShown = false;
                            #region Move order pills for trade capsules.
                            // Capsules are scanned from the end of the list, and ButtonShown lets
                            // only the first matching capsule show its buttons.
                            for (int i = Capsules.TradeCapsuleList.Count - 1; i >= 0; i--)
                            {
                                var cap = Capsules.TradeCapsuleList[i];
                                // With no button held and not an old copy, the capsule whose
                                // inflated pill holds the mouse becomes CapUnderMouse, with price
                                // index 0 and the pill's centre Y.
                                var showButtons = !ButtonShown && cap.RPillInflated.Contains(e.X, e.Y);
                                if (showButtons && !cap.IsOldCopy && e.Button == MouseButtons.None)
                                {
                                    CapUnderMouse = cap;
                                    CapPriceUnderMouse = 0;
                                    PriceUnderMouseY = cap.RPillInflated.Center().Y;
                                }
                                // Each hover flag below follows the same pattern: the capsule's
                                // flag is written and the main chart refreshed only when the value
                                // actually changes.
                                if (cap.ButtonShowing != showButtons)
                                {
                                    cap.ButtonShowing = showButtons;
                                    ChartsToRefresh.Add(0);
                                }
                                if (showButtons)
                                {
                                    ButtonShown = true;
                                    SetToCursor = Cursors.Hand;
                                    ShouldPlaceOrderHint = true;
                                }

                                HoverInfoNew =
                                    cap.ButtonShowing
                                    && cap.RInfo.Contains(e.X, e.Y);
                                // The info hint is offered only when no tip is currently shown.
                                if (HoverInfoNew)
                                {
                                    if (string.IsNullOrEmpty(tipshown))
                                    { HintToShow = "Display Full Order Info"; HintUpRight = false; HintRect = cap.RInfo; HintControl = mainChart; ShouldPlaceOrderHint = true; }
                                }
                                // LastInInfo is written for every capsule examined, so it ends
                                // with the value from the last capsule before the loop stops.
                                LastInInfo = HoverInfoNew;

                                if (cap.HoverInfo != HoverInfoNew)
                                {
                                    cap.HoverInfo = HoverInfoNew;
                                    ChartsToRefresh.Add(0);
                                }

                                bool HoverPegNew =
                                    cap.ButtonShowing
                                    && cap.RPeg.Contains(e.X, e.Y);
                                // The peg hint describes the current mode. For offset modes the
                                // amount is formatted with an explicit sign and up to six
                                // decimals, for example 0.25 becomes +0.25 and -1.5 stays -1.5,
                                // with a percent sign added for OffsetPT. An offset peg on another
                                // base leaves HintToShow unchanged.
                                if (HoverPegNew)
                                {
                                    switch (cap.Peg)
                                    {
                                        case PricePegMode.None:
                                            HintToShow = "Peg price";
                                            break;
                                        case PricePegMode.Bid:
                                            HintToShow = "Pegged to Bid";
                                            break;
                                        case PricePegMode.Ask:
                                            HintToShow = "Pegged to Ask";
                                            break;
                                        case PricePegMode.Last:
                                            HintToShow = "Pegged to Last";
                                            break;
                                        case PricePegMode.Mid:
                                            HintToShow = "Pegged to Mid";
                                            break;
                                        case PricePegMode.Offset:
                                            switch (cap.OffsetPeg)
                                            {
                                                case PricePegMode.Bid:
                                                    HintToShow = "Pegged to Bid" + cap.PegOffsetAmount.ToString("+#0.######;-#0.######");
                                                    break;
                                                case PricePegMode.Ask:
                                                    HintToShow = "Pegged to Ask" + cap.PegOffsetAmount.ToString("+#0.######;-#0.######");
                                                    break;
                                                case PricePegMode.Last:
                                                    HintToShow = "Pegged to Last" + cap.PegOffsetAmount.ToString("+#0.######;-#0.######");
                                                    break;
                                            }
                                            break;
                                        case PricePegMode.OffsetPT:
                                            switch (cap.OffsetPeg)
                                            {
                                                case PricePegMode.Bid:
                                                    HintToShow = "Pegged to Bid" + cap.PegOffsetAmount.ToString("+#0.######;-#0.######") + "%";
                                                    break;
                                                case PricePegMode.Ask:
                                                    HintToShow = "Pegged to Ask" + cap.PegOffsetAmount.ToString("+#0.######;-#0.######") + "%";
                                                    break;
                                                case PricePegMode.Last:
                                                    HintToShow = "Pegged to Last" + cap.PegOffsetAmount.ToString("+#0.######;-#0.######") + "%";
                                                    break;
                                            }
                                            break;
                                    }
                                    HintRect = cap.RPeg;
                                    HintUpRight = false;
                                    HintControl = mainChart;
                                    ShouldPlaceOrderHint = true;
                                }
                                if (cap.HoverPeg != HoverPegNew)
                                {
                                    cap.HoverPeg = HoverPegNew;
                                    ChartsToRefresh.Add(0);
                                }


                                // OldCopy items don't move or isn't rendered
                                if (cap.IsOldCopy)
                                    continue;
                                //PriceUnderMouseY: This is used to drag the order pill exactly, since we want the pill to stay the same where the mouse is.
                                // This is good except when near the bottom when the pill also drags the chart down
                                // This fix is to see if the pe is within the cap, and if so say it is at that pixel price.
                                bool RLineShow = cap.RLine.Contains(e.X, e.Y);
                                if (RLineShow && !cap.IsOldCopy && e.Button == MouseButtons.None)
                                {
                                    CapUnderMouse = cap;
                                    CapPriceUnderMouse = 0;
                                    PriceUnderMouseY = cap.RLine.Center().Y;
                                    SetToCursor = Cursors.SizeNS;
                                }
                                RLineShow = cap.RLine2.Contains(e.X, e.Y);
                                if (RLineShow && !cap.IsOldCopy && e.Button == MouseButtons.None)
                                {
                                    CapUnderMouse = cap;
                                    CapPriceUnderMouse = 1;
                                    PriceUnderMouseY = cap.RLine2.Center().Y;
                                    SetToCursor = Cursors.SizeNS;
                                }
                                bool HoverCancelNew = cap.ButtonShowing && cap.RCancel.Contains(e.X, e.Y);
                                // The cancel hint text depends on the capsule state: filled orders
                                // can be hidden, modifications discarded, and other orders
                                // cancelled.
                                if (HoverCancelNew)
                                {
                                    if (cap.IsFilled)
                                        HintToShow = "Hide the Filled Order";
                                    else if (cap.IsModify)
                                        HintToShow = "Discard Order Modification";
                                    else
                                        HintToShow = "Cancel Order";
                                    HintRect = cap.RCancel;
                                    HintUpRight = false;
                                    HintControl = mainChart;
                                    ShouldPlaceOrderHint = true;
                                }
                                if (cap.HoverCancel != HoverCancelNew)
                                {
                                    cap.HoverCancel = HoverCancelNew;
                                    ChartsToRefresh.Add(0);
                                }
                                // The quantity area is probed whether or not the buttons are
                                // showing.
                                bool HoverEnterNew = cap.REnter.Contains(e.X, e.Y);
                                if (HoverEnterNew)
                                {
                                    HintToShow = "Modify the Quantity";
                                    HintRect = cap.REnter;
                                    HintUpRight = false;
                                    HintControl = mainChart;
                                    ShouldPlaceOrderHint = true;
                                }
                                if (cap.HoverEnter != HoverEnterNew)
                                {
                                    cap.HoverEnter = HoverEnterNew;
                                    ChartsToRefresh.Add(0);
                                }
                                bool HoverMoveNew = cap.ButtonShowing && cap.RMove.Contains(e.X, e.Y);
                                if (HoverMoveNew)
                                {
                                    HintToShow = "Move Order Horizontally";
                                    HintRect = cap.RMove;
                                    HintUpRight = false;
                                    HintControl = mainChart;
                                    ShouldPlaceOrderHint = true;
                                }
                                if (cap.HoverMove != HoverMoveNew)
                                {
                                    cap.HoverMove = HoverMoveNew;
                                    ChartsToRefresh.Add(0);
                                }
                                // The transmit hint appears only for capsules that can be
                                // transmitted, with separate text for modifications.
                                bool HoverTransmitNew = cap.CanTransmit && cap.RTransmit.Contains(e.X, e.Y);
                                if (HoverTransmitNew)
                                {
                                    if (cap.IsModify)
                                        HintToShow = "Send Modified Order to Broker";
                                    else
                                        HintToShow = "Send Order to Broker";
                                    HintRect = cap.RTransmit;
                                    HintUpRight = false;
                                    HintControl = mainChart;
                                    ShouldPlaceOrderHint = true;
                                }
                                if (cap.HoverTransmit != HoverTransmitNew)
                                {
                                    cap.HoverTransmit = HoverTransmitNew;
                                    ChartsToRefresh.Add(0);
                                }

                                if (showButtons) SetToCursor = Cursors.Hand;
                                // InFilled is read in the finally block, where it stops a hint
                                // from being scheduled; any button, cancel, move, info, transmit
                                // or filled hover also ends the scan.
                                InFilled = cap.RFilled.Contains(e.X, e.Y);
                                if (showButtons || HoverCancelNew || HoverMoveNew || HoverInfoNew || HoverTransmitNew
                                    || InFilled) break; // no reason to hover multiple cap buttons at once
                            }
                            #endregion
                            #region Move close pills for positions.
                            // Position close pills are probed only when no order capsule showed
                            // its buttons and positions are shown; positions with a zero price are
                            // skipped.
                            if (!ButtonShown)
                            {
                                if (TradeShowPos)
                                {
                                    for (int i = Capsules.PosCapsuleList.Count - 1; i >= 0; i--)
                                    {
                                        var cap = Capsules.PosCapsuleList[i];
                                        if (cap.Price == 0.0)
                                            continue;
                                        var showButtons = !ButtonShown && cap.RPill.Contains(e.X, e.Y);
                                        if (showButtons)
                                        {
                                            ButtonShown = true;
                                            SetToCursor = Cursors.Hand;
                                            ShouldPlaceOrderHint = true;
                                        }

                                        bool HoverCloseNew = cap.RClose.Contains(e.X, e.Y);
                                        if (HoverCloseNew)
                                        {
                                            SetToCursor = Cursors.Hand;
                                            HintToShow = "Close Position";
                                            HintRect = cap.RClose;
                                            HintUpRight = false;
                                            HintControl = mainChart;
                                            ShouldPlaceOrderHint = true;
                                        }

                                        bool HoverFilledNew = cap.RFilled.Contains(e.X, e.Y);
                                        if (HoverFilledNew)
                                        {
                                            SetToCursor = Cursors.Hand;
                                            HintToShow = TRADE_GetPosFilledString(cap);
                                            // The filled-position text loses its last two
                                            // characters and its CRLF breaks become <BR>. Example:
                                            // "A\r\nB\r\n" becomes "A<BR>B". The hint area is the
                                            // left half of the filled rectangle and the tip stays
                                            // 99999 ms.
                                            HintToShow = HintToShow.Substring(0, HintToShow.Length - 2).Replace("\r\n", "<BR>");
                                            HintRect = new Rectangle(cap.RFilled.Left, cap.RFilled.Top, cap.RFilled.Width / 2, cap.RFilled.Height);
                                            HintDuration = 99999;
                                            HintControl = mainChart;
                                            ShouldPlaceOrderHint = true;
                                        }

                                        if (cap.HoverClose != HoverCloseNew)
                                        {
                                            cap.HoverClose = HoverCloseNew;
                                            ChartsToRefresh.Add(0);
                                        }
                                    }
                                }

                            }
                            #endregion
                            if (!ButtonShown)
                            {
                                #region Mouse in history liitle squares
                                // Fill squares are checked only when no capsule buttons show, and
                                // the first square hit supplies the hint. Stocks say Bought or
                                // Sold; other symbols use OpenClose 'O' to tell opening trades
                                // (Bought, Sold Short) from closing ones (Covered, Sold).
                                if (TradeShowFilledTrans)
                                {
                                    lock (ShowFills)
                                    {
                                        for (var f = 0; f < ShowFills.Count; f++)
                                        {
                                            var fill = ShowFills[f];
                                            bool onTop = fill.Top.Contains(e.X, e.Y);
                                            bool onBot = fill.Bot.Contains(e.X, e.Y);
                                            if (onTop || onBot)
                                            {
                                                string s = null;
                                                if (MTSymbolContract.GetSymbolType(StrSymbol) == SymbolType.STOCK)
                                                {
                                                    s = fill.Buy ? "Bought" : "Sold";
                                                }
                                                else
                                                {
                                                    if (fill.Buy)
                                                        s = fill.OpenClose == 'O' ? "Bought" : "Covered";
                                                    else
                                                        s = fill.OpenClose == 'O' ? "Sold Short" : "Sold";
                                                }
                                                HintToShow = $"{s} {fill.Qty.ToString(MTSettings.QuantityFormat, MTSettings.AppCulture)} @ {fill.Price.ToString(MTSettings.PriceFormat, MTSettings.AppCulture)}";
                                                HintRect = onTop ? Rectangle.Round(fill.Top) : Rectangle.Round(fill.Bot);
                                                HintUpRight = false;
                                                HintControl = mainChart;
                                                ShouldPlaceOrderHint = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                #endregion
                                // News-log alert marks are checked last, only when no other order
                                // hint was chosen; the log time is converted to local time for the
                                // hint, and an InvalidOperationException during the scan is logged
                                // as an error.
                                if (!ShouldPlaceOrderHint)
                                {
                                    // Display hints from locally displayed log alerts (News Log)
                                    try {
                                        foreach (var alertLog in Charts[0].DisplayedAlertLog) {
                                            lock (alertLog.DispList) {
                                                for (var f = 0; f < alertLog.Count; f++) {
                                                    var logItem = alertLog.DispList[f];
                                                    if (logItem.BarMark.Contains(e.X, e.Y) || logItem.AxisMark.Contains(e.X, e.Y)) {
                                                        var DT = TimeConvert.UTCToLocal(logItem.Alert.LogDT, ref DataUpdateConvertIndex);
                                                        HintToShow = $"Alert {DT.ToString("MMM d, HH:mm:ss")}<BR><BR>{logItem.Alert.Desc}";
                                                        HintRect = Rectangle.Round(logItem.BarMark.Contains(e.X, e.Y) ? logItem.BarMark : logItem.AxisMark);
                                                        HintUpRight = true;
                                                        HintControl = mainChart;
                                                        HintDuration = 100000;
                                                        ShouldPlaceOrderHint = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (InvalidOperationException err) {
                                        var error = new MTErrorObj(MTErrorObj.ErrorTypes.MT, MTErrorObj.Severities.Error, MTErrorObj.Actions.Log, null, null, err);
                                        MTError.AddError(error);

                                    }
                                }
                            }
                        }
                    }
                    // Legend hover starts cleared each event: -1 means no legend and -100 means no
                    // chart. The axis-dragger flag is reset only on the main chart.
                    MouseOverLegend = -1;
                    MouseOverLegendChartNum = -100;
                    if (which == 0) MouseOverAxisDragger = false;
                    // Legend and indicator hovering is skipped while an order hint is chosen, an
                    // item is drawn, an axis is dragged or a drawing-item coordinate was hit.
                    if (!ShouldPlaceOrderHint && !IsDrawingItem && !IsAxisDragging && coordIndex == -1)
                    {
                        if (which == 0 && AxisDraggerRect.Contains(e.Location))
                        {
                            MouseOverAxisDragger = true;
                        }

                        // The first indicator whose legend rectangle contains the mouse wins. For
                        // paint bars with compile errors those errors become a long-lived hint
                        // over the legend.
                        for (int i = 0; i < Charts[which].Indicators.Count; i++)
                        {
                            var Ind = Charts[which].Indicators[i];
                            var legendRect = Ind.LegendRect;
                            if (legendRect.Contains(e.Location))
                            {
                                MouseOverLegendChartNum = which;
                                MouseOverLegend = i;
                                MouseInLegend = true;

                                // this exists so the user can easily see why their e.g. Threshold don't show up on the chart.
                                if (Charts[which].Indicators[i].Indicator is Ind_Paintbar) {
                                    if (!string.IsNullOrEmpty(Charts[which].Indicators[i].CompileErrors)) {
                                        HintToShow = Charts[which].Indicators[i].CompileErrors;
                                        HintImages = null;
                                        HintCandlePatterns = null;
                                        HintDelay = 0;
                                        HintDuration = 3600000; HintRect = legendRect;
                                        HintUpRight = false;
                                        HintControl = mainChart;
                                    }
                                }
                                break;
                            }
                        }
                        // The news marker is recorded as legend -99; borrow and halt markers both
                        // use -98 and set a hint. The later highlight code skips both values, so
                        // they never highlight an indicator.
                        if (Charts[which].NewsRect.Width != 0)
                        {
                            if (Charts[which].NewsRect.Contains(e.Location))
                            {
                                MouseOverLegendChartNum = which;
                                MouseOverLegend = -99;
                                MouseInLegend = true;
                            }
                        }
                        if (Charts[which].BorrowRect.Width != 0)
                        {
                            if (Charts[which].BorrowRect.Contains(e.Location))
                            {
                                MouseOverLegendChartNum = which;
                                MouseOverLegend = -98;
                                MouseInLegend = true;
                                HintControl = mainChart;
                                HintToShow = Borrow.Hint;
                                HintRect = Charts[which].BorrowRect;
                                HintImages = null;
                                HintCandlePatterns = null;
                                HintDelay = 500;
                                ChartToolTip.UseFading = true;
                                HintDuration = 3600000;
                                HintUpRight = true;
                                HintControl = mainChart;
                            }
                        }

                        if (Charts[which].HaltRect.Width != 0)
                        {
                            if (Charts[which].HaltRect.Contains(e.Location)) {
                                MouseOverLegendChartNum = which;
                                MouseOverLegend = -98;
                                MouseInLegend = true;
                                HintControl = mainChart;
                                HintToShow = PRIRONOR.Shared.Halts.GetHint(Symbol.Symbol);
                                HintRect = Charts[which].HaltRect;
                                HintImages = null;
                                HintCandlePatterns = null;
                                HintDelay = 500;
                                ChartToolTip.UseFading = true;
                                HintDuration = 3600000;
                                HintUpRight = true;
                                HintControl = mainChart;
                            }
                        }

                        // With no legend hit, indicators are probed layer by layer from
                        // FirstIndLayer up to, but not including, MainChartLayer; price-alert
                        // indicators use the displayed alerts' detection. The first hit stops both
                        // loops.
                        if (MouseOverLegend == -1)
                        {
                            for (var L = Indicator.Layer.FirstIndLayer; L < Indicator.Layer.MainChartLayer; ++L)
                            {
                                for (var j = 0; j < Charts[which].Indicators.Count; j++)
                                {
                                    var Ind = Charts[which].Indicators[j];

                                    bool detectCounter = false;
                                    if (Ind.Indicator is Ind_PriceAlerts)
                                    {
                                        detectCounter = DisplayedAlerts.Detect(e.X, e.Y) != null;
                                    }
                                    else detectCounter = Ind.Detect(L, e.X, e.Y);

                                    if (detectCounter)
                                    {
                                        MouseOverLegendChartNum = which;
                                        MouseOverLegend = j;
                                        MouseInLegend = false;
                                        if (Ind.Indicator.HintToShow != "")
                                        {
                                            HintToShow = Ind.Indicator.HintToShow;
                                            HintImages = Ind.Indicator.HintImages;
                                            HintCandlePatterns = Ind.Indicator.HintCandlePatterns;
                                            HintDelay = 0;
                                            HintDuration = 3600000;
                                            // Without a hint rectangle from the indicator, a 12 by
                                            // 12 box centred on the mouse is used. Example: mouse
                                            // (200, 150) gives (194, 144, 12, 12).
                                            if (Ind.Indicator.HintRect.Width == 0) HintRect = new Rectangle(e.Location.X - 6, e.Location.Y - 6, 12, 12);
                                            else HintRect = Ind.Indicator.HintRect;
                                            HintUpRight = true;
                                            HintControl = mainChart;
                                        }
                                        break;
                                    }
                                }
                                if (MouseOverLegend != -1) break;
                            }

                            // Hovering an indicator shows a hand cursor only when both highlight
                            // settings are on and the vertical-resize cursor was not already
                            // chosen; a legend hit always shows a hand.
                            if (MouseOverLegend >= 0 && MTSettings.CHART_IndSelectHighlight && MTSettings.CHART_IndHandCursor)
                                if (SetToCursor != Cursors.SizeNS)
                                    SetToCursor = Cursors.Hand;
                        }
                        else SetToCursor = Cursors.Hand;

                        // The Cursors.No marker never reaches the screen; it is replaced with the
                        // general cursor.
                        if (SetToCursor == Cursors.No) SetToCursor = GeneralChartCursor;
                    }

                    // Options interest tree highlighting
                    var oldInterestTreeHighlight = InterestTreeHighlighted.Item1;
                    // The interest tree highlight is reset on every event. On the main chart of an
                    // optionable symbol, the first touch rectangle under the mouse sets its price
                    // and call flag, refreshes the chart and returns with the arrow cursor,
                    // skipping the legend refresh logic below.
                    InterestTreeHighlighted = new System.Tuple<double, bool>(0, false);
                    if (which == 0 && ShowInterestTree && IsOptionable) {
                        int iTreeIndexFound = -1;
                        for (int k = 0; k < InterestTreeNumRect; k++) {
                            if (InterestTreeTouch[k].Rect.Contains(e.X, e.Y)) {
                                iTreeIndexFound = k; break;
                            }
                        }
                        if (iTreeIndexFound >= 0) {
                            InterestTreeHighlighted = new System.Tuple<double, bool>(InterestTreeTouch[iTreeIndexFound].Price, InterestTreeTouch[iTreeIndexFound].IsCall);
                            ChartsToRefresh.Add(0);
                            SetToCursor = Cursors.Arrow;
                            return;
                        }
                    }
                    // Only the highlighted price is compared to decide on a refresh.
                    if (InterestTreeHighlighted.Item1 != oldInterestTreeHighlight) {
                        ChartsToRefresh.Add(0);
                    }
                    // End Options interest tree

                    if (MouseOverAxisDragger != oldMouseOverAxisDragger)
                    {
                        ChartsToRefresh.Add(0);
                    }


                    try
                    {
                        // When the hovered legend changes, the previous chart is refreshed if it
                        // differs, and the previous indicator is un-highlighted (with a full
                        // redraw when highlighting is on). The new indicator is highlighted unless
                        // the entry is a news, borrow or halt marker.
                        if ((MouseOverLegend != oldMouseOverLegend) || (MouseOverLegendChartNum != oldMouseOverLegendChartNum))
                        {
                            if ((oldMouseOverLegendChartNum > -100) && (oldMouseOverLegendChartNum != MouseOverLegendChartNum))
                            {
                                if (oldMouseOverLegendChartNum > -100)
                                {
                                    ChartsToRefresh.Add(oldMouseOverLegendChartNum); // which Charts needed refreshes
                                }
                            }
                            if ((oldMouseOverLegendChartNum > -100) && (oldMouseOverLegend >= 0))
                            {
                                if (Charts != null)
                                    if (Charts[oldMouseOverLegendChartNum] != null && Charts[oldMouseOverLegendChartNum].Indicators != null)
                                    {
                                        if (MTSettings.CHART_IndSelectHighlight)
                                            ChartsToRedraw.Add(oldMouseOverLegendChartNum);
                                        Charts[oldMouseOverLegendChartNum].Indicators[oldMouseOverLegend].Indicator.Highlighted = false;
                                    }
                            }

                            if (MouseOverLegendChartNum > -100 && MouseOverLegend != -99 && MouseOverLegend != -98)
                            {
                                ChartsToRefresh.Add(MouseOverLegendChartNum); // which Charts needed refreshes

                                if (MTSettings.CHART_IndSelectHighlight)
                                {
                                    ChartsToRedraw.Add(MouseOverLegendChartNum);
                                    Charts[MouseOverLegendChartNum].Indicators[MouseOverLegend].Indicator.Highlighted = true;
                                }
                            }
                        }
                        else if (MTSettings.CHART_IndSelectHighlight && MTSettings.CHART_IndSelectValue && MouseOverLegend >= 0) {
                            // On the same legend with value display on, the candle under the mouse
                            // is tracked and the chart refreshed only when that candle changes.
                            var lastTraceIndex = MouseTraceIndex;
                            MouseTraceIndex = GetCandleFromX(MouseXY.X, true);
                            if (lastTraceIndex != MouseTraceIndex)
                                ChartsToRefresh.Add(MouseOverLegendChartNum); // highlighting doesn't change
                        }
                    }
                    catch (Exception err)
                    {
                        var error = new MTErrorObj(MTErrorObj.ErrorTypes.MT, MTErrorObj.Severities.Notification, MTErrorObj.Actions.Log,
                               null, null, err, "CHART.MAIN_MOUSEMOVE REFRESH - index errors are harmless");
                        MTError.AddError(error);
                    }
                }
                catch (Exception ex)
                {
                    // Unexpected errors are logged with chart and drawing-item counters and
                    // indices to help find which index failed, using the Both action.
                    var builder = new StringBuilder();
                    builder.Append($"CHART.MAIN_MOUSEMOVE Charts.Count={Charts?.Count},  DrawingItemSelectedChartNum={DrawingItemSelectedChartNum} DrawingItemNum={DrawingItemNum} DrawingItemPoint={DrawingItemPoint}");
                    if (Charts != null && DrawingItemSelectedChartNum >= 0 && DrawingItemSelectedChartNum < Charts.Count) {
                        builder.Append($" ChartDrawItems.Count={Charts[DrawingItemSelectedChartNum].ChartDrawItems?.Count}");
                    }
                    var er = new MTErrorObj(MTErrorObj.ErrorTypes.MT, MTErrorObj.Severities.Notification, MTErrorObj.Actions.Both, null, null, ex, builder.ToString());
                    MTError.AddError(er);
                }
            }
            finally {
                // Full redraws run first, then either every overlay (when tracing changed) or only
                // the queued overlays; null chart entries are skipped.
                if (Charts != null)
                {
                    foreach (int index in ChartsToRedraw)
                    {
                        if (Charts[index] != null)
                            Charts[index].RefreshChart(true);
                    }
                    if (TraceMouse)
                        Charts.RefreshOverlays();
                    else
                    {
                        foreach (int index in ChartsToRefresh)
                        {
                            if (Charts[index] != null)
                            {
                                Charts[index].Overlay.Refresh();
                            }
                        }
                    }
                }

                // Buy and sell cursors always belong to the main chart.
                if (SetToCursor == BuyCursor || SetToCursor == SellCursor)
                    CursorChart = 0;
                // for activex
                if (OverrideCursor != Cursors.No && ShiftPressed)
                    ChartCursor = OverrideCursor;
                else if (which == 0 && IsDraggingCapsulePlacement) {
                    var rect = mainChart.Chart.AdjustedChartRect;
                    if (rect.Contains(e.X, e.Y))
                        ChartCursor = EmptyCursor;
                    else
                        ChartCursor = Cursors.Default;
                } else if (ChartCursor != SetToCursor) {
                    if (!(ChartCursor == ChartDrawItem.RotateCursor && dItem != null))
                        ChartCursor = SetToCursor;
                }


                // No hint is scheduled while a hatch hint is shown, over a filled area, or while
                // the info button is hovered with info data already shown.
                if (!HatchHintShown && !InFilled && (!HoverInfoNew || !InfoDataShown))
                {
                    if (!string.IsNullOrEmpty(HintToShow))
                    {
                        // The tooltip images are reloaded on each hint, keyed pat0, pat1 and so on
                        // in HintImages order.
                        ChartToolTip.Images.Clear();
                        if (HintImages != null)
                        {
                            for (int i = 0; i < HintImages.Count; i++)
                                ChartToolTip.Images.Add($"pat{i}", HintImages[i]);
                        }
                    } else {
                        // With no hint chosen, the "more on top" and "more on bottom" areas can
                        // supply one; HintRect is set to such an area whenever it has width, even
                        // when the mouse is outside it.
                        if (MoreOnTopRect.Width > 0) {
                            var cursor = mainChart.PointToClient(System.Windows.Forms.Cursor.Position);
                            if (MoreOnTopRect.Contains(cursor))
                                HintToShow = MoreOnTopHint;
                            HintRect = MoreOnTopRect;
                        }
                        if (string.IsNullOrEmpty(HintToShow)) {
                            if (MoreOnBotRect.Width > 0) {
                                var cursor = mainChart.PointToClient(System.Windows.Forms.Cursor.Position);
                                if (MoreOnBotRect.Contains(cursor))
                                    HintToShow = MoreOnBotHint;
                                HintRect = MoreOnBotRect;
                            }
                        }
                        // These fallback hints have CRLF and "|" turned into <BR>, last 10 seconds
                        // and are attached to the main TChart.
                        if (!string.IsNullOrEmpty(HintToShow)) {
                            HintToShow = HintToShow.Replace("\r\n", "<BR>");
                            HintToShow = HintToShow.Replace("|", "<BR>");
                            HintDuration = 10000;
                            HintControl = Charts[0].TheChart;
                        }
                    }
                    // The tooltip is shown through a delayed action after HintDelay milliseconds
                    // rather than at once.
                    if (!string.IsNullOrEmpty(HintToShow))
                        MTDelayedAction.DelayedAction(HintDelay, () => ChartTooltipShow(), "showing hint");
                }
            }
        }
        #endregion
    }
}
