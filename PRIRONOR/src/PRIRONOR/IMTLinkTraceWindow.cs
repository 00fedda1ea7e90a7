namespace PRIRONOR
{
	/// <summary>
	/// Marks a window whose trace can be linked with other windows' traces.
	/// </summary>
	public interface IMTLinkTraceWindow
	{
	}
}
