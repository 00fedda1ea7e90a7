using System;
using System.Windows.Forms;
using PRIRONOR.Shared;

namespace PRIRONOR.SettingsUI
{
	/// <summary>
	/// The settings page of the user's hotkeys: each one listed by name, a click opens it in the
	/// hotkey editor.
	/// </summary>
	public class SettingsTradingHotkeys : UserControl
	{
		internal readonly SettingsC1InputPanel panel = new SettingsC1InputPanel { Dock = DockStyle.Fill };

		public SettingsTradingHotkeys()
		{
			Controls.Add(panel);
			FillList();
			MTSettings.Hotkeys.ItemsChanged += Hotkeys_ItemsChanged;
			Disposed += (s, e) => MTSettings.Hotkeys.ItemsChanged -= Hotkeys_ItemsChanged;
		}

		private void FillList()
		{
			panel.Controls.Clear();
			lock (MTSettings.Hotkeys.Items)
			{
				foreach (MTHotkeyRec key in MTSettings.Hotkeys.Items)
				{
					var link = new LinkLabel { Text = key.ShortDesc ?? key.UniqueID, AutoSize = true, Tag = key.UniqueID };
					link.LinkClicked += (s, e) => EditHotkey((string)((Control)s).Tag);
					panel.Controls.Add(link);
				}
			}
		}

		/// <summary>
		/// The hotkeys change on the editor's thread: the list follows on the page's.
		/// </summary>
		private void Hotkeys_ItemsChanged(object sender, EventArgs e)
		{
			if (IsHandleCreated) BeginInvoke((Action)FillList);
		}

		/// <summary>
		/// Opens the hotkey in an editor of its own; the editor works on a copy, the stored hotkey
		/// changes when the editor saves.
		/// </summary>
		internal HotkeyEditor EditHotkey(string uniqueID)
		{
			MTHotkeyRec key = MTSettings.Hotkeys.GetItem(uniqueID)?.Copy();
			if (key == null) return null;
			return HotkeyEditor.CreateInThread(MTSettings.Hotkeys, key, MTSettings.Hotkeys.GlobalVars, new SaveHotkeyMethod(SaveHotkey), true, FindForm());
		}

		private string SaveHotkey(MTHotkeyRec key, bool RemoveForm)
		{
			MTSettings.Hotkeys.AddItem(key);
			return key.UniqueID;
		}
	}
}
