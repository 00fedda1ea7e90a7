/*
 * Describes one trading day's time bounds along with a current time, _value. SetSessionTime stores
 * the time only when it falls within DayStart to DayEnd, both ends included. The properties then
 * classify that time as pre-market, regular, after-hours or on a break.
 */
using System;

namespace PRIRONOR.Shared
{
	[Serializable()]
	public struct TradingSessionInfo
	{
		public DateTime _value;
		public DateTime DayStart; // start trading - maybe 4 am
		public DateTime DayEnd; // end trading maybe 8 pm
		public DateTime SessionStart;
		public DateTime SessionEnd;
		public Int32 NumberOfBreaks;
		public DateTime[] BreakStart;
		public DateTime[] BreakEnd;
		public Int32 DayNumber;

		public bool IsPreMarket
		{
			get { return _value >= this.DayStart && _value < this.SessionStart; }
		}
		public bool IsAfterHours
		{
			// Unlike IsPreMarket, this range includes its upper bound, DayEnd.
			get { return _value >= this.SessionEnd && _value <= this.DayEnd; }
		}
		// is Regular session without checking breaks
		public bool IsRegularSession
		{
			get { return _value >= this.SessionStart && _value < this.SessionEnd; }
		}
		public bool SetSessionTime(DateTime value)
		{
			if (value < DayStart || value > DayEnd)
				return false;
			_value = value;
			return true;
		}

		// 0 is no, 1 is first break, 2 is 2nd break
		public Int32 OnBreak
		{
			get
			{
				// The second break is checked first, and both break ends are excluded. Each break
				// array needs at least NumberOfBreaks entries.
				if (NumberOfBreaks > 1 && _value > BreakStart[1] && _value < BreakEnd[1])
					return 2;
				if (NumberOfBreaks > 0 && _value > BreakStart[0] && _value < BreakEnd[0])
					return 1;
				return 0;
			}
		}

	}
}
