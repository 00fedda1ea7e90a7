namespace PRIRONOR
{
	/// <summary>
	/// Marks a window that shows a streamer's market data.
	/// </summary>
	public interface IMTData
	{
	}
}
