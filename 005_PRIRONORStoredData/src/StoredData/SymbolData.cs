namespace PRIRONOR.StoredData
{
	/// <summary>
	/// A symbol's quote data; the switches below change how it is checked when merged.
	/// </summary>
	public class SymbolData : SymbolPersistentData
	{
		public static bool CHECK_PremarketGap;
		public static bool ValidateMergeData;

		public SymbolData(string sym)
			: base(sym)
		{
		}
	}
}
