/*
 * Tests SymbolData's setters and derived values (tick flags, minimum tick size, cost multiplier,
 * the two kinds of Clear) and its binary records. It also tests whether the SData store keeps
 * symbols across Close and Open. Some tests plant values that no setter allows, such as negative
 * ticks or an integer volume. They do this by reading the private _data struct with
 * AppFixture.Field, changing it and writing it back with SetField, then reading through the public
 * properties. Only the store test uses the fixture's app.
 */
using System;
using System.IO;
using System.Linq;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using Xunit;

namespace PRIRONOR.Tests
{
	[Collection("App")]
	public class SymbolDataTests
	{
		private readonly AppFixture _fixture;

		public SymbolDataTests(AppFixture fixture)
		{
			_fixture = fixture;
		}

		[Fact]
		public void LastDrivesTheTickFlagsOnlyWithoutABidOrAnAsk()
		{
			var sd = new SymbolData("MSFT");
			sd.Last = 10;
			Assert.Equal(' ', sd.BidTick);	// a rise from zero sets no flag
			sd.Last = 11;
			// 10 to 11 is a rise, and with no bid or ask, Last sets both flags.
			Assert.Equal('U', sd.BidTick);
			Assert.Equal('U', sd.AskTick);
			sd.Last = 0;
			Assert.Equal(0, sd.Last);
			Assert.Equal('U', sd.BidTick);	// a drop to zero is ignored
			sd.Last = 9;
			sd.Last = 8;
			Assert.Equal('D', sd.BidTick);
			Assert.Equal('D', sd.AskTick);

			// With quotes, Bid and Ask move their own flags and Last moves none.
			sd.Bid = 7.9;
			// Bid and Ask move up from zero here, so as with Last, their flags keep the earlier
			// 'D'.
			sd.Ask = 8.1;
			Assert.Equal('D', sd.BidTick);	// from zero the direction is kept
			sd.Bid = 8.0;
			sd.Ask = 8.05;
			// Bid 7.9 to 8.0 sets 'U', and Ask 8.1 to 8.05 sets 'D', independently.
			Assert.Equal('U', sd.BidTick);
			Assert.Equal('D', sd.AskTick);
			// Last jumps from 8 to 12 but leaves both flags alone, because quotes exist.
			sd.Last = 12;
			Assert.Equal('U', sd.BidTick);
			Assert.Equal('D', sd.AskTick);
			sd.Bid = 0;
			sd.Ask = 9;
			Assert.Equal(0, sd.Bid);
			Assert.Equal('U', sd.BidTick);	// to zero the direction is kept
			// Ask 8.05 to 9 is a rise. Bid's drop to zero keeps its 'U'.
			Assert.Equal('U', sd.AskTick);
			Assert.Equal(9, sd.Ask);
		}

		[Fact]
		public void ExDivDateKeepsTheDayAndNamesAreCutOrRefused()
		{
			var sd = new SymbolData("MSFT");
			var t = new DateTime(2026, 3, 2, 9, 30, 15);
			sd.ExDivDate = t;
			// Only the date part is stored. The 09:30:15 time of day is dropped.
			Assert.Equal(t.Date, sd.ExDivDate);

			sd.CompanyName = new string('M', 70);
			Assert.Equal(new string('M', 59), sd.Description);	// the buffer holds one char less than its 60
			// This text is read as no name, so it clears the name.
			sd.CompanyName = "Symbol not found";
			Assert.Equal("", sd.CompanyName);
			// Null is stored as an empty string.
			sd.Exchange = null;
			Assert.Equal("", sd.Exchange);
		}

		[Fact]
		public void BadStoredDatesReadAsZeroAndAreReported()
		{
			var sd = new SymbolData("MSFT");
			var data = AppFixture.Field<SymbolPersistentDataStructNoPack>(sd, "_data");
			// -1 is not a valid tick count for any of the four stored dates.
			data.TimeStampTicks = data.ExDivDateTicks = data.LastBackfillDataDate = data.FirstBackfillDataDate = -1;
			AppFixture.SetField(sd, "_data", data);
			int before = MTError.GetErrors().Length;
			Assert.Equal(new DateTime(0), sd.TimeStamp);
			Assert.Equal(new DateTime(0), sd.ExDivDate);
			Assert.Equal(new DateTime(0), sd.LastBackfillDataDate);
			Assert.Equal(new DateTime(0), sd.FirstBackfillDataDate);
			// TimeStamp and ExDivDate both report as "Bad Timestamp". Each read falls back to
			// DateTime zero.
			Assert.Equal(new[] { "Bad Timestamp: -1", "Bad Timestamp: -1", "Bad LastBackfillDataDate: -1", "Bad FirstBackfillDataDate: -1" },
				MTError.GetErrors().Skip(before).Where(e => e.Source == "SymbolPersistentData").Select(e => e.Message));
		}

