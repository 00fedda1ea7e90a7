using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Stubs;
using PRIRONOR.Util;
using Steema.TeeChart;
using Xunit;

namespace PRIRONOR.Tests
{
	/// <summary>
	/// The chart window as the layout opens it, over ticks written to SData: its bars, its trace
	/// overlay, UnOverlap and its axes.
	/// </summary>
	[Collection("App")]
	public partial class ChartWindowTests : IDisposable
	{
		private static readonly DateTime Friday = new DateTime(2024, 3, 1, 15, 0, 0, DateTimeKind.Utc);
		private static readonly DateTime Monday = new DateTime(2024, 3, 4, 14, 30, 0, DateTimeKind.Utc);
		/// <summary>
		/// Two ticks on Friday, six on Monday from 9:30 Eastern: (seconds after the day's first
		/// minute, price, size).
		/// </summary>
		private static readonly (DateTime, double, double)[] Ticks =
		{
			(Friday, 98, 5), (Friday.AddSeconds(30), 98.5, 5),
			(Monday.AddSeconds(5), 100, 100), (Monday.AddSeconds(40), 101.5, 50), (Monday.AddSeconds(50), 99.5, 10),
			(Monday.AddSeconds(70), 100.5, 20), (Monday.AddSeconds(80), 102, 30), (Monday.AddSeconds(150), 101, 40),
		};
		private readonly AppFixture _fx;

		public ChartWindowTests(AppFixture fixture)
		{
			_fx = fixture;
		}

		public void Dispose()
		{
			foreach (var window in Application.OpenForms.OfType<ChartWindow>().ToArray()) window.Close();
		}

		private SymbolData Store(string symbol)
		{
			var data = _fx.App.SDATA.AddSymbolItem(symbol);
			foreach (var (time, price, size) in Ticks) AddTick(data, time, price, size, false);
			return data;
		}

		/// <summary>
		/// A tick as the streamer takes it in: into the symbol's ticks, then the change event.
		/// </summary>
		private void AddTick(SymbolData data, DateTime time, double price, double size, bool raise = true)
		{
			data.AddTick(new TickQuote { QuoteTimeTicks = time.Ticks / TimeSpan.TicksPerMillisecond, Price = (float)price, Size = (float)size });
			if (raise) _fx.App.SDATA.OnSymbolChanged(data, SymbolDataChangeType.QuoteUpdate);
		}

		private ChartWindow Open(string symbol, long candleSize = TimeSpan.TicksPerMinute, int candleTicks = 0) =>
			(ChartWindow)_fx.App.OpenContentWindow(new MTLayoutChart { Symbol = symbol, CandleSize = candleSize, CandleTicks = candleTicks });

		/// <summary>
		/// The window's private property of that name.
		/// </summary>
		private static T Get<T>(ChartWindow window, string name) => (T)AppFixture.Call(window, "get_" + name);

		private static ChartPaneList Charts(ChartWindow window) => Get<ChartPaneList>(window, "Charts");

		private static ChartDataObject Data(ChartWindow window) => Get<ChartDataObject>(window, "ChartData");

		private static TChart Pane(ChartWindow window, int index) => Charts(window)[index].TheChart;

		private static double[][] Bars(ChartWindow window) =>
			Data(window).ChartCandles.Select(c => new[] { c.Open, c.High, c.Low, c.Close, c.Volume }).ToArray();

