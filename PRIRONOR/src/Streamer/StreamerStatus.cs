namespace PRIRONOR.Streamer
{
	/// <summary>
	/// Whether a streamer's loop runs, waits paused or has ended.
	/// </summary>
	public enum StreamerStatus
	{
		NotStarted,
		Active,
		Paused,
		Killed,
	}
}