		[Theory]
		[InlineData("MSFT", 25.0, 0.01f, 2)]
		[InlineData("MSFT", 0.5, 0.0001f, 4)]
		[InlineData("ENI:BIT", 3.2, 0.002f, 3)]
		[InlineData("BHP:ASX", 0.05, 0.001f, 3)]
		[InlineData("/ESZ24", 5000.0, 0.25f, 2)]
		[InlineData("/ZN", 110.0, 0.015625f, 6)]
		[InlineData("/YM", 0.0, 1f, 0)]
		[InlineData("/CL", 70.0, 0.001f, 3)]
		[InlineData("EUR/USD", 1.1, 0.00001f, 5)]
		public void MinTickSizeIsDerivedFromTheSymbolUntilSet(string symbol, double last, float tick, int digits)
		{
			var sd = new SymbolData(symbol) { Last = last };
			Assert.Equal(tick, sd.MinTickSize);
			Assert.Equal(digits, sd.NumDigits);
			// Once set, the tick is used as is, and NumDigits follows it: 0.05 needs 2 digits.
			sd.MinTickSize = 0.05f;
			Assert.Equal(0.05f, sd.MinTickSize);
			Assert.Equal(2, sd.NumDigits);
		}

		[Fact]
		public void CostMultiplierComesFromTheContractAndStoresFractionsScaled()
		{
			Assert.Equal(1, new SymbolData("MSFT").CostMultiplier);
			// A symbol with a leading dot gets 100, and /ES gets 50.
			Assert.Equal(100, new SymbolData(".AAPL240119C150").CostMultiplier);
			var es = new SymbolData("/ESZ24");
			Assert.Equal(50, es.CostMultiplier);
			es.CostMultiplier = 0.1;
			Assert.Equal(0.1, es.CostMultiplier);
			// The fraction 0.1 is stored as the integer -100 and read back as 0.1.
			Assert.Equal(-100, AppFixture.Field<SymbolPersistentDataStructNoPack>(es, "_data").CostMultiplier);
			es.CostMultiplier = 1;
			Assert.Equal(1, es.CostMultiplier);
			es.CostMultiplier = 25;
			Assert.Equal(25, es.CostMultiplier);
			es.CostMultiplier = 0;
			// Zero clears the stored value, so the multiplier is derived from the symbol again.
			Assert.Equal(50, es.CostMultiplier);	// zero means derive it again
		}

		[Fact]
		public void PortfolioAndNoVolumeFlagsDecideHasVolume()
		{
			var sd = new SymbolData("MSFT");
			sd.SymbolFlags = SymbolDataFlag.NoVolume;
			Assert.False(sd.IsPortfolio);
			Assert.False(sd.HasVolume);
			sd.SymbolFlags = SymbolDataFlag.PortfolioSymbol;
			Assert.True(sd.IsPortfolio);
			// The portfolio flag alone also turns HasVolume off.
			Assert.False(sd.HasVolume);
		}

		[Fact]
		public void CurrentDayClearKeepsTheReferenceDataAndAFullClearKeepsOnlyLongPortfolioSymbols()
		{
			var sd = new SymbolData("MODEL1") { Bid = 9, Ask = 11, Last = 10, Volume = 500, High = 12, NumTrades = 7, PE = 20, MinTickSize = 0.05f, Delta = 0.4, CompanyName = "Model", Exchange = "NYSE", TimeFrameID = "5M", TimeValuePT = 3 };
			sd.SymbolFlags |= SymbolDataFlag.PortfolioSymbol;
			// Clear(true) zeroes the day's trading values but keeps PE, the tick size, Delta, the
			// time frame and the flags. The names are emptied.
			sd.Clear(true);
			Assert.Equal(0, sd.Bid + sd.Ask + sd.Last + sd.Volume + sd.High + sd.NumTrades + sd.TimeValuePT);
			Assert.Equal(20, sd.PE);
			Assert.Equal(0.05f, sd.MinTickSize);
			Assert.Equal(0.4, sd.Delta);
			Assert.Equal("", sd.CompanyName + sd.Exchange);
			Assert.Equal("5M", sd.TimeFrameID);
			Assert.True(sd.IsPortfolio);

			// A full clear also zeroes PE and Delta, and the tick size falls back to the derived
			// 0.01. MODEL1 keeps its portfolio flag, so HasVolume stays false.
			sd.Clear();
			Assert.Equal(0, sd.PE + sd.Delta);
			Assert.Equal(0.01f, sd.MinTickSize);
			Assert.True(sd.IsPortfolio);
			Assert.False(sd.HasVolume);
			Assert.Equal("5M", sd.TimeFrameID);

			var shortSym = new SymbolData("ABCD") { SymbolFlags = SymbolDataFlag.PortfolioSymbol };
			// ABCD loses the portfolio flag on a full clear, while MODEL1 keeps it.
			shortSym.Clear();
			Assert.False(shortSym.IsPortfolio);
		}

