using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Threaded;
using PRIRONOR.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// The app's start, its action queue, its sites, its resource counters and its shutdown.
	/// </summary>
	public partial class App : IActionQueue, IMainApp
	{
		private readonly string[] _commandLine;
		private readonly ConcurrentQueue<Tuple<ActionCommand?, Action, string>> _actions = new ConcurrentQueue<Tuple<ActionCommand?, Action, string>>();
		private readonly List<SiteSettingsGeneric> _sites = new List<SiteSettingsGeneric>
		{
			new SiteSettingsGeneric { ID = "TORREREN", Name = "Torreren", SupportedSubs = "|L1|L2|TRADE|" },
			new SiteSettingsGeneric { ID = "ALARICL", Name = "Alaric", SupportedSubs = "|TRADE|", IsOAUTH = true },
			new SiteSettingsGeneric { ID = "QUOTEMEDIA", Name = "QuoteMedia", SupportedSubs = "|L1|SnapshotL1Change|" },
		};
		private readonly object sendLogsLock = new object();
		private Task sendLogsTask;
		private DateTime sendLogsLastDT = DateTime.MinValue;
		/// <summary>
		/// When the account next logs in again in the background; DateTime.MinValue means now.
		/// </summary>
		private DateTime nextRelogin = DateTime.MaxValue;
		private long ReloginInterval = 4 * TimeSpan.TicksPerHour;
		private Task _relogin;
		private long _handleSamples;

		public App(string[] commandLine = null)
		{
			_commandLine = commandLine ?? new string[0];
		}

		public SData SDATA { get; } = new SData();
		public SNews SNEWS { get; } = new SNews();
		public StreamerSystem StreamSys { get; } = new StreamerSystem();
		public TQueue<long> TradableStreamers { get; } = new TQueue<long>();
		public MTDashboard Dashboard { get; private set; }
		public bool InStartup { get; private set; }
		public bool InShutdown { get; private set; }
		/// <summary>
		/// Set while the login of quote streamers waits for a layout that is loading.
		/// </summary>
		public bool InLayoutReloadDelayed { get; set; }
		public DateTime LastAppActivity { get; private set; } = DateTime.UtcNow;
		/// <summary>
		/// Raised on the main thread when the streamers that may trade have changed.
		/// </summary>
		public event EventHandler RefreshRSE;
		/// <summary>
		/// The newest version the vendor offers, when it is newer than this one.
		/// </summary>
		public string UpdateVersion { get; private set; }

		#region Start
		/// <summary>
		/// Starts the log, registers the handlers for the stores, the log and the settings, and
		/// opens the stores.
		/// </summary>
		public void Start()
		{
			MTSettings.AuthAPIURL = CommandLineGetValue("/AUTHAPI") ?? MTSettings.AuthAPIURL;
			MTSettings.ShareURL = CommandLineGetValue("/SHAREURL") ?? MTSettings.ShareURL;
			MTSettings.FeedURL = CommandLineGetValue("/FEEDURL") ?? MTSettings.FeedURL;
			if (MTLogging.LogFileName == null) MTLogging.Start(MTSettings.LogPath);
			MTLogging.LogRollover += LOGGING_LogRollover;
			SDATA.BeforeOpenMMF += SDATA_BeforeOpenMMF;
			SNEWS.BeforeOpenSql += SNEWS_BeforeOpenSql;
			MTSettings.ChartSettingsChanged += MTSettings_ChartSettingsChanged;
			ScriptPrompt.NotifyEvent += ScriptPrompt_NotifyEventHandler;
			_setDEVSettings();
			Directory.CreateDirectory(MTSettings.UserLocalDataPath);
			SDATA.Open();
			SNEWS.Open();
			AlertMgr = new MTAlertManager(SDATA);
		}

		/// <summary>
		/// Asks for the account's login; on success applies the account's settings and keeps its
		/// login in the local cache. False when the user cancels.
		/// </summary>
		public bool Login()
		{
			InStartup = true;
			MTSettings.AppAccount = new AppAccountSettingsClass();
			MTSettings.AppAccount.LoadLastUser();
			bool loggedIn = MTSettings.AppAccount.Prompt(true);
			InStartup = false;
			if (!loggedIn) return false;
			SetUserSettings();
			MTSettings.Hotkeys.Load(HotkeysSet.UserFileName);
			MTSettings.AppAccount.Save();
			nextRelogin = DateTime.UtcNow.AddTicks(ReloginInterval);
			MTSettings.Portfolios.Load();
			AlertMgr.Load();
			StartAPIServer();
			return true;
		}

		/// <summary>
		/// Shows the main window and runs the program until it closes.
		/// </summary>
		public void Run()
		{
			Dashboard = new MTDashboard();
			LoadLayout();
			var actionTimer = new Timer { Interval = 100 };
			actionTimer.Tick += (s, e) => DoActions();
			actionTimer.Start();
			Application.Run(Dashboard);
			actionTimer.Dispose();
			AppShutdown("Main window closed", true, false);
		}

		public bool CommandLineGetBool(string name)
		{
			return _commandLine.Any(arg => arg.Equals(name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The value of a "/NAME=value" argument, or null.
		/// </summary>
		public string CommandLineGetValue(string name)
		{
			return _commandLine.FirstOrDefault(arg => arg.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))?.Substring(name.Length + 1);
		}
		#endregion

		#region Actions
		public void AddAction(ActionCommand command, string source = null, object data = null)
		{
			_actions.Enqueue(Tuple.Create((ActionCommand?)command, (Action)null, source));
		}

		public void AddAction(Action work, object data, string description)
		{
			_actions.Enqueue(Tuple.Create((ActionCommand?)null, work, description));
		}

		/// <summary>
		/// Runs the queued actions and what is due: the background relogin and a log send the
		/// scripts asked for. The main window's timer calls it on the main thread.
		/// </summary>
		public void DoActions()
		{
			while (_actions.TryDequeue(out var action))
			{
				LastAppActivity = DateTime.UtcNow;
				try
				{
					if (action.Item2 != null) action.Item2();
					else if (action.Item1 == ActionCommand.Restart) AppShutdown("Restart requested by " + action.Item3, true, true);
					else if (action.Item1 == ActionCommand.RefreshRSE) RefreshRSE?.Invoke(this, EventArgs.Empty);
				}
				catch (Exception ex)
				{
					MTError.AddError(MTErrorObj.ErrorTypes.Exception, MTErrorObj.Severities.WARNING, MTErrorObj.Actions.LOG, null, null, ex, "ACTION: " + (action.Item3 ?? action.Item1.ToString()));
				}
			}
			if (MTSettings.IsAppLoggedIn && DateTime.UtcNow >= nextRelogin && _relogin == null)
			{
				nextRelogin = DateTime.UtcNow.AddTicks(ReloginInterval);
				_relogin = Task.Run(() => MTSettings.AppAccount.AuthenticateAgain()).ContinueWith(ant => _relogin = null);
			}
			if (ScriptPrompt.LOGGING_SendLogsAL)
			{
				ScriptPrompt.LOGGING_SendLogsAL = false;
				LOGGING_SendLogsAfterLogin();
			}
		}
		#endregion

		#region Sites
		public SiteSettingsGeneric GetSite(string siteID)
		{
			lock (_sites) return _sites.FirstOrDefault(site => site.ID == siteID);
		}

		public List<SiteSettingsGeneric> GetSiteList(StreamerSymbolSubType subType)
		{
			lock (_sites) return _sites.Where(site => subType == StreamerSymbolSubType.None || (site.SupportedSubs ?? "").Contains("|" + subType + "|")
				|| subType == StreamerSymbolSubType.DataStreamer && ((site.SupportedSubs ?? "").Contains("|L1|") || (site.SupportedSubs ?? "").Contains("|L2|"))).ToList();
		}

		/// <summary>
		/// Whether the app knows the site.
		/// </summary>
		public bool SiteExists(string siteID)
		{
			return GetSite(siteID) != null;
		}

		public void RemoveSite(string siteID)
		{
			lock (_sites) _sites.RemoveAll(site => site.ID == siteID);
		}

		/// <summary>
		/// Records how the last quote and trade logins of a site went, and the site whose login it shares.
		/// </summary>
		public void UpdateSiteGenerics(string siteID, SiteLoginType quoteLogin, SiteLoginType tradeLogin, string linkedSiteID = null)
		{
			var site = GetSite(siteID);
			if (site == null) return;
			site.QuoteLogin = quoteLogin;
			site.TradeLogin = tradeLogin;
			site.LinkedSiteID = linkedSiteID;
		}

		/// <summary>
		/// Takes what else the sign-in server's reply tells the app: its clock (ServerTime, UTC),
		/// which UtcNowSynced follows.
		/// </summary>
		public void ParseAuthServerResponse(MTPageReader pageReader, bool success)
		{
			pageReader.Rewind();
			if (!pageReader.Exists("<ServerTime>")) return;
			try
			{
				pageReader.SkipToTag("ServerTime", true);
				if (DateTime.TryParse(pageReader.ReadToTag("/ServerTime"), null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out DateTime serverTime))
					MTUtil.ServerTimeOffset = serverTime - DateTime.UtcNow;
			}
			catch (EndOfStreamException) { }
		}
		#endregion

		#region Resources
		public int GDIObjects { get; private set; }
		public int UserObjects { get; private set; }
		public int ProcessThreadCount { get; private set; }
		public int ProcessHandleCount { get; private set; }
		public double ProcessHandleCountAvg { get; private set; }
		/// <summary>
		/// The bytes received through the common HTTP host since the last count.
		/// </summary>
		public string LastBandwidth { get; private set; } = "";

		[DllImport("user32.dll")]
		private static extern int GetGuiResources(IntPtr hProcess, int uiFlags);

		/// <summary>
		/// Refreshes the process's resource counters (GDI and USER objects only on Windows) and the
		/// bandwidth list; with log the figures are also written to the log.
		/// </summary>
		public void GetResourceObjects(bool log)
		{
			var process = Process.GetCurrentProcess();
			ProcessThreadCount = process.Threads.Count;
			ProcessHandleCount = process.HandleCount;
			_handleSamples++;
			ProcessHandleCountAvg += (ProcessHandleCount - ProcessHandleCountAvg) / _handleSamples;
			try
			{
				GDIObjects = GetGuiResources(process.Handle, 0);
				UserObjects = GetGuiResources(process.Handle, 1);
			}
			catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException) { }
			LastBandwidth = $"CommonHTTPHost: {streamerBase.CommonHTTPHost.Bandwidth.DeQueue()} bytes";
			if (log && MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine($"RESOURCES: GDIObjects={GDIObjects}, UserObjects={UserObjects}, ThreadCount={ProcessThreadCount}, HandleCount={ProcessHandleCount}, {LastBandwidth}", LOGTags.INFO);
		}
		#endregion

		/// <summary>
		/// Asks the vendor in the background whether a newer version is offered (UpdateVersion). The
		/// program only checks quietly (prompt false).
		/// </summary>
		public void DoQuietUpdate(bool prompt)
		{
			MTSettings.AppAccount.MTServerAPICallAsync("CHECKUPDATE", null).ContinueWith(ant =>
			{
				string page = ant.Result;
				if (page == null || !page.Contains("<AppVersion>")) return;
				string version = page.SubstringAfter("<AppVersion>").SubstringBefore("</AppVersion>");
				if (Version.TryParse(version, out Version offered) && offered > new Version(MTSettings.AppVersion))
					UpdateVersion = version;
			}, TaskContinuationOptions.OnlyOnRanToCompletion).LogExceptions("CHECKFORUPDATES");
		}

		public void ShowDashboard(DashboardTab tab)
		{
			if (Dashboard == null || Dashboard.IsDisposed) return;
			Dashboard.ShowTab(tab);
			Dashboard.Show();
			Dashboard.Activate();
		}

		/// <summary>
		/// Ends the program: keeps the account's login cache when save is set, closes the stores
		/// and, with restart, starts the program again.
		/// </summary>
		public void AppShutdown(string reason, bool save, bool restart)
		{
			if (InShutdown) return;
			InShutdown = true;
			if (MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine("APP SHUTDOWN: " + reason, LOGTags.INFO);
			if (save) MTSettings.AppAccount?.Save();
			StreamSys.KillAll();
			if (save) SaveLayout();
			APIServer.APIServer.StopServer();
			SDATA.Close();
			SNEWS.Close();
			if (restart) Application.Restart();
			else Application.Exit();
		}

		#region Layout
		/// <summary>
		/// Raised when the windows of the user's saved layout have been opened after the login.
		/// </summary>
		public event EventHandler LayoutLoadCompleted;

		/// <summary>
		/// The current layout: the records of the open content windows, each naming its window's type.
		/// </summary>
		public List<Config.MTLayoutBase> CurrentLayout { get; } = new List<Config.MTLayoutBase>();

		/// <summary>
		/// Set while the windows of the saved layout are being opened.
		/// </summary>
		public bool InLayoutReload { get; private set; }

		/// <summary>
		/// The user's layout file, in the user's roaming data.
		/// </summary>
		public static string LayoutFileName => Path.Combine(MTSettings.UserRoamingDataPath, MTSettings.FileNameFromUserName(MTSettings.AppAccount?.Username) + "_Layout.xml");

		private static System.Xml.Serialization.XmlSerializer LayoutSerializer => new System.Xml.Serialization.XmlSerializer(typeof(List<Config.MTLayoutBase>),
			typeof(Config.MTLayoutBase).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Config.MTLayoutBase))).ToArray());

		/// <summary>
		/// Opens the content window a layout record names, through its MTContentWindow(MTLayoutBase)
		/// constructor; the record stays in the current layout while the window is open.
		/// </summary>
		public MTContentWindow OpenContentWindow(Config.MTLayoutBase layout)
		{
			Type type = typeof(MTContentWindow).Assembly.GetType(layout.WindowType, true);
			var window = (MTContentWindow)Activator.CreateInstance(type, layout);
			CurrentLayout.Add(layout);
			window.FormClosed += (s, e) => CurrentLayout.Remove(layout);
			window.Show();
			return window;
		}

		/// <summary>
		/// Opens the windows of the user's saved layout, then raises LayoutLoadCompleted. With no
		/// layout (a missing, empty or unreadable file) none opens, only the dashboard is there.
		/// </summary>
		private void LoadLayout()
		{
			List<Config.MTLayoutBase> layout = null;
			if (File.Exists(LayoutFileName))
			{
				try
				{
					using (FileStream stream = File.OpenRead(LayoutFileName))
						layout = (List<Config.MTLayoutBase>)LayoutSerializer.Deserialize(stream);
				}
				catch (InvalidOperationException)
				{
					// An unreadable file is a lost layout: start from none.
				}
			}
			InLayoutReload = true;
			InLayoutReloadDelayed = true;
			foreach (Config.MTLayoutBase record in layout ?? new List<Config.MTLayoutBase>())
			{
				record.VersionUpdateLayout();
				if (MTSettings.DEBUGLayoutLoad) Trace.WriteLine("LAYOUT LOAD: " + record.CustToString(), LOGTags.INFO);
				OpenContentWindow(record);
			}
			InLayoutReload = false;
			LayoutLoadCompleted?.Invoke(this, EventArgs.Empty);
			InLayoutReloadDelayed = false;
			StreamSys.LoginSkippedStreamers();
		}

		/// <summary>
		/// Writes the current layout, as the open windows last updated it, to the user's layout file.
		/// </summary>
		private void SaveLayout()
		{
			foreach (MTContentWindow window in Application.OpenForms.OfType<MTContentWindow>().ToArray())
				window.UpdateLayoutParams();
			Directory.CreateDirectory(MTSettings.UserRoamingDataPath);
			using (FileStream stream = File.Create(LayoutFileName))
				LayoutSerializer.Serialize(stream, CurrentLayout);
		}
		#endregion

		/// <summary>
		/// Starts the local API server at MTSettings.API_ServerPort; with the port taken it stays off.
		/// </summary>
		public void StartAPIServer()
		{
			try
			{
				APIServer.APIServer.StartServer(MTSettings.API_ServerPort);
			}
			catch (System.Net.Sockets.SocketException ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Exception, MTErrorObj.Severities.WARNING, MTErrorObj.Actions.LOG, null, null, ex, "API SERVER PORT " + MTSettings.API_ServerPort);
			}
		}

		/// <summary>
		/// The user's alerts and their handlers, created at the start; the alerts load after the login.
		/// </summary>
		public MTAlertManager AlertMgr { get; private set; }
	}
}
