using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRIRONOR
{
	/// <summary>
	/// A portfolio of the user's (MTSettings.Portfolios): its ID, its name and its holdings.
	/// </summary>
	[XmlInclude(typeof(PortfolioSimple))]
	public abstract class PortfolioBase
	{
		public string PortID { get; set; }
		public string Name { get; set; }

		/// <summary>
		/// Raised by OnItemsChanged when holdings were added, changed or removed.
		/// </summary>
		public event EventHandler ItemsChanged;

		public void OnItemsChanged()
		{
			ItemsChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Adds the holding; raiseChanged false leaves OnItemsChanged to the caller.
		/// </summary>
		public abstract void AddSymbol(PortItem item, bool raiseChanged);

		/// <summary>
		/// Removes the holdings with these ItemIDs.
		/// </summary>
		public abstract void RemoveSymbolIDs(List<string> itemIDs);

		/// <summary>
		/// Removes the holdings of the comma-separated symbols (any case).
		/// </summary>
		public abstract void RemoveSymbols(string symbols, bool raiseChanged);

		/// <summary>
		/// The holdings' symbols, comma-separated; distinct lists each once, skipBlank leaves out the
		/// "---" of a holding without a symbol.
		/// </summary>
		public abstract string GetSymbolsString(bool distinct, bool skipBlank);
	}
}
