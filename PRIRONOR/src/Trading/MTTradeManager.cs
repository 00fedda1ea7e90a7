using System;
using System.Collections.Generic;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// The trading accounts the trading streamers reported, by key ("STREAMERID:ACCOUNTID"), with
	/// their last balances, orders and positions; the ...Changed events tell of each new report.
	/// </summary>
	public class MTTradeManager
	{
		private readonly Dictionary<string, PRIRONOR.Streamer.Streamer> _accounts = new Dictionary<string, PRIRONOR.Streamer.Streamer>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, MTTradeBalances> _balances = new Dictionary<string, MTTradeBalances>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, MTTradeTransactions> _transactions = new Dictionary<string, MTTradeTransactions>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, MTTradePositions> _positions = new Dictionary<string, MTTradePositions>(StringComparer.OrdinalIgnoreCase);

		public static MTTradeManager Current { get; } = new MTTradeManager();

		public event Action<MTTradeBalances> BalancesChanged;
		public event Action<MTTradeTransactions> TransactionsChanged;
		public event Action<MTTradePositions> PositionsChanged;

		public static string GetAccountKey(string streamerID, string accountID)
		{
			return streamerID + ":" + accountID;
		}

		/// <summary>
		/// The account ID part of an account key.
		/// </summary>
		public static string GetAccountIDFromKey(string accountKey)
		{
			return accountKey?.SubstringAfter(":");
		}

		/// <summary>
		/// Records an account the streamer trades in.
		/// </summary>
		public void AddAccount(PRIRONOR.Streamer.Streamer streamer, string accountID)
		{
			lock (_accounts) _accounts[GetAccountKey(streamer.StreamerID, accountID)] = streamer;
		}

		/// <summary>
		/// The streamer that trades in the account, started when start is set; null for an unknown
		/// key. forQuotes is not used by trading.
		/// </summary>
		public PRIRONOR.Streamer.Streamer GetTradeStreamer(string accountKey, bool start, bool forQuotes)
		{
			PRIRONOR.Streamer.Streamer streamer;
			lock (_accounts)
			{
				if (accountKey == null || !_accounts.TryGetValue(accountKey, out streamer)) return null;
			}
			if (start) streamer.Start(false);
			return streamer;
		}

		public MTTradeBalances GetBalances(string accountKey) => Get(_balances, accountKey);
		public MTTradeTransactions GetTransactions(string accountKey) => Get(_transactions, accountKey);
		public MTTradePositions GetPositions(string accountKey) => Get(_positions, accountKey);

		public void UpdateBalances(MTTradeBalances balances)
		{
			lock (_balances) _balances[balances.AccountKey] = balances;
			BalancesChanged?.Invoke(balances);
		}

		public void UpdateTransactions(MTTradeTransactions transactions)
		{
			lock (_transactions) _transactions[transactions.AccountKey] = transactions;
			TransactionsChanged?.Invoke(transactions);
		}

		public void UpdatePositions(MTTradePositions positions)
		{
			lock (_positions) _positions[positions.AccountKey] = positions;
			PositionsChanged?.Invoke(positions);
		}

		private static T Get<T>(Dictionary<string, T> values, string accountKey) where T : class
		{
			lock (values) return accountKey != null && values.TryGetValue(accountKey, out T value) ? value : null;
		}
	}
}
