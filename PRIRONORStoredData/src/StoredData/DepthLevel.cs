namespace PRIRONOR.StoredData
{
	/// <summary>
	/// One Level II price level of a symbol: a market participant's (MMID) size at a price.
	/// </summary>
	public struct DepthLevel
	{
		public double Price;
		public float Size;
		public string MMID;
	}
}
