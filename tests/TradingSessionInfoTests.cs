/*
 * Checks that SetSessionTime accepts times from DayStart through DayEnd inclusive and updates the
 * pre-market and after-hours flags. A rejected time returns false and leaves _value unchanged.
 */
using System;
using PRIRONOR.Shared;
using Xunit;

namespace PRIRONOR.Tests
{
	public class TradingSessionInfoTests
	{
		[Fact]
		public void SetSessionTimeAcceptsTimesInsideTheDayAndKeepsTheOldValueOtherwise()
		{
			var day = new DateTime(2026, 3, 2);
			var info = new TradingSessionInfo { DayStart = day.AddHours(4), DayEnd = day.AddHours(20), SessionStart = day.AddHours(9.5), SessionEnd = day.AddHours(16) };

			Assert.True(info.SetSessionTime(day.AddHours(8)));
			Assert.True(info.IsPreMarket);
			Assert.False(info.SetSessionTime(day.AddHours(21)));
			Assert.Equal(day.AddHours(8), info._value);
			Assert.True(info.SetSessionTime(day.AddHours(20)));
			Assert.True(info.IsAfterHours);
		}
	}
}
