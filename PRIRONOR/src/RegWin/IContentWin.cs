namespace PRIRONOR.RegWin
{
	/// <summary>
	/// Marks a managed window that shows content (the content windows, the hotkey editor).
	/// </summary>
	public interface IContentWin
	{
	}
}
