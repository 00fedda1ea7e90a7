using System;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	/// <summary>
	/// The data of a change of the symbol of a link group.
	/// </summary>
	public class SymbolLinkChangedArgs : EventArgs
	{
		public SymbolLinkChangedArgs(MTLinkColor color, MTSymbol symbol, string source, double price)
		{
			Color = color;
			Symbol = symbol;
			Source = source;
			Price = price;
		}

		public MTLinkColor Color { get; }
		public MTSymbol Symbol { get; }
		/// <summary>
		/// Who switched the group ("WSAPI" for the API server).
		/// </summary>
		public string Source { get; }
		public double Price { get; }
	}
}
