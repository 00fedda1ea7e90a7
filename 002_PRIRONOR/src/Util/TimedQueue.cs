namespace PRIRONOR.Util
{
	/// <summary>
	/// A queue of events that keeps only those of the last period, at most a number of them.
	/// </summary>
	public class TimedQueue
	{
		private readonly double _maxCount;
		private readonly int _periodMs;

		public TimedQueue(double maxCount, int periodMs)
		{
			_maxCount = maxCount;
			_periodMs = periodMs;
		}
	}
}
