namespace PRIRONOR.Trading
{
	/// <summary>
	/// An order behind a chart's order capsule: how it depends on another order and its parent.
	/// </summary>
	public class MTTradeTransaction
	{
		public OrderConditionalType ConditionalType;
		public MTTradeTransaction ParentOrder;
	}
}
