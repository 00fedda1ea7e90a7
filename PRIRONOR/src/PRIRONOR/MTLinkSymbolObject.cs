namespace PRIRONOR
{
	/// <summary>
	/// A window's membership in a symbol link group.
	/// </summary>
	public class MTLinkSymbolObject
	{
	}
}
