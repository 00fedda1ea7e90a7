// Stands in for the vendor's broker, behind the same server as the market data: the accounts it is
// started with (AddAccount, or /ACCOUNTS=ID:cash,...) take orders, which it fills at the last price
// of its replayed data (a limit order when that price reaches its limit, also later), and it
// computes each account's orders, positions and balances from the fills.
//
// Protocol: requests "TRADE reqID ACCOUNTS" (answered "ACCT accountID" lines), "TRADE reqID ORDER
// accountID json" and "TRADE reqID MODIFY accountID json" (the order: OrderID, Legs[0] with Symbol,
// Action BUY|SELL, Quantity, OrderType MKT|LMT, LimitPrice), "TRADE reqID TXS|POSITIONS
// accountID", each ended by "END reqID" or "ERR reqID text". "SUB accountID TRADE" subscribes to the
// account: its "BAL accountID json", "POS accountID json-array" and "TXS accountID json-array" come
// at once and after every change.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PRIRONOR.Stubs
{
	public partial class MarketServerStub
	{
		private class Account
		{
			public string ID;
			public double Cash;
			public double RealizedPL;
			public readonly List<JObject> Orders = new List<JObject>();
			/// <summary>
			/// Quantity (negative when short), average price and realized P/L by symbol.
			/// </summary>
			public readonly Dictionary<string, double[]> Positions = new Dictionary<string, double[]>();
		}

		private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
		private int _lastOrderID;

		/// <summary>
		/// An account the broker keeps, with its starting cash.
		/// </summary>
		public void AddAccount(string accountID, double cash)
		{
			lock (_symbols) _accounts[accountID] = new Account { ID = accountID, Cash = cash };
		}

		private void AddBrokerCommands()
		{
			Action<Client, string[]> subscribe = Commands["SUB"];
			Commands["SUB"] = (client, f) =>
			{
				subscribe(client, f);
				if (f[2] == "TRADE")
					lock (_symbols)
						if (_accounts.TryGetValue(f[1], out Account account)) Send(client, AccountLines(account));
			};
			Commands["TRADE"] = Trade;
		}

		private void Trade(Client client, string[] f)
		{
			lock (_symbols)
			{
				if (f[2] == "ACCOUNTS")
				{
					Answer(client, f[1], _accounts.Keys.Select(id => "ACCT " + id).ToList());
					return;
				}
				if (!_accounts.TryGetValue(f[3], out Account account))
				{
					Send(client, new[] { $"ERR {f[1]} unknown account {f[3]}" });
					return;
				}
				switch (f[2])
				{
					case "TXS":
						Answer(client, f[1], AccountLines(account).Where(l => l.StartsWith("TXS ")).ToList());
						return;
					case "POSITIONS":
						Answer(client, f[1], AccountLines(account).Where(l => l.StartsWith("POS ")).ToList());
						return;
				}
				JObject order = JObject.Parse(string.Join(" ", f.Skip(4)));
				JObject leg = (JObject)order["Legs"][0];
				JObject tx;
				if (f[2] == "ORDER")
				{
					tx = new JObject { ["OrderID"] = "O" + ++_lastOrderID, ["Symbol"] = leg["Symbol"], ["Action"] = leg["Action"], ["FilledQTY"] = 0.0, ["Status"] = "Open" };
					account.Orders.Add(tx);
				}
				else
				{
					tx = account.Orders.FirstOrDefault(o => (string)o["OrderID"] == (string)order["OrderID"]);
					if (tx == null || (string)tx["Status"] != "Open")
					{
						Send(client, new[] { $"ERR {f[1]} order {order["OrderID"]} is not open" });
						return;
					}
				}
				tx["OrderType"] = leg["OrderType"];
				tx["Quantity"] = (double)leg["Quantity"];
				tx["LimitPrice"] = (double?)leg["LimitPrice"] ?? 0;
				tx["RemainingQTY"] = (double)tx["Quantity"] - (double)tx["FilledQTY"];
				Fill(account, tx);
				Answer(client, f[1], new string[0]);
				Publish(account);
			}
		}

		/// <summary>
		/// Fills the open order at its symbol's last price when it is a market order or the price
		/// has reached its limit; a market order without a price is rejected.
		/// </summary>
		private void Fill(Account account, JObject tx)
		{
			string symbol = (string)tx["Symbol"];
			double last = _symbols.TryGetValue(symbol, out SymbolState s) ? s.Last : 0;
			bool buy = (string)tx["Action"] == "BUY";
			bool market = (string)tx["OrderType"] == "MKT";
			if (last <= 0)
			{
				if (market) tx["Status"] = "Rejected";
				return;
			}
			if (!market && (buy ? last > (double)tx["LimitPrice"] : last < (double)tx["LimitPrice"])) return;
			double qty = (double)tx["RemainingQTY"];
			tx["FillPrice"] = last;
			tx["FillTime"] = s.Time;
			tx["FilledQTY"] = (double)tx["FilledQTY"] + qty;
			tx["RemainingQTY"] = 0.0;
			tx["Status"] = "Filled";
			account.Cash -= (buy ? qty : -qty) * last;
			if (!account.Positions.TryGetValue(symbol, out double[] pos)) account.Positions[symbol] = pos = new double[3];
			double change = buy ? qty : -qty;
			if (pos[0] != 0 && Math.Sign(pos[0]) != Math.Sign(change))
			{
				double closed = Math.Min(Math.Abs(pos[0]), qty);
				double pl = (last - pos[1]) * closed * Math.Sign(pos[0]);
				pos[2] += pl;
				account.RealizedPL += pl;
			}
			double held = pos[0] + change;
			if (held == 0) pos[1] = 0;
			else if (Math.Sign(held) != Math.Sign(pos[0])) pos[1] = last;
			else if (Math.Abs(held) > Math.Abs(pos[0])) pos[1] = (pos[0] * pos[1] + change * last) / held;
			pos[0] = held;
		}

		/// <summary>
		/// Fills the open limit orders of the symbol that its new last price reaches.
		/// </summary>
		private void FillOpenOrders(string symbol)
		{
			foreach (Account account in _accounts.Values)
			{
				var open = account.Orders.Where(o => (string)o["Symbol"] == symbol && (string)o["Status"] == "Open").ToList();
				open.ForEach(o => Fill(account, o));
				if (open.Any(o => (string)o["Status"] != "Open")) Publish(account);
			}
		}

		private List<string> AccountLines(Account account)
		{
			double marketValue = account.Positions.Sum(p => p.Value[0] * (_symbols.TryGetValue(p.Key, out SymbolState s) ? s.Last : p.Value[1]));
			var balances = new JObject { ["Cash"] = account.Cash, ["MarketValue"] = marketValue, ["Equity"] = account.Cash + marketValue, ["RealizedPL"] = account.RealizedPL };
			var positions = new JArray(account.Positions.Select(p => new JObject { ["Symbol"] = p.Key, ["Quantity"] = p.Value[0], ["AvgPrice"] = p.Value[1], ["RealizedPL"] = p.Value[2] }));
			return new List<string>
			{
				$"BAL {account.ID} {balances.ToString(Newtonsoft.Json.Formatting.None)}",
				$"POS {account.ID} {positions.ToString(Newtonsoft.Json.Formatting.None)}",
				$"TXS {account.ID} {new JArray(account.Orders).ToString(Newtonsoft.Json.Formatting.None)}",
			};
		}

		private void Publish(Account account)
		{
			List<string> lines = AccountLines(account);
			foreach (Client client in _clients.Where(c => c.Subscriptions.Contains(account.ID + " TRADE")).ToList())
				Send(client, lines);
		}
	}
}
