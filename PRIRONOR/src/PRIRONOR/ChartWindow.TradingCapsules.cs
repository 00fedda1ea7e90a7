using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    // 3. Trading Capsule methods
    public partial class ChartWindow
    {
        /// <summary>
        /// The symbol's price step (0.01 before the chart has its data), the float's decimal value
        /// (0.01f itself is 0.00999999977...), so that prices on its grid keep its decimals.
        /// </summary>
        public double MinTickSize => (double)(decimal)(ChartData?.Symbol.MinTickSize ?? 0.01f);

        /// <summary>
        /// The step of an order's price while it is placed on the chart.
        /// </summary>
        public double PlacingOrderTickSize => MinTickSize;

        /// <summary>
        /// The price on the tick grid: the nearest step (direction 0), the step above (1) or
        /// below (-1); tickSize 0 is the symbol's.
        /// </summary>
        public double GetAdjustedPrice(double price, int direction = 0, double tickSize = 0)
        {
            if (tickSize <= 0) tickSize = MinTickSize;
            if (tickSize <= 0) return price;
            double steps = price / tickSize;
            // A hair of tolerance keeps a price already on the grid where it is.
            steps = direction > 0 ? Math.Ceiling(steps - 1e-9) : direction < 0 ? Math.Floor(steps + 1e-9) : Math.Round(steps);
            return Math.Round(steps * tickSize, 10);
        }

        /// <summary>
        /// The user's step for moving an order's price at price: the symbol's price step.
        /// </summary>
        public decimal GetCustomPriceIncrement(double price)
        {
            return (decimal)MinTickSize;
        }

        /// <summary>
        /// The order capsule being placed or dragged, or null.
        /// </summary>
        public TradeCapsule GetPlacingOrderCapsule()
        {
            var list = Capsules.TradeCapsuleList;
            return PlacingOrderDragIndex >= 0 && PlacingOrderDragIndex < list.Count ? list[PlacingOrderDragIndex] : null;
        }

        public bool CapIsBeingPlaced(TradeCapsule capsule)
        {
            return IsDraggingCapsulePlacement && capsule != null && capsule == GetPlacingOrderCapsule();
        }

        /// <summary>
        /// Widens the price range to take in the order capsules' prices (adjustTrans) and the
        /// position capsules' (adjustPos), with room for a capsule's height (8 pixels of rect).
        /// </summary>
        public void TradeCapAdjustScaleMinMax(bool adjustTrans, bool adjustPos, Rectangle rect, Rectangle clipRect, ref double yMin, ref double yMax)
        {
            double room = rect.Height > 0 ? (yMax - yMin) / rect.Height * 8 : 0;
            lock (Capsules.TradeCapsuleList)
            {
                if (adjustTrans)
                    foreach (var capsule in Capsules.TradeCapsuleList)
                        Widen(capsule.PositionPrice, room, ref yMin, ref yMax);
                if (adjustPos)
                    foreach (var capsule in Capsules.PosCapsuleList)
                        Widen(capsule.Price, room, ref yMin, ref yMax);
            }
        }

        /// <summary>
        /// Widens the price range to take in the dragged capsule's price; true when it did.
        /// </summary>
        public bool DraggedTradeCapAdjustScaleMinMax(ref double yMin, ref double yMax)
        {
            var capsule = GetPlacingOrderCapsule();
            if (capsule == null) return false;
            double min = yMin, max = yMax;
            Widen(capsule.PositionPrice, 0, ref yMin, ref yMax);
            return min != yMin || max != yMax;
        }

        private static void Widen(double price, double room, ref double yMin, ref double yMax)
        {
            if (price <= 0) return;
            yMin = Math.Min(yMin, price - room);
            yMax = Math.Max(yMax, price + room);
        }

        #region The account's orders and positions
        private void TradeManager_TransactionsChanged(MTTradeTransactions transactions)
        {
            if (transactions.AccountKey == _layout.AccountKey) UIPost(state => UpdateCapsules(), "ChartWindow.UpdateCapsules");
        }

        private void TradeManager_PositionsChanged(MTTradePositions positions)
        {
            if (positions.AccountKey == _layout.AccountKey) UIPost(state => UpdateCapsules(), "ChartWindow.UpdateCapsules");
        }

        /// <summary>
        /// The symbol's orders and positions in the chart's account (its layout's AccountKey), as
        /// the trade manager last had them: a capsule for each open order (one already on the chart
        /// keeps its place; the one dragged keeps its price), one for each position held, and a
        /// fill marker for each filled order.
        /// </summary>
        private void UpdateCapsules()
        {
            if (IsClosed || Charts == null) return;
            var orders = MTTradeManager.Current.GetTransactions(_layout.AccountKey)?.Items.Where(t => t.Symbol == StrSymbol).ToList() ?? new List<TradeTransaction>();
            var positions = MTTradeManager.Current.GetPositions(_layout.AccountKey)?.Items.Where(p => p.Symbol == StrSymbol && p.Quantity != 0).ToList() ?? new List<TradePosition>();
            lock (Capsules.TradeCapsuleList)
            {
                var dragged = Dragging == ChartDragItemType.TradeCapsule || Dragging == ChartDragItemType.TradeCapsulePrice ? GetPlacingOrderCapsule() : null;
                var old = Capsules.TradeCapsuleList.ToList();
                Capsules.TradeCapsuleList.Clear();
                foreach (var order in orders.Where(o => o.Status == "Open"))
                {
                    var cap = old.FirstOrDefault(c => c.TheTransaction.OrderID == order.OrderID) ?? new TradeCapsule();
                    cap.TheTransaction = order;
                    cap.OrderType = OrderType.Limit;
                    cap.Action = order.Action == TradeAction.BUY ? OrderAction.Buy : OrderAction.Sell;
                    if (cap != dragged)
                    {
                        cap.Price = cap.PositionPrice = order.LimitPrice;
                        cap.IsModify = false;
                    }
                    Capsules.TradeCapsuleList.Add(cap);
                }
                if (dragged != null) PlacingOrderDragIndex = Capsules.TradeCapsuleList.IndexOf(dragged);
                var oldPositions = Capsules.PosCapsuleList.ToList();
                Capsules.PosCapsuleList.Clear();
                foreach (var position in positions)
                {
                    var cap = oldPositions.FirstOrDefault(c => c.ID == position.Symbol) ?? new PosCapsule { ID = position.Symbol };
                    cap.Price = position.AvgPrice;
                    cap.Qty = position.Quantity;
                    Capsules.PosCapsuleList.Add(cap);
                }
            }
            lock (ShowFills)
            {
                ShowFills.Clear();
                foreach (var order in orders.Where(o => o.Status == "Filled"))
                    ShowFills.Add(new FillMarker { Buy = order.Action == TradeAction.BUY, Qty = order.FilledQTY, Price = order.FillPrice, Time = order.FillTime });
            }
            Charts.RefreshOverlays();
        }

        /// <summary>
        /// Sends the order of a capsule whose price was dragged, at its new price, to the broker.
        /// </summary>
        private void SendModifiedOrder(TradeCapsule cap)
        {
            var order = cap.TheTransaction;
            var modify = new Order { OrderID = order.OrderID, TargetAccountID = MTTradeManager.GetAccountIDFromKey(_layout.AccountKey), CommandType = TradeCommandType.Modify };
            modify.SetSymbol(order.Symbol);
            modify.Legs.Add(new TradeLeg { Symbol = order.Symbol, Action = order.Action, Quantity = (decimal)order.RemainingQTY, OrderType = TradeOrderType.LMT, LimitPrice = (decimal)cap.PositionPrice });
            MTTradeManager.Current.GetTradeStreamer(_layout.AccountKey, false, false)?.TradeSendCommand(modify);
        }

        /// <summary>
        /// Starts dragging the capsule at p: an order's move button moves it along the chart, the
        /// rest of an order's capsule (not its other buttons) or its price line moves its price; a
        /// position's capsule (not its close button) moves along the chart.
        /// </summary>
        private bool StartCapsuleDrag(Point p)
        {
            lock (Capsules.TradeCapsuleList)
            {
                for (int i = Capsules.TradeCapsuleList.Count - 1; i >= 0; i--)
                {
                    var cap = Capsules.TradeCapsuleList[i];
                    if (cap.RMove.Contains(p)) Dragging = ChartDragItemType.TradeCapsule;
                    else if (cap.RLine.Contains(p) || (cap.RPillInflated.Contains(p) && !new[] { cap.RInfo, cap.RPeg, cap.RCancel, cap.RTransmit }.Any(r => r.Contains(p))))
                        Dragging = ChartDragItemType.TradeCapsulePrice;
                    else continue;
                    PlacingOrderDragIndex = i;
                    DraggingRectangle = cap.RPillInflated;
                    DraggingStart = p;
                    OldMouseXY = p;
                    return true;
                }
                for (int i = Capsules.PosCapsuleList.Count - 1; i >= 0; i--)
                {
                    var cap = Capsules.PosCapsuleList[i];
                    if (cap.Price == 0 || !cap.RPill.Contains(p) || cap.RClose.Contains(p)) continue;
                    Dragging = ChartDragItemType.PosCapsule;
                    PlacingOrderDragIndex = i;
                    PlacingOrderDragID = cap.ID;
                    DraggingRectangle = cap.RPill;
                    DraggingStart = p;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Paints the order capsules at their prices, each with its price line, its text (the
        /// order) and its buttons (info, peg, move, cancel; transmit when it can), shown while the
        /// mouse is over it; the position capsules with their text and close button; the fills'
        /// marks, a buy's below its bar and a sell's above. Keeps their rectangles.
        /// </summary>
        private void PaintCapsules(Graphics g, Rectangle rect)
        {
            var axis = Charts[0].ValueAxis;
            var culture = MTSettings.AppCulture;
            lock (Capsules.TradeCapsuleList)
            {
                foreach (var cap in Capsules.TradeCapsuleList)
                {
                    int y = axis.CalcYPosValue(cap.PositionPrice);
                    string text = $"{cap.Action} {cap.TheTransaction.RemainingQTY.ToString(MTSettings.QuantityFormat, culture)} @ {cap.PositionPrice.ToString(MTSettings.PriceFormat, culture)}";
                    var size = text.Measure(OverFontNormal);
                    int b = (int)size.Height + 2, width = (int)size.Width + 4 + b * (cap.CanTransmit ? 5 : 4);
                    if (cap.XPixPos == 0) cap.XPixPos = rect.Right - width / 2 - 10;
                    var pill = new Rectangle(cap.XPixPos - width / 2, y - b / 2, width, b);
                    cap.RPillInflated = Rectangle.Inflate(pill, 4, 4);
                    cap.RLine = new Rectangle(rect.Left, y - 2, Math.Max(0, pill.Left - rect.Left), 5);
                    cap.RInfo = new Rectangle(pill.Left, pill.Top, b, b);
                    cap.REnter = new Rectangle(cap.RInfo.Right, pill.Top, (int)size.Width + 4, b);
                    cap.RPeg = new Rectangle(cap.REnter.Right, pill.Top, b, b);
                    cap.RMove = new Rectangle(cap.RPeg.Right, pill.Top, b, b);
                    cap.RCancel = new Rectangle(cap.RMove.Right, pill.Top, b, b);
                    cap.RTransmit = cap.CanTransmit ? new Rectangle(cap.RCancel.Right, pill.Top, b, b) : Rectangle.Empty;
                    var color = cap.Action == OrderAction.Buy ? Color.SeaGreen : Color.Firebrick;
                    using (var pen = new Pen(color) { DashStyle = DashStyle.Dash })
                    using (var back = new SolidBrush(Color.FromArgb(cap.ButtonShowing ? 255 : 200, ControlPaint.LightLight(color))))
                    {
                        g.DrawLine(pen, rect.Left, y, pill.Left, y);
                        g.FillRectangle(back, pill);
                        g.DrawRectangle(pen, pill);
                        g.DrawString(text, OverFontNormal, OverFontBrush, cap.REnter.Left + 2, pill.Top + 1);
                        if (cap.ButtonShowing)
                            foreach (var (button, label) in new[] { (cap.RInfo, "i"), (cap.RPeg, "P"), (cap.RMove, "↔"), (cap.RCancel, "X"), (cap.RTransmit, "T") })
                                if (button.Width > 0)
                                {
                                    g.DrawRectangle(pen, button);
                                    g.DrawString(label, OverFontBold, OverFontBrush, button.Left + 1, button.Top + 1);
                                }
                    }
                }
                foreach (var cap in Capsules.PosCapsuleList)
                {
                    int y = axis.CalcYPosValue(cap.Price);
                    string text = TRADE_GetPosFilledString(cap).TrimEnd();
                    var size = text.Measure(OverFontNormal);
                    int b = (int)size.Height + 2, width = (int)size.Width + 4 + b;
                    if (cap.XPixPos == 0) cap.XPixPos = rect.Left + MinBoxWidth + width / 2 + 20;
                    cap.RPill = new Rectangle(cap.XPixPos - width / 2, y - b / 2, width, b);
                    cap.RFilled = new Rectangle(cap.RPill.Left, cap.RPill.Top, width - b, b);
                    cap.RClose = new Rectangle(cap.RFilled.Right, cap.RPill.Top, b, b);
                    g.FillRectangle(Brushes.LightSteelBlue, cap.RPill);
                    g.DrawRectangle(cap.HoverClose ? Pens.Red : Pens.SteelBlue, cap.RPill);
                    g.DrawString(text, OverFontNormal, OverFontBrush, cap.RPill.Left + 2, cap.RPill.Top + 1);
                    g.DrawString("X", OverFontBold, OverFontBrush, cap.RClose.Left + 1, cap.RClose.Top + 1);
                }
            }
            lock (ShowFills)
                foreach (var fill in ShowFills)
                {
                    int bar = BarOfTime(fill.Time);
                    if (bar < 0) continue;
                    var candle = ChartData.ChartCandles[bar];
                    float x = Charts[0].TheChart.Axes.Bottom.CalcXPosValue(ChartData.IndexToX(bar)) - 4;
                    fill.Top = fill.Buy ? RectangleF.Empty : new RectangleF(x, axis.CalcYPosValue(candle.High) - 12, 8, 8);
                    fill.Bot = fill.Buy ? new RectangleF(x, axis.CalcYPosValue(candle.Low) + 4, 8, 8) : RectangleF.Empty;
                    g.FillRectangle(fill.Buy ? Brushes.SeaGreen : Brushes.Firebrick, fill.Buy ? fill.Bot : fill.Top);
                }
        }

        /// <summary>
        /// The bar holding a time (UTC): the last bar starting at or before it; -1 for none.
        /// </summary>
        private int BarOfTime(DateTime utc)
        {
            int bar = -1;
            for (int i = 0; i < ChartData.ChartCandles.Count; i++)
                if (ChartData.ChartXToOrig(ChartData.IndexToX(i)) <= utc.Ticks) bar = i;
            return bar;
        }
        #endregion

        /// <summary>
        /// Logs a mouse position the chart sets.
        /// </summary>
        public void LogSettingMousePosition(string reason, Point screenPoint)
        {
            if (MTLogging.Level(10)) Trace.WriteLine($"CHART SET MOUSE {reason}: {screenPoint}", "~INF~");
        }

        /// <summary>
        /// The position capsule's hint: its quantity and price, ending in a line break.
        /// </summary>
        public string TRADE_GetPosFilledString(PosCapsule capsule)
        {
            return $"Position {capsule.Qty.ToString(MTSettings.QuantityFormat, MTSettings.AppCulture)} @ {capsule.Price.ToString(MTSettings.PriceFormat, MTSettings.AppCulture)}\r\n";
        }
    }
}
