using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.RegWin;
using PRIRONOR.Util;

namespace PRIRONOR.SettingsUI
{
	/// <summary>
	/// The settings window: a menu of the settings pages and the page chosen beside it.
	/// </summary>
	public class SettingsWindow : MTManagedWindow
	{
		/// <summary>
		/// The pages the menu offers, with their captions.
		/// </summary>
		private static readonly Dictionary<Type, string> Pages = new Dictionary<Type, string>
		{
			{ typeof(SettingsTradingHotkeys), "Trading: Hotkeys" },
		};

		private readonly ListBox menu = new ListBox { Dock = DockStyle.Left, Width = 160 };
		private readonly Panel pagePanel = new Panel { Dock = DockStyle.Fill };

		public SettingsWindow()
		{
			Text = "Settings";
			ClientSize = new System.Drawing.Size(640, 480);
			Controls.Add(pagePanel);
			Controls.Add(menu);
			menu.Items.AddRange(Pages.Values.ToArray());
			menu.SelectedIndexChanged += (s, e) => ShowPage(Pages.Keys.ElementAt(menu.SelectedIndex));
		}

		/// <summary>
		/// Set before a page is shown: the window then shows the page alone, without the menu.
		/// </summary>
		public static bool ShowOnlyThePanel { get; set; }

		public bool MenuShown => menu.Visible;

		/// <summary>
		/// The page shown.
		/// </summary>
		public Control Page { get; private set; }

		public void ShowPage(Type pageType)
		{
			menu.Visible = !ShowOnlyThePanel;
			if (Page?.GetType() == pageType) return;
			Page?.Dispose();
			Page = (Control)Activator.CreateInstance(pageType);
			Page.Dock = DockStyle.Fill;
			pagePanel.Controls.Add(Page);
			menu.SelectedIndex = Pages.Keys.ToList().IndexOf(pageType);
		}

		/// <summary>
		/// A click in the window (or the wheel over a page's panel, which tells it as a click)
		/// closes the drop-down lists left open, which would stay behind while the page scrolls.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == (int)WinAPI.WM_.PARENTNOTIFY && ((long)m.WParam & 0xFFFF) == (long)WinAPI.WM_.LBUTTONDOWN)
				CloseDropDowns(this);
			base.WndProc(ref m);
		}

		private static void CloseDropDowns(Control parent)
		{
			foreach (Control control in parent.Controls)
			{
				if (control is ComboBox combo && combo.DroppedDown) combo.DroppedDown = false;
				CloseDropDowns(control);
			}
		}
	}
}
