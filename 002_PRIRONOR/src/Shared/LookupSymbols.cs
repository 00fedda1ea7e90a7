namespace PRIRONOR.Shared
{
	/// <summary>
	/// Looking up symbols.
	/// </summary>
	public static class LookupSymbols
	{
		/// <summary>
		/// Where a window looks its symbols up.
		/// </summary>
		public enum Source
		{
			L2
		}

		/// <summary>
		/// One entry of a lookup list: a symbol (or a name the user can type), its exchange and
		/// what it is.
		/// </summary>
		public class SymbolItem
		{
			public SymbolItem(string symbol, string exchange, string description)
			{
				Symbol = symbol;
				Exchange = exchange;
				Description = description;
			}

			public string Symbol { get; }

			public string Exchange { get; }

			public string Description { get; }
		}
	}
}
