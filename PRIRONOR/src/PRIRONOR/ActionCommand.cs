namespace PRIRONOR
{
	/// <summary>
	/// The commands the app's action queue runs.
	/// </summary>
	public enum ActionCommand
	{
		/// <summary>Restart the program.</summary>
		Restart,
		/// <summary>The set of streamers that may trade changed; windows refresh their lists.</summary>
		RefreshRSE,
	}
}
