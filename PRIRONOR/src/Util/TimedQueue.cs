namespace PRIRONOR.Util
{
	/// <summary>
	/// Holds the limits a window's flashes were given (a count and a period in ms); it keeps
	/// nothing else and nothing reads them.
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
