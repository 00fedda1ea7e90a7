using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// The order selected in each account's list of open orders; a Level II window without its
	/// ticket moves it with the Up and Down keys.
	/// </summary>
	public static class TradeAccountView
	{
		private static readonly Dictionary<string, string> _selected = new Dictionary<string, string>();

		/// <summary>
		/// The account's open orders (with a quantity left), by price.
		/// </summary>
		public static List<TradeTransaction> GetOpenOrders(string accountKey)
		{
			return MTTradeManager.Current.GetTransactions(accountKey)?.Items.Where(t => t.RemainingQTY > 0).OrderBy(t => t.LimitPrice).ToList() ?? new List<TradeTransaction>();
		}

		/// <summary>
		/// The ID of the account's selected order; null for none.
		/// </summary>
		public static string GetSelectedOrderID(string accountKey)
		{
			lock (_selected) return accountKey != null && _selected.TryGetValue(accountKey, out string orderID) ? orderID : null;
		}

		/// <summary>
		/// Up and Down select the account's previous and next open order (the first when none is
		/// selected); true when a key was taken, false for other keys or an account without open
		/// orders.
		/// </summary>
		public static bool ProcessLevelIIOrderLinkKeys(string accountKey, Keys keyData)
		{
			if (keyData != Keys.Up && keyData != Keys.Down) return false;
			List<TradeTransaction> orders = GetOpenOrders(accountKey);
			if (orders.Count == 0) return false;
			int index = orders.FindIndex(o => o.OrderID == GetSelectedOrderID(accountKey));
			index = index < 0 ? 0 : System.Math.Max(0, System.Math.Min(orders.Count - 1, index + (keyData == Keys.Down ? 1 : -1)));
			lock (_selected) _selected[accountKey] = orders[index].OrderID;
			return true;
		}
	}
}