		/// <summary>
		/// Moves the mouse (and the screen's pointer) onto a pane over a bar, as the user does.
		/// </summary>
		private static void MoveTo(ChartWindow window, int pane, int bar)
		{
			var chart = Pane(window, pane);
			int x = chart.Axes.Bottom.CalcXPosValue(Data(window).IndexToX(bar));
			int y = chart.Chart.AdjustedChartRect.Top + chart.Chart.AdjustedChartRect.Height / 3;
			Cursor.Position = chart.PointToScreen(new Point(x, y));
			AppFixture.Call(chart, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
		}

		private static Bitmap Draw(Control control)
		{
			var bmp = new Bitmap(control.Width, control.Height);
			control.DrawToBitmap(bmp, new Rectangle(Point.Empty, control.Size));
			return bmp;
		}

		/// <summary>
		/// Whether the painted box at (x, y) shows the lines as the overlay paints them: each line
		/// centred in a box as wide as the widest line plus 3.
		/// </summary>
		private static bool BoxShows(ChartWindow window, Bitmap painted, int centreX, int y, params string[] lines)
		{
			var font = AppFixture.Field<Font>(window, "OverFontNormal");
			int lineHeight = LineHeight(window);
			int width = lines.Max(l => Convert.ToInt32(l.Measure(font).Width)) + 3;
			int x = Math.Min(Math.Max(0, centreX - width / 2), Pane(window, 0).Chart.AdjustedChartRect.Right - width);
			using (var expected = new Bitmap(painted.Width, painted.Height))
			using (var g = Graphics.FromImage(expected))
			{
				g.FillRectangle(AppFixture.Field<Brush>(window, "OverBackBrush"), x, y, width, lineHeight * lines.Length);
				g.DrawRectangle(AppFixture.Field<Pen>(window, "OverBackPen"), x, y, width, lineHeight * lines.Length);
				for (int i = 0; i < lines.Length; i++)
					g.DrawString(lines[i], font, AppFixture.Field<Brush>(window, "OverFontBrush"), x + (width - Convert.ToInt32(lines[i].Measure(font).Width)) / 2, y + lineHeight * i);
				for (int px = x; px <= Math.Min(x + width, painted.Width - 1); px++)
					for (int py = y; py <= Math.Min(y + lineHeight * lines.Length, painted.Height - 1); py++)
						if (expected.GetPixel(px, py) != painted.GetPixel(px, py)) return false;
			}
			return true;
		}

		private static int LineHeight(ChartWindow window) => Convert.ToInt32("A".Measure(AppFixture.Field<Font>(window, "OverFontBold")).Height);

		/// <summary>
		/// Where the trace's line down the panes is painted.
		/// </summary>
		private static int LineX(ChartWindow window) => AppFixture.Field<int>(window, "OverlayVertLineX");

		private static string[] Shown(DateTime utc)
		{
			var local = TimeZoneInfo.ConvertTimeFromUtc(utc, TimeZoneInfo.Local);
			var format = MTSettings.AppCulture.DateTimeFormat;
			return new[] { format.GetShortestDayName(local.DayOfWeek) + " " + local.ToString(format.ShortDatePattern), local.ToString("HH:mm:ss") };
		}

		[Fact]
		public void TimeChartHasTheBarsOfItsTicksAndNewQuotesChangeTheLastBar()
		{
			var data = Store("CHRT");
			var window = Open("CHRT");
			Assert.True(window.IsLoaded);
			Assert.Equal(new[]
			{
				new[] { 98, 98.5, 98, 98.5, 10 },
				new[] { 100, 101.5, 99.5, 99.5, 160 },
				new[] { 100.5, 102, 100.5, 102, 50 },
				new[] { 101, 101, 101, 101, 40.0 },
			}, Bars(window));
			// Monday's first bar follows Friday's last one on the chart's time axis, and maps back
			// to its real time.
			var candles = Data(window).ChartCandles;
			Assert.Equal(60000, candles[1].Timestamp - candles[0].Timestamp);
			Assert.Equal(Monday.Ticks, Data(window).ChartXToOrig(candles[1].Timestamp));
			Assert.Equal(new[] { 98, 102.0 }, new[] { Data(window).Offsets[0].DayLow, Data(window).Offsets[1].DayHigh });

			AddTick(data, Monday.AddSeconds(160), 103, 5);
			Assert.True(AppFixture.Pump(() => candles.Last().Close == 103));
			Assert.Equal(new[] { 101, 103, 101, 103, 45.0 }, Bars(window).Last());
			Assert.Equal(4, Charts(window).MainSeries.Count);
			AddTick(data, Monday.AddSeconds(185), 102.5, 1);
			Assert.True(AppFixture.Pump(() => Charts(window).MainSeries.Count == 5));
			Assert.Equal(new[] { 102.5, 102.5, 102.5, 102.5, 1.0 }, Bars(window).Last());
		}

		/// <summary>
		/// The market server (MarketServerStub on FeedURL, the broker of ACC1) replaying the rows
		/// (symbol,time,price,size) and the TORREREN streamer as a login leaves it, for the test.
		/// </summary>
		private void Market(string rows, Action test)
		{
			string quotes = Path.Combine(_fx.Root, Guid.NewGuid() + ".csv");
			File.WriteAllText(quotes, rows);
			var market = new MarketServerStub(new Uri(_fx.FeedURL).Port, quotes);
			market.AddAccount("ACC1", 100000);
			market.Start();
			var feed = _fx.App.StreamSys.GetStreamer("TORREREN", null, null, true, "test");
			AppFixture.Call(feed.StreamerScript, "LoginAccepted", (string)null);
			try
			{
				test();
			}
			finally
			{
				feed.Dispose();
				market.Stop();
			}
		}

		[Fact]
		public void ChartsOpenedBeforeTheirTicksShowTheirBarsWhenTheyCome()
		{
			// No ticks are stored: four come with the backfill, the fifth 2 s later, in the next minute.
			Market("LATE,2024-03-04T14:30:58Z,100,10\nLATE,2024-03-04T14:30:58Z,101,20\nLATE,2024-03-04T14:30:58Z,99,5\nLATE,2024-03-04T14:30:58Z,99.5,5\nLATE,2024-03-04T14:31:00Z,102,7\n", () =>
			{
				var minute = Open(new MTLayoutChart { Symbol = "LATE", StreamerID = "TORREREN" });
				var ticks = Open(new MTLayoutChart { Symbol = "LATE", StreamerID = "TORREREN", CandleTicks = 3 });
				Assert.True(AppFixture.Pump(() => Bars(minute).Length == 2 && Bars(ticks).Length == 2 && Bars(ticks)[1].Last() == 12));
				Assert.Equal(new[] { new[] { 100, 101, 99, 99.5, 40 }, new[] { 102, 102, 102, 102, 7.0 } }, Bars(minute));
				Assert.Equal(new[] { new[] { 100, 101, 99, 99, 35.0 }, new[] { 99.5, 102, 99.5, 102, 12.0 } }, Bars(ticks));
				// Each paints, and its view ends at its last bar.
				foreach (var window in new[] { minute, ticks })
				{
					Draw(Pane(window, 0));
					Assert.InRange(Data(window).IndexToX(1), Pane(window, 0).Axes.Bottom.Minimum, Pane(window, 0).Axes.Bottom.Maximum);
				}
			});
		}

		[Fact]
		public void TickChartHasBarsOfItsTicksWithinADay()
		{
			Store("TCKS");
			var window = Open("TCKS", candleTicks: 2);
			Assert.False(Data(window).ChartIsTimeBased);
			Assert.Equal(new[]
			{
				new[] { 98, 98.5, 98, 98.5, 10 },
				new[] { 100, 101.5, 100, 101.5, 150 },
				new[] { 99.5, 100.5, 99.5, 100.5, 30 },
				new[] { 102, 102, 101, 101, 70.0 },
			}, Bars(window));
			Assert.Equal(3, Charts(window).MainSeries.XValues.Last());
		}

		[Fact]
		public void TraceBoxShowsTheTracedBarsTimeOnTheMainAndTheVolumePane()
		{
			Store("TRCE");
			foreach (var window in new[] { Open("TRCE"), Open("TRCE", candleTicks: 2) })
			{
				bool ticks = !Data(window).ChartIsTimeBased;
				var main = Pane(window, 0);
				int lineHeight = LineHeight(window);
				MoveTo(window, 0, 2);
				Assert.Equal(2, Get<int>(window, "TraceIndex"));
				var painted = Draw(main);
				var expected = Shown(ticks ? Monday.AddSeconds(50) : Monday.AddSeconds(60));
				Assert.True(BoxShows(window, painted, LineX(window), main.Height - lineHeight * 2, expected));
				Assert.False(BoxShows(window, painted, LineX(window), main.Height - lineHeight * 2, Shown(Monday)));

				// On the volume pane, with the pointer below the main pane, the box takes the top row.
				MoveTo(window, 1, 3);
				var volume = Draw(Pane(window, 1));
				Assert.True(BoxShows(window, volume, LineX(window), 0, Shown(ticks ? Monday.AddSeconds(80) : Monday.AddSeconds(120))));
				Assert.False(BoxShows(window, Draw(main), LineX(window), main.Height - lineHeight * 2, Shown(Monday.AddSeconds(120))));
			}
		}

		[Fact]
		public void TraceDragBoxShowsTheBarAndAnEditedDrawingGetsItsDeltaBox()
		{
			Store("DRAW");
			var window = Open("DRAW");
			var main = Pane(window, 0);
			// One pixel is one second on the bottom axis, so the drawing's ends are the bars' times.
			main.Axes.Bottom.Minimum = Data(window).ChartCandles[0].Timestamp - 60000;
			main.Axes.Bottom.Maximum = main.Axes.Bottom.Minimum + main.Chart.AdjustedChartRect.Width * 1000.0;
			MoveTo(window, 0, 3);
			var painted = Draw(main);
			string price = 101.0.NiceFormat();
			Assert.Equal(new[] { ("Time", Shown(Monday.AddSeconds(120))[1]), ("Open", price), ("High", price), ("Low", price), ("Close", price), ("Volume", "40") },
				Get<ChartBoxBase>(window, "TraceDragBox").Lines.Skip(1).Select(l => (l.Item1, l.Item2)));
			var inside = Get<ChartBoxBase>(window, "TraceDragBox").Bounds;
			Assert.Equal(Color.LightYellow.ToArgb(), painted.GetPixel(inside.Right - 2, inside.Bottom - 2).ToArgb());

			// Point 1 of a line is moved to the traced bar: the other end gets its time box, left of
			// its point, and the moved end its time with the difference, 2 minutes and 2 bars; both
			// in local time, here New York's (the machine's zone for this paint, so it is not UTC).
			var line = new ChartDrawItem_Line();
			line.PixelCoord[0] = new PointF(main.Axes.Bottom.CalcXPosValue(Data(window).IndexToX(1)), 50);
			line.PixelCoord[1] = new PointF(LineX(window), 60);
			AppFixture.Call(window, "set_DrawingItem", line);
			AppFixture.Call(window, "set_IsDrawingItem", true);
			AppFixture.SetField(window, "DrawingItemPoint", 1);
			var periods = (System.Collections.IList)typeof(TimeConvert).GetField("_periods", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
			string zone = Environment.GetEnvironmentVariable("TZ");
			Environment.SetEnvironmentVariable("TZ", "America/New_York");
			TimeZoneInfo.ClearCachedData();
			periods.Clear();
			try
			{
				painted = Draw(main);
				Assert.True(BoxShows(window, painted, LineX(window), main.Height - LineHeight(window) * 3, Shown(Monday.AddSeconds(120)).Concat(new[] { "Δ 2:00 (2b)" }).ToArray()));
				var other = Shown(Monday).Concat(new[] { "" }).ToArray();
				int width = other.Max(l => Convert.ToInt32(l.Measure(AppFixture.Field<Font>(window, "OverFontNormal")).Width)) + 3;
				Assert.True(BoxShows(window, painted, (int)line.PixelCoord[0].X - (width + 1) / 2, main.Height - LineHeight(window) * 3, other));
			}
			finally
			{
				Environment.SetEnvironmentVariable("TZ", zone);
				TimeZoneInfo.ClearCachedData();
				periods.Clear();
			}
		}

		[Fact]
		public void WithoutTicksTheOverlayPaintsNothing()
		{
			_fx.App.SDATA.AddSymbolItem("EMPTY");
			var window = Open("EMPTY");
			var before = Draw(Pane(window, 0));
			MoveTo(window, 0, 0);
			var after = Draw(Pane(window, 0));
			Assert.Equal(-1, Get<int>(window, "TraceIndex"));
			for (int x = 0; x < before.Width; x += 3)
				for (int y = 0; y < before.Height; y += 3)
					Assert.Equal(before.GetPixel(x, y), after.GetPixel(x, y));
		}

		[Fact]
		public void UnOverlapMovesABoxOffAnotherToTheNearestPlaceInsideTheChart()
		{
			var window = Open("AXES");
			Rectangle UnOverlap(Rectangle box, Rectangle other, Rectangle chart)
			{
				var args = new object[] { box, other, chart };
				window.GetType().GetMethod("UnOverlap", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(window, args);
				return (Rectangle)args[0];
			}
			var box = new Rectangle(100, 50, 40, 20);
			var other = new Rectangle(110, 45, 50, 30);
			// Below and above are both 26 px away; below is tried first.
			Assert.Equal(new Rectangle(100, 76, 40, 20), UnOverlap(box, other, new Rectangle(0, 0, 500, 500)));
			Assert.Equal(new Rectangle(100, 24, 40, 20), UnOverlap(box, other, new Rectangle(0, 0, 500, 90)));
			Assert.Equal(new Rectangle(69, 50, 40, 20), UnOverlap(box, other, new Rectangle(50, 40, 105, 40)));
			Assert.Equal(box, UnOverlap(box, other, new Rectangle(90, 40, 60, 40)));
			Assert.Equal(box, UnOverlap(box, new Rectangle(300, 45, 50, 30), new Rectangle(0, 0, 500, 500)));
		}
	}
}
