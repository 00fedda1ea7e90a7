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
		/// Where a window whose data comes from the streamer looks its symbols up: every site's
		/// symbols are in the program's one list (L2).
		/// </summary>
		public static Source LookupSourceFromStreamerID(string streamerID)
		{
			return Source.L2;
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
