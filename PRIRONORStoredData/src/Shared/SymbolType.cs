namespace PRIRONOR.Shared
{
	/// <summary>
	/// The kind of instrument a symbol names, as MTSymbolContract.GetSymbolType reads it.
	/// </summary>
	public enum SymbolType
	{
		Equity,
		STOCK = Equity,
		ETF,
		Index,
		Option,
		OptionAlt,
		OptionPenny,
		Futures,
		FuturesOption,
		Forex,
		Fixed,
		Crypto
	}
}
