namespace PRIRONOR.Trading
{
	/// <summary>
	/// How an order depends on another: not at all, or one cancels the other.
	/// </summary>
	public enum OrderConditionalType
	{
		None,
		OCO
	}
}
