namespace PRIRONOR.Config
{
	/// <summary>
	/// Marks a window or control that shows the program's content (the dashboard, the content
	/// windows, the editors).
	/// </summary>
	public interface IContentWin
	{
	}
}
