using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// A set of hotkeys (the user's, MTSettings.Hotkeys); ItemsChanged is raised when one is
	/// added or removed. A set loaded from a file writes itself back to it on each change.
	/// </summary>
	public class HotkeysSet
	{
		public List<MTHotkeyRec> Items { get; } = new List<MTHotkeyRec>();

		public event EventHandler ItemsChanged;

		/// <summary>
		/// The file the set is kept in; null for a set kept only in memory.
		/// </summary>
		public string FileName { get; private set; }

		/// <summary>
		/// The user's hotkeys file, in the user's roaming data.
		/// </summary>
		public static string UserFileName => Path.Combine(MTSettings.UserRoamingDataPath, MTSettings.FileNameFromUserName(MTSettings.AppAccount?.Username) + "_Hotkeys.json");

		public int Count => Items.Count;

		/// <summary>
		/// The user's global variables: the "Vars" of the GLOBALVARS hotkey; null when there are none.
		/// </summary>
		public JObject GlobalVars => GetItem("GLOBALVARS")?.JSON?["Vars"] as JObject;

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
			OnItemsChanged();
		}

		public MTHotkeyRec GetItem(string uniqueID)
		{
			lock (Items) return Items.FirstOrDefault(k => k.UniqueID == uniqueID);
		}

		public void Remove(string uniqueID)
		{
			lock (Items)
			{
				if (Items.RemoveAll(k => k.UniqueID == uniqueID) == 0) return;
			}
			OnItemsChanged();
		}

		/// <summary>
		/// Takes the hotkeys kept in the file (none when it does not exist), and keeps them there
		/// from now on.
		/// </summary>
		public void Load(string fileName)
		{
			var keys = File.Exists(fileName) ? JsonConvert.DeserializeObject<List<MTHotkeyRec>>(File.ReadAllText(fileName)) : null;
			lock (Items)
			{
				Items.Clear();
				Items.AddRange(keys ?? new List<MTHotkeyRec>());
			}
			FileName = fileName;
			ItemsChanged?.Invoke(this, EventArgs.Empty);
		}

		private void OnItemsChanged()
		{
			if (FileName != null)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(FileName));
				lock (Items) File.WriteAllText(FileName, JsonConvert.SerializeObject(Items, Formatting.Indented));
			}
			ItemsChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
