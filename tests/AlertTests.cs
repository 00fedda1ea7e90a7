/*
 * Drives the alert manager end to end: quotes go into a symbol under its write lock, the change
 * event fires, and the queued handler tasks are awaited before anything is checked. Triggers are
 * read back from the open taskbar popups and then removed, so each check sees only the triggers
 * since the last one. Every test starts and ends with no alerts, because the collection shares one
 * app instance. Most cases build a prior day first and then cross a level that was derived from
 * it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using PRIRONOR.StoredData;
using PRIRONOR.Stubs;
using PRIRONOR.TaskbarNotifier;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests
{
	/// <summary>
	/// The alerts through the manager App creates, with quotes coming in as the streamer brings
	/// them (into the symbol's quote and ticks, then SData.OnSymbolChanged), and their triggers
	/// read from the taskbar notifications.
	/// </summary>
	[Collection("App")]
	public class AlertTests : IDisposable
	{
		/// <summary>
		/// Quote times count as UTC: the existing comment puts Monday plus seven hours at 16:30
		/// Eastern, so 14:30 is the regular session's 9:30 open, and Monday plus 330 minutes
		/// (20:00) still falls inside it.
		/// </summary>
		private static readonly DateTime Mon = new DateTime(2024, 3, 4, 14, 30, 0), Tue = Mon.AddDays(1), Wed = Mon.AddDays(2);
		private readonly AppFixture _f;
		private MTAlertManager Mgr => _f.App.AlertMgr;

		public AlertTests(AppFixture fixture)
		{
			_f = fixture;
			// Points the settings at the shared app before loading, so the manager reads the alert
			// file of this app's data folder.
			MTSettings.CurrentApp = _f.App;
			Mgr.Load();
			// Clears whatever the load or an earlier test left, so the alert lists and trigger
			// counts below start from zero.
			Mgr.Alerts.ForEach(a => Mgr.RemoveAlert(a.ID));
		}

		public void Dispose()
		{
			Mgr.Alerts.ForEach(a => Mgr.RemoveAlert(a.ID));
			// Drops the alert notifications so the next test's Triggers sees none from this one.
			NotifyManager.RemoveEvent(e => e.Payload is AlertTriggerPayload);
			_f.App.StreamSys.GetStreamer("TORREREN", null, null, true, "test").Dispose();
		}

		/// <summary>
		/// A quote as StreamerScript takes it in: the quote with the day's high and low, a tick,
		/// then the change event; waits for the handlers' queued calls.
		/// </summary>
		private SymbolData Feed(string symbol, DateTime time, double last, bool raise = true)
		{
			var sd = _f.App.SDATA.AddSymbolItem(symbol);
			sd.SymbolLock.EnterWriteLock();
			try
			{
				// Without a time frame the session check has no hours to use; "US" supplies the
				// regular session that the after-hours case relies on.
				if (sd.TimeFrameID == "") sd.TimeFrameID = "US";
				sd.TimeStamp = time;
				sd.Last = last;
				sd.High = Math.Max(sd.High, last);
				// A Low of 0 means no quote yet: the first quote sets both ends, so 110 followed
				// by 90 gives the range 90 to 110.
				sd.Low = sd.Low == 0 ? last : Math.Min(sd.Low, last);
				// The tick's time is in milliseconds counted from DateTime's zero, which is the
				// unit QuoteTimeTicks is filled with everywhere in this class.
				sd.AddTick(new TickQuote { QuoteTimeTicks = time.Ticks / TimeSpan.TicksPerMillisecond, Price = (float)last });
			}
			finally
			{
				sd.SymbolLock.ExitWriteLock();
			}
			// With raise false, only history is recorded: the alert handlers never see the quote,
			// but the day's open, high, low and close still count toward the levels.
			if (raise) _f.App.SDATA.OnSymbolChanged(sd, SymbolDataChangeType.QuoteUpdate);
			WaitForHandlers();
			return sd;
		}

		private void WaitForHandlers()
		{
			var handlers = AppFixture.Field<Dictionary<string, Tuple<MTAlertHandler, Task>>>(Mgr, "_handlers");
			while (true)
			{
				Task[] queued;
				// The unfinished tasks are taken under the dictionary's lock and awaited outside
				// it, and the loop repeats until a snapshot finds none, so tasks queued during a
				// wait are awaited too.
				lock (handlers) queued = handlers.Values.Select(h => h.Item2).Where(t => !t.IsCompleted).ToArray();
				if (queued.Length == 0) return;
				Task.WaitAll(queued);
			}
		}

		/// <summary>
		/// The triggers shown since the last call: "symbol direction [level value] price".
		/// </summary>
		private string[] Triggers()
		{
			// Running the app's queued actions opens the popups for the triggers handled so far.
			_f.App.DoActions();
			var shown = Popups().Select(w => AppFixture.Field<TBNotifyEventGeneral>(w, "_event")).ToList();
			NotifyManager.RemoveEvent(e => e.Payload is AlertTriggerPayload);
			// The type loses its suffix, so CrossingDownRangePercent becomes "CrossingDown" and
			// PivotPointUp becomes "Up"; range alerts have no tag, and a pivot reference of
			// 101.333… prints as 101.33.
			return shown.Select(e => (AlertTriggerPayload)e.Payload).Select(p => string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}{3}", p.Key,
				p.AlertType.ToString().Replace("RangePercent", "").Replace("PivotPoint", ""), p.Tag == null ? "" : $"{p.Tag} {p.RefValue:0.##} ", p.TriggerValue)).ToArray();
		}

		private MTAlertBase Range(string symbols, MTAlertCategory category = MTAlertCategory.SingleSymbol)
		{
			// MainPrice 50 puts the level halfway through the day's range: with a low of 90 and a
			// high of 110 it is 90 + 0.5 × 20 = 100.
			var alert = new MTAlertBase { Desc = "Mid-range", AlertType = MTAlertType.CrossingUpRangePercent | MTAlertType.CrossingDownRangePercent, AlertCategory = category, MainPrice = 50, internalSymbols = symbols };
			Mgr.AddAlert(alert);
			return alert;
		}

		private MTAlertPivotPoints Pivot(string symbol, MTAlertPivotPoints.PivotFlags type, bool onlyPivot = false)
		{
			var alert = new MTAlertPivotPoints { Desc = "Pivots", AlertType = MTAlertType.PivotPointUp | MTAlertType.PivotPointDown, internalSymbols = symbol, PPType = type, Point_Pivot = true };
			if (!onlyPivot)
				foreach (var p in typeof(MTAlertPivotPoints).GetProperties().Where(p => p.Name.StartsWith("Point_"))) p.SetValue(alert, true);
			Mgr.AddAlert(alert);
			return alert;
		}

		/// <summary>
		/// Monday: open 100, high 110, low 90, close 104; Tuesday: open 102, then 30.
		/// </summary>
		private void TwoDays(string symbol, bool raise = false)
		{
			// These four quotes all carry Monday's date, so they make up the prior day; from them
			// the standard pivot is (110 + 90 + 104) / 3 = 101.33.
			foreach (var (min, price) in new[] { (0, 100d), (30, 110d), (90, 90d), (330, 104d) }) Feed(symbol, Mon.AddMinutes(min), price, raise);
			Feed(symbol, Tue, 102, raise);
			Feed(symbol, Tue.AddMinutes(1), 30, raise);
		}

		[Fact]
		public void RangeCrossTriggersOnceEachWayAndShowsInTheTaskbar()
		{
			// The Monday quotes are fed before the alert exists, so they only set the range.
			int minute = 0;
			foreach (var price in new[] { 100d, 110, 90 }) Feed("XRA", Mon.AddMinutes(++minute), price);
			Range("XRA");	// low 90, high 110: the level is 100
			foreach (var price in new[] { 95d, 101, 104, 99.5, 98, 120, 140, 152 }) Feed("XRA", Tue.AddMinutes(++minute), price);
			// 101 crosses up, 99.5 down; 120 makes the high 120, the level 105, and crosses it;
			// 140 and 152 raise the level to 121, past 120, without a fall below it.
			Assert.Equal(new[] { "XRA CrossingUp 101", "XRA CrossingDown 99.5", "XRA CrossingUp 120" }, Triggers());

			// The level is now 121 and the last price was 152, so 100 crosses down.
			Feed("XRA", Tue.AddMinutes(++minute), 100);
			_f.App.DoActions();
			var shown = AppFixture.Field<TBNotifyEventGeneral>(Popups().Single(), "_event");
			Assert.Equal("CYVAVEX - Alert: Mid-range", shown.NotifyTitle);
			Assert.Equal("XRA CrossingDownRangePercent at 100", shown.NotifyContent);
			Assert.Equal(100f, ((AlertTriggerPayload)shown.Payload).TriggerQuote.Price);
			// The single remaining alert is the range alert, so its ID appears in the logged
			// trigger line.
			Assert.Contains("ALERT TRIGGERED: ID=" + Mgr.Alerts[0].ID + ", Alert=Mid-range: XRA CrossingDownRangePercent at 100", File.ReadAllText(MTLogging.LogFileName));
		}

		[Fact]
		public void RangeCrossOutsideTheRegularSessionOrOnAPortfolioSymbolDoesNotTrigger()
		{
			Feed("XRB", Mon, 110);
			Feed("XRB", Mon.AddMinutes(1), 90);
			Feed("XRP", Mon, 110);
			// The portfolio flag is set after the quote, so only later quotes of XRP see it.
			Feed("XRP", Mon.AddMinutes(1), 90).SymbolFlags = SymbolDataFlag.PortfolioSymbol;
			Range("XRB");
			Range("XRP");
			Feed("XRB", Mon.AddHours(7), 101);	// 16:30 Eastern
			// Minute 200 is inside the session, so only the portfolio flag can hold back this
			// cross.
			Feed("XRP", Mon.AddMinutes(200), 101);
			Assert.Empty(Triggers());
			// The cross after hours still moved the price the next cross starts from.
			Feed("XRB", Tue, 99);
			Assert.Equal(new[] { "XRB CrossingDown 99" }, Triggers());
		}

		/// <summary>
		/// All values come from Monday's range of 20, close 104 and open 100. Camarilla H3 is 104 +
		/// 20 × 1.1 / 4 = 109.5. DeMark uses (2 × 110 + 90 + 104) / 2 = 207, which gives High 207 −
		/// 90 = 117 and Low 207 − 110 = 97. Woodies takes Tuesday's open: (110 + 90 + 2 × 102) / 4
		/// = 101.
		/// </summary>
		[Theory]
		[InlineData(MTAlertPivotPoints.PivotFlags.Type_PivotPoints, "Pivot 101.33|Res 1 112.67|Res 2 121.33|Res 3 132.67|Res 4 144|TC 100|BC 102.67|Sub 1 92.67|Sub 2 81.33|Sub 3 72.67|Sub 4 64")]
		[InlineData(MTAlertPivotPoints.PivotFlags.Type_CamarillaPivots, "Pivot 101.33|H3 109.5|H4 115|L3 98.5|L4 93")]
		[InlineData(MTAlertPivotPoints.PivotFlags.Type_DeMarkPivots, "High 117|Low 97")]
		[InlineData(MTAlertPivotPoints.PivotFlags.Type_FibonacciPivots, "Pivot 101.33|Res 1 108.97|Res 2 113.69|Res 3 121.33|Sub 1 93.69|Sub 2 88.97|Sub 3 81.33")]
		[InlineData(MTAlertPivotPoints.PivotFlags.Type_WoodiesPivots, "Pivot 101|Res 1 112|Res 2 121|Res 3 132|Res 4 152|Sub 1 92|Sub 2 81|Sub 3 72|Sub 4 52")]
		[InlineData(MTAlertPivotPoints.PivotFlags.Type_MyPivots, "Pivot 101|Res 1 112|Res 2 121|Res 3 141|Res 4 161|Sub 1 92|Sub 2 81|Sub 3 61|Sub 4 41")]
		public void EachPivotTypeGivesTheLevelsOfItsFormula(MTAlertPivotPoints.PivotFlags type, string levels)
		{
			string symbol = "PV" + (int)type;
			// Tuesday's second quote of 30 comes before the alert is added, so 30 is where the
			// first cross starts.
			TwoDays(symbol);
			Pivot(symbol, type);
			// From 30 to 200 crosses every level up, back to 30 every level down.
			Feed(symbol, Tue.AddMinutes(2), 200);
			Feed(symbol, Tue.AddMinutes(3), 30);
			var expected = levels.Split('|');
			// The levels are listed in the order the expected strings give them, up crossings
			// first, then down crossings.
			Assert.Equal(expected.Select(l => $"{symbol} Up {l} 200").Concat(expected.Select(l => $"{symbol} Down {l} 30")), Triggers());
		}

		[Fact]
		public void APivotLevelCrossedUpThenDownTriggersWithThatLevelOnly()
		{
			// Ticks without a trade price give no day to take levels from.
			var early = Pivot("PVQ", MTAlertPivotPoints.PivotFlags.Type_PivotPoints);
			var sd = _f.App.SDATA.AddSymbolItem("PVQ");
			sd.TimeFrameID = "US";
			// The tick carries bid and ask but no Price.
			sd.AddTick(new TickQuote { QuoteTimeTicks = Tue.Ticks / TimeSpan.TicksPerMillisecond, Bid = 100.9f, Ask = 101.1f });
			_f.App.SDATA.OnSymbolChanged(sd, SymbolDataChangeType.QuoteUpdate);
			WaitForHandlers();
			Assert.DoesNotContain($"ALERT {early.ID} PVQ", File.ReadAllText(MTLogging.LogFileName));
			TwoDays("PVX");
			// The alert is armed after this quote, so 102 is where the first cross starts.
			Feed("PVX", Tue.AddMinutes(2), 102);
			Pivot("PVX", MTAlertPivotPoints.PivotFlags.Type_PivotPoints);
			Feed("PVX", Tue.AddMinutes(3), 103);	// over BC 102.67
			Feed("PVX", Tue.AddMinutes(4), 102.5);
			Feed("PVX", Tue.AddMinutes(5), 102);	// stays between the pivot and BC
			// 102 lies above the pivot of 101.33, so the last quote crosses nothing.
			Assert.Equal(new[] { "PVX Up BC 102.67 103", "PVX Down BC 102.67 102.5" }, Triggers());
		}

		[Fact]
		public void PivotLevelsAreRebuiltFromThePriorDayAfterMidnight()
		{
			// Raise is off, so Monday and the start of Tuesday are only history; onlyPivot in the
			// next call keeps the other levels out of the result.
			foreach (var (min, price) in new[] { (0, 100d), (30, 110d), (90, 90d), (330, 104d), (1440, 102d), (1441, 99d) }) Feed("PVM", Mon.AddMinutes(min), price, false);
			Pivot("PVM", MTAlertPivotPoints.PivotFlags.Type_PivotPoints, true);
			Feed("PVM", Tue.AddMinutes(2), 103);
			Feed("PVM", Tue.AddMinutes(30), 106);	// Tuesday: high 106, low 99, close 106
			// The prior price is 99, so 103 crosses Monday's pivot of 101.33.
			Assert.Equal(new[] { "PVM Up Pivot 101.33 103" }, Triggers());
			Feed("PVM", Wed, 104);
			Feed("PVM", Wed.AddMinutes(1), 102);	// crosses Tuesday's pivot, not Monday's
			// Tuesday's pivot is (106 + 99 + 106) / 3 = 103.67; 104 is above it and 102 below it.
			Assert.Equal(new[] { "PVM Down Pivot 103.67 102" }, Triggers());
		}

		[Fact]
		public void PivotHandlerRefusesADefinitionOfAnotherType()
		{
			TwoDays("PVW");
			// A pivot alert type on the base class; the pivot handler rejects it and logs why.
			var alert = new MTAlertBase { Desc = "Not pivots", AlertType = MTAlertType.PivotPointUp, internalSymbols = "PVW" };
			Mgr.AddAlert(alert);
			Feed("PVW", Tue.AddMinutes(2), 200);
			Assert.Empty(Triggers());
			// The logged description is the alert's own summary, so it changes whenever the ID,
			// symbols, type or category change.
			Assert.Contains($"MTAlertHandlerPivotPoint CONSTRUCTOR ERROR: Alert type (PRIRONOR.MTAlertBase) is incorrect. Should be MTAlertPivotPoints. AlertDesc=Alert Info: ID={alert.ID}, internalSymbols=PVW, AlertType=PivotPointUp, AlertCategory=SingleSymbol", File.ReadAllText(MTLogging.LogFileName));
		}

		[Fact]
		public void AListAlertIsArmedForEachOfItsSymbolsUntilRemoved()
		{
			// Stored quotes (last 105, range 90 to 110) without ticks: arming takes 105 as the
			// price the first cross starts from.
			foreach (var symbol in new[] { "LA", "LB", "LC", "LD" })
			{
				var sd = _f.App.SDATA.AddSymbolItem(symbol);
				sd.Last = 105;
				sd.High = 110;
				sd.Low = 90;
			}
			// The list string has an uneven space after its first comma, and LA still triggers.
			var alert = Range("LA, LB,LC", MTAlertCategory.SymbolList);
			Mgr.ClearCache("LB");
			foreach (var symbol in new[] { "LA", "LB", "LC", "LD" }) Feed(symbol, Mon, 95);
			// LB forgot its 105, and its first tick has no tick before it; LD is not in the list.
			Assert.Equal(new[] { "LA CrossingDown 95", "LC CrossingDown 95" }, Triggers());

			Assert.True(Mgr.RemoveAlert(alert.ID));
			Feed("LA", Mon.AddMinutes(1), 101);
			Assert.Empty(Triggers());
			// A second removal of the same ID returns false.
			Assert.False(Mgr.RemoveAlert(alert.ID));
		}

		[Fact]
		public void AlertsAreSavedLoadedAgainAndExported()
		{
			var pivots = Pivot("SVA", MTAlertPivotPoints.PivotFlags.Type_WoodiesPivots, true);
			var range = Range("SVB");
			// The flag is set after AddAlert, and Save still writes it.
			range.AlertFlags = MTAlertFlags.BasedOnBID;
			Mgr.Save();
			Mgr.Load();
			// Loading keeps the order in which the alerts were saved.
			Assert.Equal(new[] { pivots.ID, range.ID }, Mgr.Alerts.Select(a => a.ID));
			var loaded = Assert.IsType<MTAlertPivotPoints>(Mgr.Alerts[0]);
			Assert.Equal(MTAlertPivotPoints.PivotFlags.Type_WoodiesPivots, loaded.PPType);
			Assert.True(loaded.Point_Pivot);
			// Pivot was created with onlyPivot, so R1 stays off after the round trip.
			Assert.False(loaded.Point_R1);
			Assert.Equal(("SVB", 50d, MTAlertFlags.BasedOnBID, MTAlertType.CrossingUpRangePercent | MTAlertType.CrossingDownRangePercent),
				(Mgr.Alerts[1].internalSymbols, Mgr.Alerts[1].MainPrice, Mgr.Alerts[1].AlertFlags, Mgr.Alerts[1].AlertType));

			// The loaded alert triggers.
			TwoDays("SVA", true);
			Feed("SVA", Tue.AddMinutes(2), 200);
			// Tuesday's second quote builds the levels from 102 (Tuesday's open) and crosses down.
			Assert.Equal(new[] { "SVA Down Pivot 101 30", "SVA Up Pivot 101 200" }, Triggers());

			string zip = Path.Combine(_f.Root, "alerts.zip");
			// The export is built through its non-public method and must hold the alert file under
			// "Alerts/".
			AppFixture.Call(typeof(MTSendLogFile), "BuildZip", zip, ExportContent.Alerts, CancellationToken.None);
			using (var archive = ZipFile.OpenRead(zip))
			using (var reader = new StreamReader(archive.Entries.Single(e => e.FullName == "Alerts/" + Path.GetFileName(MTAlertManager.FileName)).Open()))
				Assert.Contains("Type_WoodiesPivots", reader.ReadToEnd());
		}

		/// <summary>
		/// The alert popups on show.
		/// </summary>
		private static List<TaskbarNotifierWindow> Popups()
		{
			// Only popups whose event carries an alert payload count, so other notifications on
			// screen are ignored.
			return Application.OpenForms.OfType<TaskbarNotifierWindow>().Where(w => AppFixture.Field<TBNotifyEventGeneral>(w, "_event").Payload is AlertTriggerPayload).ToList();
		}

		[Fact]
		public void AlertsFromTheUsersFileTriggerOnTheQuotesTheySubscribeAndThePivotOnTheBackfilledPriorDay()
		{
			// Monday is the market server's history of PVS; Tuesday's rows come from its start (@0),
			// the crosses 4 s later (@4). No window shows the symbols.
			Directory.CreateDirectory(MTSettings.UserRoamingDataPath);
			string quotes = Path.Combine(_f.Root, "alert-quotes.csv");
			File.WriteAllLines(quotes, new[] { "PVS,2024-03-04T14:30:00Z,100,1", "PVS,2024-03-04T15:00:00Z,110,1", "PVS,2024-03-04T16:00:00Z,90,1", "PVS,2024-03-04T19:30:00Z,104,1",
				"RNG,@0,110,1", "RNG,@0,90,1", "LSA,@0,90,1", "LSA,@0,110,1", "LSB,@0,110,1", "LSB,@0,90,1", "PVS,@0,99,1", "PVS,@0,,,98.9",
				"RNG,@4,105,1", "LSA,@4,95,1", "LSB,@4,105,1", "PVS,@4,103,1" }.Select(r => r.Replace("@0", "2024-03-05T14:30:00Z").Replace("@4", "2024-03-05T14:30:04Z")));
			// The stub answers on the port of the app's feed URL, so the streamer connects to it.
			var market = new MarketServerStub(new Uri(_f.FeedURL).Port, quotes);
			var streamer = _f.App.StreamSys.GetStreamer("TORREREN", null, null, true, "test");
			try
			{
				market.Start();
				// The streamer script's login handler is invoked directly.
				AppFixture.Call(streamer.StreamerScript, "LoginAccepted", (string)null);
				var alerts = new List<MTAlertBase> { new MTAlertPivotPoints { ID = "PV1", Desc = "Pivots", AlertType = MTAlertType.PivotPointUp, internalSymbols = "PVS", PPType = MTAlertPivotPoints.PivotFlags.Type_PivotPoints, Point_Pivot = true }, new MTAlertBase { ID = "RG1", Desc = "Range", AlertType = MTAlertType.CrossingUpRangePercent | MTAlertType.CrossingDownRangePercent, MainPrice = 50, internalSymbols = "RNG" } };
				alerts.Add(new MTAlertBase { ID = "LS1", Desc = "List", AlertType = alerts[1].AlertType, AlertCategory = MTAlertCategory.SymbolList, MainPrice = 50, internalSymbols = "LSA,LSB" });
				using (var stream = File.Create(MTAlertManager.FileName))
					new XmlSerializer(typeof(List<MTAlertBase>)).Serialize(stream, alerts);
				Mgr.Load();
				// The popup text shows the pivot level at full precision, while Triggers rounds
				// it. RNG ranges from 90 to 110, so 105 crosses its level of 100 on the way up
				// from 90; LSA's 95 falls through it from 110.
				var expected = new[] { "RNG CrossingUpRangePercent at 105", "LSA CrossingDownRangePercent at 95", "LSB CrossingUpRangePercent at 105", "PVS PivotPointUp Pivot 101.333333333333 at 103" };
				// Pumps messages for up to 15000 ms until all four popups are open.
				Assert.True(AppFixture.Pump(() => { _f.App.DoActions(); return Popups().Count == 4; }, 15000));
				// Both lists are sorted because the symbols' quotes can arrive in any order.
				Assert.Equal(expected.OrderBy(t => t), Popups().Select(w => AppFixture.Field<Label>(w, "lblContent").Text).OrderBy(t => t));
				string log = File.ReadAllText(MTLogging.LogFileName);
				Assert.All(expected, t => Assert.Contains(t, log));

				// Removed, the alerts leave no subscription behind.
				Mgr.Alerts.ForEach(a => Mgr.RemoveAlert(a.ID));
				// Waits until the stub has received an unsubscribe for every symbol's L1 quotes.
				Assert.True(AppFixture.Pump(() => new[] { "RNG", "LSA", "LSB", "PVS" }.All(sym => market.Requests.Contains($"UNSUB {sym} L1"))));
			}
			finally
			{
				streamer.Dispose();
				market.Stop();
			}
		}

		[Fact]
		public void APopupTakesAPlaceThatNoPopupOnShowHolds()
		{
			int minute = 0;
			foreach (var price in new[] { 110d, 90 }) Feed("XPP", Mon.AddMinutes(++minute), price);
			// The six quotes alternate around 100, so each gives a trigger and a popup.
			Range("XPP");	// the level is 100; each quote below crosses it
			foreach (var price in new[] { 101d, 99, 101, 99, 101, 99 }) Feed("XPP", Tue.AddMinutes(++minute), price);
			_f.App.DoActions();
			// Indexes follow the forms' open order, so the second and fourth popups close and
			// leave two gaps.
			Popups()[1].Close();
			Popups()[3].Close();
			foreach (var price in new[] { 101d, 99 }) Feed("XPP", Tue.AddMinutes(++minute), price);
			_f.App.DoActions();
			Assert.Equal(6, Popups().Count);
			var shown = Application.OpenForms.OfType<TaskbarNotifierWindow>().ToList();
			// The two new popups fill the freed places: no window on show overlaps another.
			Assert.All(shown, a => Assert.DoesNotContain(shown, b => b != a && b.Bounds.IntersectsWith(a.Bounds)));
		}
	}
}
