using System.Collections.Generic;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// The trading halts known per symbol, with the hint a chart's halt box shows.
	/// </summary>
	public static class Halts
	{
		private static readonly Dictionary<string, string> _hints = new Dictionary<string, string>();

		/// <summary>
		/// Records a halt of the symbol (null hint: the halt has ended).
		/// </summary>
		public static void SetHalt(string symbol, string hint)
		{
			lock (_hints)
			{
				if (hint == null) _hints.Remove(symbol);
				else _hints[symbol] = hint;
			}
		}

		/// <summary>
		/// The hint of the symbol's halt, or null when it is not halted.
		/// </summary>
		public static string GetHint(string symbol)
		{
			lock (_hints)
				return _hints.TryGetValue(symbol ?? "", out string hint) ? hint : null;
		}
	}
}
