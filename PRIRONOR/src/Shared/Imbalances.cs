using System;
using System.Collections.Generic;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// The auction imbalances the market-data server reports, by symbol: the size left unmatched
	/// (positive to buy, negative to sell) at the auction's reference price.
	/// </summary>
	public static class Imbalances
	{
		/// <summary>
		/// How long a reported imbalance stays active without a new report.
		/// </summary>
		public static readonly TimeSpan ActiveTime = TimeSpan.FromMinutes(10);

		/// <summary>
		/// One symbol's last reported imbalance.
		/// </summary>
		public class Imbalance
		{
			public string Symbol;
			/// <summary>
			/// The time the server gives (UTC).
			/// </summary>
			public DateTime Time;
			public double RefPrice;
			public double Size;
			public string Exchange;
			/// <summary>
			/// When it was received (UTC).
			/// </summary>
			public DateTime ReceivedUTC;
		}

		private static readonly Dictionary<string, Imbalance> _items = new Dictionary<string, Imbalance>(StringComparer.OrdinalIgnoreCase);

		public static event EventHandler<ImbalanceReserveEventArgs> Changed;

		/// <summary>
		/// Takes a symbol's new imbalance; a size of 0 ends it.
		/// </summary>
		public static void Update(string symbol, DateTime time, double refPrice, double size, string exchange)
		{
			lock (_items) _items[symbol] = new Imbalance { Symbol = symbol, Time = time, RefPrice = refPrice, Size = size, Exchange = exchange, ReceivedUTC = DateTime.UtcNow };
			Changed?.Invoke(null, new ImbalanceReserveEventArgs(new[] { symbol }));
		}

		/// <summary>
		/// The symbol's last imbalance; null for none.
		/// </summary>
		public static Imbalance Get(string symbol)
		{
			lock (_items) return symbol != null && _items.TryGetValue(symbol, out Imbalance imbalance) ? imbalance : null;
		}

		/// <summary>
		/// Whether the symbol has an imbalance reported within ActiveTime that has not ended.
		/// </summary>
		public static bool IsActive(string symbol)
		{
			Imbalance imbalance = Get(symbol);
			return imbalance != null && imbalance.Size != 0 && DateTime.UtcNow - imbalance.ReceivedUTC < ActiveTime;
		}
	}
}
