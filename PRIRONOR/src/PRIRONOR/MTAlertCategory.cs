namespace PRIRONOR
{
	/// <summary>
	/// Whether an alert is on one symbol, or on a list of symbols, each armed on its own.
	/// </summary>
	public enum MTAlertCategory
	{
		SingleSymbol,
		SymbolList,
	}
}
