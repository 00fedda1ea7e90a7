using System;
using System.Diagnostics;

namespace PRIRONOR.Util
{
	/// <summary>
	/// The process's CPU use in percent of all processors.
	/// </summary>
	public static class CPUUsage
	{
		private static DateTime _lastTime = Process.GetCurrentProcess().StartTime.ToUniversalTime();
		private static TimeSpan _lastCPU = TimeSpan.Zero;

		/// <summary>
		/// Since the last call (the first call: since the process started).
		/// </summary>
		public static double GetInfoCurrent()
		{
			var process = Process.GetCurrentProcess();
			DateTime now = DateTime.UtcNow;
			TimeSpan cpu = process.TotalProcessorTime;
			double percent = Percent(cpu - _lastCPU, now - _lastTime);
			_lastTime = now;
			_lastCPU = cpu;
			return percent;
		}

		/// <summary>
		/// Since the process started.
		/// </summary>
		public static double GetInfoTotal()
		{
			var process = Process.GetCurrentProcess();
			return Percent(process.TotalProcessorTime, DateTime.UtcNow - process.StartTime.ToUniversalTime());
		}

		private static double Percent(TimeSpan cpu, TimeSpan wall)
		{
			if (wall.Ticks <= 0) return 0;
			return Math.Round(100.0 * cpu.Ticks / wall.Ticks / Environment.ProcessorCount, 1);
		}
	}
}
