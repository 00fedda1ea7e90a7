namespace PRIRONOR.StoredData
{
	/// <summary>
	/// What changed in a symbol's data: its quote (and last tick), its ticks from a backfill, or
	/// its Level II depth.
	/// </summary>
	public enum SymbolDataChangeType
	{
		QuoteUpdate,
		Backfill,
		Depth,
	}
}
