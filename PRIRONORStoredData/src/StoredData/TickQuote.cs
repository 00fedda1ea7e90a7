namespace PRIRONOR.StoredData
{
	/// <summary>
	/// One trade or quote of a symbol's tick history. QuoteTimeTicks is the UTC time in
	/// milliseconds (DateTime ticks / 10000).
	/// </summary>
	public struct TickQuote
	{
		public long QuoteTimeTicks;
		public float Price;
		public float Size;
		public float Bid;
		public float Ask;
		public bool IsFilteredOrDeleted;
	}
}
