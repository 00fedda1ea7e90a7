/*
 * Pins down TimeOffset behaviour with xUnit facts that all sit on one fixed day, with every time
 * written as an hour offset turned into ticks. Most facts build a record through Rec, which spans
 * 04:00–20:00 with a 09:30–16:00 regular session. They then feed prices through the instance
 * UpdateHighLow or the static array overload and read back the day and per-session extremes. The
 * remaining facts cover bound checks, inversion, rollover extension, shading reset and the text
 * form.
 */
using System;
using PRIRONOR.Shared;
using Xunit;

namespace PRIRONOR.Tests
{
	public class TimeOffsetTests
	{
		static readonly DateTime Day = new DateTime(2026, 3, 2);
		/// <summary>
		/// Turns an hour offset on Day into ticks, so At(9.5) is 09:30; every time in these tests
		/// goes through it.
		/// </summary>
		static long At(double hours) => Day.AddHours(hours).Ticks;
		static readonly long Hour = TimeSpan.TicksPerHour;

		// 04:00-20:00 with the regular session 09:30-16:00.
		static TimeOffset Rec(bool start = true, bool end = true, long offset = 0) =>
			new TimeOffset(1, At(4), At(20), offset, start, end, At(9.5), At(16));

		[Fact]
		public void ConstructorFallsBackToOrigBoundsAndShiftsChartByOffset()
		{
			// With no explicit session bounds, the original session falls back to 04:00–20:00, and
			// the chart range is that span shifted by the one-hour offset: 04:00 + 1h = 05:00 and
			// 20:00 + 1h = 21:00.
			var o = new TimeOffset(3, At(4), At(20), Hour);
			Assert.Equal(At(4), o.OrigSessionStart);
			Assert.Equal(At(20), o.OrigSessionEnd);
			Assert.Equal(At(4), o.OrigSessionStartUnadjusted);
			Assert.Equal(At(5), o.ChartFrom);
			Assert.Equal(At(21), o.ChartTo);

			var explicitSession = Rec();
			Assert.Equal(At(9.5), explicitSession.OrigSessionStartUnadjusted);
			Assert.Equal(At(16), explicitSession.OrigSessionEndUnadjusted);
		}

		[Fact]
		public void UpdateHighLowTracksDayAndEachSessionSeparately()
		{
			var o = Rec();
			// After the price come three session flags in the order regular, pre, post, then the
			// time; each call here sets exactly one flag.
			o.UpdateHighLow(5f, false, true, false, At(8), OnlyPreSession: true);
			o.UpdateHighLow(10f, true, false, false, At(10));
			o.UpdateHighLow(12.5f, true, false, false, At(11));
			o.UpdateHighLow(1.1f, false, false, true, At(17));

			// Day extremes span every session: 12.5 at 11:00 is the high and 1.1 at 17:00 the low.
			// The open is the first regular price 10, not the earlier pre-session 5, and the close
			// is the last price of any session.
			Assert.Equal(12.5, o.DayHigh);
			Assert.Equal(At(11), o.DayHighX);
			Assert.Equal(1.1, o.DayLow);
			Assert.Equal(At(17), o.DayLowX);
			Assert.Equal(10, o.DayOpen);
			Assert.Equal(1.1, o.DayClose);
			// Regular-session values see only the 10 and 12.5 calls, so the low is 10 and the
			// close 12.5.
			Assert.Equal(10, o.DayLowRegSession);
			Assert.Equal(12.5, o.DayCloseRegSession);
			Assert.Equal(5, o.DayHighPreSession);
			Assert.Equal(5, o.DayOpenPreSession);
			Assert.Equal(1.1, o.DayHighPostSession);
		}

		[Fact]
		public void InvertedUpdateTakesTheFirstPriceOverSentinelsAndReversesDayAndRegularComparisons()
		{
			var o = Rec();
			// Each price goes in once as regular and once as pre-session, so both branches see 10,
			// 12 and 9 in the same order.
			foreach (var price in new[] { 10f, 12f, 9f })
			{
				o.UpdateHighLow(price, true, false, false, At(10), ShouldInvert: true);
				o.UpdateHighLow(price, false, true, false, At(8), OnlyPreSession: true, ShouldInvert: true);
			}

			// Inverted day and regular comparisons keep the smaller price as the high, so 10 then
			// 9 gives a high of 9, and 12 beats 10 for the low. The first price 10 still replaces
			// the float sentinels and stays the open.
			Assert.Equal(9, o.DayHigh);
			Assert.Equal(12, o.DayLow);
			Assert.Equal(10, o.DayOpen);
			Assert.Equal(9, o.DayHighRegSession);
			Assert.Equal(12, o.DayLowRegSession);
			// The pre and post branches keep the higher price as the high.
			Assert.Equal(12, o.DayHighPreSession);
			Assert.Equal(9, o.DayLowPreSession);
		}