		[Fact]
		public void OldRecordsWithAnIntegerVolumeMoveItAndDropTheSizes()
		{
			var old = new SymbolData("MSFT") { BidSize = 3, LastVol = 5 };
			var data = AppFixture.Field<SymbolPersistentDataStructNoPack>(old, "_data");
			// Puts the volume into the integer Volume field, the old record layout.
			data.Volume = 1200;
			AppFixture.SetField(old, "_data", data);
			var stream = new MemoryStream();
			old.ToStream(new BinaryWriter(stream));
			stream.Position = 0;
			var sd = new SymbolData(null);
			// FromStream fills Symbol, so a SymbolData created with null can read any record.
			sd.FromStream(new BinaryReader(stream));
			Assert.Equal("MSFT", sd.Symbol);
			Assert.Equal(1200, sd.Volume);
			// When the volume is moved, the BidSize and LastVol values read with it are set to
			// zero.
			Assert.Equal(0, sd.BidSize + sd.LastVol);
		}

		/// <summary>A stream that hands out at most 7 bytes a call, as a pipe may.</summary>
		private class TrickleStream : MemoryStream
		{
			public TrickleStream(byte[] data) : base(data) { }
			/// <summary>
			/// Caps each read at 7 bytes, so FromStream must keep reading until the whole record
			/// has arrived.
			/// </summary>
			public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 7));
		}

		[Fact]
		public void ARecordDeliveredInPiecesIsReadWhole()
		{
			var stream = new MemoryStream();
			new SymbolData("MSFT") { Last = 410.5, CompanyName = "Microsoft" }.ToStream(new BinaryWriter(stream));
			var sd = new SymbolData(null);
			sd.FromStream(new BinaryReader(new TrickleStream(stream.ToArray())));
			Assert.Equal(410.5, sd.Last);
			Assert.Equal("Microsoft", sd.CompanyName);
		}

		[Fact]
		public void StoredSymbolsAreFoundWithTheirValuesAfterCloseAndOpen()
		{
			var store = _fixture.App.SDATA;
			Assert.Same(store, SData.Current);
			var t = new DateTime(2026, 3, 2, 15, 59, 0);
			var msft = store.AddSymbolItem("MSFT");
			// Adding an existing symbol returns the same item.
			Assert.Same(msft, store.AddSymbolItem("MSFT"));
			msft.Last = 410;
			// Two values set BidTick to 'U', which the reopened record must keep.
			msft.Last = 410.5;
			msft.Volume = 1234567;
			msft.BidExch = 'Q';
			msft.TimeStamp = t;
			msft.CompanyName = "Microsoft";
			var es = store.AddSymbolItem("/ESZ24");
			es.Bid = 5000.25;
			es.TimeFrameID = "1M";
			es.CostMultiplier = 0.5;
			// Enough symbols that the file has to grow while it is mapped.
			for (int i = 0; i < 1001; i++)
				store.AddSymbolItem("S" + i);

			store.Close();
			store.Open();
			var m = store.FindSymbolItem("MSFT");
			// After reopening, the store hands out new objects built from the file.
			Assert.NotSame(msft, m);
			Assert.Equal(410.5, m.Last);
			Assert.Equal('U', m.BidTick);
			Assert.Equal(1234567, m.Volume);
			// The stored exchange char 'Q' is read back as the code "NSDQ".
			Assert.Equal("NSDQ", m.BidExchCode);
			Assert.Equal(t, m.TimeStamp);
			Assert.Equal("Microsoft", m.CompanyName);
			var e = store.FindSymbolItem("/ESZ24");
			Assert.Equal(5000.25, e.Bid);
			Assert.Equal("1M", e.TimeFrameID);
			Assert.Equal(0.5, e.CostMultiplier);
			Assert.Equal("S1000", store.FindSymbolItem("S1000").Symbol);
			// An unknown symbol gives null, not a new item.
			Assert.Null(store.FindSymbolItem("NOSUCH"));
		}
	}
}
