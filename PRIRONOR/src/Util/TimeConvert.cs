using System;
using System.Collections.Generic;

namespace PRIRONOR.Util
{
	/// <summary>
	/// Converts UTC times to the machine's local time. The offset periods of the local zone are
	/// kept in a list, and a caller's cache index remembers the period its last time fell in, so
	/// a run of nearby times skips the search.
	/// </summary>
	public static class TimeConvert
	{
		private static readonly List<Tuple<long, long, TimeSpan>> _periods = new List<Tuple<long, long, TimeSpan>>();

		/// <summary>
		/// The local time of a UTC time; cacheIndex is the period used last (any value to start).
		/// </summary>
		public static DateTime UTCToLocal(DateTime utc, ref int cacheIndex)
		{
			lock (_periods)
			{
				if (cacheIndex < 0 || cacheIndex >= _periods.Count || utc.Ticks < _periods[cacheIndex].Item1 || utc.Ticks >= _periods[cacheIndex].Item2)
					cacheIndex = FindPeriod(utc);
				return new DateTime(utc.Ticks + _periods[cacheIndex].Item3.Ticks, DateTimeKind.Local);
			}
		}

		/// <summary>
		/// The index of the period holding the time, adding its UTC day (or hour, on a day the
		/// zone's offset changes) when no period holds it yet.
		/// </summary>
		private static int FindPeriod(DateTime utc)
		{
			int index = _periods.FindIndex(p => utc.Ticks >= p.Item1 && utc.Ticks < p.Item2);
			if (index >= 0) return index;
			TimeSpan offset = Offset(utc.Ticks);
			long from = utc.Ticks - utc.Ticks % TimeSpan.TicksPerDay, to = from + TimeSpan.TicksPerDay;
			if (Offset(from) != offset || Offset(to - 1) != offset)
			{
				from = utc.Ticks - utc.Ticks % TimeSpan.TicksPerHour;
				to = from + TimeSpan.TicksPerHour;
			}
			_periods.Add(Tuple.Create(from, to, offset));
			return _periods.Count - 1;
		}

		private static TimeSpan Offset(long utcTicks) => TimeZoneInfo.Local.GetUtcOffset(new DateTime(utcTicks, DateTimeKind.Utc));
	}
}
