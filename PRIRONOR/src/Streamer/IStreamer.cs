namespace PRIRONOR.Streamer
{
	/// <summary>
	/// A streamer whose state and pausing the program controls.
	/// </summary>
	public interface IStreamer : IBaseStreamer
	{
		StreamerStates State { get; }
		void Pause();
		void Resume();
	}
}
