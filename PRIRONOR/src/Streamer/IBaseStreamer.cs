namespace PRIRONOR.Streamer
{
	/// <summary>
	/// A streamer of a site, known by its ID.
	/// </summary>
	public interface IBaseStreamer
	{
		string StreamerID { get; }
	}
}