		[Fact]
		public void StaticUpdateHighLowCountsPreOnlyOnStartDayAndPostOnlyOnEndDay()
		{
			// Only the outer two records mark a session start and end; the middle one has both
			// flags false.
			var days = new[] { Rec(), Rec(start: false, end: false), Rec() };
			// The static overload sorts by time against 09:30–16:00: 08:00 is pre, 12:00 is
			// regular, and 16:00 already counts as post on an end day.
			TimeOffset.UpdateHighLow(days, 0, 1f, At(8));
			TimeOffset.UpdateHighLow(days, 0, 2f, At(12));
			TimeOffset.UpdateHighLow(days, 0, 3f, At(16));
			Assert.Equal(1, days[0].DayHighPreSession);
			Assert.Equal(2, days[0].DayHighRegSession);
			Assert.Equal(3, days[0].DayHighPostSession);

			// On a day with neither start nor end, pre and post times go to the regular session,
			// so 4 at 08:00 and 5 at 17:00 give a regular low of 4 and a high of 5, and the single
			// pre and post highs keep float.MinValue.
			TimeOffset.UpdateHighLow(days, 1, 4f, At(8));
			TimeOffset.UpdateHighLow(days, 1, 5f, At(17));
			Assert.Equal(5, days[1].DayHighRegSession);
			Assert.Equal(4, days[1].DayLowRegSession);
			Assert.Equal(float.MinValue, days[1].DayHighSinglePreSession);
			Assert.Equal(float.MinValue, days[1].DayHighSinglePostSession);
		}

		[Fact]
		public void StaticUpdateHighLowShiftsSessionBoundsOnlyWithChartOffsetsAndStoresUnshiftedTime()
		{
			// Without withChartOffsets the bounds are used unshifted, so 10:00 is regular, and
			// DayHighX stores the time exactly as it was passed.
			var days = new[] { Rec(offset: Hour) };
			TimeOffset.UpdateHighLow(days, 0, 7f, At(10));
			Assert.Equal(7, days[0].DayHighRegSession);
			Assert.Equal(At(10), days[0].DayHighX);

			days = new[] { Rec(offset: Hour) };
			// With chart offsets the session shifts by the one-hour offset to 10:30–17:00, so
			// 10:00 becomes pre-session and the regular single high keeps its sentinel.
			TimeOffset.UpdateHighLow(days, 0, 7f, At(10), withChartOffsets: true);
			Assert.Equal(7, days[0].DayHighPreSession);
			Assert.Equal(float.MinValue, days[0].DayHighSingleRegSession);

			days = new[] { Rec(offset: Hour) };
			// 16:30 is past the unshifted 16:00 end but inside the shifted window, so it counts as
			// regular.
			TimeOffset.UpdateHighLow(days, 0, 7f, At(16.5), withChartOffsets: true);
			Assert.Equal(7, days[0].DayHighRegSession);
		}

		[Fact]
		public void StaticUpdateHighLowReachesAtMostTwoFollowingRecordsWhileDaysDoNotEnd()
		{
			// While no day ends, a price also reaches the next two records: index 0 feeds records
			// 1 and 2, but record 3 keeps its sentinel.
			var days = new[] { Rec(end: false), Rec(end: false), Rec(end: false), Rec(end: false) };
			TimeOffset.UpdateHighLow(days, 0, 7f, At(12));
			Assert.Equal(7, days[1].DayHigh);
			Assert.Equal(7, days[2].DayHigh);
			Assert.Equal(float.MinValue, days[3].DayHighSingle);

			// Calls at indices 2 and 3 reach past the last record without throwing, and record 3
			// ends at 9, above the 8 carried from index 2.
			TimeOffset.UpdateHighLow(days, 2, 8f, At(12));
			TimeOffset.UpdateHighLow(days, 3, 9f, At(12));
			Assert.Equal(9, days[3].DayHigh);

			// The spread stops at a record that ends its day: 7 stays on record 0, and 8 reaches
			// record 2, which ends, but not record 3.
			days = new[] { Rec(), Rec(end: false), Rec(), Rec() };
			TimeOffset.UpdateHighLow(days, 0, 7f, At(12));
			TimeOffset.UpdateHighLow(days, 1, 8f, At(12));
			Assert.Equal(7, days[0].DayHigh);
			Assert.Equal(8, days[1].DayHigh);
			Assert.Equal(8, days[2].DayHigh);
			Assert.Equal(float.MinValue, days[3].DayHighSingle);
		}

