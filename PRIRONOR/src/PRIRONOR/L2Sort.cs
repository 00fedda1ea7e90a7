namespace PRIRONOR
{
	/// <summary>
	/// The order of a Level II window's levels at the same price (bids from the highest price,
	/// asks from the lowest): as they arrived, the largest size first, or by market participant.
	/// </summary>
	public enum L2Sort
	{
		PriceTime,
		PriceSize,
		PriceMMID
	}
}
