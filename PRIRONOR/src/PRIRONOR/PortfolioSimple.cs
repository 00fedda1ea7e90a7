/*
 * Holds a portfolio's holdings in one ordered list that may contain repeats. AddSymbol always
 * appends. AddSymbol and RemoveSymbols fire OnItemsChanged only when raiseChanged is set, and both
 * removal methods fire it only if at least one item was removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	/// <summary>
	/// A portfolio that is a plain list of holdings.
	/// </summary>
	public class PortfolioSimple : PortfolioBase
	{
		/// <summary>
		/// For reading a saved portfolio.
		/// </summary>
		public PortfolioSimple()
		{
		}

		public PortfolioSimple(string name)
		{
			Name = name;
		}

		public List<PortItem> SymbolList { get; set; } = new List<PortItem>();

		public override void AddSymbol(PortItem item, bool raiseChanged)
		{
			SymbolList.Add(item);
			if (raiseChanged) OnItemsChanged();
		}

		public override void RemoveSymbolIDs(List<string> itemIDs)
		{
			if (SymbolList.RemoveAll(item => itemIDs.Contains(item.ItemID)) > 0)
				OnItemsChanged();
		}

		public override void RemoveSymbols(string symbols, bool raiseChanged)
		{
			string[] list = symbols.SplitCSV();
			// Each entry is trimmed and compared ignoring case, so "ibm, MSFT" removes every IBM
			// and msft item.
			if (SymbolList.RemoveAll(item => list.Any(s => s.Trim().EqualsInvariantIgnoreCase(item.Symbol))) > 0 && raiseChanged)
				OnItemsChanged();
		}

		public override string GetSymbolsString(bool distinct, bool skipBlank)
		{
			IEnumerable<string> symbols = SymbolList.Select(item => item.Symbol);
			// Filtering runs before Distinct, and Distinct is case-sensitive: IBM, ---, IBM, ibm
			// gives "IBM,ibm".
			if (skipBlank) symbols = symbols.Where(s => !string.IsNullOrWhiteSpace(s) && s != "---");
			if (distinct) symbols = symbols.Distinct();
			return string.Join(",", symbols);
		}
	}
}