		[Fact]
		public void IsTimeInsideOffsetHasInclusiveBounds()
		{
			var o = Rec();
			// Returns -1 before the range, 0 inside it with both 04:00 and 20:00 included, and 1
			// after; one tick either side flips the result.
			Assert.Equal(-1, o.IsTimeInsideOffset(new DateTime(At(4) - 1)));
			Assert.Equal(0, o.IsTimeInsideOffset(new DateTime(At(4))));
			Assert.Equal(0, o.IsTimeInsideOffset(new DateTime(At(20))));
			Assert.Equal(1, o.IsTimeInsideOffset(new DateTime(At(20) + 1)));
		}

		[Fact]
		public void InvertSwapsDayHighLowNegatesSessionsInPlaceAndLeavesPostSession()
		{
			var o = Rec();
			// Both calls also set the post flag, so the regular and post sessions each see 10 and
			// 12.
			o.UpdateHighLow(10f, true, false, true, At(10));
			o.UpdateHighLow(12f, true, false, true, At(11));
			o.VWAPDen = 3;
			// Invert swaps and negates the day pair, so high 12 and low 10 become high -10 and low
			// -12. It negates the regular high and low in place, giving -12 and -10, and leaves
			// post values and VWAPDen alone.
			o.Invert();

			Assert.Equal(-10, o.DayHigh);
			Assert.Equal(-12, o.DayLow);
			Assert.Equal(-12, o.DayHighRegSession);
			Assert.Equal(-10, o.DayLowRegSession);
			Assert.Equal(12, o.DayHighPostSession);
			Assert.Equal(3, o.VWAPDen);
		}

		[Fact]
		public void ExtendToRolloverMovesOnlyTheEnd()
		{
			// The rollover is the next day's 04:00. Extending moves ChartTo to the rollover plus
			// the one-hour offset, 05:00 the next day, while OrigTo takes the unshifted rollover
			// and ChartFrom stays at 05:00.
			var o = new TimeOffset(1, At(4), At(20), Hour, rollOver: At(28));
			o.ExtendToRollover();
			Assert.Equal(At(29), o.ChartTo);
			Assert.Equal(At(28), o.OrigTo);
			Assert.Equal(At(5), o.ChartFrom);
			Assert.True(o.IsExtended);
		}

		[Fact]
		public void ResetPrePostMarketColoringRestoresTheNoShadingMarker()
		{
			var o = Rec();
			o.ChartCoordPremarketColorStart = 1;
			o.ChartCoordPremarketColorEnd = 2;
			o.ChartCoordPostmarketColorStart = 3;
			o.ChartCoordPostmarketColorEnd = 4;
			o.ResetPrePostMarketColoring();
			// -999 is the no-shading marker for all four coordinates.
			Assert.Equal(-999, o.ChartCoordPremarketColorStart);
			Assert.Equal(-999, o.ChartCoordPremarketColorEnd);
			Assert.Equal(-999, o.ChartCoordPostmarketColorStart);
			Assert.Equal(-999, o.ChartCoordPostmarketColorEnd);
		}

		[Fact]
		public void ToStringShowsDayAndTimesShiftedByFiveHoursAndZeroFieldsWithoutUnderflow()
		{
			// Shown times are five hours earlier than stored: 14:30 prints as 09:30, 21:00 as
			// 16:00, and the 22:00 rollover as 17:00.
			var o = new TimeOffset(7, At(14.5), At(21), rollOver: At(22));
			string text = o.ToString();
			Assert.Contains("day #7", text);
			Assert.Contains(Day.AddHours(9.5).ToString(), text);
			Assert.Contains(Day.AddHours(16).ToString(), text);
			Assert.Contains("rollover " + Day.AddHours(17), text);

			// A default value prints day #0, and its zero rollover shows as MinValue plus 19
			// hours, which is 24 − 5, instead of going below MinValue.
			string empty = default(TimeOffset).ForShow;
			Assert.Contains("day #0", empty);
			Assert.Contains("rollover " + DateTime.MinValue.AddHours(19), empty);
		}
	}
}
