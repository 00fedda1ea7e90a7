using System;
using System.Collections.Generic;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	/// <summary>
	/// The symbol of each link group (MTSettings.SymbolLinkMgr); the windows of a group follow it
	/// through GroupSymbolChanged.
	/// </summary>
	public class SymbolLinkManager
	{
		private readonly Dictionary<MTLinkColor, MTSymbol> _groups = new Dictionary<MTLinkColor, MTSymbol>();

		/// <summary>
		/// Raised after a group's symbol was set.
		/// </summary>
		public event EventHandler<SymbolLinkChangedArgs> GroupSymbolChanged;

		/// <summary>
		/// Switches the group to the symbol; source names who did it.
		/// </summary>
		public void SetGroupSymbol(MTLinkColor color, MTSymbol symbol, string source, double price)
		{
			lock (_groups) _groups[color] = symbol;
			GroupSymbolChanged?.Invoke(this, new SymbolLinkChangedArgs(color, symbol, source, price));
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
