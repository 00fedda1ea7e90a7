using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using C1.Win.C1SuperTooltip;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests
{
	/// <summary>
	/// The chart window's mouse: hovers and drags on a chart window the layout opens, over the
	/// ticks of ChartWindowTests.
	/// </summary>
	public partial class ChartWindowTests
	{
		private ChartWindow Open(MTLayoutChart layout) => (ChartWindow)_fx.App.OpenContentWindow(layout);

		/// <summary>
		/// The pixel of a bar's value and a price (a value) on a pane.
		/// </summary>
		private static Point At(ChartWindow window, int pane, double x, double price) =>
			new Point(Pane(window, pane).Axes.Bottom.CalcXPosValue(x), Charts(window)[pane].ValueAxis.CalcYPosValue(price));

		private static double Bar(ChartWindow window, int bar) => Data(window).IndexToX(bar);

		/// <summary>
		/// A mouse event on a pane as the user makes it: the pointer there (the moves the display
		/// sends go first), then the event.
		/// </summary>
		private static void Mouse(ChartWindow window, int pane, string what, Point p, MouseButtons button = MouseButtons.None)
		{
			var chart = Pane(window, pane);
			Cursor.Position = chart.PointToScreen(p);
			Application.DoEvents();
			AppFixture.Call(chart, "On" + what, new MouseEventArgs(button, what == "MouseDown" ? 1 : 0, p.X, p.Y, 0));
		}

		/// <summary>
		/// Presses at from, moves halfway and then to to, and with release lets go there.
		/// </summary>
		private static void Drag(ChartWindow window, int pane, Point from, Point to, MouseButtons button = MouseButtons.Left, bool release = true)
		{
			Mouse(window, pane, "MouseDown", from, button);
			Mouse(window, pane, "MouseMove", new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2), button);
			Mouse(window, pane, "MouseMove", to, button);
			if (release) Mouse(window, pane, "MouseUp", to, button);
		}

		private static Point Offset(Point p, int dx, int dy) => new Point(p.X + dx, p.Y + dy);

		private static ChartScrollBar ScrollBar(ChartWindow window) => AppFixture.Field<ChartScrollBar>(window, "MainScrollBar");

		private static Rectangle Plot(ChartWindow window, int pane) => Pane(window, pane).Chart.AdjustedChartRect;

		/// <summary>
		/// The hint the window's tooltip shows (its lines joined by &lt;BR&gt;); null while it is hidden.
		/// </summary>
		private static string Hint(ChartWindow window)
		{
			var popup = AppFixture.Field<Form>(AppFixture.Field<C1SuperTooltip>(window, "ChartToolTip"), "_popup");
			return popup?.Visible == true ? ((string)popup.GetType().GetProperty("PlainText").GetValue(popup)).Replace(Environment.NewLine, "<BR>") : null;
		}

		[Fact]
		public void ADrawingIsMovedAndItsPointEditedAndTheLayoutKeepsIt()
		{
			Store("DMOV");
			var line = new ChartDrawItem_Line();
			var layout = new MTLayoutChart { Symbol = "DMOV", Drawings = { line } };
			var window = Open(layout);
			line.Coords[0] = new ChartXY { X = Bar(window, 1), Y = 100 };
			line.Coords[1] = new ChartXY { X = Bar(window, 3), Y = 101.5 };
			var bottom = Pane(window, 0).Axes.Bottom;
			var axis = Charts(window)[0].ValueAxis;
			Point p0 = At(window, 0, Bar(window, 1), 100), p1 = At(window, 0, Bar(window, 3), 101.5);
			// The line's middle moves the whole line.
			Drag(window, 0, new Point((p0.X + p1.X) / 2, (p0.Y + p1.Y) / 2), Offset(new Point((p0.X + p1.X) / 2, (p0.Y + p1.Y) / 2), 20, 15));
			var moved = layout.Drawings.Single();
			Assert.Same(Charts(window)[0].ChartDrawItems.Single(), moved);
			Assert.Equal(new[] { bottom.CalcPosPoint(p0.X + 20), axis.CalcPosPoint(p0.Y + 15), bottom.CalcPosPoint(p1.X + 20), axis.CalcPosPoint(p1.Y + 15) },
				new[] { moved.Coords[0].X, moved.Coords[0].Y, moved.Coords[1].X, moved.Coords[1].Y });

			// The line stays selected: its point shows the size cursor and moves alone.
			p1 = Offset(p1, 20, 15);
			Mouse(window, 0, "MouseMove", p1);
			Assert.Equal(Cursors.SizeAll, Pane(window, 0).Cursor);
			Drag(window, 0, p1, Offset(p1, -10, 25));
			var edited = layout.Drawings.Single();
			Assert.Equal(moved.Coords[0], edited.Coords[0]);
			Assert.Equal(new[] { bottom.CalcPosPoint(p1.X - 10), axis.CalcPosPoint(p1.Y + 25) }, new[] { edited.Coords[1].X, edited.Coords[1].Y });
		}

		[Fact]
		public void ADrawingIsRotatedAroundItsCentreByItsHandle()
		{
			Store("DROT");
			var line = new ChartDrawItem_Line();
			var layout = new MTLayoutChart { Symbol = "DROT", Drawings = { line } };
			var window = Open(layout);
			line.Coords[0] = new ChartXY { X = Bar(window, 1), Y = 100 };
			line.Coords[1] = new ChartXY { X = Bar(window, 3), Y = 100 };
			Point p0 = At(window, 0, Bar(window, 1), 100), p1 = At(window, 0, Bar(window, 3), 100);
			var centre = new Point((p0.X + p1.X) / 2, p0.Y);
			// The handle above the centre, taken to its right, turns the line a quarter.
			Drag(window, 0, Offset(centre, 0, -ChartDrawItem.RotateHandleDistance), Offset(centre, ChartDrawItem.RotateHandleDistance, 0));
			var rotated = layout.Drawings.Single();
			Assert.InRange(rotated.RotateAngle, Math.PI / 2 - 0.05, Math.PI / 2 + 0.05);
			Assert.Equal(line.Coords, rotated.Coords);
			Assert.InRange(rotated.RotatedPixelCoord[0].Y, centre.Y - (p1.X - p0.X) / 2 - 1, centre.Y - (p1.X - p0.X) / 2 + 1);
		}

		[Fact]
		public void AnEnvelopeRowDraggedPastTheMiddleRowMirrorsTheOtherRow()
		{
			Store("ENVL");
			var envelope = new ChartDrawItem_Envelope();
			var layout = new MTLayoutChart { Symbol = "ENVL", Drawings = { envelope } };
			var window = Open(layout);
			var rows = new[] { 101, 102, 100.0 };
			for (int row = 0; row < 3; row++) envelope.Coords[row] = new ChartXY { X = Bar(window, row + 1), Y = rows[row] };
			var axis = Charts(window)[0].ValueAxis;
			// Row 1's left end is taken below the middle row; the price is on the tick grid.
			var from = At(window, 0, Bar(window, 1), 102);
			var to = At(window, 0, Bar(window, 1), 100.5);
			Drag(window, 0, from, to);
			var moved = layout.Drawings.Single();
			double row1 = Math.Round(axis.CalcPosPoint(to.Y), 2);
			Assert.Equal(new[] { 101, row1 }, new[] { moved.Coords[0].Y, moved.Coords[1].Y });
			// Row 2 goes to the other side of row 0, as far from it as it was.
			int pix0 = axis.CalcYPosValue(101);
			Assert.Equal(axis.CalcPosPoint(pix0 - (axis.CalcYPosValue(100) - pix0)), moved.Coords[2].Y, 6);
		}

		[Fact]
		public void TheZoomRectangleShowsItsBars()
		{
			Store("ZOOM");
			var window = Open("ZOOM");
			var main = Pane(window, 0);
			int y = Plot(window, 0).Top + 30;
			var from = new Point(main.Axes.Bottom.CalcXPosValue(Bar(window, 1)) - 2, y);
			var to = new Point(main.Axes.Bottom.CalcXPosValue(Bar(window, 2)) + 2, y);
			Drag(window, 0, from, to, MouseButtons.Right, false);
			// While it is dragged it spans the lows and highs of its bars.
			Assert.Equal(new[] { 99.5, 102 }, new[] { AppFixture.Field<ChartXY>(window, "ZoomStart").Y, AppFixture.Field<ChartXY>(window, "ZoomEnd").Y });
			Mouse(window, 0, "MouseUp", to, MouseButtons.Right);
			Assert.False(Get<bool>(window, "DragZooming"));
			Assert.Equal(2, Get<int>(window, "VisibleBars"));
			Assert.Equal(2 * Data(window).XPerBar, ScrollBar(window).Span);
			Assert.InRange(main.Axes.Bottom.Minimum, Bar(window, 0) + 1, Bar(window, 1));
			Assert.InRange(main.Axes.Bottom.Maximum, Bar(window, 2), Bar(window, 3) - 1);
		}

		[Fact]
		public void DraggingTheChartScrollsItsView()
		{
			var data = _fx.App.SDATA.AddSymbolItem("SCRL");
			for (int i = 0; i < 100; i++) AddTick(data, Monday.AddMinutes(i), 100 + i % 5, 10, false);
			var window = Open("SCRL");
			var bottom = Pane(window, 0).Axes.Bottom;
			double min = bottom.Minimum, perPixel = (bottom.Maximum - bottom.Minimum) / Plot(window, 0).Width;
			var from = new Point(Plot(window, 0).Left + 300, Plot(window, 0).Bottom - 30);
			Drag(window, 0, from, Offset(from, 120, 0), release: false);
			Assert.True(Get<bool>(window, "DragScrolling"));
			// The scroll bar has 10000 steps over its room (42 bars).
			Assert.InRange(bottom.Minimum, min - 120 * perPixel - 252, min - 120 * perPixel + 252);
			Assert.Equal(bottom.Minimum + Data(window).XPerBar / 2, ScrollBar(window).Position, 3);
			Mouse(window, 0, "MouseUp", Offset(from, 120, 0), MouseButtons.Left);
			Assert.False(Get<bool>(window, "DragScrolling"));
		}

		[Fact]
		public void DraggingAnAxisRescalesIt()
		{
			Store("AXDR");
			var window = Open("AXDR");
			var rect = Plot(window, 0);
			var axis = Charts(window)[0].ValueAxis;
			double min = axis.Minimum, max = axis.Maximum;
			// The price axis widens 1% a pixel down from where the drag starts (out of the press's box).
			var press = new Point(rect.Right + 10, rect.Top + rect.Height / 2);
			Drag(window, 0, press, Offset(press, 0, 30));
			Assert.Equal((max - min) * Math.Pow(1.01, 15), axis.Maximum - axis.Minimum, 6);
			Assert.Equal((max + min) / 2, (axis.Maximum + axis.Minimum) / 2, 6);
			Assert.False(Get<bool>(window, "IsAxisDragging"));

			// The bottom axis shows more bars dragged left; they stay the view's bars.
			press = new Point(rect.Left + rect.Width / 2, rect.Bottom + 5);
			Drag(window, 0, press, Offset(press, -40, 0));
			Assert.Equal(73, Get<int>(window, "VisibleBars"));
			Assert.Equal(73 * Data(window).XPerBar, ScrollBar(window).Span);
		}

		[Fact]
		public void TheTraceBoxIsDraggedWhereTheMouseTakesIt()
		{
			Store("TBOX");
			var window = Open("TBOX");
			MoveTo(window, 0, 2);
			var traceBox = Get<ChartBoxBase>(window, "TraceDragBox");
			var box = traceBox.Bounds;
			Assert.True(traceBox.Visible);
			Drag(window, 0, new Point(box.Left + 20, box.Top + 20), new Point(box.Left + 80, box.Top + 60));
			Assert.Equal(Offset(box.Location, 60, 40), traceBox.Location);
			Assert.Equal(ChartDragItemType.None, Get<ChartDragItemType>(window, "Dragging"));
		}

		[Fact]
		public void APaintbarIsHighlightedUnderTheMouseAndItsLegendShowsItsErrors()
		{
			Store("PBAR");
			MTSettings.CHART_IndSelectHighlight = true;
			var window = Open(new MTLayoutChart { Symbol = "PBAR", Paintbars = { "Close > Open", "Close >" } });
			Draw(Pane(window, 0));
			var indicators = Charts(window)[0].Indicators;
			// Bar 2 closed above its open, bar 1 did not.
			Mouse(window, 0, "MouseMove", At(window, 0, Bar(window, 1), 100));
			Assert.Equal(-1, AppFixture.Field<int>(window, "MouseOverLegend"));
			Mouse(window, 0, "MouseMove", At(window, 0, Bar(window, 2), 101));
			Assert.Equal(0, AppFixture.Field<int>(window, "MouseOverLegend"));
			Assert.True(indicators[0].Indicator.Highlighted);

			var legend = indicators[1].LegendRect;
			Assert.NotEmpty(indicators[1].CompileErrors);
			Mouse(window, 0, "MouseMove", new Point(legend.Left + 5, legend.Top + 5));
			Assert.False(indicators[0].Indicator.Highlighted);
			Assert.True(AppFixture.Pump(() => Hint(window) == indicators[1].CompileErrors));

			// The mouse leaves the chart: nothing stays highlighted or hinted.
			Cursor.Position = new Point(window.Right + 50, window.Bottom + 50);
			AppFixture.Call(Pane(window, 0), "OnMouseLeave", EventArgs.Empty);
			Assert.Null(Hint(window));
			Assert.False(indicators[1].Indicator.Highlighted);
			Assert.Equal(-1, AppFixture.Field<int>(window, "MouseOverLegend"));
		}

		[Fact]
		public void TheHaltBoxShowsTheHaltsHint()
		{
			Store("HALT");
			Halts.SetHalt("HALT", "Halted: news pending");
			var window = Open("HALT");
			Draw(Pane(window, 0));
			var halt = Charts(window)[0].HaltRect;
			Mouse(window, 0, "MouseMove", new Point(halt.Left + 3, halt.Top + 3));
			Assert.Equal(-98, AppFixture.Field<int>(window, "MouseOverLegend"));
			Assert.True(AppFixture.Pump(() => Hint(window) == "Halted: news pending"));
		}

		[Fact]
		public void ThePriceTooltipAndTheCrossHairFollowTheMouseOnEachPane()
		{
			Store("PTIP");
			var window = Open("PTIP");
			var tip = (Control)typeof(ToolTip).GetField("tooltip_window", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AppFixture.Field<ToolTip>(window, "PriceToolTip"));
			foreach (int pane in new[] { 0, 1 })
			{
				var p = At(window, pane, Bar(window, 2), 0);
				p.Y = Plot(window, pane).Top + Plot(window, pane).Height / 3;
				Mouse(window, pane, "MouseMove", p);
				Assert.Equal(Charts(window)[pane].ValueAxis.CalcPosPoint(p.Y).NiceFormat(), tip.Text);
				Assert.Equal(pane, Get<int>(window, "TraceChartIndex"));
				foreach (int other in new[] { 0, 1 })
				{
					Draw(Pane(window, other));
					Assert.Equal(p.X, LineX(window));
					Assert.Equal(other == pane ? p.Y : -1, AppFixture.Field<int>(window, "OverlayHorizLineY"));
				}
			}
		}

		[Fact]
		public void BeforeTheChartIsLoadedTheMouseIsIgnored()
		{
			Store("NOTL");
			var window = new ChartWindow(new MTLayoutChart { Symbol = "NOTL" });
			AppFixture.Call(AppFixture.Field<Steema.TeeChart.TChart>(window, "mainChart"), "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 30, 40, 0));
			Assert.False(window.IsLoaded);
			Assert.Equal(Point.Empty, Get<Point>(window, "MouseXY"));
			Assert.False(Get<bool>(window, "WindowIsTraceActivated"));
			window.Dispose();
		}

		/// <summary>
		/// A quote as the streamer takes it in: its time, the last price with the day's high and
		/// low, its tick, then the change event.
		/// </summary>
		private void Quote(SymbolData data, DateTime time, double last, double high, double low)
		{
			data.TimeStamp = time;
			data.Last = last;
			data.High = high;
			data.Low = low;
			AddTick(data, time, last, 1);
		}

		[Fact]
		public void APriceAlertShowsItsHintAndDraggedHoldsItsNewLevelAndItsTriggerShowsInTheLog()
		{
			var data = Store("PALR");
			Quote(data, Monday.AddSeconds(170), 101, 102, 98);
			var alert = new MTAlertBase { ID = "PALR1", Desc = "Mid-range", AlertType = MTAlertType.CrossingUpRangePercent | MTAlertType.CrossingDownRangePercent, MainPrice = 50, internalSymbols = "PALR" };
			_fx.App.AlertMgr.AddAlert(alert);
			try
			{
				var window = Open("PALR");
				Draw(Pane(window, 0));
				// Half way from the day's low to its high, 100; its label shows the alert's hint.
				var label = Rectangle.Round(Get<DisplayedAlertList>(window, "DisplayedAlerts").Single().Rect);
				Assert.InRange(label.Top + label.Height / 2 - Charts(window)[0].ValueAxis.CalcYPosValue(100), -1, 1);
				Mouse(window, 0, "MouseMove", new Point(label.Left + 5, label.Top + label.Height / 2));
				Assert.True(AppFixture.Pump(() => Hint(window) == "Alert: Mid-range<BR>at " + 100.0.NiceFormat()));
				Assert.True(Charts(window)[0].Indicators.Last().Indicator.Highlighted);

				// Dragged up to 100.80 (on the tick grid), the alert is at 70% of the day's range.
				var from = new Point(label.Left + 5, Charts(window)[0].ValueAxis.CalcYPosValue(100));
				Drag(window, 0, from, new Point(from.X, Charts(window)[0].ValueAxis.CalcYPosValue(100.8)));
				Assert.Equal(70, _fx.App.AlertMgr.Alerts.Single(a => a.ID == "PALR1").MainPrice, 3);
				// A fall from 101 to 100.50 crosses the new level, not the old one.
				Quote(data, Monday.AddSeconds(190), 100.5, 102, 98);
				var logged = _fx.App.AlertMgr.Log.Last();
				Assert.StartsWith("Mid-range: PALR CrossingDown", logged.Desc);
				Assert.True(AppFixture.Pump(() => Data(window).ChartCandles.Count == 5));
				Draw(Pane(window, 0));
				var mark = Rectangle.Round(Charts(window)[0].DisplayedAlertLog.Single().DispList.Single().BarMark);
				Mouse(window, 0, "MouseMove", new Point(mark.Left + 5, mark.Top + 5));
				var shown = TimeZoneInfo.ConvertTimeFromUtc(Monday.AddSeconds(190), TimeZoneInfo.Local);
				Assert.True(AppFixture.Pump(() => Hint(window) == $"Alert {shown:MMM d, HH:mm:ss}<BR><BR>{logged.Desc}"));
			}
			finally
			{
				_fx.App.AlertMgr.RemoveAlert("PALR1");
				// The data streamer the alert subscribed at goes with it.
				_fx.App.StreamSys.GetStreamer("TORREREN", null, null, true, "test").Dispose();
			}
		}

		/// <summary>
		/// The broker (MarketServerStub: the symbol at 98 on Friday, at 100 on Monday at 9:31 Eastern, account ACC1)
		/// and a trading streamer as a login leaves it; the orders are placed, then the test runs on
		/// a chart window of the layout's symbol in the account, over the stored ticks unless the
		/// layout names a streamer.
		/// </summary>
		private void Trading(string symbol, Action<ChartWindow> test, params TradeLeg[] orders) => Trading(new MTLayoutChart { Symbol = symbol }, test, orders);

		private void Trading(MTLayoutChart layout, Action<ChartWindow> test, params TradeLeg[] orders)
		{
			string symbol = layout.Symbol;
			Market($"{symbol},{Friday:s}Z,98,5\n{symbol},{Monday.AddSeconds(70):s}Z,100,100\n", () =>
			{
				var streamer = _fx.StartTradeStreamer();
				try
				{
					foreach (var leg in orders)
					{
						leg.Symbol = symbol;
						streamer.TradeSendCommand(new Order { TargetAccountID = "ACC1", Legs = { leg } });
					}
					Assert.True(AppFixture.Pump(() => MTTradeManager.Current.GetTransactions("ALARICL:ACC1")?.Items.Count(t => t.Symbol == symbol) == orders.Length));
					if (layout.StreamerID == null) Store(symbol);
					layout.AccountKey = "ALARICL:ACC1";
					test(Open(layout));
				}
				finally
				{
					streamer.Dispose();
				}
			});
		}

		private static TradeLeg Buy(double qty, double limit = 0) =>
			new TradeLeg { Action = TradeAction.BUY, Quantity = (decimal)qty, OrderType = limit == 0 ? TradeOrderType.MKT : TradeOrderType.LMT, LimitPrice = (decimal)limit };

		private static Point Centre(Rectangle r) => new Point(r.Left + r.Width / 2, r.Top + r.Height / 2);

		[Fact]
		public void CapsulesShowTheirButtonsAndHintsAndAFillItsHint()
		{
			Trading("CAPH", window =>
			{
				Draw(Pane(window, 0));
				var capsules = Get<ChartTradeCapsules>(window, "Capsules");
				var order = capsules.TradeCapsuleList.Single();
				var position = capsules.PosCapsuleList.Single();
				Assert.Equal(new[] { 99, 100.0 }, new[] { order.PositionPrice, position.Price });
				Mouse(window, 0, "MouseMove", Centre(order.RMove));
				Assert.True(order.ButtonShowing);
				Assert.True(AppFixture.Pump(() => Hint(window) == "Move Order Horizontally"));
				Mouse(window, 0, "MouseMove", Centre(position.RClose));
				Assert.False(order.ButtonShowing);
				Assert.True(AppFixture.Pump(() => Hint(window) == "Close Position"));
				// The market order's fill, on Monday's second bar.
				Draw(Pane(window, 0));
				var fill = Rectangle.Round(Get<List<FillMarker>>(window, "ShowFills").Single().Bot);
				Assert.Equal(Pane(window, 0).Axes.Bottom.CalcXPosValue(Bar(window, 2)), fill.Left + 4);
				Mouse(window, 0, "MouseMove", Centre(fill));
				Assert.True(AppFixture.Pump(() => Hint(window) == "Bought 10 @ 100.00"));
			}, Buy(10), Buy(5, 99));
		}

		[Fact]
		public void CapsulesAreMovedAlongTheChart()
		{
			Trading("CAPM", window =>
			{
				Draw(Pane(window, 0));
				var capsules = Get<ChartTradeCapsules>(window, "Capsules");
				var order = capsules.TradeCapsuleList.Single();
				var position = capsules.PosCapsuleList.Single();
				int orderX = order.XPixPos, positionX = position.XPixPos;
				Drag(window, 0, Centre(order.RMove), Offset(Centre(order.RMove), -60, 0));
				Assert.Equal(orderX - 60, order.XPixPos);
				Assert.Equal(Data(window).ChartXToOrig(Pane(window, 0).Axes.Bottom.CalcPosPoint(orderX - 60)), order.XPos);
				Drag(window, 0, Centre(position.RFilled), Offset(Centre(position.RFilled), 40, 0));
				Assert.Equal(positionX + 40, position.XPixPos);
				Assert.Equal(99, order.PositionPrice);
			}, Buy(10), Buy(5, 99));
		}

		[Fact]
		public void AnOrdersPriceDraggedToTheChartsEdgeWidensThePriceAxisAndModifiesTheOrderAtTheBrokerOnTheTickGrid()
		{
			// The chart opens before its tick comes from the market server.
			Trading(new MTLayoutChart { Symbol = "CAPP", StreamerID = "TORREREN" }, window =>
			{
				Assert.True(AppFixture.Pump(() => Data(window).ChartCandles.Count == 2));
				Draw(Pane(window, 0));
				var axis = Charts(window)[0].ValueAxis;
				double min = axis.Minimum;
				var order = Get<ChartTradeCapsules>(window, "Capsules").TradeCapsuleList.Single();
				// At the bottom edge the capsule would be cut off: the axis takes it in.
				Drag(window, 0, Centre(order.REnter), new Point(Centre(order.REnter).X, Plot(window, 0).Bottom));
				double price = order.PositionPrice;
				Assert.InRange(price, min - 0.5, 98);
				Assert.Equal(Math.Round(price, 2), price);
				Assert.True(AppFixture.Pump(() => axis.Minimum < min));
				Assert.True(AppFixture.Pump(() => MTTradeManager.Current.GetTransactions("ALARICL:ACC1").Items.Single(t => t.Symbol == "CAPP").LimitPrice == price));
				Assert.True(AppFixture.Pump(() => !order.IsModify));
			}, Buy(5, 99));
		}
	}
}
