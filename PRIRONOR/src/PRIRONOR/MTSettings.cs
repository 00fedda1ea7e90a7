using PRIRONOR.RScriptBase;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// The program's settings and state that every part reads: the running app, the account,
	/// the paths, the addresses of the vendor's servers and the feature switches.
	/// </summary>
	public static class MTSettings
	{
		#region App and account
		public static App CurrentApp;
		public static AppAccountSettingsClass AppAccount;
		public static bool IsAppLoggedIn => AppAccount != null && AppAccount.IsLoggedIn;
		/// <summary>
		/// The crypto object that is keyed with the account's encryption key (AEK) after a login.
		/// </summary>
		public static ICrypto AccountCryptObj = new CryptoAES(null, null);
		public static readonly DateTime APP_StartTime = DateTime.UtcNow;
		public static string AppVersion => Assembly.GetEntryAssembly()?.GetName().Version.ToString() ?? "1.0.0.0";
		public static string ExeID = "CYVAVEX";
		public static string AppUserAgent => "CYVAVEX/" + AppVersion;
		public static string AppUserEmail;
		public static string ExternalIP;
		public static bool ForceAppUpdate;
		public static bool IsAEKBypass;

		/// <summary>
		/// A hash of this machine and user, the same on every run.
		/// </summary>
		public static readonly string MachineID = string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserName)).Select(b => b.ToString("X2")));
		#endregion

		#region Servers
		public static string AppURL = "https://www.vendor-site.example/";
		/// <summary>
		/// The vendor's sign-in service. Runs and tests point it at the local stand-in with the
		/// command-line switch /AUTHAPI=url.
		/// </summary>
		public static string AuthAPIURL = "https://www.vendor-site.example/Trader/AuthAPI/";
		/// <summary>
		/// Where shared files and log bundles are uploaded (cmd SHARE); /SHAREURL=url overrides it.
		/// </summary>
		public static string ShareURL = "https://www.vendor-site.example/Trader/Share/";
		public static string WS_ServURL { get; private set; }
		public static void WS_SetServURL(string url) { WS_ServURL = url; }
		/// <summary>
		/// Raised with (window, messageId, message) to answer a command from the vendor's WS server.
		/// </summary>
		public static event Action<string, string, string> WS_AppCommandResponse;
		public static void WS_AppCommandRespond(string window, string messageId, string message)
		{
			if (MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine($"WS RESPOND: {window}~{messageId}: {message}", LOGTags.INFO);
			WS_AppCommandResponse?.Invoke(window, messageId, message);
		}
		#endregion

		#region Paths
		public static string AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PRIRONOR");
		public static string UserLocalDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PRIRONOR");
		public static string UserRoamingDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PRIRONOR");
		public static string DocumentsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PRIRONOR");
		public static string LogPath => Path.Combine(UserLocalDataPath, "Logs");
		public static string SessionTempBrowserCachePath => Path.Combine(Path.GetTempPath(), "PRIRONOR_Browser_" + Process.GetCurrentProcess().Id);
		public static string GetBinFileName(string fileName) => Path.Combine(UserLocalDataPath, fileName);
		public static string FileNameFromUserName(string username) => string.Concat((username ?? "").ToLowerInvariant().Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == ':' ? '_' : c));
		#endregion

		#region Developer
		/// <summary>
		/// The vendor's own development environment, in which AEK passwords log in without the
		/// server. Never on in this build.
		/// </summary>
		public static bool IsDevEnvironment { get; } = false;
		/// <summary>
		/// Skips the server login at start in the vendor's development environment. Never on.
		/// </summary>
		public static bool IsDevRapidStart { get; } = false;
		public static bool IsCoreDeveloperBASE;
		public static bool IsCoreDeveloper => IsCoreDeveloperBASE;
		private static bool _isDeveloper;
		public static bool IsDeveloper { get => _isDeveloper || AppAccount?.IsDeveloper == true; set => _isDeveloper = value; }
		public static bool DEBUGLayoutLoad;
		public static bool HotkeyCustomLog;
		#endregion

		#region Account restrictions
		public static int ACCOUNT_RestrictNumDaysOnCharts => AppAccount?.RESTRICT_DaysOnCharts ?? 0;
		public static bool ACCOUNT_TrialSub => AppAccount != null && (AppAccount.Flags & LoginFlags.TRIALSUB) != 0;
		public static bool ACCOUNT_FullSub => AppAccount != null && (AppAccount.Flags & LoginFlags.FULLSUB) != 0;
		public static bool ACCOUNT_AllowUnofficialSites => AppAccount != null && (AppAccount.Flags & LoginFlags.AllowCustomSite) != 0;
		#endregion

		#region Features
		public static bool ShowSorterScans;
		public static bool ShowSorters;
		public static bool ShowAllPrints;
		public static bool ShowHLScrollers;
		public static bool ShowImbalances;
		public static bool ShowFloatColumn;
		public static bool AllowPaintbarHotkeys;
		public static bool AllowScans;
		public static bool RestrictScansToBuiltIn;
		public static bool AllowMultiScan = true;
		public static bool AllowMultiScanResult;
		public static bool AllowHeadlineSearch;
		public static bool CHART_Preload;
		public static int CHART_PreloadDays = 1;
		public static bool CHARTS_ShowHistChange;
		public static int MaxStoredDays = 100;
		public static bool LEVELII_SaveBidAskSize;
		public static double LEVELII_SaveBidAskSizeDecimal = 1.0;
		public static bool SETTIINGS_AllowGeneralTradingDev;
		public static bool DASHBOARD_ShowStats;
		public static bool UseColorSchemeForSelectionTables;
		public static bool OmitChartImageMarks;
		public static ExportContent CUST_EXPORT_CONTENT;
		public static LOGSEND_Type LogBackupsAutoUpload = LOGSEND_Type.NO;
		public static DateTime TRADE_LimitToCloseExpireTime;
		#endregion

		#region Sites
		/// <summary>
		/// The user's login per site, created on first use.
		/// </summary>
		public static readonly SiteSettingsUserList Sites = new SiteSettingsUserList();
		public static void SiteLogin(string siteID) { CurrentApp.LaunchLink(AppURL); }
		#endregion

		#region Chart settings
		/// <summary>
		/// Raised when one of the chart settings below changes.
		/// </summary>
		public static event PropertyChangedEventHandler ChartSettingsChanged;
		private static bool _chartIndSelectHighlight = true;
		private static Color _chartIndSelectColor = Color.Yellow;
		private static int _chartIndSelectThickness = 2;
		public static bool CHART_IndSelectHighlight { get => _chartIndSelectHighlight; set { _chartIndSelectHighlight = value; OnChartSettingsChanged(nameof(CHART_IndSelectHighlight)); } }
		public static Color CHART_IndSelectColor { get => _chartIndSelectColor; set { _chartIndSelectColor = value; OnChartSettingsChanged(nameof(CHART_IndSelectColor)); } }
		public static int CHART_IndSelectThickness { get => _chartIndSelectThickness; set { _chartIndSelectThickness = value; OnChartSettingsChanged(nameof(CHART_IndSelectThickness)); } }
		private static void OnChartSettingsChanged(string name) { ChartSettingsChanged?.Invoke(null, new PropertyChangedEventArgs(name)); }
		#endregion

		#region Content windows
		public static string AppCultureName;
		public static bool DEBUG_UseCC;
		public static bool DEBUG_UseNewSTARTUP;
		public static bool RibbonAllowKeyTips = true;
		/// <summary>
		/// How long a window's error toast stays, in seconds.
		/// </summary>
		public static int TRADE_ErrorTooltipDuration = 5;
		public static Shared.HotkeysSet Hotkeys = new Shared.HotkeysSet();
		/// <summary>
		/// Raised when KeyboardShortcuts is set.
		/// </summary>
		public static event EventHandler KeyboardShortcutsChanged;
		private static MTShortcuts _keyboardShortcuts = new MTShortcuts();
		public static MTShortcuts KeyboardShortcuts
		{
			get => _keyboardShortcuts;
			set
			{
				_keyboardShortcuts = value;
				KeyboardShortcutsChanged?.Invoke(null, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Whether a keyboard shortcut is bound to the key.
		/// </summary>
		public static bool IsKeyUsed(System.Windows.Forms.Keys key) => KeyboardShortcuts.ActionKeys.ContainsValue(key);
		#endregion

		#region Settings window
		private static SettingsUI.SettingsWindow _settingsWindow;
		public static bool IsSettingsWindowOpen => _settingsWindow != null && !_settingsWindow.IsClosed;
		public static bool IsSettingsWindowOpenWithNoMenu => IsSettingsWindowOpen && !_settingsWindow.MenuShown;
		/// <summary>
		/// Opens the settings window (or brings the open one forward) on the page.
		/// </summary>
		public static SettingsUI.SettingsWindow ShowSettingsWindow(Type page)
		{
			if (!IsSettingsWindowOpen) _settingsWindow = new SettingsUI.SettingsWindow();
			_settingsWindow.ShowPage(page);
			_settingsWindow.Show();
			_settingsWindow.Activate();
			return _settingsWindow;
		}
		#endregion

		#region API server
		/// <summary>
		/// The local port the API server listens on (127.0.0.1).
		/// </summary>
		public static int API_ServerPort = 8789;
		public static readonly PortfolioList Portfolios = new PortfolioList();
		public static readonly SymbolLinkManager SymbolLinkMgr = new SymbolLinkManager();

		/// <summary>
		/// TRADE_LimitToCloseExpireTime, first taken from the account's saved settings when this run
		/// has none.
		/// </summary>
		public static System.Threading.Tasks.Task<DateTime> TRADE_GetLimitToCloseExpireTime()
		{
			return System.Threading.Tasks.Task.Run(() =>
			{
				if (TRADE_LimitToCloseExpireTime == DateTime.MinValue && AppAccount != null)
					TRADE_LimitToCloseExpireTime = AppAccount.TRADE_GetLimitToCloseExpireTime();
				return TRADE_LimitToCloseExpireTime;
			});
		}
		#endregion

		#region Headline search
		/// <summary>
		/// The look of the windows; the headline search's browser takes its background from it.
		/// </summary>
		public static C1.Win.C1Ribbon.VisualStyle VisualStyle = C1.Win.C1Ribbon.VisualStyle.Office2016White;
		#endregion

		#region Streamer
		/// <summary>
		/// The market-data server the streamers connect to; /FEEDURL=tcp://host:port/ points runs
		/// and tests at another server.
		/// </summary>
		public static string FeedURL = "tcp://feed.vendor-site.example:9100/";

		/// <summary>
		/// True when the account lacks one of the permissions the site needs.
		/// </summary>
		public static bool ACCOUNT_RestrictSites(LoginFlags needed, string siteID)
		{
			return needed != LoginFlags.NONE && (AppAccount == null || (AppAccount.Flags & needed) != needed);
		}

		/// <summary>
		/// Tells the user that the account does not include what the site needs, and offers the
		/// vendor's site; true when the user chose to open it.
		/// </summary>
		public static bool ACCOUNT_AccessPrompt(IWin32Window owner, LoginFlags needed, int used, int allowed, bool isLimit, bool showSites, bool showUpgrade, bool modal, string restrictingSite = null)
		{
			var tdp = new TaskDialog.TaskDialogParams
			{
				EventID = "ACCESS_" + restrictingSite,
				Owner = owner,
				Title = "Account access",
				MainInstruction = $"Your account does not include {restrictingSite ?? needed.ToString()}.",
				Content = showUpgrade ? "Open the vendor's site to change your subscription?" : null,
				Buttons = TaskDialog.eTaskDialogButtons.OKCancel,
				IsModal = modal,
			};
			if (TaskDialog.TaskDialog.ShowTaskDialogBox(tdp) != DialogResult.OK) return false;
			if (showSites) SiteLogin(restrictingSite);
			return true;
		}

		/// <summary>
		/// The user's login for a site as text for the log: encrypted with the account's key, or
		/// masked before the account has one.
		/// </summary>
		public static string CryptUserInfo(SiteSettingsUser info)
		{
			string text = $"{info?.NodeID}|{info?.Username}|{info?.Password}|{info?.ExtraField}";
			return AccountCryptObj.CryptKey == null ? text.CryptUserInfo() : AccountCryptObj.EncryptStr2Str(text);
		}
		#endregion

		#region Chart window
		/// <summary>
		/// The culture of the program's dates and numbers: AppCultureName, else the thread's.
		/// </summary>
		public static System.Globalization.CultureInfo AppCulture => string.IsNullOrEmpty(AppCultureName) ? System.Globalization.CultureInfo.CurrentCulture : System.Globalization.CultureInfo.GetCultureInfo(AppCultureName);
		/// <summary>
		/// Whether the trace shows its date/time box on the bottom axis.
		/// </summary>
		public static bool CHART_TraceShowXYValues = true;
		public static bool CHART_HoverPriceTooltip = true;
		public static bool CHART_IndHandCursor = true;
		public static bool CHART_IndSelectValue;
		public static string QuantityFormat = "#,##0";
		public static string PriceFormat = "#,##0.00##";
		/// <summary>
		/// The groups of charts whose traces are linked, by link colour.
		/// </summary>
		public static TraceLinkManager TraceLinkMgr = new TraceLinkManager();
		#endregion

		#region Level II window
		/// <summary>
		/// Whether the account may keep Hot Buttons (saved orders).
		/// </summary>
		public static bool ACCOUNT_AllowSavedOrders => AppAccount != null && (AppAccount.Flags & (LoginFlags.NORESTRICT_SAVORD | LoginFlags.FULLSUB)) != 0;
		/// <summary>
		/// Whether the Level II windows dock their trade ticket and its panels at the bottom.
		/// </summary>
		public static bool TRADE_L2_TicketOnButtom;
		/// <summary>
		/// Whether the active Level II window shows its Level I quote highlighted.
		/// </summary>
		public static bool LEVELII_HighlightLevelI = true;
		/// <summary>
		/// Whether the Level II windows show their Level I quote on one line (the quote panel)
		/// instead of the two-column Level I area.
		/// </summary>
		public static bool LEVELII_QuotePanel;
		/// <summary>
		/// Whether the number keys typed in a trading window go to its ticket's price and quantity.
		/// </summary>
		public static bool TRADE_SepNumKeysForPriceQTY;

		/// <summary>
		/// Whether the symbol has an imbalance reported for the current auction.
		/// </summary>
		public static bool IsSymbolImbalanceActive(string symbol) => Shared.Imbalances.IsActive(symbol);
		#endregion

		public static string GetSystemInfo()
		{
			return $"OS={Environment.OSVersion}, 64bit={Environment.Is64BitProcess}, CLR={Environment.Version}, Processors={Environment.ProcessorCount}, Machine={Environment.MachineName}";
		}

		/// <summary>
		/// Moves the per-user files kept under the old name to the new one.
		/// </summary>
		public static void AppUpdateUsername(string oldName, string newName)
		{
			if (string.IsNullOrWhiteSpace(oldName) || string.IsNullOrWhiteSpace(newName) || FileNameFromUserName(oldName) == FileNameFromUserName(newName)) return;
			foreach (string file in Directory.Exists(UserRoamingDataPath) ? Directory.GetFiles(UserRoamingDataPath, FileNameFromUserName(oldName) + "_*") : new string[0])
			{
				string target = Path.Combine(UserRoamingDataPath, FileNameFromUserName(newName) + Path.GetFileName(file).Substring(FileNameFromUserName(oldName).Length));
				if (!File.Exists(target)) File.Move(file, target);
			}
		}
	}
}
