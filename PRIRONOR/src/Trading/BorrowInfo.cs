namespace PRIRONOR.Trading
{
	/// <summary>
	/// A symbol's borrow (short locate) state, shown in a chart's borrow box with its hint.
	/// </summary>
	public class BorrowInfo
	{
		public string Hint;
	}
}
