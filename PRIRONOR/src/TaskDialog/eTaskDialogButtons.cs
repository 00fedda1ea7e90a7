namespace PRIRONOR.TaskDialog
{
	/// <summary>
	/// The buttons a task dialog shows.
	/// </summary>
	public enum eTaskDialogButtons
	{
		OKCancel
	}
}
