using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// What a symbol's name tells of its contract. Names are read as: "/ESZ24" futures (root ES,
	/// the month code and year may be left out), "./ESZ24 C4500" an option on futures,
	/// ".AAPL240119C150" an option, "$SPX" an index, "EUR/USD" forex, "BTC-USD" crypto, a CUSIP
	/// such as "912828YK0" a bond, anything else a stock; ":BIT" after a name gives the exchange.
	/// </summary>
	public class MTSymbolContract
	{
		private static readonly Regex FuturesRoot = new Regex(@"^([A-Z0-9]+?)(?:[FGHJKMNQUVXZ]\d{1,2})?(?:\s|$)");

		/// <summary>
		/// Points per point of the futures roots whose contract size is known.
		/// </summary>
		private static readonly Dictionary<string, double> FuturesMultipliers = new Dictionary<string, double>
		{
			{ "ES", 50 }, { "NQ", 20 }, { "YM", 5 }, { "TF", 100 }, { "E7", 62500 }, { "ZN", 1000 }, { "DAX", 25 }
		};

		public MTSymbolContract(string sym)
		{
			string name = (sym ?? "").Trim().ToUpperInvariant();
			int colon = name.LastIndexOf(':');
			Exchange = colon < 0 ? "" : name.Substring(colon + 1);
			Symbol = colon < 0 ? name : name.Substring(0, colon);

			if (Symbol.StartsWith("./"))
				SymbolType = SymbolType.FuturesOption;
			else if (Symbol.StartsWith("/"))
				SymbolType = SymbolType.Futures;
			else if (Symbol.StartsWith("."))
				SymbolType = SymbolType.Option;
			else if (Symbol.StartsWith("$"))
				SymbolType = SymbolType.Index;
			else if (Regex.IsMatch(Symbol, "^[A-Z]{3}/[A-Z]{3}$"))
				SymbolType = SymbolType.Forex;
			else if (Regex.IsMatch(Symbol, "^[A-Z0-9]+-USD[TC]?$"))
				SymbolType = SymbolType.Crypto;
			else if (Regex.IsMatch(Symbol, "^[0-9]{3}[0-9A-Z]{5}[0-9]$"))
				SymbolType = SymbolType.Fixed;
			else
				SymbolType = SymbolType.Equity;

			CostMultiplier = 1;
			switch (SymbolType)
			{
				case SymbolType.Futures:
				case SymbolType.FuturesOption:
					Symbol = FuturesRoot.Match(Symbol.TrimStart('.', '/')).Groups[1].Value;
					if (FuturesMultipliers.TryGetValue(Symbol, out double multiplier))
						CostMultiplier = multiplier;
					break;
				case SymbolType.Option:
					CostMultiplier = 100;
					break;
				case SymbolType.Fixed:
					// Bonds are priced in percent of a 1000 par.
					CostMultiplier = 10;
					break;
			}
		}

		public SymbolType SymbolType { get; private set; }

		/// <summary>
		/// The exchange named after the ':', or empty for a US listing.
		/// </summary>
		public string Exchange { get; private set; }

		/// <summary>
		/// The name without its exchange; for futures, the root ("ES").
		/// </summary>
		public string Symbol { get; private set; }

		public double CostMultiplier { get; private set; }

		public static SymbolType GetSymbolType(string sym)
		{
			return new MTSymbolContract(sym).SymbolType;
		}

		/// <summary>
		/// Whether the symbol names a stock listed in the US (no exchange after a ':').
		/// </summary>
		public static bool IsUSStockSymbol(string sym)
		{
			var contract = new MTSymbolContract(sym);
			return contract.SymbolType == SymbolType.Equity && contract.Exchange == "";
		}
	}
}
