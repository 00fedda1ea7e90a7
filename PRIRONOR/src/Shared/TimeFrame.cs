namespace PRIRONOR.Shared
{
	/// <summary>
	/// The trading hours a streamer's data follows, by ID.
	/// </summary>
	public class TimeFrame
	{
		public TimeFrame(string id)
		{
			ID = id;
		}

		public string ID { get; private set; }
	}
}
