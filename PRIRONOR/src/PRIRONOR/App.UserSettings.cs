/*
 * Applies per-account feature switches after login, and handles log uploads, link clicks, streamer
 * notifications and tradable-streamer updates. SetUserSettings first clears some display flags. It
 * then turns features on from a "dev:" username prefix, the machine ID, or a SHA256 digest of the
 * lowercased username, and core developers get a broad set on top. Every log upload path in this
 * class, whether from requests, after login or on log rollover, ends in LOGGING_SendLogs, where a
 * lock, a shared task field and a last-send time allow one upload at a time. HELP: links go to the
 * help system, web and mail links go to the shell, and notifications are queued through AddAction
 * before reaching the taskbar notifier.
 */
using PRIRONOR.Charting;
using PRIRONOR.HelpProvider;
using PRIRONOR.RegWin;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.TaskbarNotifier;
using PRIRONOR.Util;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ServerShared = PRIRONOR.Util.ServerShared;

namespace PRIRONOR
{
	public partial class App : IActionQueue, IMainApp
	{
		#region Private static functions

		/// <summary>
		/// Sets core-developer status from the machine ID. It then copies the developer flags into
		/// the window and script-prompt classes, which keep their own static copies and would
		/// otherwise miss changes made here.
		/// </summary>
		private static void _setDEVSettings()
		{
			switch (MTSettings.MachineID)
			{
				case "379CF4C756D245116CB5D5DF91D56176":
				case "590DA3DA373E7FBB2FFC1A7666A957C6":
					MTSettings.IsCoreDeveloperBASE = true;
					break;
			}
			RegWin.MTManagedWindow.IsCoreDeveloper = MTSettings.IsCoreDeveloper;
			Shared.ScriptPrompt.IsDeveloper = MTSettings.IsDeveloper;
			Shared.ScriptPrompt.IsCoreDeveloper = MTSettings.IsCoreDeveloper;
		}
		#endregion

