using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using PRIRONOR.Config;
using PRIRONOR.Util;

namespace PRIRONOR
{
    public partial class MTContentWindow
    {
        /// <summary>
        /// The window that raised each pending hotkey request, by request ID; the code that sends a
        /// request adds it, under a lock on the dictionary.
        /// </summary>
        public static readonly Dictionary<string, MTContentWindow> HotkeyReferrer = new Dictionary<string, MTContentWindow>();

        /// <summary>
        /// The window's symbol; null for none.
        /// </summary>
        public MTSymbol Symbol
        {
            get { return _symbol; }
            set { _symbol = value; }
        }

        private void App_LayoutLoadCompleted(object sender, EventArgs e)
        {
            LayoutLoadedCalled = true;
        }

        private void MTSettings_KeyboardShortcutsChanged(object sender, EventArgs e)
        {
            _updateShortcuts();
        }

        private void ribBtShowDashboard_Click(object sender, EventArgs e)
        {
            MTSettings.CurrentApp.ShowDashboard(DashboardTab.Home);
        }

        private void ribBtShowHideRibbon_Click(object sender, EventArgs e)
        {
            mainRibbon.Minimized = !ribBtShowHideRibbon.Pressed;
        }

        /// <summary>
        /// Opens the settings window with its menu of pages.
        /// </summary>
        private void ribBtOptions_Click(object sender, EventArgs e)
        {
            SettingsUI.SettingsWindow.ShowOnlyThePanel = false;
            MTSettings.ShowSettingsWindow(typeof(SettingsUI.SettingsTradingHotkeys));
        }

        /// <summary>
        /// Opens the help page of this kind of window, as a HELP: link does.
        /// </summary>
        private void ribBtHelp_Click(object sender, EventArgs e)
        {
            MTSettings.CurrentApp.LinkClicked(this, "HELP:" + GetType().Name);
        }

        private static int _lastInstanceID;

        /// <summary>
        /// The window's number, unique among the windows of this run; given on first use.
        /// </summary>
        public int InstanceID
        {
            get
            {
                if (_instanceID == 0) _instanceID = Interlocked.Increment(ref _lastInstanceID);
                return _instanceID;
            }
        }

        /// <summary>
        /// Whether the window stays above the other windows.
        /// </summary>
        public bool OnTop
        {
            get { return TopMost; }
            set { TopMost = value; }
        }

        /// <summary>
        /// Writes the window's state into its layout record (_layoutParams) before the layout is saved:
        /// here its place, size and whether it is minimized or maximized.
        /// </summary>
        public virtual void UpdateLayoutParams()
        {
            _layoutParams.Bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            _layoutParams.WindowState = WindowState;
        }

        /// <summary>
        /// Takes the place, size and state its layout record keeps, once the window has updated it.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (!_layoutParams.Bounds.IsEmpty)
            {
                Bounds = _layoutParams.Bounds;
                WindowState = _layoutParams.WindowState;
            }
            base.OnLoad(e);
        }

        /// <summary>
        /// Renders the window into the print document (as an image, one page); false when cancelled.
        /// </summary>
        public virtual bool RenderPrintPreview(C1.C1Preview.C1PrintDocument printDoc, ProgressWindow progressWin, CancellationToken cancelToken)
        {
            return MTPrintPreview.RenderMTContentWindowImage(this, printDoc, 8f, progressWin, cancelToken);
        }

        /// <summary>
        /// A site's streamer is gone (for the kinds of data in subType): a window showing its data
        /// lets it go.
        /// </summary>
        public virtual void RemoveStreamerID(string streamerID, Shared.StreamerSymbolSubTypeFlags subType = Shared.StreamerSymbolSubTypeFlags.ALL)
        {
        }

        /// <summary>
        /// The window's title, readable from any thread.
        /// </summary>
        public string SafeText { get; private set; } = "";

        protected override void OnTextChanged(EventArgs e)
        {
            SafeText = Text;
            base.OnTextChanged(e);
        }

        /// <summary>
        /// Set once the window has been shown.
        /// </summary>
        public bool IsShown { get; private set; }

        protected override void OnShown(EventArgs e)
        {
            IsShown = true;
            base.OnShown(e);
        }

        /// <summary>
        /// True while the layout that opened the window is still opening its other windows.
        /// </summary>
        public bool IsLayoutLoadPending => MTSettings.CurrentApp.InLayoutReload && !LayoutLoadedCalled;

        /// <summary>
        /// The window's context menu: the dashboard and the ribbon; made on first use.
        /// </summary>
        public MTThemedContextMenu MainPopupMenu
        {
            get
            {
                if (_mainPopupMenu == null)
                {
                    _mainPopupMenu = new MTThemedContextMenu();
                    _mainPopupMenu.Items.Add("Dashboard", null, ribBtShowDashboard_Click);
                    _mainPopupMenu.Items.Add("Show/Hide Ribbon", null, (s, e) => mainRibbon.Minimized = !mainRibbon.Minimized);
                }
                return _mainPopupMenu;
            }
        }

        /// <summary>
        /// Whether the key is the shortcut of one of the main actions (the dashboard, the ribbon),
        /// which the ribbon runs by their keys; with checkOnly the action is left to it, else the
        /// action is run here.
        /// </summary>
        protected bool ProcessMainActionShortcuts(Keys keyData, bool checkOnly)
        {
            MTShortcuts.Action action = MTSettings.KeyboardShortcuts.ActionKeys.FirstOrDefault(a => a.Value == keyData && keyData != Keys.None).Key;
            if (action == MTShortcuts.Action.None || checkOnly) return action != MTShortcuts.Action.None;
            if (action == MTShortcuts.Action.Global_DashboardMenu) ribBtShowDashboard_Click(this, EventArgs.Empty);
            else if (action == MTShortcuts.Action.Global_ShowHideRibbon) mainRibbon.Minimized = !mainRibbon.Minimized;
            return true;
        }

        /// <summary>
        /// Gives the ribbon the window's colours and fades each item toward white by its fade for
        /// the window's style (0 none, 1 or more fully): darkFade's on a dark ribbon, lightFade's on
        /// a light one. The ribbon draws its items as text, so the fade is its text's.
        /// </summary>
        protected void UpdateRibbonItems(ShouldFade darkFade, ShouldFade lightFade)
        {
            SetTheme(mainRibbon, false);
            Color fore = mainRibbon.ForeColor;
            ShouldFade shouldFade = mainRibbon.BackColor.GetBrightness() < 0.5 ? darkFade : lightFade;
            int Mix(int from, double f) => (int)Math.Round(from + (255 - from) * f);
            var pending = new Stack<RibbonItem>(new RibbonToolBar[] { ribbonAppMenu, ribbonQat, ribbonTopToolBar1, ribbonConfigToolBar, ribbonBottomToolBar1 }.SelectMany(t => t.Items));
            while (pending.Count > 0)
            {
                RibbonItem item = pending.Pop();
                double fade = Math.Min(1, shouldFade(WindowVisualStyle, item));
                item.ForeColor = fade <= 0 ? Color.Empty : Color.FromArgb(Mix(fore.R, fade), Mix(fore.G, fade), Mix(fore.B, fade));
                foreach (RibbonItem child in (item as RibbonMenu)?.Items ?? Enumerable.Empty<RibbonItem>())
                    pending.Push(child);
            }
        }
    }
}
