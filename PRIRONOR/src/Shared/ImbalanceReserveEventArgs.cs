using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// The symbols whose imbalances changed.
	/// </summary>
	public class ImbalanceReserveEventArgs : EventArgs
	{
		public ImbalanceReserveEventArgs(IEnumerable<string> symbols)
		{
			Symbols = symbols.ToList();
		}

		public IReadOnlyList<string> Symbols { get; private set; }

		/// <summary>
		/// Whether the change concerns the symbol.
		/// </summary>
		public bool IsRelevant(string symbol)
		{
			return Symbols.Any(s => string.Equals(s, symbol, StringComparison.OrdinalIgnoreCase));
		}
	}
}
