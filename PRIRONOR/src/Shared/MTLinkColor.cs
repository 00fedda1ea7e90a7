namespace PRIRONOR.Shared
{
	/// <summary>
	/// The link group a window follows for its symbol: none, the active window's, or a colour.
	/// </summary>
	public enum MTLinkColor
	{
		NONE,
		ACTIVE,
		RED,
		GREEN,
		BLUE,
		YELLOW
	}
}
