/*
 * Tests App's log sending by starting LOGGING_SendLogs or a real log rollover and then reading
 * what the log receiver stored: each upload's query parameters and the text of every entry in its
 * zip. App keeps the running send in sendLogsTask and the time the last send started in
 * sendLogsLastDT. The tests read and reset these through AppFixture.Field and SetField, and wait
 * up to 30 s for a send to clear. Both the constructor and Dispose reset them, Dispose also
 * restores MaxFileSize, the upload mode and the share URL, and answers sent back to callers are
 * collected from WS_AppCommandResponse.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIRONOR.Util.ServerShared;
using PRIRONOR.Util;
using Xunit;
using static PRIRONOR.Tests.AppFixture;

namespace PRIRONOR.Tests
{
	/// <summary>
	/// The App's log sending (LOGGING_SendLogs and the log rollover handler), seen in what the log
	/// receiver stores.
	/// </summary>
	[Collection("App")]
	public class AppLoggingTests : IDisposable
	{
		private readonly AppFixture _fx;
		private readonly App _app;
		/// <summary>
		/// Saved when the instance is built so Dispose can restore the settings that tests change.
		/// </summary>
		private readonly int _savedMaxFileSize = MTLogging.MaxFileSize;
		private readonly LOGSEND_Type _savedAutoUpload = MTSettings.LogBackupsAutoUpload;
		private readonly string _savedShareURL = MTSettings.ShareURL;
		/// <summary>
		/// Each (window, message id, text) triple the App sends back; OnResponse adds to it under a
		/// lock.
		/// </summary>
		private readonly List<string[]> _responses = new List<string[]>();

		public AppLoggingTests(AppFixture fixture)
		{
			_fx = fixture;
			_app = fixture.App;
			Reset();
			MTSettings.WS_AppCommandResponse += OnResponse;
		}

		public void Dispose()
		{
			MTSettings.WS_AppCommandResponse -= OnResponse;
			MTLogging.MaxFileSize = _savedMaxFileSize;
			MTSettings.LogBackupsAutoUpload = _savedAutoUpload;
			MTSettings.ShareURL = _savedShareURL;
			Reset();
		}

		/// <summary>
		/// No send running (a stuck one is dropped so it does not fail the next tests) and no
		/// throttle.
		/// </summary>
		private void Reset()
		{
			Idle();
			// Clearing both fields after the wait drops a send that did not finish and lifts the
			// 30-second backup throttle.
			SetField(_app, "sendLogsTask", null);
			SetField(_app, "sendLogsLastDT", DateTime.MinValue);
		}

		private void OnResponse(string window, string messageId, string message)
		{
			lock (_responses) _responses.Add(new[] { window, messageId, message });
		}

		private Task SendTask => Field<Task>(_app, "sendLogsTask");
		private DateTime LastDT => Field<DateTime>(_app, "sendLogsLastDT");
		private string LogName => Path.GetFileName(MTLogging.LogFileName);

		/// <summary>
		/// Waits up to 30 s for the running send to finish: the App clears sendLogsTask when it does.
		/// </summary>
		private bool Idle()
		{
			var watch = Stopwatch.StartNew();
			while (SendTask != null && watch.Elapsed < TimeSpan.FromSeconds(30)) Thread.Sleep(20);
			return SendTask == null;
		}

		/// <summary>
		/// Runs the action, waits for the send it started and returns the uploads the receiver got,
		/// each with its query parameters and its zip's entries (name → text).
		/// </summary>
		private (NameValueCollection Query, Dictionary<string, string> Entries)[] Uploads(Action send)
		{
			// Counts first so that only the uploads made by this action are returned; each query
			// is paired with the file at the same index.
			int uploads = _fx.Receiver.Uploads.Length, files = _fx.Receiver.Files.Length;
			send();
			Assert.True(Idle(), "the log send did not finish within 30 s");
			var queries = _fx.Receiver.Uploads.Skip(uploads).ToArray();
			var zips = _fx.Receiver.Files.Skip(files).ToArray();
			Assert.Equal(queries.Length, zips.Length);
			return queries.Select((query, i) => (query, Unzip(zips[i]))).ToArray();
		}

		private (NameValueCollection Query, Dictionary<string, string> Entries) Single(Action send)
		{
			var uploads = Uploads(send);
			Assert.Single(uploads);
			return uploads[0];
		}

		private static Dictionary<string, string> Unzip(string file)
		{
			using (var zip = new ZipArchive(File.OpenRead(file), ZipArchiveMode.Read))
				return zip.Entries.ToDictionary(e => e.FullName, e => { using (var r = new StreamReader(e.Open())) return r.ReadToEnd(); });
		}

		/// <summary>
		/// Makes MTLogging roll the log over once, as it does when the log passes MaxFileSize, so
		/// it raises LogRollover to the handler App.Start registered.
		/// </summary>
		private void RollOver()
		{
			int backups = MTLogging.GetBackupFiles().Length;
			// A 20000-byte limit lets 200-character lines fill the log in about a hundred writes.
			// The loop stops at the first new backup and is capped at 200 lines.
			MTLogging.MaxFileSize = 20000;
			try
			{
				for (int i = 0; i < 200 && MTLogging.GetBackupFiles().Length == backups; i++)
					Trace.WriteLine(new string('x', 200), "TEST");
			}
			finally { MTLogging.MaxFileSize = _savedMaxFileSize; }
			// Exactly one new backup proves exactly one rollover, and so exactly one LogRollover.
			Assert.Equal(backups + 1, MTLogging.GetBackupFiles().Length);
		}

		private void AssertNothingStarted(DateTime lastDT)
		{
			// No send was started and the throttle time was left as it was.
			Assert.Null(SendTask);
			Assert.Equal(lastDT, LastDT);
		}

		[Fact]
		public void LogsSendsOnlyTheLog()
		{
			string marker = "logs-test-" + Guid.NewGuid();
			Trace.WriteLine(marker, "TEST");
			var sent = Single(() => _app.LOGGING_SendLogs(LOGSEND_Type.LOGS));
			Assert.Equal("LOGS", sent.Query["tag"]);
			Assert.Equal("Auto-logging: LOGS", sent.Query["desc"]);
			// LOGS zips only the current log file.
			Assert.Equal(new[] { LogName }, sent.Entries.Keys);
			Assert.Contains(marker, sent.Entries[LogName]);
		}

		[Fact]
		public void StreamerAndAfterLoginRequestsSendTheLogTaggedAL()
		{
			var streamer = Single(() => _app.LOGGING_SendLogs("STREAMER7"));
			Assert.Equal("AL", streamer.Query["tag"]);
			Assert.Equal("STREAMER7", streamer.Query["streamerID"]);
			Assert.Equal(new[] { LogName }, streamer.Entries.Keys);

			// After-login sends are tagged AL like streamer sends, but they carry no streamerID.
			var afterLogin = Single(_app.LOGGING_SendLogsAfterLogin);
			Assert.Equal("AL", afterLogin.Query["tag"]);
			Assert.True(string.IsNullOrEmpty(afterLogin.Query["streamerID"]));
			Assert.Equal(new[] { LogName }, afterLogin.Entries.Keys);
		}

		[Fact]
		public void RolloverSendsTheBackupsAndTheErrorsTaggedRolloverOrAutoForBackup()
		{
			// NO keeps the rollover itself from uploading, so only the explicit sends below are
			// counted.
			MTSettings.LogBackupsAutoUpload = LOGSEND_Type.NO;
			RollOver();
			string marker = "rollover-test-" + Guid.NewGuid();
			MTError.AddError(MTErrorObj.ErrorTypes.GENERAL, MTErrorObj.Severities.WARNING, MTErrorObj.Actions.LOG, marker);
			// Both sides are sorted ordinally, so the order of the zip entries does not affect the
			// comparison.
			var expected = MTLogging.GetBackupFiles().Select(Path.GetFileName).Concat(new[] { "errors.txt" }).OrderBy(n => n, StringComparer.Ordinal);

			var user = Single(() => _app.LOGGING_SendLogs(LOGSEND_Type.ROLLOVER));
			Assert.Equal("ROLLOVER", user.Query["tag"]);
			Assert.Equal(expected, user.Entries.Keys.OrderBy(n => n, StringComparer.Ordinal));
			Assert.Contains(marker, user.Entries["errors.txt"]);

			// Resets the throttle; otherwise this BACKUP send, coming within 30 s of the first
			// one, would be refused.
			SetField(_app, "sendLogsLastDT", DateTime.MinValue);
			// The same ROLLOVER type, sent as BACKUP, is tagged AUTO instead.
			var auto = Single(() => _app.LOGGING_SendLogs(LOGSEND_Type.ROLLOVER, "BACKUP"));
			Assert.Equal("AUTO", auto.Query["tag"]);
			Assert.Equal("BACKUP", auto.Query["streamerID"]);
			Assert.Equal(expected, auto.Entries.Keys.OrderBy(n => n, StringComparer.Ordinal));
		}

		[Fact]
		public void UserSendIsTaggedFullWithTheUserSettingsAndTheLog()
		{
			Directory.CreateDirectory(MTSettings.UserRoamingDataPath);
			string settings = Path.Combine(MTSettings.UserRoamingDataPath, "logging-test-settings.xml");
			File.WriteAllText(settings, "<Settings>logging test</Settings>");
			try
			{
				var sent = Single(() => _app.LOGGING_SendLogs(LOGSEND_Type.USER));
				Assert.Equal("FULL", sent.Query["tag"]);
				// Roaming settings files go under UserSettings/ in the zip, while errors.txt and
				// PRIRONOR_ entries are left out.
				Assert.Equal("<Settings>logging test</Settings>", sent.Entries["UserSettings/logging-test-settings.xml"]);
				Assert.Contains(LogName, sent.Entries.Keys);
				Assert.DoesNotContain("errors.txt", sent.Entries.Keys);
				Assert.DoesNotContain(sent.Entries.Keys, n => n.StartsWith("PRIRONOR_"));
			}
			finally { File.Delete(settings); }
		}

		[Fact]
		public void NothingIsSentWhenNotLoggedIn()
		{
			// An account without a password is not logged in, so LOGGING_SendLogs neither starts a
			// send nor answers the WS caller.
			MTSettings.AppAccount = new AppAccountSettingsClass { Username = "joe@example.com" };
			try { _app.LOGGING_SendLogs(LOGSEND_Type.USER, null, "WS:SENDLOGS~1"); }
			finally { _fx.LogIn(); }
			AssertNothingStarted(DateTime.MinValue);
			Assert.Empty(_responses);
		}

		[Fact]
		public void WhileASendRunsUserRequestsAreAnsweredAndBackupsDroppedSilently()
		{
			// A task that never completes, once put in sendLogsTask, makes the App see a send as
			// running for the whole block.
			var busy = new TaskCompletionSource<object>().Task;
			SetField(_app, "sendLogsTask", busy);
			try
			{
				_app.LOGGING_SendLogs(LOGSEND_Type.USER, null, "WS:SENDLOGS~42");
				_app.LOGGING_SendLogs(LOGSEND_Type.USER, null, "API~43");	//not WS: → no answer
				_app.LOGGING_SendLogs(LOGSEND_Type.LOGS, "BACKUP", "WS:SENDLOGS~44");
				Assert.Same(busy, SendTask);
			}
			finally { SetField(_app, "sendLogsTask", null); }
			Assert.Equal(DateTime.MinValue, LastDT);
			// Only the WS: request gets an answer, split into command and id. The BACKUP request
			// is dropped with nothing sent back, and the throttle time is not touched.
			Assert.Equal(new[] { new[] { "SENDLOGS", "42", "IGNORING SEND LOGS - Currently in process" } }, _responses);
		}

		[Fact]
		public void BackupSendsAreThrottledFor30SecondsFromTheLastStartUserSendsAreNot()
		{
			// 25 seconds ago is inside the 30-second window, so the backup send is refused.
			DateTime recent = DateTime.UtcNow.AddSeconds(-25);
			SetField(_app, "sendLogsLastDT", recent);
			_app.LOGGING_SendLogs(LOGSEND_Type.LOGS, "BACKUP");
			AssertNothingStarted(recent);

			// A user send ignores the window and moves sendLogsLastDT to its own start.
			var user = Single(() => _app.LOGGING_SendLogs(LOGSEND_Type.LOGS));
			Assert.Equal("LOGS", user.Query["tag"]);
			DateTime started = LastDT;
			Assert.True(started > recent);
			_app.LOGGING_SendLogs(LOGSEND_Type.LOGS, "BACKUP");
			AssertNothingStarted(started);

			// 31 seconds ago is outside the window, so this backup goes ahead.
			SetField(_app, "sendLogsLastDT", DateTime.UtcNow.AddSeconds(-31));
			var backup = Single(() => _app.LOGGING_SendLogs(LOGSEND_Type.LOGS, "BACKUP"));
			Assert.Equal("BACKUP", backup.Query["streamerID"]);
		}

		[Fact]
		public void MaxFileSizeAbove60MRefusesTheSend()
		{
			// 60000001 is one past the 60M limit, so the send is refused with the size in the
			// answer; exactly 60000000 is allowed below.
			MTLogging.MaxFileSize = 60000001;
			_app.LOGGING_SendLogs(LOGSEND_Type.USER, null, "WS:SENDLOGS~7");
			AssertNothingStarted(DateTime.MinValue);
			Assert.Equal(new[] { new[] { "SENDLOGS", "7", "IGNORING BACKUP - MaxFileSize is > 60M (60000001)" } }, _responses);

			MTLogging.MaxFileSize = 60000000;
			Single(() => _app.LOGGING_SendLogs(LOGSEND_Type.LOGS));
		}

		[Fact]
		public void RolloverWithOnceSendsOneRolloverUploadThenSwitchesToNo()
		{
			// ONCE uploads the first rollover tagged ROLLOVER and then sets the mode to NO, so the
			// next rollover uploads nothing.
			MTSettings.LogBackupsAutoUpload = LOGSEND_Type.ONCE;
			var sent = Single(RollOver);
			Assert.Equal("ROLLOVER", sent.Query["tag"]);
			Assert.True(string.IsNullOrEmpty(sent.Query["streamerID"]));
			Assert.Contains(Path.GetFileName(MTLogging.GetBackupFiles().Last()), sent.Entries.Keys);
			Assert.Equal(LOGSEND_Type.NO, MTSettings.LogBackupsAutoUpload);

			DateTime lastDT = LastDT;
			Assert.Empty(Uploads(RollOver));
			AssertNothingStarted(lastDT);
		}

		[Fact]
		public void RolloverInAnotherModeSendsThatTypeAsBackup()
		{
			// Any other mode uploads that type as a BACKUP send and keeps the mode.
			MTSettings.LogBackupsAutoUpload = LOGSEND_Type.LOGS;
			var sent = Single(RollOver);
			Assert.Equal("LOGS", sent.Query["tag"]);
			Assert.Equal("BACKUP", sent.Query["streamerID"]);
			Assert.Equal(new[] { LogName }, sent.Entries.Keys);
			Assert.Equal(LOGSEND_Type.LOGS, MTSettings.LogBackupsAutoUpload);
		}

		[Fact]
		public void AFailedUploadStillClearsTheSendSoALaterOneWorks()
		{
			// A free port with nothing answering makes the upload fail; sendLogsTask is still
			// cleared, and sendLogsLastDT was already set at the start.
			MTSettings.ShareURL = $"http://127.0.0.1:{FreePort()}/";
			Assert.Empty(Uploads(() => _app.LOGGING_SendLogs(LOGSEND_Type.LOGS)));
			Assert.NotEqual(DateTime.MinValue, LastDT);

			MTSettings.ShareURL = _savedShareURL;
			Single(() => _app.LOGGING_SendLogs(LOGSEND_Type.LOGS));
		}
	}
}
