/*
 * Checks TradeSafety, a list of time-windowed trading limits keyed by ID. Add inserts or updates
 * records, Merge folds in another instance's records, and Check tests a share count and price
 * against the active records. Check returns either the shared Allowed result or a restriction
 * naming the record that triggered it. Active builds an instance holding one record that runs from
 * an hour ago to an hour ahead.
 */
using System;
using System.Linq;
using PRIRONOR.Shared;
using Xunit;

namespace PRIRONOR.Tests
{
	public class TradeSafetyTests
	{
		static TradeSafety Active(int maxSize, int maxValue, string id = "r1")
		{
			var ts = new TradeSafety();
			ts.Add(new TradeSafetyRec { ID = id, Start = DateTime.Now.AddHours(-1), End = DateTime.Now.AddHours(1), MaxSize = maxSize, MaxValue = maxValue });
			return ts;
		}

		[Fact]
		public void AddGivesANewRecordAnIdAndStartsItNow()
		{
			var ts = new TradeSafety();
			var before = DateTime.Now;
			// The record has no ID or Start, so Add fills in an ID and sets Start to the current
			// time, which the range check brackets.
			ts.Add(new TradeSafetyRec { End = DateTime.Now.AddHours(1), MaxSize = 100 });

			var rec = Assert.Single(ts.Sessions);
			Assert.False(string.IsNullOrEmpty(rec.ID));
			Assert.InRange(rec.Start, before, DateTime.Now);
		}

		[Fact]
		public void AddIgnoresExpiredRecordsPurgesOldOnesAndUpdatesOnlyNonZeroFieldsOfTheSameId()
		{
			var ts = Active(100, 5000);
			var start = ts.Sessions.Single().Start;
			// Writing to Sessions directly bypasses Add, so this expired record stays until a
			// later Add purges it.
			ts.Sessions.Add(new TradeSafetyRec { ID = "old", End = DateTime.Now.AddMinutes(-1) });

			// Adding an already expired record changes nothing, and it does not purge the old
			// record either.
			ts.Add(new TradeSafetyRec { ID = "late", End = DateTime.Now.AddMinutes(-1) });
			Assert.Equal(new[] { "r1", "old" }, ts.Sessions.Select(s => s.ID));

			var newEnd = DateTime.Now.AddHours(2);
			// A same-ID Add keeps the original Start and takes the new End. It copies only
			// non-zero limits, so MaxSize 0 leaves 100 and MaxValue 9000 replaces 5000. This Add
			// also drops the expired old record.
			ts.Add(new TradeSafetyRec { ID = "r1", End = newEnd, MaxSize = 0, MaxValue = 9000 });
			var rec = Assert.Single(ts.Sessions);
			Assert.Equal(start, rec.Start);
			Assert.Equal(newEnd, rec.End);
			Assert.Equal(100, rec.MaxSize);
			Assert.Equal(9000, rec.MaxValue);
		}

		[Fact]
		public void CheckAllowsATradeWithinAllLimits()
		{
			// 100 shares at 100 is a value of 10000, equal to MaxValue, so an order at the limit
			// is allowed.
			Assert.Same(TradeSafetyCheckResult.Allowed, Active(100, 10000).Check(100, 100m));
		}

		[Fact]
		public void CheckRefusesEachRuleAndNamesTheRecord()
		{
			void Refused(TradeSafety ts, int shares, decimal price, string reason)
			{
				var r = ts.Check(shares, price);
				Assert.True(r.IsRestricted);
				Assert.Equal("r1", r.TriggeringRecordID);
				Assert.StartsWith(reason, r.Reason);
			}
			// Each case breaks one rule: MaxSize 0 blocks all opening orders, and 101 exceeds a
			// size limit of 100. MaxValue 0 blocks by value, price 0 counts as a market order, and
			// 100 × 100.01 = 10001 is over 10000.
			Refused(Active(0, 10000), 1, 1m, "All opening orders are restricted");
			Refused(Active(100, 10000), 101, 1m, "Order size 101 exceeds");
			Refused(Active(100, 0), 1, 1m, "All opening orders by value");
			Refused(Active(100, 10000), 1, 0m, "Market orders");
			Refused(Active(100, 10000), 100, 100.01m, "Order value");
		}

		[Fact]
		public void CheckAppliesARecordOnlyInsideItsWindowAndKeepsItAfterACheckPastItsEnd()
		{
			var now = DateTime.Now;
			var ts = new TradeSafety();
			ts.Add(new TradeSafetyRec { ID = "later", Start = now.AddHours(1), End = now.AddHours(2), MaxSize = 0 });

			// Start is inclusive, so now+1h restricts, and End is exclusive, so now+2h is allowed;
			// checking past End does not remove the record.
			Assert.Same(TradeSafetyCheckResult.Allowed, ts.Check(1, 1m, now));
			Assert.True(ts.Check(1, 1m, now.AddHours(1)).IsRestricted);
			Assert.Same(TradeSafetyCheckResult.Allowed, ts.Check(1, 1m, now.AddHours(2)));
			Assert.Single(ts.Sessions);
			Assert.True(ts.Check(1, 1m, now.AddHours(1)).IsRestricted);
		}

		[Fact]
		public void MergeAddsNewIdsAsClones()
		{
			var ts = new TradeSafety();
			var other = Active(100, 5000);
			ts.Merge(other);

			var rec = Assert.Single(ts.Sessions);
			var source = other.Sessions.Single();
			// Merge stores a distinct object carrying the same values.
			Assert.NotSame(source, rec);
			Assert.Equal(source.ID, rec.ID);
			Assert.Equal(source.End, rec.End);
			Assert.Equal(100, rec.MaxSize);
			Assert.Equal(5000, rec.MaxValue);
		}

		[Fact]
		public void MergeKeepsTheLaterEndAndStricterLimitsIncomingBlockAllAndSkipsExpiredIncoming()
		{
			var now = DateTime.Now;
			var ts = Active(100, 0, "a");
			ts.Add(new TradeSafetyRec { ID = "b", End = now.AddHours(3), MaxSize = 100, MaxValue = 5000 });
			var other = new TradeSafety();
			other.Sessions.Add(new TradeSafetyRec { ID = "a", End = now.AddHours(2), MaxSize = 50, MaxValue = 3000 });
			other.Sessions.Add(new TradeSafetyRec { ID = "b", End = now.AddHours(2), MaxSize = 0, MaxValue = 4000 });
			other.Sessions.Add(new TradeSafetyRec { ID = "c", End = now.AddMinutes(-1), MaxSize = 1 });
			// For a shared ID the later End wins, a zero limit on either side wins, and otherwise
			// the smaller limit wins. So a gets MaxSize 50 and keeps MaxValue 0, and b keeps its
			// three-hour end with size 0 and value 4000. The expired c is skipped.
			ts.Merge(other);

			var a = ts.Sessions.Single(s => s.ID == "a");
			Assert.Equal(now.AddHours(2), a.End);
			Assert.Equal(50, a.MaxSize);
			Assert.Equal(0, a.MaxValue);
			var b = ts.Sessions.Single(s => s.ID == "b");
			Assert.Equal(now.AddHours(3), b.End);
			Assert.Equal(0, b.MaxSize);
			Assert.Equal(4000, b.MaxValue);
			Assert.DoesNotContain(ts.Sessions, s => s.ID == "c");
		}
	}
}
