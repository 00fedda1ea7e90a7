using System;
using System.Collections.Generic;
using System.Linq;
using PRIRONOR.Util;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// This class represents daily time range, default time zone is Eastern time
    /// </summary>
    public class TimeFrameTimePeriod : IEquatable<TimeFrameTimePeriod>, IEqualityComparer<TimeFrameTimePeriod>
    {
        /// <summary>
        /// Setting the calculation date re-runs SetTimeZone so that UTCStart and UTCEnd are
        /// recomputed with the UTC offset in effect on that date.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public DateTime TZCalcDate
        {
            get => _TZCalcDate;
            set
            {
                _TZCalcDate = value;
                SetTimeZone(_TZ);
            }
        }
        DateTime _TZCalcDate;
        TimeZoneInfo _TZ; // trade session Time zone - use for price change trigger
        static TimeZoneInfo _UTC; // UTC for server for entring order time shall be in UTC
        /// <summary>
        /// This is Eastern time, but is stored in UTCStart. TZ thing.
        /// </summary>
        [XmlElement(Type = typeof(PRIRONOR.Util.XmlTimeSpan))]
        public TimeSpan TZStart
        {
            get { return _TZStart; }
            set
            {
                _TZStart = value;
                // UTCStart is derived on every set. Setting TZStart before the zone is chosen
                // converts with whatever _TZ holds at that moment.
                _UTCStart = ConvertTZtoUTC(_TZ, _TZStart);
            }
        }

        /// <summary>
        /// The session start offset in hours from the original session start. Usually 0, but set to a number (one hour?) when the trade is a FUTURE
        /// that has a session start that is aligned to another trade, that is substantially longer. For example MESTick vs MES.
        /// </summary>
        public Int64 SessionStartHourOffset = 0;
        public Int64 SessionEndHourOffset = 0;

        TimeSpan _TZStart;
        /// <summary>
        /// This is Eastern time, but is stored in UTCEnd. TZ thing.
        /// </summary>
        [XmlElement(Type = typeof(PRIRONOR.Util.XmlTimeSpan))]
        public TimeSpan TZEnd
        {
            get { return _TZEnd; }
            set
            {
                _TZEnd = value;
                _UTCEnd = ConvertTZtoUTC(_TZ, _TZEnd);
            }
        }
        TimeSpan _TZEnd;
        [XmlIgnore]
        [JsonIgnore]
        public int DurationInMinutes
        {
            get
            {
                // A session that crosses midnight comes out negative and is wrapped by a day. For
                // example 18:00 to 17:00 gives -60, which becomes 1380 minutes.
                int m = (int)((TZEnd - TZStart).TotalMinutes);
                // Equal start and end count as a full 24-hour session, never as zero.
                if (m <= 0) m += 24 * 60;
                if (m > 24 * 60) m -= 24 * 60;
                return m;
            }
        }

        public void Add20MinToSessionStart()
        {
            // Both the UTC and the zone-local starts are moved, so the two stay consistent with
            // each other.
            _UTCStart = _UTCStart.Add(new TimeSpan(20 * TimeSpan.TicksPerMinute));
            _TZStart = _TZStart.Add(new TimeSpan(20 * TimeSpan.TicksPerMinute)); // Shared.Load 3266 - we must update this too or OrigSessionStart will be off.
        }

        [XmlIgnore]
        [JsonIgnore]
        /// <summary>
        /// This is the actual UTC needed in Quote time.
        /// </summary>
        public TimeSpan UTCStart { get { return _UTCStart; } }
        TimeSpan _UTCStart;

        /// <summary>
        /// This is the actual UTC needed in Quote time.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public TimeSpan UTCEnd { get { return _UTCEnd; } }
        TimeSpan _UTCEnd;

        public TimeFrameTimePeriod()
        {
            _UTC = TimeZoneInfo.Utc;
            // Every new instance begins in Eastern time. The constructor overloads that take a
            // zone override it afterwards through SetTimeZone.
            _TZ = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
            // A zero-tick date means "no calculation date": ConvertTZtoUTC then uses the zone's
            // base offset and ignores daylight saving.
            _TZCalcDate = new DateTime(0);
        }

        public TimeFrameTimePeriod(TimeSpan start, TimeSpan end) : this()
        {
            TZStart = start;
            TZEnd = end;
        }

        public TimeFrameTimePeriod(TimeSpan start, TimeSpan end, TimeZoneInfo timezone) : this(start, end)
        {
            SetTimeZone(timezone);
        }

        public TimeFrameTimePeriod(TimeSpan start, TimeSpan end, string timezoneID) : this(start, end)
        {
            SetTimeZone(TimeZoneInfo.FindSystemTimeZoneById(timezoneID));
        }

        public TimeFrameTimePeriod(TimeSpan start, TimeSpan end, string timezoneID, DateTime CalcDate) : this(start, end, timezoneID)
        {
            // Assigned through the property, so start and end are converted again with the UTC
            // offset in effect on the calculation date.
            TZCalcDate = CalcDate;
        }

        public TimeFrameTimePeriod(TimeSpan start, TimeSpan end, TimeZoneInfo timezone, DateTime CalcDate) : this(start, end, timezone)
        {
            TZCalcDate = CalcDate;
        }

        public TimeSpan ConvertTZtoUTC(TimeZoneInfo TZ, TimeSpan TS)
        {
            // With a calculation date of zero ticks the standard offset is used. For example 09:30
            // with an offset of -5h gives 14:30 UTC.
            if (_TZCalcDate.Ticks == 0)
                return TS.Add(-TZ.BaseUtcOffset);
            // A set calculation date picks up daylight saving. For example 09:30 with an offset of
            // -4h gives 13:30 UTC.
            return TS.Add(-TZ.GetUtcOffset(_TZCalcDate));
        }

        /// <summary>
        /// Sets time zone, if timezone supports DST, it would calculate daylight saving time based on calculationDate
        /// </summary>
        public void SetTimeZone(TimeZoneInfo timezone)
        {
            _TZ = timezone;
            // Reassigning through the property setters recomputes UTCStart and UTCEnd against the
            // new zone.
            TZStart = _TZStart; // recalculate
            TZEnd = _TZEnd;
        }

        public TimeFrameTimePeriod Copy()
        {
            // This is a shallow copy. The TimeZoneInfo reference is shared between the original
            // and the copy.
            return (TimeFrameTimePeriod)this.MemberwiseClone();
        }

        /// <summary>
        /// This mutates UTCStart and UTCEnd in place. Each is first folded into the range [0, 1
        /// day). Start is then pushed forward whole days until it is not before PrevMin, and end
        /// until it is not before start. The returned end can serve as PrevMin for the next period.
        /// </summary>
        public TimeSpan Normalize(TimeSpan PrevMin)
        {
            while (_UTCStart.Ticks >= TimeSpan.TicksPerDay)
                _UTCStart = _UTCStart.Subtract(new TimeSpan(TimeSpan.TicksPerDay));
            while (_UTCEnd.Ticks >= TimeSpan.TicksPerDay)
                _UTCEnd = _UTCEnd.Subtract(new TimeSpan(TimeSpan.TicksPerDay));
            while (_UTCStart < PrevMin)
                _UTCStart = _UTCStart.Add(new TimeSpan(TimeSpan.TicksPerDay));
            while (_UTCEnd < _UTCStart)
                _UTCEnd = _UTCEnd.Add(new TimeSpan(TimeSpan.TicksPerDay));

            return _UTCEnd;
        }


        /// <summary>
        /// Sometimes these are set to invalid values. For future contracts with wider market hours
        /// than daily trade periods need to be.
        /// 
        /// See Shared.Load around 1900
        /// </summary>
        /// <param name="grow"></param>
        public void ChangeToHourIntervals(bool grow)
        {
            // needed for futures
            Int64 oneHour = TimeSpan.TicksPerHour;

            // Any start that is not already on a whole hour gets moved.
            if (TZStart.Ticks % oneHour != 0)
            {
                Int64 t = TZStart.Ticks;
                if (grow)
                    TZStart = new TimeSpan((TZStart.Ticks / oneHour) * oneHour); // round down to nearest hour
                else
                    TZStart = new TimeSpan((TZStart.Ticks / oneHour) * oneHour + oneHour); // round up to nearest hour
                // The offset records the shift in ticks, not in hours. For example a start of
                // 09:30 rounded down gives -18,000,000,000.
                SessionStartHourOffset = TZStart.Ticks - t;
            }
            if (TZEnd.Ticks % oneHour != 0)
            {
                Int64 t = TZEnd.Ticks;
                // Growing rounds the end up. Shrinking rounds it down.
                if (grow)
                    TZEnd = new TimeSpan((TZEnd.Ticks / oneHour) * oneHour + oneHour);
                else
                    TZEnd = new TimeSpan((TZEnd.Ticks / oneHour) * oneHour);
                SessionEndHourOffset = TZEnd.Ticks - t;
            }
        }


        [XmlIgnore]
        [JsonIgnore]
        public bool IsInvalid
        {
            get
            {
                // A period that wraps past midnight, with start later than end, is reported as
                // invalid here even though DurationInMinutes accepts it.
                if (TZStart.Ticks >= TZEnd.Ticks)
                    return true;
                return false;
            }
        }
        #region IEquatable
        public override bool Equals(Object obj)
        {
            return Equals(obj as TimeFrameTimePeriod);
        }
        public bool Equals(TimeFrameTimePeriod other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return this.Equals(this, other);
        }
        public bool Equals(TimeFrameTimePeriod S1, TimeFrameTimePeriod S2)
        {
            if (S1 is null) return false;
            if (S2 is null) return false;
            if (object.ReferenceEquals(S1, S2)) return true;
            // Equality compares only the zone-local start and end. The zone, the calculation date
            // and the offsets are ignored.
            return S1._TZStart == S2._TZStart && S1._TZEnd == S2._TZEnd;
        }
        public static bool operator ==(TimeFrameTimePeriod S1, TimeFrameTimePeriod S2)
        {
            if (S1 is null)
                return S2 is null;
            return S1.Equals(S2);
        }
        public static bool operator !=(TimeFrameTimePeriod S1, TimeFrameTimePeriod S2)
        {
            return !(S1 == S2);
        }
        public override int GetHashCode()
        {
            return GetHashCode(this);
        }
        public int GetHashCode(TimeFrameTimePeriod S)
        {
            // The end value is shifted only 2 bits and then ORed, so different pairs can collide.
            // Equal periods still always hash the same way.
            return (int)(S._TZStart.Ticks / TimeSpan.TicksPerMinute) | (int)((S._TZEnd.Ticks / TimeSpan.TicksPerMinute) << 2);
        }
        #endregion
    }
}
