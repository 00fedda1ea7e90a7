using System;
using Newtonsoft.Json.Linq;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// One of the user's hotkeys: its ID, its name and its JSON (the "Vars" and the "Command" it runs).
	/// </summary>
	public class MTHotkeyRec
	{
		private string _uniqueID;

		/// <summary>
		/// The hotkey's ID; set to null, the next read gives it a new one.
		/// </summary>
		public string UniqueID
		{
			get { return _uniqueID ?? (_uniqueID = Guid.NewGuid().ToString("N")); }
			set { _uniqueID = value; }
		}

		public string ShortDesc { get; set; }

		public JObject JSON { get; set; } = new JObject();

		/// <summary>
		/// A copy to edit: changing it leaves this one as it is.
		/// </summary>
		public MTHotkeyRec Copy()
		{
			return new MTHotkeyRec { _uniqueID = _uniqueID, ShortDesc = ShortDesc, JSON = (JObject)JSON?.DeepClone() };
		}
	}
}
