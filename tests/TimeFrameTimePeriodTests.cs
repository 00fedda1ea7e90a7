/*
 * Tests TimeFrameTimePeriod, a session given as zone-local start and end times. Its UTC start and
 * end come from the zone's offset. That is the base offset while TZCalcDate is unset, and the
 * offset on that date (including daylight saving) once it is set. The tests also cover folding
 * across a day boundary, widening or narrowing to whole hours, the session length, equality that
 * ignores the zone, and the XML round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PRIRONOR.Shared;
using Xunit;

namespace PRIRONOR.Tests
{
	public class TimeFrameTimePeriodTests
	{
		/// <summary>
		/// A Windows zone id, which FindSystemTimeZoneById resolves on that platform.
		/// </summary>
		const string Eastern = "Eastern Standard Time";
		static TimeSpan H(double hours) => TimeSpan.FromHours(hours);

		[Fact]
		public void ConstructionAppliesTheZoneAndTheCalculationDate()
		{
			var inUtc = new TimeFrameTimePeriod(H(9.5), H(16), TimeZoneInfo.Utc);
			// In UTC, the zone-local and UTC times are the same.
			Assert.Equal(H(9.5), inUtc.UTCStart);

			var summer = new DateTime(2026, 7, 15, 12, 0, 0);
			var p = new TimeFrameTimePeriod(H(9.5), H(16), Eastern, summer);
			Assert.Equal(summer, p.TZCalcDate);
			// Converted with the summer offset of -4h.
			Assert.Equal(H(13.5), p.UTCStart);
			Assert.Equal(H(20), p.UTCEnd);
		}

		[Fact]
		public void ConvertTZtoUTCUsesTheBaseOffsetWithoutADateAndDaylightSavingOnASummerDate()
		{
			var p = new TimeFrameTimePeriod(H(9.5), H(16), Eastern);
			var zone = TimeZoneInfo.FindSystemTimeZoneById(Eastern);
			// Without a date, the base offset is -5h: 9.5 + 5 = 14.5.
			Assert.Equal(H(14.5), p.ConvertTZtoUTC(zone, H(9.5)));

			p.TZCalcDate = new DateTime(2026, 7, 15, 12, 0, 0);
			Assert.Equal(H(13.5), p.ConvertTZtoUTC(zone, H(9.5)));
			Assert.Equal(H(13.5), p.UTCStart);
			Assert.Equal(H(20), p.UTCEnd);

			p.TZCalcDate = new DateTime(2026, 1, 15, 12, 0, 0);
			// A winter date brings the standard offset back: 14.5.
			Assert.Equal(H(14.5), p.UTCStart);
		}

		[Fact]
		public void NormalizeFoldsIntoOneDayThenPushesStartPastPrevMinAndEndPastStart()
		{
			// 18:00-17:00 Eastern is 23:00-22:00 UTC; the end must move to the next day.
			var overnight = new TimeFrameTimePeriod(H(18), H(17), Eastern);
			// The end, 22h, is before the start, 23h, so it becomes 22 + 24 = 46. Normalize
			// returns the end.
			Assert.Equal(H(46), overnight.Normalize(TimeSpan.Zero));
			Assert.Equal(H(23), overnight.UTCStart);
			Assert.Equal(H(46), overnight.UTCEnd);

			// 20:00-23:00 Eastern is 25:00-28:00 UTC: folded to 01:00-04:00, then pushed past 46h.
			var evening = new TimeFrameTimePeriod(H(20), H(23), Eastern);
			Assert.Equal(H(52), evening.Normalize(H(46)));
			// 1h and 4h are pushed up by 48h to land past 46h, giving 49 and 52.
			Assert.Equal(H(49), evening.UTCStart);
		}

		[Fact]
		public void ChangeToHourIntervalsGrowsOrShrinksToWholeHoursAndRecordsTheShiftInTicks()
		{
			var grown = new TimeFrameTimePeriod(H(9.5), H(16.25), Eastern);
			// Growing floors the start (9:30 to 9) and ceils the end (16:15 to 17). The shifts are
			// recorded in ticks: -30 min and +45 min.
			grown.ChangeToHourIntervals(true);
			Assert.Equal(H(9), grown.TZStart);
			Assert.Equal(H(17), grown.TZEnd);
			Assert.Equal(-TimeSpan.FromMinutes(30).Ticks, grown.SessionStartHourOffset);
			Assert.Equal(TimeSpan.FromMinutes(45).Ticks, grown.SessionEndHourOffset);
			// UTC follows the new start: 9 + 5 = 14.
			Assert.Equal(H(14), grown.UTCStart);

			var shrunk = new TimeFrameTimePeriod(H(9.5), H(16.25), Eastern);
			// Shrinking does the opposite: 9:30 becomes 10 (+30 min) and 16:15 becomes 16 (-15
			// min).
			shrunk.ChangeToHourIntervals(false);
			Assert.Equal(H(10), shrunk.TZStart);
			Assert.Equal(H(16), shrunk.TZEnd);
			Assert.Equal(TimeSpan.FromMinutes(30).Ticks, shrunk.SessionStartHourOffset);
			Assert.Equal(-TimeSpan.FromMinutes(15).Ticks, shrunk.SessionEndHourOffset);

			var whole = new TimeFrameTimePeriod(H(9), H(16), Eastern);
			whole.ChangeToHourIntervals(true);
			Assert.Equal(H(9), whole.TZStart);
			Assert.Equal(H(16), whole.TZEnd);
			// Times already on the hour stay put, with zero offsets.
			Assert.Equal(0, whole.SessionStartHourOffset);
			Assert.Equal(0, whole.SessionEndHourOffset);
		}

		[Fact]
		public void Add20MinToSessionStartMovesZoneAndUtcStartOnly()
		{
			var p = new TimeFrameTimePeriod(H(9.5), H(16), Eastern);
			p.Add20MinToSessionStart();
			// 9:30 + 20 min = 9:50, which is 14:50 UTC. The end is unchanged.
			Assert.Equal(new TimeSpan(9, 50, 0), p.TZStart);
			Assert.Equal(new TimeSpan(14, 50, 0), p.UTCStart);
			Assert.Equal(H(16), p.TZEnd);
			Assert.Equal(H(21), p.UTCEnd);
		}

		[Fact]
		public void DurationInMinutesWrapsIntoOneToFullDay()
		{
			// 390 = 6.5 h. 18 to 17 wraps to 23 h = 1380. An equal start and end means a full day,
			// 1440. 1 to 26 is 25 h, which folds to 60.
			Assert.Equal(390, new TimeFrameTimePeriod(H(9.5), H(16)).DurationInMinutes);
			Assert.Equal(1380, new TimeFrameTimePeriod(H(18), H(17)).DurationInMinutes);
			Assert.Equal(1440, new TimeFrameTimePeriod(H(9), H(9)).DurationInMinutes);
			Assert.Equal(60, new TimeFrameTimePeriod(H(1), H(26)).DurationInMinutes);
		}

		[Fact]
		public void EqualPeriodsInDifferentZonesCollapseAsComparerAndInDistinct()
		{
			var eastern = new TimeFrameTimePeriod(H(9.5), H(16), Eastern);
			var utc = new TimeFrameTimePeriod(H(9.5), H(16), TimeZoneInfo.Utc);
			var later = new TimeFrameTimePeriod(H(9.5), H(17), Eastern);

			// Equality compares start and end only. Eastern and UTC at the same local times are
			// equal.
			Assert.True(eastern == utc);
			Assert.True(eastern != later);
			Assert.True(eastern != new TimeFrameTimePeriod(H(10), H(16), Eastern));
			Assert.False(eastern == null);
			Assert.False(eastern.Equals((object)null));

			// An instance serves as the comparer, so the set keeps two entries, as Distinct does.
			var set = new HashSet<TimeFrameTimePeriod>(new TimeFrameTimePeriod()) { eastern, utc, later };
			Assert.Equal(2, set.Count);
			Assert.Equal(2, new[] { eastern, utc, later }.Distinct().Count());
		}

		[Fact]
		public void XmlSerializerRoundTripsZoneStartAndEnd()
		{
			var p = new TimeFrameTimePeriod(H(9.5), H(16.25), Eastern);
			var serializer = new XmlSerializer(typeof(TimeFrameTimePeriod));
			var writer = new StringWriter();
			serializer.Serialize(writer, p);
			string xml = writer.ToString();
			// The start is written as an XML duration.
			Assert.Contains("<TZStart>PT9H30M</TZStart>", xml);

			var back = (TimeFrameTimePeriod)serializer.Deserialize(new StringReader(xml));
			Assert.Equal(H(9.5), back.TZStart);
			Assert.Equal(H(16.25), back.TZEnd);
			// UTC is worked out again after reading, using the base offset: 14.5.
			Assert.Equal(H(14.5), back.UTCStart);
		}
	}
}
