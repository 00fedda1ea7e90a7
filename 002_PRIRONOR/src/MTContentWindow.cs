using System;
using System.Collections.Generic;
using System.Threading;
using PRIRONOR.Config;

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
		/// Writes the window's state into its layout record (_layoutParams) before the layout is saved.
		/// </summary>
		public virtual void UpdateLayoutParams()
		{
		}
	}
}
