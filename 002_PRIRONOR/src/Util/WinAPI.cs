using System;

namespace PRIRONOR.Util
{
	public static class WinAPI
	{
		/// <summary>
		/// How long the system has been running (Environment.TickCount wraps after 24.9 days).
		/// </summary>
		public static TimeSpan GetUpTime()
		{
			return TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue);
		}
	}
}
