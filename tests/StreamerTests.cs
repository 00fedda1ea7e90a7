/*
 * Runs the streamers that StreamSys hands out against a local MarketServerStub, which replays the
 * CSV rows below, and against the fixture's sign-in service, which refuses logins. Each test
 * instance writes the CSVs under the fixture root, starts the stub on the feed URL's port and
 * listens for script notifications. Dispose undoes all of this: it stops listening, closes the
 * content windows, deletes the saved layout, disposes every streamer taken through Get and stops
 * the current stub. A test lets a streamer log in and be refused, or skips the login with
 * BehindLogin. It then pumps until a state, a SymbolData value or a stub request shows up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Stubs;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests
{
	/// <summary>
	/// The streamers as StreamerSystem creates them, against a MarketServerStub replaying the CSVs below.
	/// </summary>
	[Collection("App")]
	public class StreamerTests : IDisposable
	{
		/// <summary>
		/// Rows replay by their time offsets. The row with empty price and size carries only bid,
		/// ask and their sizes. The last two rows come 1.5 s after the first, so a test can check
		/// the values both before and after them.
		/// </summary>
		private const string Quotes = @"symbol,time,price,size,bid,ask,bidsize,asksize
AAPL,2024-03-01T14:30:00.000Z,190.10,100,190.05,190.15,300,200
MSFT,2024-03-01T14:30:00.010Z,410.20,50,410.10,410.30,100,100
IBM,2024-03-01T14:30:00.020Z,180.00,10,179.90,180.10,10,10
IBM,2024-03-01T14:30:00.030Z,180.50,20,180.40,180.60,10,10
AAPL,2024-03-01T14:30:00.040Z,,,190.06,190.14,400,250
IBM,2024-03-01T14:30:00.050Z,181.00,30,180.90,181.10,10,10
SPY,2024-03-01T14:30:00.060Z,510.00,5,509.90,510.10,10,10
AAPL,2024-03-01T14:30:01.500Z,190.50,200,190.45,190.55,100,100
MSFT,2024-03-01T14:30:01.500Z,411.00,70,410.90,411.10,100,100
";
		/// <summary>
		/// Two bids and two asks for one symbol, with each pair given out of price order.
		/// LevelIISubscriptionFillsDepth expects the bids as 190.05 then 190.00 and the asks as
		/// 190.15 then 190.20, so the book is sorted best price first.
		/// </summary>
		private const string Depth = @"symbol,time,side,price,size,mmid
AAPL,2024-03-01T14:30:00.000Z,B,190.05,300,NSDQ
AAPL,2024-03-01T14:30:00.000Z,B,190.00,500,ARCA
AAPL,2024-03-01T14:30:00.000Z,A,190.20,400,EDGX
AAPL,2024-03-01T14:30:00.000Z,A,190.15,200,NSDQ
";
		/// <summary>
		/// CHG's last trade of Thursday (New York) and one on Friday; PELT's first trade, then two with a quote-only row between.
		/// </summary>
		private const string TwoDays = @"CHG,2024-03-01T04:59:59.000Z,20.00,100,19.99,20.01,100,100
CHG,2024-03-01T05:00:00.000Z,20.25,100,20.24,20.26,100,100
LAY,2024-03-01T05:00:00.000Z,30.00,100,29.99,30.01,100,100
PELT,2024-03-01T05:00:00.000Z,10.00,100,9.99,10.01,100,100
PELT,2024-03-01T05:00:03.000Z,10.20,600,10.19,10.21,100,100
PELT,2024-03-01T05:00:03.100Z,,,10.19,10.22,200,300
PELT,2024-03-01T05:00:03.200Z,10.10,400,10.09,10.11,100,100
";
		private readonly AppFixture _f;
		private readonly string _quotesFile, _depthFile;
		/// <summary>
		/// Filled by Get so that Dispose can dispose every streamer a test created, including those
		/// from the layout handler.
		/// </summary>
		private readonly List<Streamer.Streamer> _streamers = new List<Streamer.Streamer>();
		/// <summary>
		/// Filled by OnNotify, which can run on a streamer's thread. Every writer and the pumping
		/// reader lock it.
		/// </summary>
		private readonly List<ScriptPrompt.NotificationEventRec> _notes = new List<ScriptPrompt.NotificationEventRec>();
		/// <summary>
		/// Replaced by ReplayTwoDays and StartMarket, so Dispose always stops whichever stub is
		/// current.
		/// </summary>
		private MarketServerStub _market;

		public StreamerTests(AppFixture fixture)
		{
			_f = fixture;
			// Set before any other step, because the streamers and windows read the app from
			// MTSettings.
			MTSettings.CurrentApp = _f.App;
			Directory.CreateDirectory(_f.Root);
			File.WriteAllText(_quotesFile = Path.Combine(_f.Root, "quotes.csv"), Quotes);
			File.WriteAllText(_depthFile = Path.Combine(_f.Root, "depth.csv"), Depth);
			// The stub must be listening before any streamer tries to connect to the feed URL.
			StartMarket();
			ScriptPrompt.NotifyEvent += OnNotify;
		}

		public void Dispose()
		{
			ScriptPrompt.NotifyEvent -= OnNotify;
			// ToArray takes a copy first, because closing a window removes it from OpenForms while
			// the loop runs.
			foreach (var window in Application.OpenForms.OfType<MTContentWindow>().ToArray()) window.Close();
			// A layout saved by one test would otherwise be loaded by the next test in the "App"
			// collection.
			if (File.Exists(App.LayoutFileName)) File.Delete(App.LayoutFileName);
			_streamers.ForEach(s => s.Dispose());
			_market.Stop();
		}

		private void OnNotify(ScriptPrompt.NotificationEventRec note)
		{
			lock (_notes) _notes.Add(note);
		}

		private void StartMarket()
		{
			// The port comes from FeedURL, so streamers that connect to the feed reach this stub.
			_market = new MarketServerStub(new Uri(_f.FeedURL).Port, _quotesFile, _depthFile);
			_market.Start();
		}

		/// <summary>
		/// The market server replaying TwoDays (from now) in place of the CSVs above.
		/// </summary>
		private void ReplayTwoDays()
		{
			// The old stub is stopped first so that its port is free for the new stub on the same
			// port.
			_market.Stop();
			File.WriteAllText(_quotesFile, TwoDays);
			// No depth file is given, so this replay serves quotes only.
			_market = new MarketServerStub(new Uri(_f.FeedURL).Port, _quotesFile);
			_market.Start();
		}

		/// <summary>
		/// Reads a named Label's text from a window. By default this is the last-price label.
		/// </summary>
		private static string LastLabel(Form window, string name = "labelValLast") => AppFixture.Field<Label>(window, name).Text;

		private Streamer.Streamer Get(string site, bool paused = true)
		{
			// Streamers start paused by default, so a test can attach handlers or accept the login
			// before anything runs.
			var streamer = _f.App.StreamSys.GetStreamer(site, null, null, paused, "test");
			_streamers.Add(streamer);
			return streamer;
		}

		/// <summary>
		/// A streamer in the state a successful StartLogin leaves, then let run.
		/// </summary>
		private Streamer.Streamer BehindLogin(string site, List<StreamerStates> states = null)
		{
			var streamer = Get(site);
			// Subscribing before LoginAccepted means LoggedIn is the first state recorded. The
			// list is locked because StateChanged fires on the streamer's thread.
			if (states != null) streamer.StateChanged += (s, e) => { lock (states) states.Add(e.NewState); };
			// LoginAccepted is called with a null string, which skips the sign-in request
			// entirely.
			AppFixture.Call(streamer.StreamerScript, "LoginAccepted", (string)null);
			// Resuming carries the streamer on from LoggedIn through ConnectionSetup to Running,
			// as RunningStreamerBringsLevelIQuotesIntoSymbolData asserts.
			streamer.Resume();
			return streamer;
		}

		[Fact]
		public void LoginWithTheAccountsLoginIsRefusedBySignInService()
		{
			var states = new List<StreamerStates>();
			AppFixture.Call(_f.App, "SetUserSettings");	// as App.Login applies the account's login
			var streamer = Get("TORREREN");
			streamer.StateChanged += (s, e) => { lock (states) states.Add(e.NewState); };
			streamer.Resume();
			// After the refusal, the streamer drops back to INITIALIZED and pauses itself.
			Assert.True(AppFixture.Pump(() => streamer.State == StreamerStates.INITIALIZED && streamer.Status == StreamerStatus.Paused));
			Assert.Equal(new[] { StreamerStates.StartingLogin, StreamerStates.LoggingIn, StreamerStates.INITIALIZED }.Select(v => v.ToString()), states.Select(v => v.ToString()));
			Assert.Equal("Invalid username or password.", streamer.LastErrorMessage);
			Assert.Contains(_notes, n => n.StreamerID == "TORREREN" && n.EventID == "LoginFailed");
			// The user id is URL-encoded, and the password is sent as its MTUtil.GetPasswordHash
			// value, never in plain text.
			Assert.Contains(_f.Auth.Requests, r => r.Contains($"cmd=STREAMLOGIN&site=TORREREN&uid=joe%40example.com&pwd={MTUtil.GetPasswordHash("secret1")}&"));
		}

		[Fact]
		public void LayoutStreamerLogsInOnceTheLayoutHasLoaded()
		{
			Get("TORREREN").Dispose();	// none logged in yet
			ReplayTwoDays();
			// A Level II window for LAY is saved into the layout. The current layout is then
			// cleared, so LoadLayout has to recreate the window.
			_f.App.CurrentLayout.Add(new MTLayoutLevelII { Symbol = "LAY", StreamerID = "TORREREN" });
			AppFixture.Call(_f.App, "SaveLayout");
			_f.App.CurrentLayout.Clear();
			int before = _f.Auth.Requests.Length, atLoad = -1;
			Streamer.Streamer streamer = null;
			// Runs when the layout has finished loading. It takes the streamer, waits until it is
			// paused and counts the sign-in requests at that point.
			EventHandler loaded = (s, e) =>
			{
				streamer = Get("TORREREN");
				Assert.True(AppFixture.Pump(() => streamer.Status == StreamerStatus.Paused));
				atLoad = _f.Auth.Requests.Length;
			};
			_f.App.LayoutLoadCompleted += loaded;
			AppFixture.Call(_f.App, "LoadLayout");
			_f.App.LayoutLoadCompleted -= loaded;
			// No sign-in request was sent during the load. Login starts only after the layout has
			// finished loading.
			Assert.Equal(before, atLoad);
			Assert.True(AppFixture.Pump(() => streamer.State == StreamerStates.INITIALIZED));	// logged in: refused
			Assert.Contains(_f.Auth.Requests.Skip(before), r => r.Contains("cmd=STREAMLOGIN&site=TORREREN"));

			// With the login accepted, the recreated window shows LAY's only trade, 30.00.
			AppFixture.Call(streamer.StreamerScript, "LoginAccepted", (string)null);
			streamer.Resume();
			Assert.True(AppFixture.Pump(() => LastLabel(Application.OpenForms.OfType<LevelIIWindow>().Single()) == "30.00"));
		}

		[Fact]
		public void AQuoteOnlyRowAddsNoTickNorBarVolume()
		{
			ReplayTwoDays();
			var streamer = BehindLogin("TORREREN");
			var sd = _f.App.SDATA.AddSymbolItem("PELT");
			streamer.AddSymbol("PELT", StreamerSymbolSubType.L1);
			// One tick means only the 10.00 trade has arrived so far, because the next trade comes
			// 3 s later.
			Assert.True(AppFixture.Pump(() => sd.NumTicks == 1));	// the first trade, before the chart opens
			var chart = (ChartWindow)_f.App.OpenContentWindow(new MTLayoutChart { Symbol = "PELT", StreamerID = "TORREREN" });
			var candles = ((ChartDataObject)AppFixture.Call(chart, "get_ChartData")).ChartCandles;
			Assert.True(AppFixture.Pump(() => candles.Last().Close == 10.10));
			// 1100 = 100 + 600 + 400 from the three trades. The quote-only row adds no volume, and
			// all three trades fall in the last candle.
			Assert.Equal(1100, candles.Last().Volume);
			// Three ticks, not four: the quote-only row between 10.20 and 10.10 stores no tick.
			Assert.Equal(new[] { 10f, 10.2f, 10.1f }, Enumerable.Range(0, sd.NumTicks).Select(i => sd.GetTick(i).Price));
		}

		[Fact]
		public void LevelIIShowsTheChangeFromThePreviousDaysLastTrade()
		{
			ReplayTwoDays();
			BehindLogin("TORREREN");
			var w = (LevelIIWindow)_f.App.OpenContentWindow(new MTLayoutLevelII { Symbol = "CHG", StreamerID = "TORREREN" });
			// 05:00Z is midnight in New York at UTC-5, so the 20.00 trade at 04:59:59Z is the
			// previous day's last trade, and 20.25 - 20.00 = +0.25.
			Assert.True(AppFixture.Pump(() => LastLabel(w, "labelValChange") == "+0.25"));
		}

		[Fact]
		public void OAuthSiteWithoutKeysAsksToConfigure()
		{
			int requests = _f.Auth.Requests.Length;
			// The streamer is not paused, so it starts logging in at once.
			var streamer = Get("ALARICL", false);
			Assert.True(AppFixture.Pump(() => { lock (_notes) return _notes.Any(n => n.StreamerID == "ALARICL" && n.EventID == "Configure"); }));
			// It stays in StartingLogin without contacting the sign-in service, so the request
			// count is unchanged.
			Assert.Equal(StreamerStates.StartingLogin, streamer.State);
			Assert.Equal(requests, _f.Auth.Requests.Length);
		}

		[Fact]
		public void RunningStreamerBringsLevelIQuotesIntoSymbolData()
		{
			var states = new List<StreamerStates>();
			var streamer = BehindLogin("TORREREN", states);
			Assert.True(AppFixture.Pump(() => streamer.State == StreamerStates.Running));
			Assert.Equal(new[] { StreamerStates.LoggedIn, StreamerStates.ConnectionSetup, StreamerStates.Running }.Select(v => v.ToString()), states.Select(v => v.ToString()));
			var sd = _f.App.SDATA.AddSymbolItem("AAPL");
			var changes = new List<SymbolDataChangeType>();
			sd.Changed += (s, e) => { lock (changes) changes.Add(e.ChangeType); };
			streamer.AddSymbol("AAPL", StreamerSymbolSubType.L1);
			Assert.True(AppFixture.Pump(() => sd.Bid == 190.06));	// the full quote, before the stream's next trade
			// Last, Volume 100 and BidSize come from the first trade row and the quote-only row
			// that follows it.
			Assert.Equal(190.10, sd.Last);
			Assert.Equal(190.14, sd.Ask);
			Assert.Equal(400f, sd.BidSize);
			Assert.Equal(100, sd.Volume);
			Assert.True(AppFixture.Pump(() => sd.Last == 190.50));	// streamed at +1.5 s
			// 300 = 100 + 200 after the second trade. High and Low span 190.10 to 190.50.
			Assert.Equal(300, sd.Volume);
			Assert.Equal(190.50, sd.High);
			Assert.Equal(190.10, sd.Low);
			Assert.Equal(190.50f, sd.GetLastTick().Price);
			Assert.Contains(SymbolDataChangeType.QuoteUpdate, changes);
		}

		[Fact]
		public void LevelIISubscriptionFillsDepth()
		{
			var streamer = BehindLogin("TORREREN");
			var sd = _f.App.SDATA.AddSymbolItem("AAPL");
			streamer.AddSymbol("AAPL", StreamerSymbolSubType.L2);
			Assert.True(AppFixture.Pump(() => sd.GetDepth(true).Length == 2 && sd.GetDepth(false).Length == 2));
			// The bids are best first, from highest to lowest, and the book keeps each market
			// maker's id.
			Assert.Equal(new[] { "190.05 300 NSDQ", "190 500 ARCA" }, sd.GetDepth(true).Select(l => $"{l.Price} {l.Size} {l.MMID}"));
			Assert.Equal(new[] { "190.15 200 NSDQ", "190.2 400 EDGX" }, sd.GetDepth(false).Select(l => $"{l.Price} {l.Size} {l.MMID}"));
		}

		[Fact]
		public void BackfillFillsTicks()
		{
			var streamer = BehindLogin("TORREREN");
			var sd = _f.App.SDATA.AddSymbolItem("IBM");
			Thread.Sleep(200);	// IBM's trades replayed
			streamer.RequestBackfill("IBM");
			// Three ticks, one for each trade row of the symbol. The backfill brings in rows that
			// streamed before the symbol was added.
			Assert.True(AppFixture.Pump(() => sd.NumTicks == 3));
			// The read lock keeps the tick list steady while it is read, since the streamer's
			// thread writes to it.
			sd.SymbolLock.EnterReadLock();
			try
			{
				Assert.Equal(new[] { 180f, 180.5f, 181f }, Enumerable.Range(0, sd.NumTicks).Select(i => sd.GetTick(i).Price));
				// QuoteTimeTicks counts milliseconds from DateTime zero at the row's own Z time,
				// which is 0.020 s into the replay, with no zone shift.
				Assert.Equal(new DateTime(2024, 3, 1, 14, 30, 0, 20).Ticks / TimeSpan.TicksPerMillisecond, sd.GetTick(0).QuoteTimeTicks);
			}
			finally
			{
				sd.SymbolLock.ExitReadLock();
			}
		}

		[Fact]
		public void SnapshotScriptRefreshesAtItsFixedInterval()
		{
			var streamer = BehindLogin("QUOTEMEDIA");
			Assert.True(streamer.IsSnapshotQuotes);
			var sd = _f.App.SDATA.AddSymbolItem("MSFT");
			streamer.AddSymbol("MSFT", StreamerSymbolSubType.L1);
			Assert.True(AppFixture.Pump(() => sd.Last == 411.00));	// replayed at +1.5 s, seen by a later snapshot
			// Counts the SNAP requests so far, so that only those sent during the next 2.5 s are
			// measured.
			int snaps = _market.Requests.Count(r => r.StartsWith("SNAP "));
			Thread.Sleep(2500);
			// At one snapshot a second, 2.5 s gives about two or three. The range 1..4 allows for
			// timing.
			Assert.InRange(_market.Requests.Count(r => r.StartsWith("SNAP ")) - snaps, 1, 4);	// one a second, not one a cycle
			// A snapshot site polls and never subscribes.
			Assert.DoesNotContain(_market.Requests, r => r.StartsWith("SUB MSFT"));
		}

		[Fact]
		public void CapabilitiesComeFromTheSite()
		{
			var streaming = Get("TORREREN");
			var snapshots = Get("QUOTEMEDIA");
			Assert.False(streaming.IsSnapshotQuotes);
			Assert.Equal(0, streaming.GetFixedRefreshInterval(StreamerSymbolSubType.SnapshotL1Change));
			Assert.Equal(StreamerSymbolSubTypeFlags.SnapshotL1Change, snapshots.SupportedSnapTypes);
			// Only the snapshot type that the site supports gets a fixed interval. The others get
			// 0.
			Assert.Equal(StreamerScript.SnapshotRefreshInterval, snapshots.GetFixedRefreshInterval(StreamerSymbolSubType.SnapshotL1Change));
			Assert.Equal(0, snapshots.GetFixedRefreshInterval(StreamerSymbolSubType.SFrame));
			Assert.True(streaming.UseSeparateL1SubWithL2);
			Assert.Equal("US", streaming.StreamerTimeframe.ID);
		}

		[Fact]
		public void PausedSubChangesWaitAndAnUnmatchedResumeResetsTheCount()
		{
			var streamer = BehindLogin("TORREREN");
			Assert.True(AppFixture.Pump(() => streamer.State == StreamerStates.Running));
			// The two pauses stack. After one resume the count is still one, so changes stay on
			// hold.
			streamer.PauseSubChanges();
			streamer.PauseSubChanges();
			streamer.ResumeSubChanges();
			streamer.AddSymbol("SPY", StreamerSymbolSubType.L1);
			Thread.Sleep(300);
			Assert.True(streamer.SubChangesPaused);
			// SubChanged records that the AddSymbol change is pending.
			Assert.True(streamer.SubChanged);
			Assert.DoesNotContain("SUB SPY L1", _market.Requests);
			// This resume brings the count to zero and sends the held subscription.
			streamer.ResumeSubChanges();
			Assert.True(AppFixture.Pump(() => _market.Requests.Contains("SUB SPY L1")));
			streamer.ResumeSubChanges();	// unmatched
			// The extra resume leaves the count at zero rather than below it, so a single later
			// pause takes effect again.
			Assert.False(streamer.SubChangesPaused);
			streamer.PauseSubChanges();
			Assert.True(streamer.SubChangesPaused);
		}

		[Fact]
		public void PausedStreamerWaitsUntilResumed()
		{
			var streamer = BehindLogin("TORREREN");
			Assert.True(AppFixture.Pump(() => streamer.State == StreamerStates.Running));
			streamer.Pause();
			Assert.True(AppFixture.Pump(() => streamer.Status == StreamerStatus.Paused));
			streamer.AddSymbol("SPY", StreamerSymbolSubType.L2);
			Thread.Sleep(300);
			Assert.DoesNotContain("SUB SPY L2", _market.Requests);
			streamer.Resume();
			Assert.True(AppFixture.Pump(() => _market.Requests.Contains("SUB SPY L2")));
			Assert.Equal(StreamerStatus.Active, streamer.Status);
		}

		[Fact]
		public void SuspendedStreamerIsRetriedAfterThirtyMinutesOnceItHasConnected()
		{
			var streamer = Get("TORREREN");
			string authURL = MTSettings.AuthAPIURL;
			// FreePort gives a port with nothing listening, so login fails with a connection
			// error.
			MTSettings.AuthAPIURL = $"http://127.0.0.1:{AppFixture.FreePort()}/";	// the sign-in service unreachable
			try
			{
				streamer.Resume();
				Assert.True(AppFixture.Pump(() => streamer.State == StreamerStates.Suspended && streamer.Status == StreamerStatus.Paused));
			}
			finally
			{
				// The setting is restored in finally, so later tests reach the sign-in stub again.
				MTSettings.AuthAPIURL = authURL;
			}
			Thread.Sleep(300);
			Assert.Equal(StreamerStates.Suspended, streamer.State);	// never connected: not retried
			// Once HasConnected is set, the retry waits on _lastFailedRetryTime. At 29 minutes it
			// still waits, and at 31 minutes it retries.
			streamer.HasConnected = true;
			AppFixture.SetField(streamer, "_lastFailedRetryTime", DateTime.UtcNow.Ticks - 29 * TimeSpan.TicksPerMinute);
			Thread.Sleep(300);
			Assert.Equal(StreamerStates.Suspended, streamer.State);
			AppFixture.SetField(streamer, "_lastFailedRetryTime", DateTime.UtcNow.Ticks - 31 * TimeSpan.TicksPerMinute);
			// The retry logs in again, is refused and ends in INITIALIZED.
			Assert.True(AppFixture.Pump(() => streamer.State == StreamerStates.INITIALIZED));	// logged in again: refused
		}

		[Fact]
		public void LostServerIsReportedAndConnectedAgainWhenBack()
		{
			var streamer = BehindLogin("TORREREN");
			Assert.True(AppFixture.Pump(() => streamer.State == StreamerStates.Running));
			_market.Stop();
			// Losing the feed drops the streamer back to LoggedIn, and the IOException is logged
			// as a DataError from TORREREN.
			Assert.True(AppFixture.Pump(() => streamer.State == StreamerStates.LoggedIn));
			Assert.True(AppFixture.Pump(() => MTError.GetErrors().Any(e => e.ErrorType == MTErrorObj.ErrorTypes.DataError && e.Source == "TORREREN" && e.Exception is IOException)));
			Thread.Sleep(1500);
			Assert.Equal(StreamerStates.LoggedIn, streamer.State);	// SetUpConnection false: tried again
			// A new stub on the same port lets the next retry reach Running again.
			StartMarket();
			Assert.True(AppFixture.Pump(() => streamer.State == StreamerStates.Running));
		}

		[Fact]
		public void KillEndsTheThread()
		{
			var streamer = Get("TORREREN");
			// The thread is fetched before Dispose, because Dispose ends it.
			var thread = AppFixture.Field<Thread>(streamer, "_thread");
			streamer.Dispose();
			// The thread is dead as soon as Dispose returns, so Dispose waits for it to finish.
			Assert.False(thread.IsAlive);
			Assert.True(AppFixture.Pump(() => streamer.Status == StreamerStatus.Killed));
			// A disposed streamer is never handed out again, so GetStreamer creates a new one.
			Assert.NotSame(streamer, Get("TORREREN"));
		}
	}
}
