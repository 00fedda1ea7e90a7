using System;
using System.Collections.Generic;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// A set of hotkeys (the user's, MTSettings.Hotkeys); ItemsChanged is raised when one is
	/// added.
	/// </summary>
	public class HotkeysSet
	{
		public List<MTHotkeyRec> Items { get; } = new List<MTHotkeyRec>();

		public event EventHandler ItemsChanged;

		/// <summary>
		/// Adds the hotkey, in place of one with the same UniqueID.
		/// </summary>
		public void AddItem(MTHotkeyRec key)
		{
			lock (Items)
			{
				Items.RemoveAll(k => k.UniqueID == key.UniqueID);
				Items.Add(key);
			}
			ItemsChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
