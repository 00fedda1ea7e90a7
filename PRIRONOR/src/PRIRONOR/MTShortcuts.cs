using System.Collections.Generic;
using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// The user's keyboard shortcuts: the key of each of the program's actions.
	/// </summary>
	public class MTShortcuts
	{
		public enum Action
		{
			None,
			Global_DashboardMenu,
			Global_ShowHideRibbon,
			/// <summary>Cancels the order selected in an account's order list.</summary>
			Many_CancelSelected
		}

		/// <summary>
		/// The groups of actions a window offers.
		/// </summary>
		public enum Section
		{
			DOM
		}

		/// <summary>
		/// The key of each action; an action not in it has none.
		/// </summary>
		public Dictionary<Action, Keys> ActionKeys { get; } = new Dictionary<Action, Keys>
		{
			{ Action.Global_DashboardMenu, Keys.Control | Keys.F12 },
			{ Action.Global_ShowHideRibbon, Keys.Control | Keys.F1 },
		};

		/// <summary>
		/// The action's key, or Keys.None.
		/// </summary>
		public Keys GetActionKey(Action action)
		{
			return ActionKeys.TryGetValue(action, out Keys key) ? key : Keys.None;
		}

		/// <summary>
		/// The key as the user reads it ("Ctrl+Shift+F1", with longNames "Control+Shift+F1"); empty
		/// for none.
		/// </summary>
		public static string GetKeyDisplay(Keys key, bool longNames)
		{
			if (key == Keys.None) return "";
			var parts = new List<string>();
			if ((key & Keys.Control) != 0) parts.Add(longNames ? "Control" : "Ctrl");
			if ((key & Keys.Shift) != 0) parts.Add("Shift");
			if ((key & Keys.Alt) != 0) parts.Add("Alt");
			Keys code = key & Keys.KeyCode;
			parts.Add(code >= Keys.D0 && code <= Keys.D9 ? ((int)code - (int)Keys.D0).ToString() : code.ToString());
			return string.Join("+", parts);
		}
	}
}