		/// <summary>
		/// Runs once an account is known. It pushes account limits into the charting and
		/// script-prompt statics, clears the display flags that the per-account cases may turn on,
		/// and applies the per-account switches only when MTSettings.AppAccount is set.
		/// </summary>
		private void SetUserSettings()
		{
			ChartDataObject.NumDaysRestricted = MTSettings.ACCOUNT_RestrictNumDaysOnCharts;

			Shared.ScriptPrompt.IsPremium = MTSettings.ACCOUNT_TrialSub;
			// Zero means no limit and is passed through unchanged. Any other limit is widened by
			// one day, so a restriction of 5 becomes 6.
			Shared.ScriptPrompt.MaxDaysOnCharts = MTSettings.ACCOUNT_RestrictNumDaysOnCharts == 0 ? 0 : MTSettings.ACCOUNT_RestrictNumDaysOnCharts + 1;

			RegWin.MTManagedWindow.IsDevEnvironment = MTSettings.IsDevEnvironment;

			// These four flags are switched off here so that, within this method, only the
			// matching cases and the core-developer block below can turn them back on.
			MTSettings.ShowSorterScans = false;
			MTSettings.ShowSorters = false;
			MTSettings.ShowAllPrints = false;
			MTSettings.ShowHLScrollers = false;

			// Cleared first so that, with no account, ScriptPrompt.Username stays null rather than
			// keeping an earlier value.
			Shared.ScriptPrompt.Username = null;
			if (MTSettings.AppAccount != null)
			{
				Shared.ScriptPrompt.Username = MTSettings.AppAccount.Username.ToLowerInvariant();
				// The TORREREN site shares the account's login: its data streamer signs in with it.
				MTSettings.AppAccount.SetSitePassword("TORREREN");
				// A "dev:" prefix on the lowercased username grants developer mode and paintbar
				// hotkeys, before the digest checks below.
				if (MTSettings.AppAccount.Username.ToLowerInvariant().StartsWith("dev:"))
				{
					MTSettings.IsDeveloper = true;
					MTSettings.AllowPaintbarHotkeys = true;
				}
				// Developers get chart preloading, but a digest case further down can switch it
				// off again, because that case runs later.
				if (MTSettings.IsDeveloper)
					MTSettings.CHART_Preload = true;

				string username = MTSettings.AppAccount.Username.ToLowerInvariant();
				// The lowercased username is hashed with SHA256 and an empty salt. Both switches
				// below compare the resulting string against fixed digests, so accounts are
				// matched by digest rather than by name.
				string usernameHashSHA256 = Util.Hash.ComputeHash(username, "SHA256", new byte[] { });
				LocateReserve.username = username;
				// Skipped when the machine ID has already granted core-developer status, because
				// the result would be the same.
				if (!MTSettings.IsCoreDeveloperBASE) {
					switch (usernameHashSHA256)
					{
						case "ZtzDbmryr+mWG0ZJLStlRmNvUgBKCVNQJqKXB92uExY=":
						case "X2XYY6ZWYdHR2gD582H9RUnBp7SobCzrT5x7S4325Zc=":
						case "97sD68upUJMAzYQc0N72o6U19DRq89ZAEDus321EMMs=":
							MTSettings.IsCoreDeveloperBASE = true;
							break;
					}
				}

				// Must run after the "dev:" prefix and digest checks so that the flags they set
				// are the ones copied out.
				_setDEVSettings();

				// Each digest turns on its own feature set, and an account that matches no case
				// keeps the defaults set above. Several cases raise MTLogging.MaxFileSize with
				// Math.Max, which never lowers it: 20,000,000 becomes 50,000,000, and 80,000,000
				// stays 80,000,000.
				switch (usernameHashSHA256)
				{
					case "97sD68upUJMAzYQc0N72o6U19DRq89ZAEDus321EMMs=":
					case "eJhQDk3cOehf/VUooguB5683KQSPYzVfrcabXzNQJrY=":
						Shared.ScriptPrompt.MaxBFDaysOverride = true;
						// Overrides the preload switched on above for developers, and limits
						// preloading to two days for this account.
						MTSettings.CHART_Preload = false;
						MTSettings.CHART_PreloadDays = 2;
						HTTPHandler.HTTPConnection.IsDev = true;
						MTLogging.MaxFileSize = Math.Max(50000000, MTLogging.MaxFileSize);
						MTSettings.CHARTS_ShowHistChange = true;
						MTSettings.AllowPaintbarHotkeys = true;
						Shared.ScriptPrompt.DEBUG_Flag1 = true;

						SiteOathLogin.LogBrowserPages = true;
						Shared.ScriptPrompt.ShortInactivityKeepAlive = true;

						Shared.ScriptPrompt.MaxSymbolsOverride = true;
						Shared.ScriptPrompt.IsAlphaRelease = true;
						MTSettings.AllowMultiScan = false;
						MTSettings.AllowMultiScanResult = true;

						MTSettings.MaxStoredDays = 260;

						MTSettings.LEVELII_SaveBidAskSize = true;
						Indicator.Available.Add(new PRIRONOR.Charting.IndicatorListMember(typeof(Ind_ZVR)), false);
						// The supported-subscription list is pipe-delimited. "L2|" is appended
						// only when "|L2|" is absent, so a list such as "|L1|" becomes "|L1|L2|",
						// and a second run adds nothing.
						var qmSite = GetSite("QUOTEMEDIA");
						if (qmSite != null && !qmSite.SupportedSubs.Contains("|L2|"))
							qmSite.SupportedSubs += "L2|";

						MTSettings.ShowImbalances = true;
						break;
					case "3oNEI8kFJc0P/BihcZ86zJhWIroeGRnqUsghNf3mfjw=":
						MTSettings.ShowFloatColumn = true;
						break;
					case "VlE9ZiGJV/Dx4jMEjfG5hzolaa3RCH15q83AS9ZpZHk=":
						MTSettings.ShowFloatColumn = true;
						MTSettings.ShowSorters = true;
						MTSettings.ShowHLScrollers = true;
						MTSettings.ShowImbalances = true;
						break;
					case "iFEbccxb9qN0fAtC3pD0Vv0F4zzagNGSZmozoCgosxQ=":
						Shared.ScriptPrompt.IsFenmeno = true;
						MTSettings.ShowFloatColumn = true;
						Shared.ScriptPrompt.IsAlphaRelease = true;
						Shared.ScriptPrompt.LOGGING_SendLogsAL = true;
						Shared.ScriptPrompt.MaxSymbolsOverride = true;
						MTLogging.MaxFileSize = Math.Max(50000000, MTLogging.MaxFileSize);
						var qmSiteC = GetSite("QUOTEMEDIA");
						if (qmSiteC != null && !qmSiteC.SupportedSubs.Contains("|L2|"))
							qmSiteC.SupportedSubs += "L2|";
						MTSettings.ShowSorters = true;
						MTSettings.ShowHLScrollers = true;
						MTSettings.ShowImbalances = true;
						MTSettings.LEVELII_SaveBidAskSize = true;
						MTSettings.LEVELII_SaveBidAskSizeDecimal = 0.0;

						// The interval is in ticks of 100 ns: 7,200,000,000 × 10 = 72,000,000,000
						// ticks, which is 7,200 seconds, or two hours. The next relogin is
						// scheduled that far from now.
						ReloginInterval = 7200000000L * 10L;
						nextRelogin = DateTime.UtcNow.AddTicks(ReloginInterval);

						break;
					case "0ovSPwjncFxTnAxToOF6wwtap6oSTyxTIonr9+4AkcQ=":
						MTSettings.ShowFloatColumn = true;
						MTSettings.ShowSorters = true;
						MTSettings.ShowHLScrollers = true;
						MTSettings.ShowImbalances = true;
						break;
					case "ZtzDbmryr+mWG0ZJLStlRmNvUgBKCVNQJqKXB92uExY=":
						MTSettings.ShowAllPrints = true;
						MTSettings.ShowSorters = true;
						break;
					case "rJ44Sbajc96etQiQQwnNdxlv0pYfTjJKHTRf2Gl67pI=":
						MTSettings.DEBUGLayoutLoad = true;
						MTSettings.AllowPaintbarHotkeys = true;
						Shared.ScriptPrompt.MaxSymbolsOverride = true;
						MTLogging.MaxFileSize = Math.Max(50000000, MTLogging.MaxFileSize);
						Indicator.Available.Add(new PRIRONOR.Charting.IndicatorListMember(typeof(Ind_ZVR)), false);

						Shared.ScriptPrompt.IsAlphaRelease = true;
						MTSettings.MaxStoredDays = 260;
					
						break;
					case "HS97uqOe4SDfll2zUvTQWB3jn4aCBEP1E7nPL4UJ6dM=":
						MTSettings.MaxStoredDays = 260;
						break;
					case "wuL6w8wHH80J/wWXs9O1zLdNR3CGaWleJW1tG6IC1BQ=":
						StoredData.SymbolData.CHECK_PremarketGap = true;
						MTLogging.MaxFileSize = Math.Max(50000000, MTLogging.MaxFileSize);
						MTSettings.ShowFloatColumn = true;
						Shared.ScriptPrompt.MaxSymbolsOverride = true;
						Shared.ScriptPrompt.DEBUG_Flag1 = true;
						MTSettings.ShowSorters = true;
						MTSettings.ShowHLScrollers = true;
						MTSettings.ShowImbalances = true;
						break;
					case "4gbQ5VV6pEmku9Yj+QTu/SsnZ8XwW89djk2yVmePNXI=":
						MTSettings.CHARTS_ShowHistChange = true;
						break;
					case "+UHh72jOFCygeA9Xk1ZUYmTmz88839bx802+wUsPjIQ=":
						TaskDialog.TaskDialog.DefaultPromptTimeoutSeconds = 20;
						break;
					case "poIo1SvcRK8g7Iq0lPPSmK0RWFoY+ym0xHOS/MLG+Qw=":
					case "ls7sxv5Oliu5lOEtwjiz+4PpOnw2sqZ4FmvpxSAg/Xw=":
						MTLogging.MaxFileSize = Math.Max(50000000, MTLogging.MaxFileSize);
						break;
					case "fRqWLlRUeEOJLGtf/zunIReFRjlCGhczioplQUT/v8k=":
						Shared.ScriptPrompt.MaxBFDaysOverride = true;
						break;
					case "V2Lk+If+F3uD3u5eesygWFlXzKaHScX5QJGA+0ZR8Uc=":
						if (MTSettings.IsDevEnvironment)
							MTSettings.IsDeveloper = true;
						PRIRONOR.RScriptBase.ALARIC_SharedData.DEBUG_GetTradeQualifier = true;
						break;
					case "NzR3FTelHGwlfEj13Fk4cm/Gz3dwqXX4CiJ8b9jMHjI=":
						MTSettings.ShowAllPrints = true;
						MTSettings.ShowSorters = true;
						MTSettings.ShowSorterScans = true;
						MTSettings.ShowHLScrollers = true;
						break;
					case "69mRRiGtRJ3yF3yk35tHyrgU6Fz2E6ng1TQO6nVSvfE=":
					case "QLkjE3zme3tRhTMKbFnO8AciQia3OB+sRHXiUNZDc80=":
						break;
					case "7wRigPDB5yaQRsYy45/0eFtWnNj1JF0lT3Kk2xrrzQ4=":
						MTSettings.SETTIINGS_AllowGeneralTradingDev = true;
						break;
					case "u/b5MQKfxz8RxfFhgNsKjHfZY9SkH2yzibHBin3KOWE=":
					case "519QWzVRsAJVeaPnYI6j33XamQUgLLs91BzG6tCr0p4=":
						MTSettings.DASHBOARD_ShowStats = true;
						break;
					case "POo3M8FyNzMKZ4xdmZBWaY+6gkON9tiN8wL8UKvzxVM=":
						PRIRONOR.RScriptBase.ALARIC_SharedData.AllowConnectionLimitBypass = true;
						break;
					case "LYuU+1QrwyJqmpw6K5OjSD7gWPsEMmrq9j/2Kfb60Js=":
					case "v5+5y4Iulvis+bVC+hjNr4QFvsPvZCNzwF/JSpOnnoI=":
					case "1B3u9ZDo1+VmEopnYx5mXypDyEnMbrb+vMv4cRghrcU=":
						MTLogging.MaxFileSize = Math.Max(50000000, MTLogging.MaxFileSize);
						break;
					case "akbVKxjH+JgFimAEmcEXhWXP/VytFMutEU2FteuMWNA=":
						MTLogging.MaxFileSize = Math.Max(50000000, MTLogging.MaxFileSize);
						ScriptPrompt.LOG_VWAP = true;
						break;
					case "Vzy7V2G5eXnHim6g+/2mS0qc8BW14xVGCoTSl2+Mk+Q=":
						SiteOathLogin.LogBrowserPages = true;
						break;
					case "3BzVTmyvG56KMR6lk6XM9A6/hjQpk3SD+VM3g5mmFHo=":
						break;
					case "1u8iNTZdPdQ+Qh/C5voGf5/9gr04B2bty2gIwvUbxxo=":
						MTSettings.MaxStoredDays = 260;
						break;
					case "PajhfOq96lHFG0W+PcJeNuSgxyrcTOj22RkWSmK5K2E=":
					case "HQ3cTkHrl2gpr2A1UBd6fPRKVsm4fMKeYdShf/Sk7BI=":
					case "Y+jisc3S0P9CvxZA3kIKTnbJtVr53+eCMnvT/MYjiMI=":
					case "e1044PN4JB/89HfcpmwgwiIqB49ijb8C9BOaNL47Dps=":
					case "bXUzDXvDPxBdsmVfpMmJsmMNNYNXoUSI5V+a7vdiWWQ=":
					case "Eb0efjF+RL5hPxcUFTcsAk3SUxJdcNxNaEHAJqdBEM8=":
					case "XQjYq0P9MF22TA3LcpnNNSzLUv9Q0s1rPt4mTKCf4fs=":
						MTLogging.MaxFileSize = Math.Max(50000000, MTLogging.MaxFileSize);
						break;
					case "Amg34Y2v+GzO/kLPUUy1YjMVQ7+m5nry32R5QPMybwY=":
					case "VhjQaZ2XwZ8BRSWcXWtDki6eh6lA21a99lmcMcQodKM=":
						MTSettings.HotkeyCustomLog = true;
						break;
					case "y4L4xBNNt75tBy9tPkzVhe6XnslqJwcnWpInc22wLPI=":
					case "EjBtUbfV6IZbAQAy1PcCoXMW36xMmp9M+EKOxJHpATY=":
						Shared.ScriptPrompt.MaxSymbolsOverride = true;
						break;
					case "A3pY7VmZ2fTRhZI7C4lZYa8MgcuBwCtTePOo5VzRw2Q=":
						MTLogging.MaxFileSize = Math.Max(40000000, MTLogging.MaxFileSize);
						break;
					case "9gEoxfVEBiyktauc4iqmfVsmOhSh3xFkEV+y00NX7rk=":
					case "jb7+TP4zwqYfhotCY4GL3h9Fdb2wR16FyDPBYeru63s=":
					case "/sl+araHzBgHVgQblGTVxbaaZ+zzngxaI4sK98Y9WZc=":
					case "+E1NtEz3gs6Jxubrl+A3l9G04gMhCWgg6n+82CPV428=":
						MTLogging.MaxFileSize = Math.Max(50000000, MTLogging.MaxFileSize);
						break;
					case "MRqtweXZCundobxfRQxhLZpa2whp7yu6z88oezJ+R6E=":
						MTSettings.UseColorSchemeForSelectionTables = true;
						break;
					case "IBZJ3oYRmmqhMddSdwWST8xfxeVtlhSY4kjRxmp2Pss=":
						RegWinManager.ShowStackTraceOnRegisterWindow = true;
						break;
					case "SnwhUMzI9LPTWdW1NyIGVingeacevZ6TazWzhYqaOqo=":
						MTSettings.CUST_EXPORT_CONTENT = ExportContent.Layouts;
						break;
					case "Lph6GVBtg8UPrn3KsNCwbPa+2VC46pDcIlRwTxdahkU=":
						PRIRONOR.Shared.ScriptPrompt.ShortInactivityKeepAlive = true;
						break;
					case "1/pDoWneGK/OeApwspV6/1WQd1a1B5bvqxPSTS5Qiek=":
						MTSettings.OmitChartImageMarks = true;
						break;
					case "KXhc6Canpf5w7Ful513ubfqfXxiPyL1AYKFoNwF0vCo=":
						MTSettings.ShowSorterScans = true;
						break;
					case "LI/5IvAbVmI3yoHI/xjHWPRoi97nDnvAqZ35u2qkqnY=":
						MTSettings.ShowSorters = true;
						MTSettings.ShowSorterScans = true;
						MTSettings.ShowHLScrollers = true;
						break;
				}
				// Reads ShowImbalances as left by the switch above. The core-developer block below
				// runs later, so the ShowImbalances it sets does not reach this value.
				LocateReserve.Operational = MTSettings.ShowImbalances;

				// Core developers get these features on top of any per-account case. This includes
				// a log buffer level of 10.
				if (MTSettings.IsCoreDeveloper)
				{
					Shared.ScriptPrompt.LOG_VWAP = true;
					MTSettings.ShowAllPrints = true;
					MTSettings.ShowSorters = true;
					MTSettings.ShowHLScrollers = true;
					MTSettings.ShowImbalances = true;
					MTSettings.AllowPaintbarHotkeys = true;
					MTSettings.ShowFloatColumn = true;
					RegWinManager.ShowStackTraceOnRegisterWindow = true;
					MTLogging.BufferQueLogLevel = 10;
				}

				//TRANSLATION FEATURE SWITCHES
				if (MTSettings.IsDeveloper)
				{
					PRIRONOR.Util.MTTranslate.Enabled = true;
				}
				// Merge validation and the translation builder apply to the dev environment or to
				// core developers. The builder also needs the /TRANSLATEBUILDER command-line
				// switch.
				if (MTSettings.IsDevEnvironment || MTSettings.IsCoreDeveloper)
				{
					StoredData.SymbolData.ValidateMergeData = true;
					PRIRONOR.Util.MTTranslate.BuilderEnabled = CommandLineGetBool("/TRANSLATEBUILDER");
				}
			}//if (MTSettings.AppAccount != null)
		}

