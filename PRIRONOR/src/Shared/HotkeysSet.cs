using System;
using System.Collections.Generic;
using System.Globalization;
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
			RecalcActiveKeys();
			ItemsChanged?.Invoke(this, EventArgs.Empty);
		}

		private void OnItemsChanged()
		{
			if (FileName != null)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(FileName));
				lock (Items) File.WriteAllText(FileName, JsonConvert.SerializeObject(Items, Formatting.Indented));
			}
			RecalcActiveKeys();
			ItemsChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The hotkeys that place an order (a Command holding an Order): the Hot Buttons of the
		/// trading windows, as RecalcActiveKeys last found them.
		/// </summary>
		public List<MTHotkeyRec> ActiveKeys { get; private set; } = new List<MTHotkeyRec>();

		public event EventHandler ActiveKeysChanged;

		/// <summary>
		/// Finds the Hot Buttons again, in the order of the hotkeys.
		/// </summary>
		public void RecalcActiveKeys()
		{
			lock (Items) ActiveKeys = Items.Where(k => (k.JSON?["Command"] as JArray)?.Any(c => c is JObject command && command["Order"] is JObject) == true).ToList();
			ActiveKeysChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// A Hot Button that puts the order's first leg in the ticket (Send and Drop false) for the
		/// window's symbol and account; its limit price is kept as an offset from the last price
		/// when one is known, so it follows the market.
		/// </summary>
		public MTHotkeyRec MakeHotkeyFromOrder(string uniqueID, string shortDesc, Trading.Order order, double last)
		{
			Trading.TradeLeg leg = order.GetLeg(0);
			var jleg = new JObject
			{
				["Action"] = leg.Action == Trading.TradeAction.BUY ? "Buy" : "Sell",
				["Quantity"] = leg.Quantity.ToString(CultureInfo.InvariantCulture),
				["OrderType"] = leg.OrderType == Trading.TradeOrderType.LMT ? "Limit" : "Market",
				["TIF"] = leg.TIF ?? "Day",
			};
			if (leg.OrderType == Trading.TradeOrderType.LMT)
			{
				decimal offset = leg.LimitPrice - (decimal)last;
				jleg["LimitPrice"] = last > 0 ? "Price " + (offset < 0 ? "- " : "+ ") + Math.Abs(offset).ToString(CultureInfo.InvariantCulture) : leg.LimitPrice.ToString(CultureInfo.InvariantCulture);
			}
			if (leg.DisplaySize > 0) jleg["DisplaySize"] = leg.DisplaySize.ToString(CultureInfo.InvariantCulture);
			var jorder = new JObject { ["Account"] = "default", ["Symbol"] = "default", ["Send"] = "false", ["Drop"] = "false", ["Legs"] = new JArray(jleg) };
			return new MTHotkeyRec { UniqueID = uniqueID, ShortDesc = shortDesc, JSON = new JObject { ["Vars"] = new JObject(), ["Command"] = new JArray(new JObject { ["Order"] = jorder }) } };
		}
	}
}
