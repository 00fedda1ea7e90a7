namespace PRIRONOR.TaskDialog
{
	/// <summary>
	/// The system icons a task dialog shows (main and footer icon).
	/// </summary>
	public enum eSysIcons
	{
		Question,
		Information,
		Shield
	}
}
