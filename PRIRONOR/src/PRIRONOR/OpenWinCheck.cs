namespace PRIRONOR
{
	/// <summary>
	/// A check that a window is still open and on a screen.
	/// </summary>
	public class OpenWinCheck
	{
	}
}
