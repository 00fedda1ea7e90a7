/*
 * Handles a ribbon window's transient message tooltip, a static map from request IDs to the
 * windows waiting on hotkey replies, and sending the window's symbol state as JSON to the API
 * server or to another window through WM_COPYDATA. ErrorTooltipShow moves itself onto the UI
 * thread, adds each message to an expiring queue, merges repeated texts into counted lines, builds
 * markup with copy and close links, then shows it either at once or after a delay.
 * ErrorTooltipHide and the link handler clear the same shared tooltip state that ErrorTooltipShow
 * fills. The constructor builds the designer components, optionally under a lock shared with other
 * windows, then sets ribbon defaults and subscribes to hotkey, shortcut and layout events.
 * _updateShortcuts copies the configured keys onto the dashboard and show/hide ribbon buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using PRIRONOR.APIServer;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.RegWin;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using C1.Win.C1Input;
using Newtonsoft.Json.Linq;
using System.Text;
using Newtonsoft.Json;

namespace PRIRONOR
{
    public partial class MTContentWindow : MTManagedWindow, PRIRONOR.Config.IContentWin
    {
        private C1.Win.C1Ribbon.RibbonBottomToolBar ribbonBottomToolBar1;
        private C1.Win.C1Ribbon.RibbonTopToolBar ribbonTopToolBar1;
        private C1.Win.C1Ribbon.RibbonButton ribBtMinAll;
        private C1.Win.C1SuperTooltip.C1SuperTooltip LockTip;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Ribbon hosted by the window; the constructor starts it minimized and sets its key-tip
        /// support and tooltip timings.
        /// </summary>
        protected MTRibbon mainRibbon;
        protected C1.Win.C1Ribbon.RibbonApplicationMenu ribbonAppMenu;
        protected C1.Win.C1Ribbon.RibbonConfigToolBar ribbonConfigToolBar;
        protected C1.Win.C1Ribbon.RibbonQat ribbonQat;

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected C1.Win.C1Ribbon.RibbonButton ribBtOptions;
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected C1.Win.C1Ribbon.RibbonToggleButton ribBtShowHideRibbon;
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected C1.Win.C1Ribbon.RibbonSplitButton ribSplitBtMenu;
        
        /// <summary>
        /// ErrorTooltipShow cancels this source and replaces it on every call, and passes its token
        /// to the delayed show, so a delayed show still waiting from an earlier message has its
        /// token cancelled once a newer message arrives.
        /// </summary>
        private CancellationTokenSource ErrorTooltipCancelSource = new CancellationTokenSource();
        /// <summary>
        /// Recent messages, each paired with its red flag. Each is added with its duration capped
        /// at 3000 ms, and the tooltip text is rebuilt from whatever items the list still holds.
        /// </summary>
        private ExpiringList<(string txt, bool red)> ErrorToolTipQueue = new ExpiringList<(string txt, bool red)>();
        /// <summary>
        /// Plain text of the shown lines, joined with CRLF; the copy link puts this string on the
        /// clipboard.
        /// </summary>
        protected string ErrorToolTipText { get; set; } = "";
        /// <summary>
        /// Markup actually passed to the tooltip: one single-row table per distinct message, joined
        /// with &lt;BR&gt;.
        /// </summary>
        private string ErrorToolTipTextShown = "";
        /// <summary>
        /// True when the latest message had no leading "!". It picks the error background colour
        /// and decides which queued messages are shown.
        /// </summary>
        private bool IsRedShown = false;
        /// <summary>
        /// Time of the last actual show. A non-red message is shown only if more than one second
        /// has passed since then; in the delayed path this one-second limit applies to red messages
        /// as well.
        /// </summary>
        internal DateTime ToolTipShownDT = DateTime.MinValue;
        /// <summary>
        /// Created lazily by the ErrorToolTip getter; ErrorTooltipHide checks this field so that
        /// hiding never forces the tooltip to be created.
        /// </summary>
        private C1.Win.C1SuperTooltip.C1SuperTooltip _errorToolTip;
        private bool _mainPopupMenuPreload = false;
        /// <summary>
        /// Mask covering the Shift modifier and the three Shift virtual-key codes.
        /// </summary>
        protected const Keys ShiftKeys = Keys.Shift | Keys.ShiftKey | Keys.RShiftKey | Keys.LShiftKey;
        private const bool _hotkeyEnterBlockedInNumFields = false;
        private MTDelayedAction _delayedActionNotifyBackfill;
        public PRIRONOR.Shared.LookupSymbols.Source LookupSource = PRIRONOR.Shared.LookupSymbols.Source.L2;
        private MTSymbol _symbol;
        private MTSymbol _activeSymbol;
        /// <summary>
        /// Format templates for a stored identifier made of three or two slash-separated parts.
        /// </summary>
        private const string _storedIDLongFormat = "{0}/{1}/{2}";
        private const string _storedIDShortFormat = "{0}/{1}";
        private int _instanceID;
        private int _translucency;
        private WINDOWPLACEMENT LockedBounds;
        private bool _IsLocked;
        private Translucency _translucencyform;
        private int _targetHeight;
        private OpenWinCheck _winCheck;
        private MTLinkColor _symbolLinkColor;

        /// <summary>
        /// Command identifiers for items added to the system menu. They are consecutive values from
        /// 65537, so each chosen item can be told apart by its ID.
        /// </summary>
        private const int SYSMENU_DASHBOARD_ID = 65537;
        private const int SYSMENU_SETDEFAULT_ID = 65538;
        private const int SYSMENU_RESETALL_ID = 65539;
        private const int SYSMENU_TRANSLUCENCY_ID = 65540;
        private const int SYSMENU_BRINGTOFRONT_ID = 65541;
        private const int SYSMENU_LOCKWINDOW_ID = 65542;
        private const int SYSMENU_LOCKWINDOWSUBMENU_ID = 65543;
        private const int SYSMENU_LOCKALLWINDOWS_ID = 65544;
        private const int SYSMENU_UNLOCKALLWINDOWS_ID = 65545;
        private const int SYSMENU_HISTORY = 65546;
        private const int SYSMENU_HISTCLOSED = 65547;

        private bool? _ribResizeFormWhenChanged = null;
        protected bool bypassScreenLock { get; private set; } = false;
        /// <summary>
        /// Win32 SetWindowTheme applies or removes a visual style for the given window handle.
        /// </summary>
        [DllImport("uxtheme.dll", EntryPoint = "SetWindowTheme", CharSet = CharSet.Unicode)]
        private static extern int SetWindowTheme(IntPtr hwnd, string pszSubAppName, string pszSubIdList);// Uses Interop.

        /// <summary>
        /// Callback shapes for EnumChildWindows and EnumThreadWindows; a callback returns false to
        /// stop the enumeration early.
        /// </summary>
        private delegate bool EnumChildWndProc(IntPtr hwnd, IntPtr lParam);
        private delegate bool EnumThreadWndProc(IntPtr hwnd, IntPtr lParam);
        [DllImport("user32.dll", EntryPoint = "EnumChildWindows")]
        private static extern bool EnumChildWindows(IntPtr hwndParent, EnumChildWndProc lpfn, IntPtr lParam);
        [DllImport("user32.dll", EntryPoint = "EnumThreadWindows")]
        private static extern bool EnumThreadWindows(uint dwThreadId, EnumThreadWndProc lpfn, IntPtr lParam);
        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
        private static extern uint GetCurrentThreadId();
        /// <summary>
        /// Win32 GetClassName writes the window's class name into the buffer, up to nMaxCount
        /// characters.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetClassName", CharSet = CharSet.Auto)]
        private static extern int GetClassName(IntPtr hWnd, System.Text.StringBuilder lpClassName, int nMaxCount);
        // Windows internal message
        private WinAPI.WINDOWPOS lastpos;

        #region hotkey-to-UDF
        public static int EchoTo_HWND;
        public static string EchoTo_Where;
        public static string EchoTo_Change;
        public static JObject EchoTo_ClientMsg;
        /// <summary>
        /// Returns the window registered under a request ID, or null when the ID is null, empty or
        /// unknown. The shared map is locked because replies arrive both from the UI thread and
        /// from the content server's thread.
        /// </summary>
        public static MTContentWindow GetHotkeyReferrer(string sReqID)
        {
            if (string.IsNullOrEmpty(sReqID)) return null;
            lock (HotkeyReferrer)
            {
                if (HotkeyReferrer.TryGetValue(sReqID, out var o))
                    return o;
                else
                    return null;
            }
        }
        /// <summary>
        /// Has two modes. A non-empty Which removes only that key and returns, even if WhichWin is
        /// also given. Otherwise every entry whose value is WhichWin is removed. With both
        /// arguments null nothing changes. Any exception is logged as a warning rather than thrown.
        /// </summary>
        public static void RemoveHotkeyReferrers(string Which, MTContentWindow WhichWin)
        {
            try
            {
                lock (HotkeyReferrer)
                {
                    if (!string.IsNullOrEmpty(Which))
                    {
                        if (HotkeyReferrer.ContainsKey(Which)) HotkeyReferrer.Remove(Which);
                        return;
                    }
                    if (WhichWin != null)
                    {
                        // The loop walks a copy because removing entries from a Dictionary while
                        // enumerating it would throw InvalidOperationException.
                        var dc = new Dictionary<string, MTContentWindow>(HotkeyReferrer);
                        foreach (var de in dc)
                        {
                            if (de.Value == WhichWin)
                                HotkeyReferrer.Remove(de.Key);
                        }
                    }
                }
            } catch (Exception ex)
            {
                MTError.AddError(
                    new MTErrorObj(
                        MTErrorObj.ErrorTypes.Program,
                        MTErrorObj.Severities.Warning,
                        MTErrorObj.Actions.Warning,
                        null,
                        null,
                        ex
                ));
            }
        }

        /// <summary>
        /// This function is called on the UI thread by a local command, and by the content server on a thread. 
        /// So I've added this.UIPost just to ensure the thread safety.
        /// </summary>
        public void GotHotkeyNotify(string sReqID, string sError, bool OK, int duration)
        {
            // The ID is removed before the message is posted, so an answered request can no longer
            // be resolved to this window. The tooltip uses delay 0 and the configured duration in
            // seconds times 1000. An empty or null sError ends in ErrorTooltipShow without any
            // tooltip, and text without a leading "!" shows as red.
            lock (HotkeyReferrer) HotkeyReferrer.Remove(sReqID);
            UIPost(new SendOrPostCallback(a => ErrorTooltipShow(sError,0,MTSettings.TRADE_ErrorTooltipDuration * 1000)));
        }
        #endregion hotkey-to-UDF

        /// <summary>
        /// Builds and configures the tooltip on first access only. If construction throws, the
        /// error is logged and the getter returns the field as it stands, which is null if the
        /// constructor itself failed.
        /// </summary>
        public  C1.Win.C1SuperTooltip.C1SuperTooltip ErrorToolTip
        {
            get 
            {
                if (_errorToolTip == null)
                {
                    try
                    {
                        _errorToolTip = new C1.Win.C1SuperTooltip.C1SuperTooltip();
                        _errorToolTip.InitialDelay = 0;
                        _errorToolTip.ReshowDelay = 700;
                        _errorToolTip.UseFading = false;
                        _errorToolTip.AutomaticDelay = 0;
                        _errorToolTip.AutoPopDelay = 50;
                        _errorToolTip.HitTestVisible = true;
                        _errorToolTip.IsBalloon = false;
                        _errorToolTip.RoundedCorners = true;
                        _errorToolTip.UseFading = false;
                        _errorToolTip.MaximumWidth = 500;
                        // The keys whiteX, blackX and copySmall are the img src names used in the
                        // markup that ErrorTooltipShow builds.
                        _errorToolTip.Images.Add("whiteX", Properties.Resources.whitecirclex);
                        _errorToolTip.Images.Add("blackX", Properties.Resources.blackcirclex);
                        _errorToolTip.Images.Add("copySmall", Properties.Resources.CopySmall);
                        _errorToolTip.LinkClicked += ErrorToolTip_LinkClicked;

                        // Applies the current application theme to the tooltip so it matches this
                        // window.
                        MTRibbonForm.ThemeTheControl(this, _errorToolTip);
                    }
                    catch (Exception ex)
                    {
                        MTErrorObj newErr = new MTErrorObj(MTErrorObj.ErrorTypes.Program, MTErrorObj.Severities.Warning,
                                                    MTErrorObj.Actions.Logged, null, null, ex);
                        MTError.AddError(newErr);
                    }
                }
                return _errorToolTip;
            }   
        }
        /// <summary>
        /// The "exit" link hides the tooltip and clears its queue; the "copy" link copies the plain
        /// CRLF-joined text, not the markup. Either way the window is activated again afterwards,
        /// because clicking the tooltip takes focus from it.
        /// </summary>
        private void ErrorToolTip_LinkClicked(object sender, C1.Win.C1SuperTooltip.C1SuperLabelLinkClickedEventArgs e)
        {
            try
            {
                if (e.HRef == "exit")
                    ErrorTooltipHide();
                if (e.HRef == "copy")
                    System.Windows.Forms.Clipboard.SetText(ErrorToolTipText);

                this.Activate();
            }
            catch(Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Program, MTErrorObj.Severities.Warning, MTErrorObj.Actions.Logged, null, null, ex);
            }
        }
        /// <summary>
        /// Does nothing until the tooltip exists. Clearing the queue means the next message starts
        /// fresh, with no repeat counts carried over from hidden messages.
        /// </summary>
        internal void ErrorTooltipHide()
        {
            if (_errorToolTip != null)
            {
                ErrorToolTip.Hide();
                ErrorToolTipQueue.Clear();
                ErrorToolTipText = "";
                ErrorToolTipTextShown = "";
                IsRedShown = false;
            }
        }

        /// <summary>
        /// Show an error message at the bottom of the window.
        /// This can be used (if you're careful) from the window's background threads, or from signals, etc.
        /// It takes care of all the stuff necessary to put the message there.
        /// It uses a super tooltip and I added a procedure for sizing them to mass message size.
        /// </summary>
        /// <param name="value">The message</param>
        /// <param name="delay">The time from now the error message is to show</param>
        /// <param name="duration">How long after it's shown is it to continue being shown.
        /// negative durations are always shown</param>
        /// <param name="IsBalloon"> Does it have the balloon look (it needs to be near a control)</param>
        internal virtual void ErrorTooltipShow(string value, int delay = 200, int duration = 3000, bool IsBalloon = false, Point? passedLocation = null, bool resend = false)
        {
            // A null message is ignored silently.
            if (value == null) return;

            try
            {
                // Off the UI thread, the method posts itself back with resend set to true, and
                // that flag stops a repost loop. The closed or disposed check covers a window that
                // closes between the post and its run.
                if (InvokeRequired)
                {
                    if (resend) return;
                    UIPost(new SendOrPostCallback(a =>
                    {
                        if (IsClosed || IsDisposed) return;

                        ErrorTooltipShow(value, delay, duration, IsBalloon, passedLocation, true);
                    }));
                    return;
                }

                // CRLF is replaced first; otherwise its two characters would each become a <BR>.
                // For example "a\r\nb" becomes "a<BR>b", not "a<BR><BR>b".
                value = value.ReplaceAll("\r\n", "<BR>").ReplaceAll("\r", "<BR>").ReplaceAll("\n", "<BR>");

                // After the newline replacement an empty message shows nothing.
                if (string.IsNullOrEmpty(value)) return;

                // Now, if the message doesn't have a style, 
                // we force it red for dangerous messages (recommendations, backfills, etc)
                if (!value.StartsWith("!"))
                {
                    // Unstyled messages are treated as errors, and the configured duration in
                    // seconds replaces the caller's duration before the 3000 ms cap below.
                    duration = MTSettings.TRADE_ErrorTooltipDuration * 1000;
                    IsRedShown = true;
                }
                else
                {
                    IsRedShown = false;
                    // A leading "!" marks a non-error message. The marker is stripped and the
                    // caller's duration is kept, still subject to the cap.
                    value = value.Remove(0, 1); // Get rid of the "!".
                }
                // Tracing at logging level 10 includes a stack trace, which shows where each
                // message came from.
                if (MTLogging.Level(10)) { 
                    Trace.WriteLine("Content ERRORTOOLTIP: red=" + IsRedShown + " : " + value + "\r\nSTACKTRACE:\r\n" + MiscUtil.GetStackTrace(10));
                }
                // We want to know the number of the lines we have
                int lines = value.Count("<BR>") + 1;
                // This is the full width of our message
                SizeF size = value.Measure(ErrorToolTip.Font);
                // Into the queue it goes. 
                duration = Math.Min(duration, 3000);
                // The duration was capped just above. A setting of 5 seconds gives 5000 ms, cut to
                // 3000; a setting of 2 seconds keeps 2000 ms.
                ErrorToolTipQueue.Add((value, IsRedShown), duration);

                // Snapshot of the items the expiring list still holds, which includes the message
                // just added.
                var ErrorToolTipQueueItems = ErrorToolTipQueue.Items;

                var lineMarkup = "";
                var list = new List<string>();
                // Only messages of the same kind as the newest one are kept. A red message hides
                // queued non-red ones (and the reverse), but they stay in the queue.
                foreach (var a in ErrorToolTipQueueItems)
                {
                    if (a.red != IsRedShown) continue;
                    list.Add(a.txt);
                }
                // Identical texts are merged, case-sensitively. For example, "Order rejected"
                // queued twice and "No data" once become "(2) Order rejected" and "No data".
                var itemCounts = _getItemsWithCounts(list);
                list.Clear();
                foreach (var t in itemCounts)
                {
                    if (t.Value == 1) list.Add(t.Key);
                    else list.Add($"({t.Value}) {t.Key}");
                }
                var tooltips = new List<string>();

                // The first line is the current message, the others are the existing messages in the queue.
                foreach (var str in list)
                {
                    // Each line is a single-row table holding the message, a spacer, the copy icon
                    // link, a spacer and the close icon link. The hrefs "copy" and "exit" are the
                    // values ErrorToolTip_LinkClicked checks for.
                    lineMarkup = "<table border=0><tr><td>{0}</td><td width=6></td><td width=20>{1}</td><td width=6> </td><td width=20>{2}</td></tr></table>";
                    lineMarkup = string.Format(lineMarkup, str, "<a href=\"copy\"><img src=\"copySmall\"></a>", "<a href=\"exit\"><img src=\"whiteX\"></a>");
                    // When MTRibbonForm.IsATheme is true, the black close icon replaces the white
                    // one.
                    if (MTRibbonForm.IsATheme) lineMarkup = lineMarkup.Replace("whiteX", "blackX");
                    tooltips.Add(lineMarkup);
                }
                ErrorToolTipTextShown = string.Join("<BR>", tooltips);
                ErrorToolTipText = string.Join("\r\n", list);

                // Cancels any delayed show still waiting from an earlier call, then makes a new
                // source for this call's token.
                ErrorTooltipCancelSource.Cancel();
                ErrorTooltipCancelSource = new CancellationTokenSource();

                ErrorToolTip.IsBalloon = IsBalloon;
                // Keeps the tooltip 20 px narrower than the window.
                ErrorToolTip.MaximumWidth = Width - 20;

                // Delay it if the delay is said to be bigger than zero
                Point location = new Point();

                if (delay > 0)
                {
                    // The delayed show is given the window's sync context and this call's token.
                    // It reads IsRedShown and ErrorToolTipTextShown only when it runs, not when it
                    // is scheduled.
                    MTDelayedAction.DelayedAction(delay, () =>
                    {
                        // Red messages use the error background and others use the "good"
                        // background; the text colour is the contrast colour of that background.
                        ErrorToolTip.BackColor = IsRedShown ?
                            MTThemes.GetColor(Theme_Color.Window_ErrorTooltipBG) :
                            MTThemes.GetColor(Theme_Color.Window_ErrorTooltipBG_Good);
                        ErrorToolTip.ForeColor = ErrorToolTip.BackColor.GetContrastColor();
                        ErrorToolTip.BackgroundGradient = C1.Win.C1SuperTooltip.BackgroundGradient.None;

                        // Set the location only if we understand where it is to show.
                        if (!passedLocation.HasValue)
                        {
                            // lineMarkup holds only the last line's markup at this point, and its width
                            // includes tags, so centring is approximate; 7 px is the top margin.
                            int tW = Convert.ToInt32(Math.Min(lineMarkup.Measure(ErrorToolTip.Font).Width,Width-20));
                            // Example: with a window 400 px wide and text measured at 200 px, x =
                            // (400 - 200) / 2 = 100 and y = 7. Text wider than 380 px is clamped
                            // to 380, which gives x = 10.
                            location = new Point((Width - tW) / 2, 7);
                        }
                        else
                        {
                            // The offset is because of bizarre behaviour in the component...
                            location = passedLocation.Value;
                            if (!IsBalloon)
                            {
                                // A non-balloon tooltip is moved up by its estimated height, the
                                // line count times one line's height, so it sits above the given
                                // point. Two lines at 15 px move it 30 px, plus the 5 px below.
                                location.Y -= lines * Convert.ToInt32(size.Height);
                            }
                            location.Y -= 5;
                        }
                        // In the delayed path, any show within one second of the previous one is
                        // skipped. The queue and text have already been updated, so a later show
                        // includes the message.
                        if ((DateTime.Now.Ticks - ToolTipShownDT.Ticks) > TimeSpan.TicksPerSecond)
                        {
                            ErrorToolTip.Show(ErrorToolTipTextShown, this, location, duration);
                            ToolTipShownDT = DateTime.Now;
                        }

                        ErrorToolTip.UseFading = false; // This component has a bug that ignores this...
                    },
                        "ChartWindow.code - ErrorTooltipShow", null, GetSyncContext, ErrorTooltipCancelSource.Token);
                }
                else
                { 
                    // When shown at once, a red message always appears, while a non-red one
                    // appears only if more than one second has passed since the last show.
                    if (IsRedShown || (DateTime.Now.Ticks - ToolTipShownDT.Ticks) > TimeSpan.TicksPerSecond)
                    {
                        ErrorToolTip.BackColor = IsRedShown ?
                            MTThemes.GetColor(Theme_Color.Window_ErrorTooltipBG) :
                            MTThemes.GetColor(Theme_Color.Window_ErrorTooltipBG_Good);
                        ErrorToolTip.ForeColor = ErrorToolTip.BackColor.GetContrastColor();
                        ErrorToolTip.BackgroundGradient = C1.Win.C1SuperTooltip.BackgroundGradient.None;

                        // The non-greedy pattern removes each tag separately, so "<td>Hi</td>"
                        // becomes "Hi" and only visible text is measured for centring.
                        string plainText = Regex.Replace(lineMarkup, "<.*?>", string.Empty); // some textbox won't show link.
                        // Set the location only if we understand where it is to show.
                        if (!passedLocation.HasValue)
                        {
                            // Centring uses the tag-free width here, so it is closer to the real
                            // width than in the delayed path.
                            int tW = Convert.ToInt32(Math.Min(plainText.Measure(ErrorToolTip.Font).Width, Width - 20));
                            location = new Point((Width - tW) / 2, 7);
                        }
                        else
                        {
                            // The offset is because of bizarre behaviour in the component...
                            location = passedLocation.Value;
                            if (!IsBalloon)
                                location.Y -= lines * Convert.ToInt32(size.Height);
                            location.Y -= 5;
                        }
                        ErrorToolTip.Show(ErrorToolTipTextShown, this, location, duration);
                        // Recording the show time starts the one-second window that later non-red
                        // messages are checked against.
                        ToolTipShownDT = DateTime.Now;
                    }

                    ErrorToolTip.UseFading = false; // This component has a bug that ignores this...
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings and never reach the caller, who may be on a
                // background thread.
                MTErrorObj Err = new MTErrorObj(MTErrorObj.ErrorTypes.Program, MTErrorObj.Severities.Warning,
                                                MTErrorObj.Actions.Logged, null, null, ex);
                MTError.AddError(Err);
            }
        }
        /// <summary>
        /// Returns an empty dictionary for null input. Otherwise it maps each distinct string,
        /// compared exactly, to how many times it occurs.
        /// </summary>
        private static Dictionary<string, int> _getItemsWithCounts(List<string> inputList)
        {
            if (inputList == null) return new Dictionary<string, int>();
            return inputList.GroupBy(s => s).ToDictionary(g => g.Key, g => g.Count());
        }
        private string notifyBackfillText = null;
        private string notifyBackfillTooltip = null;
        private bool notifyBackfillVisible = false;
        public List<string> BackfillingSymbols = new List<string>();
        private MTThemedContextMenu _notifyBackfillMenu = null;
        
        /// <summary>
        /// Builds the JSON describing this window: "window" holds the type name and "handle" the
        /// window handle. "symbol" is added only when a symbol is set, and "data" only when the
        /// symbol-data store also finds that symbol.
        /// </summary>
        public virtual JObject MakeAPIJSON()
        {
            JObject json = new JObject();
            string name = GetType().Name;
            while (name.Contains(".")) name = name.SubstringAfter(".");
            json["window"] = name;
            // Reading Handle creates the native window if it does not exist yet; IntPtr.ToString
            // gives the handle in decimal.
            json["handle"] = Handle.ToString();
            if (Symbol != null && Symbol.Symbol != null)
            {
                json["symbol"] = Symbol.Symbol;
                JObject dataJSON = new JObject();
                SymbolData sd = MTSettings.CurrentApp.SDATA.FindSymbolItem(Symbol.Symbol,true);                
                if (sd != null)
                {
                    json["data"] = sd.GetJSON(null);
                }
            }
            return json;
        }
        /// <summary>
        /// Attaches the caller's message under "clientMsg". When no API server is running, the
        /// built JSON is simply dropped.
        /// </summary>
        public virtual void SendInfoToAPI(JObject clientmsg = null)
        {
            JObject json = MakeAPIJSON();
            if (clientmsg != null) json["clientMsg"] = clientmsg;
            if (APIServer.APIServer.CurrentServer != null)
                APIServer.APIServer.CurrentServer.SendInfoToAPI(json);            
        }
        /// <summary>
        /// Copies the structure to unmanaged memory and sends it as WM_COPYDATA with dwData 1.
        /// SendMessage waits until the target window has handled the message, so the pointer can be
        /// freed right after it returns.
        /// </summary>
        public virtual void SendInfoToHWND(string Send, int HWND)
        {
            COPYDATASTRUCT_LPWStr cds;
            cds.dwData = (IntPtr)1;
            cds.cbData = (Send.Length * 2) + 1;
            cds.lpData = Send;
            IntPtr pCds = GetPtr<COPYDATASTRUCT_LPWStr>(cds);
            Trace.WriteLine(string.Format("Sending WM_COPYDATA to {0}", HWND));
            IntPtr result = WinAPI.SendMessage((IntPtr)HWND, WM_COPYDATA, new IntPtr(0), pCds);
            FreePtr(pCds);
        }


        private MTThemedContextMenu _mainPopupMenu = null;
        private Form _foundForm = null;
        private MTShortcuts.Action _defaultMenuAction = MTShortcuts.Action.None;

        public bool EditingTextSoNoNewSymbol = false;

        #region Hotkeys and Help

        /// <summary>
        /// Printing is off unless a derived window overrides this property.
        /// </summary>
        public virtual bool AllowPrint { get; } = false;

        public virtual string PrintPreviewType { get; } = "MISC";

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual MTShortcuts.Section[] ShortcutSections { get; protected set; } = new MTShortcuts.Section[] { MTShortcuts.Section.DOM };

        /// <summary>
        /// Cached hotkey set; Current_KeysChanged sets it to null whenever the global hotkeys
        /// change.
        /// </summary>
        private HotkeysSet _hotkeys = null;



        private bool _hotkeyWasPressed = false;

        public bool InNumTextEdit = false;
        private C1.Win.C1Ribbon.RibbonButton ribBtHelp;
        private System.Windows.Forms.Cursor WasCursor = null;
        #endregion Hotkeys and Help

        #region Backfill Progress
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public C1.Win.C1Ribbon.RibbonButton ribNotifyBackfill;

        #endregion

        #region Dashboard Shortcut Button
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public C1.Win.C1Ribbon.RibbonButton ribBtShowDashboard;
        #endregion

        protected int _lastRibbonHeight = 0;

        private int _suspendRibFormResizing = 0;

        protected MTLayoutBase _layoutParams = null;

        List<MTSymbol> SymbolsInThisWindow = new List<MTSymbol>();
        int SymbolsInThisWindowPos = 0;

        protected bool _allowSetSymbolLinkUpdate = true;

        private bool _ribbonShown = true;
        private bool _ribbonMinimized = true;
        private bool _ribbonAppMenuShown = false;
        private bool? _showResetToDefaultMenu;
        private bool? _showTranslucency;
        private bool? _canBeLocked = null;
        private bool _includeInLayout = true;
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual bool SaveSettings { get; set; } = true;

        #region WindowLock

        private long _lockSuspended = 0;
        private int _currentIconHash = 0;
        private Icon _currentIconLocked = null;
        private PictureBox LockPic = null;
        private TimedQueue flashes = new TimedQueue(10d, 2000);
        private DateTime LastFlash = default(DateTime);

        #endregion WindowLock

        private bool LayoutLoadedCalled = false;
        private object symChangeLock = new object();
        private SymbolLinkChangedArgs _pendingSymChanged = null;
        private long qatPauseCount = 0;
        private int lastHeight = 0;
        private DateTime lastSysHistWindowsPopupClose = DateTime.MinValue;
        private IntPtr _sysHistWinMenu = IntPtr.Zero;
        private int HistMenuItems = 0;
        private List<Bitmap> SubmenuBitmaps = new List<Bitmap>();
        private int ExtraSysItemsAdded = 0;
        private IntPtr ClosedWindowsHistoryMenu = IntPtr.Zero;
        protected MTLinkSymbolObject SymbolLinkObject = null;
        private Brush bfButtonBGBrush = null;
        private Pen bfButtonPen = null;

        /// <summary>
        /// When the shared C1 lock is in use, component creation runs while holding it, so only one
        /// window at a time builds its components. The finally block releases the lock even if
        /// InitializeComponent throws. In design mode the runtime ribbon setup and hotkey
        /// subscription are skipped.
        /// </summary>
        public MTContentWindow() : base(MTSettings.AppCultureName, true)
        {
            IsJustMTManagedWindow = false;
            bool lockit = MTManagedWindow.UseC1Lock && !DesignTimeHelper.IsInDesignMode;
            if (lockit) Monitor.Enter(MTManagedWindow.C1Lock);
            try
            {
                InitializeComponent();
                if (MTSettings.DEBUG_UseCC && MTSettings.DEBUG_UseNewSTARTUP)
                {
                    // With both debug flags on, the window and ribbon handles are created right
                    // away instead of on first display.
                    CreateControl();
                    mainRibbon.CreateControl();
                }
                if (!DesignTimeHelper.IsInDesignMode)
                {
                    _updateShortcuts();
                    if (MTSettings.DEBUG_UseNewSTARTUP) // this is causing a hang on layout load
                        mainRibbon.SetPaintPauseLazy(true);
                    mainRibbon.HideAppMenuWithTHR = true;
                    // The ribbon always starts minimized, whatever the designer set.
                    if (!mainRibbon.Minimized) mainRibbon.Minimized = true;
                    mainRibbon.SupportsKeyTips = MTSettings.RibbonAllowKeyTips;
                    mainRibbon.ToolTipSettings.AutomaticDelay = 500;
                    mainRibbon.ToolTipSettings.AutoPopDelay = 2000;
                    mainRibbon.ToolTipSettings.ReshowDelay = 500; 
                    ribNotifyBackfill.Visible = false;
                    ribBtMinAll.Visible = false;
                    MTSettings.Hotkeys.ItemsChanged += Current_KeysChanged;
                }
                MTSettings.CurrentApp.LayoutLoadCompleted += App_LayoutLoadCompleted;
                MTSettings.KeyboardShortcutsChanged += MTSettings_KeyboardShortcutsChanged;
            }
            finally
            {
                if (lockit) Monitor.Exit(MTManagedWindow.C1Lock);
            }
            // The ribbon takes F10 only when F10 is not already bound as an application key; this
            // check runs after the lock is released.
            mainRibbon.CaptureF10Key = !MTSettings.IsKeyUsed(Keys.F10);
        }
        /// <summary>
        /// Handles two buttons, the dashboard and the show/hide ribbon toggle. Each gets its
        /// configured key, its display text and a tooltip that includes the display text in
        /// parentheses only when a key is bound. Assigning the key has its own try, so a key the
        /// button rejects is logged while the display text and tooltip are still set.
        /// </summary>
        private void _updateShortcuts()
        {
            try
            {
                var shortcuts = MTSettings.KeyboardShortcuts;

                Keys key = shortcuts.GetActionKey(MTShortcuts.Action.Global_DashboardMenu);
                string display = MTShortcuts.GetKeyDisplay(key, false);
                ribBtShowDashboard.ShortcutKeyDisplayString = display;
                try
                {
                    ribBtShowDashboard.ShortcutKeys = key;
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Program, MTErrorObj.Severities.Error, MTErrorObj.Actions.Logged, null, null, ex);
                }
                if (key != Keys.None) ribBtShowDashboard.ToolTip = "Show Dashboard (" + display + ")";
                else ribBtShowDashboard.ToolTip = "Show Dashboard";

                key = shortcuts.GetActionKey(MTShortcuts.Action.Global_ShowHideRibbon);
                display = MTShortcuts.GetKeyDisplay(key, false);
                ribBtShowHideRibbon.ShortcutKeyDisplayString = display;
                try
                {
                    ribBtShowHideRibbon.ShortcutKeys = key;
                }
                catch (Exception ex)
                {
                    MTError.AddError(MTErrorObj.ErrorTypes.Program, MTErrorObj.Severities.Error, MTErrorObj.Actions.Logged, null, null, ex);
                }
                if (key != Keys.None) ribBtShowHideRibbon.ToolTip = "Show/Hide Ribbon (" + display + ")";
                else ribBtShowHideRibbon.ToolTip = "Show/Hide Ribbon";
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Program, MTErrorObj.Severities.Warning, MTErrorObj.Actions.Warning, null, null, ex);
                if (MTLogging.Level(10)) Trace.WriteLine("MTContentWindow._updateShortcuts ERROR: StackTrace:\r\n" + MiscUtil.GetStackTrace(10), "~INF~");
            }
        }
        /// <summary>
        /// Drops the cached hotkey set; this window's copy is no longer used once the global
        /// hotkeys change.
        /// </summary>
        private void Current_KeysChanged(object sender, EventArgs e)
        {
            _hotkeys = null;
        }


        #region Constructor
        /// <summary>
        /// Runs the full default constructor first and then keeps the layout parameters for this
        /// window.
        /// </summary>
        public MTContentWindow(MTLayoutBase _layout) : this()
        {
            _layoutParams = _layout;
        }
        #endregion Constructor



        /// <summary>
        /// True for a non-null message without a leading "!", the same test ErrorTooltipShow uses
        /// to show a message as red; null gives false.
        /// </summary>
        protected bool IsToastNoteError(string value)
        {
            if (value != null && !value.StartsWith("!")) return true;
            return false;
        }
    }
}
