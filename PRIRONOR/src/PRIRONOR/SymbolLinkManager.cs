using System.Collections.Generic;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	/// <summary>
	/// The symbol of each link group (MTSettings.SymbolLinkMgr).
	/// </summary>
	public class SymbolLinkManager
	{
		private readonly Dictionary<MTLinkColor, MTSymbol> _groups = new Dictionary<MTLinkColor, MTSymbol>();

		/// <summary>
		/// Switches the group to the symbol.
		/// </summary>
		public void SetGroupSymbol(MTLinkColor color, MTSymbol symbol, string source, double price)
		{
			lock (_groups) _groups[color] = symbol;
		}

		/// <summary>
		/// The group's symbol; null when none was set.
		/// </summary>
		public MTSymbol GetGroupSymbol(MTLinkColor color)
		{
			lock (_groups) return _groups.TryGetValue(color, out MTSymbol symbol) ? symbol : null;
		}
	}
}
