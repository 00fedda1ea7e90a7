namespace PRIRONOR.TaskDialog
{
	/// <summary>
	/// What happens to a dialog whose EventID is the same as that of a dialog already open.
	/// </summary>
	public enum DupEventAction
	{
		/// <summary>
		/// The second dialog is not shown.
		/// </summary>
		Block
	}
}
