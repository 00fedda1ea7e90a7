namespace PRIRONOR.Trading
{
	/// <summary>
	/// What an expression evaluated in offset mode turned out to be.
	/// </summary>
	public struct JSONPasteOffset
	{
		/// <summary>
		/// True when the value is a price offset: a signed value ("+0.05") or one taken from the
		/// market (Bid, Ask, Price, a peg) rather than a fixed number.
		/// </summary>
		public bool IsOffset;
	}
}
