using System;

namespace PRIRONOR.StoredData
{
	/// <summary>
	/// A symbol's state bits: the last direction of its bid and ask, and what kind of symbol it is.
	/// </summary>
	[Flags]
	public enum SymbolDataFlag
	{
		BidChange_Down = 1,
		BidChange_Up = 2,
		AskChange_Down = 4,
		AskChange_Up = 8,
		/// <summary>
		/// Priced by the portfolio rather than by a market quote.
		/// </summary>
		PortfolioSymbol = 16,
		NoVolume = 32
	}
}
