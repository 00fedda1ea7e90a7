/*
 * Drives App.APPCommand, the string command entry point, on the shared logged-in fixture and
 * checks each command's reply and side effect: the opened data stores, blank and unknown commands,
 * HTB scheduling, log sending, relogin, restart, update checks, statistics and browser cache
 * deletion. Effects that happen later are watched by polling with WaitFor until the auth stub or
 * the log receiver records them. xUnit builds a new instance for each test, so the constructor
 * logs in again every time, and tests that flip build flags set them back at the end.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRONOR.RScriptBase;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests
{
	[Collection("App")]
	public class AppCommandTests
	{
		private readonly AppFixture _fixture;
		private App App => _fixture.App;

		public AppCommandTests(AppFixture fixture)
		{
			_fixture = fixture;
			fixture.LogIn();
		}

		/// <summary>
		/// Polls every 50 ms until the condition holds or the time runs out, then asserts the
		/// condition, so a timeout fails the test.
		/// </summary>
		private static void WaitFor(Func<bool> condition, int seconds = 20)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (!condition() && DateTime.UtcNow < end) Thread.Sleep(50);
			Assert.True(condition());
		}

		[Fact]
		public void StartOpensTheStoresUnderTheNamesTheHandlersSet()
		{
			Assert.Equal(Path.Combine(MTSettings.UserLocalDataPath, "SDATA.BIN"), App.SDATA.MMFFileName);
			Assert.True(File.Exists(App.SDATA.MMFFileName));
			Assert.Equal(Path.Combine(MTSettings.UserLocalDataPath, "SNEWS.SqLite"), App.SNEWS.DBFileName);
			Assert.True(File.Exists(App.SNEWS.DBFileName));
		}

		[Fact]
		public void BlankUnknownAndFailingCommandsGiveNull()
		{
			Assert.Null(App.APPCommand(" ", "1", null));
			Assert.Null(App.APPCommand("NOSUCHCOMMAND", "1", null));
			// A command that throws is reported with its name and data, and answered with null.
			MTSettings.AppAccount = null;
			// With no account set, CHECKFORUPDATES throws inside the command; the next test's
			// constructor logs the fixture in again.
			Assert.Null(App.APPCommand("CHECKFORUPDATES", "1", "x"));
			Assert.Contains(MTError.GetErrors(), e => e.Source == "APPCommand - CHECKFORUPDATES | x");
		}

		[Fact]
		public void GetHtbSchedulesOnlyOnTheTorrerenBuild()
		{
			TORREREN_SharedData.IsTorrerenApp = false;
			Assert.Equal("ERROR: command not valid for this app", App.APPCommand("GETHTB", "1", null));

			TORREREN_SharedData.IsTorrerenApp = true;
			// Each mode sets how far off the next HTB may be: now for NORANDOMIZE, within 2
			// minutes for LOWRANDOMIZE and within 30 minutes with no data.
			Assert.Equal("OK", App.APPCommand("GETHTB", "1", "NORANDOMIZE"));
			Assert.True(TORREREN_SharedData.NextHTB <= DateTime.UtcNow);
			Assert.Equal("OK", App.APPCommand("GETHTB", "1", "LOWRANDOMIZE"));
			Assert.True(TORREREN_SharedData.NextHTB <= DateTime.UtcNow.AddMinutes(2));
			Assert.Equal("OK", App.APPCommand("GETHTB", "1", null));
			Assert.True(TORREREN_SharedData.NextHTB <= DateTime.UtcNow.AddMinutes(30));
			TORREREN_SharedData.IsTorrerenApp = false;
		}

		[Fact]
		public void SendLogsTakesKnownTypesOnly()
		{
			// The lowercase "logs" is accepted while BOGUS is refused with its name in the error.
			Assert.Equal("ERROR: Invalid log send type: BOGUS", App.APPCommand("SENDLOGS", "7", "BOGUS"));
			Assert.Equal("OK", App.APPCommand("SENDLOGS", "7", "logs"));
			// The upload's reqID is WS:, then the command, then the message id after a tilde.
			WaitFor(() => _fixture.Receiver.Uploads.Any(u => u["reqID"] == "WS:SENDLOGS~7" && u["tag"] == "LOGS"));
			// Waits for the send to finish so the next test does not find one still running.
			WaitFor(() => AppFixture.Field<object>(App, "sendLogsTask") == null);
		}

		[Fact]
		public void AppLoginMakesTheReloginDueNow()
		{
			int before = _fixture.Auth.Requests.Length;
			Assert.Equal("OK", App.APPCommand("APPLOGIN", "1", null));
			// APPLOGIN only makes the relogin due; DoActions runs the queued work that sends
			// STREAMLOGIN.
			App.DoActions();
			WaitFor(() => _fixture.Auth.Requests.Skip(before).Any(r => r.Contains("cmd=STREAMLOGIN")));
			WaitFor(() => AppFixture.Field<object>(App, "_relogin") == null);
		}

		[Fact]
		public void RestartIsScheduledOnlyOnTheServerBuild()
		{
			// The private action queue lets the test see what RESTART schedules.
			var actions = AppFixture.Field<ConcurrentQueue<Tuple<ActionCommand?, Action, string>>>(App, "_actions");
			TORREREN_SharedData.IsServerBuild = false;
			Assert.Equal("ERROR: not authorized", App.APPCommand("RESTART", "1", null));
			Assert.Empty(actions);

			TORREREN_SharedData.IsServerBuild = true;
			Assert.Equal("RESPOND:RESTART Scheduled", App.APPCommand("RESTART", "1", null));
			Assert.True(actions.TryDequeue(out var action));
			Assert.Equal(ActionCommand.Restart, action.Item1);
			TORREREN_SharedData.IsServerBuild = false;
		}

		[Fact]
		public void CheckForUpdatesAsksTheVendorServer()
		{
			int before = _fixture.Auth.Requests.Length;
			Assert.Equal("OK", App.APPCommand("CHECKFORUPDATES", "1", null));
			WaitFor(() => _fixture.Auth.Requests.Skip(before).Any(r => r.Contains("cmd=CHECKUPDATE")));
			// The stub's answer reports no new version.
			Assert.Null(App.UpdateVersion);
		}

		[Fact]
		public void GetStatsReportsTheAppsFigures()
		{
			string stats = App.APPCommand("GETSTATS", "1", null);
			Assert.StartsWith("RESPOND:", stats);
			Assert.Contains("UserLocalDataPath=" + MTSettings.UserLocalDataPath, stats);
			Assert.Contains("Environment.SpecialFolder.MyDocuments=" + Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Environment.NewLine, stats);
			Assert.Contains($"ThreadCount={App.ProcessThreadCount}, HandleCount={App.ProcessHandleCount}", stats);
			Assert.True(App.ProcessThreadCount > 0);
			Assert.Contains("BANDWIDTH LIST\r\nCommonHTTPHost: ", stats);
		}

		[Fact]
		public void DeleteBrowserCacheRemovesTheFolderAndAMissingOneIsSuccess()
		{
			Directory.CreateDirectory(Path.Combine(MTSettings.SessionTempBrowserCachePath, "Cache"));
			File.WriteAllText(Path.Combine(MTSettings.SessionTempBrowserCachePath, "Cache", "page.bin"), "x");
			Assert.True(App.DeleteBrowserCache());
			Assert.False(Directory.Exists(MTSettings.SessionTempBrowserCachePath));
			// A second call, with the folder already gone, still returns true.
			Assert.True(App.DeleteBrowserCache());
		}
	}
}