		//.........................................
		//	LOGGING - GENERAL FILE SEND FUNCTIONS
		//.........................................

		public void LOGGING_SendLogs(String streamerID)
		{
			// A log request naming a streamer sends logs only, with the AL tag, on behalf of that
			// streamer.
			if (MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine("LOGGING SEND LOGS request received from " + streamerID, LOGTags.INFO);   //LOG//
			LOGGING_SendLogs(ServerShared.LOGSEND_Type.AL, streamerID);
		}

		public void LOGGING_SendLogsAfterLogin()
		{
			if (MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine("LOGGING SEND LOGS AFTER LOGIN request received", LOGTags.INFO);   //LOG//
			// Same as the streamer request but with no streamer ID, so no server backup throttling
			// applies.
			LOGGING_SendLogs(ServerShared.LOGSEND_Type.AL, null);
		}

		/// <summary>
		/// Handles log rollover according to MTSettings.LogBackupsAutoUpload. NO sends nothing.
		/// ONCE sends one ROLLOVER upload and resets the setting to NO, so the next rollover is
		/// ignored. Any other value is sent as-is with the "BACKUP" streamer ID, which marks it as
		/// server-driven.
		/// </summary>
		private void LOGGING_LogRollover(Object sender, LogRolloverEventArgs e)
		{
			string streamerID = null;
			ServerShared.LOGSEND_Type sendType = ServerShared.LOGSEND_Type.NO;
			switch (MTSettings.LogBackupsAutoUpload)
			{
				case ServerShared.LOGSEND_Type.NO:
					return;
				case ServerShared.LOGSEND_Type.ONCE:
					sendType = ServerShared.LOGSEND_Type.ROLLOVER;
					MTSettings.LogBackupsAutoUpload = ServerShared.LOGSEND_Type.NO;
					break;
				default:
					sendType = MTSettings.LogBackupsAutoUpload;
					streamerID = "BACKUP";
					break;
			}

			LOGGING_SendLogs(sendType, streamerID);
		}

		/// <summary>
		/// Starts at most one asynchronous upload. Every early return inside the try still runs the
		/// finally block, so a request from a web-socket window hears about the busy and size-cap
		/// refusals. It does not hear about the 30-second throttle, which leaves errorMessage null.
		/// </summary>
		public void LOGGING_SendLogs(ServerShared.LOGSEND_Type sendType, String StreamerID = null, String reqID = null)
		{
			// Nothing is sent, and no reply is made, until the app is logged in.
			if (!MTSettings.IsAppLoggedIn)
				return;

			string errorMessage = null;
			try
			{
				// Only the "BACKUP" streamer ID counts as server-driven. Such uploads are dropped
				// silently when busy and are throttled below.
				bool byServer = StreamerID == "BACKUP";
				lock (sendLogsLock)
				{
					// Only one upload runs at a time. The continuation below clears the task when
					// it completes; one that completed before it was stored here is over too.
					if (sendLogsTask != null && !sendLogsTask.IsCompleted)
					{
						if (!byServer)
						{
							errorMessage = "IGNORING SEND LOGS - Currently in process";
							if (MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine("SEND LOGS: " + errorMessage, LOGTags.INFO);
						}
						return;
					}

					// Server-driven uploads are throttled to one per 30 seconds. If the last one
					// started 20 seconds ago, this request is dropped; if it started 31 seconds
					// ago, this one proceeds.
					if (byServer && sendLogsLastDT > DateTime.UtcNow.AddSeconds(-30))
					{
						if (MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine(string.Format("SEND LOGS: IGNORING BACKUP - last one at {0}", sendLogsLastDT), LOGTags.INFO);
						return;
					}

					// Uploads are refused while logs may exceed 60,000,000 bytes. The per-account
					// raises to 50,000,000 stay under this cap.
					if (MTLogging.MaxFileSize > 60000000)	//> 60 MEG
					{
						errorMessage = string.Format("IGNORING BACKUP - MaxFileSize is > 60M ({0})", MTLogging.MaxFileSize);
						if (MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine("SEND LOGS: " + errorMessage, LOGTags.INFO);
						return;
					}

					// The timestamp is taken when the upload starts, not when it ends, so the
					// 30-second throttle counts from the start.
					sendLogsLastDT = DateTime.UtcNow;
					if (MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine("SEND LOGS: Sending BACKUP file STARTED", LOGTags.INFO);

					// This broad default is what the NO type keeps, and NO also leaves the tag
					// null. Each other case narrows the content: ROLLOVER sends the log backup and
					// errors, and USER sends the full user state, including layouts and templates.
					ExportContent exportType = ExportContent.UserSettings | ExportContent.Portfolios | ExportContent.CurrentLayout | ExportContent.ChartColorSets | ExportContent.TimeframesHolidays | ExportContent.Logs | ExportContent.Alerts | ExportContent.Paintbars | ExportContent.KeyboardShortcuts | ExportContent.Hotkeys | ExportContent.UserLogs | ExportContent.Errors;
					string tag = null;
					switch (sendType)
					{
						case ServerShared.LOGSEND_Type.ROLLOVER:
							// A server-driven rollover is tagged AUTO, and a local one is tagged
							// ROLLOVER.
							if (byServer)
								tag = "AUTO";
							else
								tag = "ROLLOVER";
							exportType = ExportContent.LogBackup | ExportContent.Errors;
							break;
						case ServerShared.LOGSEND_Type.LOGS:
							exportType = ExportContent.Logs;
							tag = "LOGS";
							break;
						case ServerShared.LOGSEND_Type.ERROR:
							exportType = ExportContent.UserSettings | ExportContent.Portfolios | ExportContent.CurrentLayout | ExportContent.ChartColorSets | ExportContent.TimeframesHolidays | ExportContent.Logs | ExportContent.Alerts | ExportContent.Paintbars | ExportContent.KeyboardShortcuts | ExportContent.Hotkeys | ExportContent.UserLogs | ExportContent.Errors;
							tag = "ERROR";
							break;
						case ServerShared.LOGSEND_Type.AL:
							exportType = ExportContent.Logs;
							tag = "AL";
							break;
						case ServerShared.LOGSEND_Type.USER:
							exportType = ExportContent.UserSettings | ExportContent.Portfolios | ExportContent.CurrentLayout | ExportContent.ChartColorSets | ExportContent.TimeframesHolidays | ExportContent.Layouts | ExportContent.ColumnLayouts | ExportContent.ChartTemplates | ExportContent.Logs | ExportContent.Alerts | ExportContent.Paintbars | ExportContent.KeyboardShortcuts | ExportContent.OptionRiskSettings | ExportContent.Hotkeys | ExportContent.UserLogs;
							tag = "FULL";
							break;
						case ServerShared.LOGSEND_Type.NO:
							break;
					}

					// The continuation logs the final status and clears sendLogsTask, which lets
					// the next request start an upload.
					sendLogsTask = MTSendLogFile.SendAsyncHTTP(
						null, new StatusUpdateDummy(), reqID,
						"Auto-logging: " + tag, tag,
						StreamerID, exportType,
						CancellationToken.None, true)
					.ContinueWith(ant =>
					{
						if (MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine(string.Format("SEND LOGS: Sending BACKUP file FINISHED Status={0}", ant.Status), LOGTags.INFO);
						sendLogsTask = null;
					}).LogExceptions("SEND LOGS: TASK");
				}
			}
			catch (Exception ex)
			{
				// Failures are logged as warnings and not rethrown. The message is kept for the
				// web-socket reply below.
				errorMessage = "ERROR: " + ex.Message;
				MTError.AddError(MTErrorObj.ErrorTypes.GENERAL, MTErrorObj.Severities.WARNING, MTErrorObj.Actions.LOG, null, null, ex, "SEND LOGS");
			}
			finally
			{
				// A reqID such as "WS:main~42" is split into window "main" and message id "42",
				// and the error text is sent back to that window.
				if (errorMessage != null && reqID?.StartsWith("WS:") == true)
				{
					var theWindow = reqID.SubstringAfter("WS:", StringComparison.InvariantCulture).SubstringBefore("~", StringComparison.InvariantCulture);
					var theMessageId = reqID.SubstringAfter("~", StringComparison.InvariantCulture);
					MTSettings.WS_AppCommandRespond(theWindow, theMessageId, errorMessage);
				}
			}
		}//Handle SEND LOGS Request

		/// <summary>
		/// Resolves the SDATA memory-mapped file path through MTSettings.GetBinFileName just before
		/// the file is opened.
		/// </summary>
		private void SDATA_BeforeOpenMMF(Object sender, EventArgs e)
		{
			string MMFFileName = "SDATA.BIN";
			string fileName = MTSettings.GetBinFileName(MMFFileName);
			SDATA.MMFFileName = fileName;
		}

		private void SNEWS_BeforeOpenSql(Object sender, EventArgs e)
		{
			// "SNEWS.BIN" becomes "SNEWS.SqLite", which is then resolved to a full path for the
			// news database.
			string sqlFileName = "SNEWS.BIN".Replace(".BIN", ".SqLite");
			string fileName = MTSettings.GetBinFileName(sqlFileName);
			SNEWS.DBFileName = fileName;
		}

		public bool LaunchLink(String URL)
		{
			if (string.IsNullOrWhiteSpace(URL) ||
				(!URL.StartsWithInvariantIgnoreCase("mailto:") &&
				!URL.StartsWithInvariantIgnoreCase("https://") &&
				!URL.StartsWithInvariantIgnoreCase("http://")))
				return false;
			Process.Start(URL);
			return true;
		}

		public void LinkLabel_LinkClicked(Object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Links without data are ignored. A link is marked visited only when LinkClicked
			// reports that it was handled.
			if (e.Link.LinkData == null)
				return;
			if (LinkClicked(sender, e.Link.LinkData.ToString()))
				e.Link.Visited = true;
		}

		public void LinkLabel_LinkClicked(Object sender, C1.Win.C1SuperTooltip.C1SuperLabelLinkClickedEventArgs e)
		{
			// Tooltip label links go through the same routing, and the handled result is not used.
			LinkClicked(sender, e.HRef);
		}

		/// <summary>
		/// Routes link text in order: SITELOGIN links, then HELP: links, then anything else to
		/// LaunchLink. Exceptions are traced and the method returns false.
		/// </summary>
		public bool LinkClicked(Object sender, String linkData)
		{
			if (string.IsNullOrWhiteSpace(linkData))
				return false;
			try
			{
				if (linkData.StartsWith("SITELOGIN"))
				{
					// With cmdSiteLogin false, a SITELOGIN link is replaced by MTSettings.AppURL.
					// That URL then goes to LaunchLink below, unless it starts with HELP:.
					var cmdSiteLogin = true;
					cmdSiteLogin = false;

					if (cmdSiteLogin)
					{
						String site = null;
						var index = linkData.IndexOf("SITELOGIN:");
						if (index >= 0)
						{
							// "SITELOGIN:" is 10 characters long, so the site name is the rest of
							// the text after it.
							site = linkData.Substring(index + 10, linkData.Length - index - 10);
						}

						MTSettings.SiteLogin(site);
						return true;
					}
					else
					{
						linkData = MTSettings.AppURL;
					}
				}

				if (linkData.StartsWith("HELP:"))
				{
					//Check if the description is a HELP link!!!
					var index = linkData.IndexOf("HELP:");
					if (index >= 0)
					{
						// The help window is tied to the sender's form: the sender itself if it is
						// a Form, otherwise the form containing the control. It is null for any
						// other sender.
						Form cForm = sender as Form;
						if (cForm == null && sender is Control)
						{
							cForm = (sender as Control).FindForm();
						}

						// "HELP:" is 5 characters long, so "HELP:charts" gives the help ID
						// "charts".
						string helpID = linkData.Substring(index + 5, linkData.Length - index - 5);
						HelpSystem.Current.ProcessRequestClient(cForm, helpID);
						return true;
					}
				}
				else
				{
					return LaunchLink(linkData);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(MiscUtil.CleanStackTrace(ex));
			}
			return false;
		}

		public void ScriptPrompt_NotifyEventHandler(PRIRONOR.Shared.ScriptPrompt.NotificationEventRec notificationRec)
		{
			// The notification is built inside a queued action rather than on the caller's thread.
			// The description string names the streamer and title for the action queue.
			AddAction(() =>
			{
				string streamerName = null;
				// The site's display name is used when the streamer ID matches a site, otherwise
				// the raw ID. Either one gets ": " appended.
				var site = GetSite(notificationRec.StreamerID);
				if (site != null)
					streamerName = site.Name;
				else
					streamerName = notificationRec.StreamerID;

				if (streamerName != null) streamerName += ": ";

				var tbne = new TBNotifyEventGeneral
				{
					NotifyTitle = "CYVAVEX" + " - " + notificationRec.Title,
					NotifyContent = streamerName + " " + notificationRec.Message
				};
				// A DelayStaying of zero keeps the notifier's default display time.
				if (notificationRec.DelayStaying != 0)
					tbne.DelayStaying = notificationRec.DelayStaying;
				// The record is kept as the payload so that the click handler can read ClickURL
				// and the removal filter below can match StreamerID and EventID.
				tbne.Payload = notificationRec;

				//	default nav: To top web page where news messages are posted
				TBNotifyEventHandler navTBEvent = delegate (Object s, TBNotifyEventArgs args)
				{
					//	for "titleclick", there is no action payload, contrary to the enumeration documentation for TBNotifyAction
					switch (args.Action)
					{
						case "ContentClick":
						case "TitleClick":
							var payload = args.ActionPayload as ScriptPrompt.NotificationEventRec;
							var linkData = payload?.ClickURL;
							// A click opens the record's ClickURL when LaunchLink accepts it. A
							// missing or non-web URL opens the dashboard's Sources tab instead.
							if (LaunchLink(linkData))
								break;
							MTSettings.CurrentApp.ShowDashboard(DashboardTab.Sources);
							break;
					}
				};

				tbne.UserAction += new TBNotifyEventHandler(navTBEvent);

				// With CloseExisting and an EventID set, earlier notifications from the same
				// streamer with the same EventID are removed before the new one is added.
				if (notificationRec.CloseExisting && !string.IsNullOrWhiteSpace(notificationRec.EventID))
				{
					NotifyManager.RemoveEvent(X => ((X.Payload as ScriptPrompt.NotificationEventRec)?.StreamerID == notificationRec.StreamerID) && ((X.Payload as ScriptPrompt.NotificationEventRec)?.EventID == notificationRec.EventID));
				}

				NotifyManager.AddEvent(tbne);

			}, null, $"ScriptPrompt_NotifyEventHandler(StreamerID={notificationRec.StreamerID}, Title={notificationRec.Title})");
		}

		protected virtual void MTSettings_ChartSettingsChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			try
			{
				// Copies the chart's indicator-selection highlight settings into Indicator's
				// statics whenever chart settings change.
				Indicator.Chart_IndSelectHighlight = MTSettings.CHART_IndSelectHighlight;
				Indicator.Chart_IndSelectColor = MTSettings.CHART_IndSelectColor;
				Indicator.Chart_IndSelectThickness = MTSettings.CHART_IndSelectThickness;
			}
			catch (InvalidOperationException ex)
			{
				// An InvalidOperationException while copying is logged as a warning. Other
				// exceptions are not caught here.
				MTError.AddError(MTErrorObj.ErrorTypes.GENERAL, MTErrorObj.Severities.WARNING, MTErrorObj.Actions.LOG, null, null, ex);
			}
		}

		public void UpdateValidatedStreamers(long streamerInstanceID, bool DelayCheck = false)
		{
			// A streamer already in the queue is not added again, and no refresh is requested.
			if (TradableStreamers.Contains(streamerInstanceID))
				return;

			if (DelayCheck)
			{
				// With DelayCheck, a long-running background task waits 2 seconds, then enqueues
				// the streamer and requests RefreshRSE, and the caller returns at once.
				Task.Factory.StartNew(() =>
				{
					Thread.Sleep(2000);
					TradableStreamers.Enqueue(streamerInstanceID);
					this.AddAction(ActionCommand.RefreshRSE);
				}, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions("QUIET Update");

				return;
			}

			// Without a delay, the streamer is enqueued and RefreshRSE is requested on the calling
			// thread.
			TradableStreamers.Enqueue(streamerInstanceID);
			this.AddAction(ActionCommand.RefreshRSE);
		}
	}
}
