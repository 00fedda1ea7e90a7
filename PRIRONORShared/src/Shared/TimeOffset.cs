/*
 * Holds one trading day's span on the chart's time axis, in ticks: the original span, the chart
 * span shifted by Offset, the session bounds and the rollover point. It also keeps running open,
 * high, low and close values for the whole day and for the regular, pre-market and post-market
 * parts, plus VWAP sums and candle indices. The constructor fills the price fields with sentinels
 * so that the first quote replaces them. The static UpdateHighLow decides which part of the day a
 * quote belongs to and updates the matching record in an array. Because this is a struct, changes
 * must be made through the array element, not through a copy.
 */
using System;
using System.Linq;

namespace PRIRONOR.Shared
{
	[Serializable()]
	public struct TimeOffset
	{
		public Int64 OrigFrom; // where chart data starts on x axis tics 
		public Int64 OrigTo; // where chart ends
		public Int64 Offset;
		public Int64 ChartFrom;
		public Int64 ChartTo;
		public bool StartDay; // session day start
		public bool EndDay; // session day end
		public Int64 RealSessionStart;
		public Int64 RealSessionEnd;
		public bool IsExtended;
		public Int64 OrigSessionStartUnadjusted; // start package on x axis tics
		public Int64 OrigSessionEndUnadjusted; // end package on x axis tics
		public Int64 OrigSessionStart; // start package on x axis tics + chart offset if any (see ChartPlotter.ZoomToChartPeriod())
		public Int64 OrigSessionEnd; // end package on x axis tics + chart offset
		public Int64 Rollover;
		public int DayNum;
		public int FullDayNum; // day
		public int FirstTick;
		public int LastTick;
		public float DayHighSingle;
		public Int64 DayHighX;
		public float DayLowSingle;
		public Int64 DayLowX;
		public float DayOpenSingle;
		public float DayCloseSingle;
		public float DayHighSinglePreSession;
		public float DayLowSinglePreSession;
		public float DayOpenSinglePreSession;
		public float DayCloseSinglePreSession;
		public float DayHighSinglePostSession;
		public float DayLowSinglePostSession;
		public float DayOpenSinglePostSession;
		public float DayCloseSinglePostSession;
		public float DayHighSingleRegSession;
		public float DayLowSingleRegSession;
		public float DayOpenSingleRegSession;
		public float DayCloseSingleRegSession;
		public int StartCandle; // from SetCandlesticks() - plus one, if session is smaller offset, put session start
		public int SessionStartCandle; // Origsession start, bump to candle
		public int EndCandle; // end session = OrigSessionEnd.. startcandle plus day length candles
		public int SessionEndCandle; // end session + hours
		// Chartplotter premarket special section coloring so we can entirely omit the line and serve
		// a masked background
		public double ChartCoordPremarketColorStart;
		public double ChartCoordPremarketColorEnd;
		public double ChartCoordPostmarketColorStart;
		public double ChartCoordPostmarketColorEnd;

		public double VWAP;
		public double VWAPNum;
		public double VWAPDen;

		public override string ToString()
		{
			return ForShow;
		}

		/// <summary>
		/// Passing -1 for a session bound makes the session match the original span. The unadjusted
		/// copies are taken here, before any later change to OrigSessionStart or OrigSessionEnd,
		/// and the static UpdateHighLow uses those copies. Example: oFrom=1000 and offset=200 give
		/// ChartFrom=1200.
		/// </summary>
		public TimeOffset(
			int day,
			Int64 oFrom, Int64 oTo, Int64 offset = 0, bool start = true, bool end = true,
			Int64 oSessionStart = -1, Int64 oSessionEnd = -1, Int64 rollOver = 0, Int64 realSessionStart = 0, Int64 realSessionEnd = 0, bool isExtended = false)
		{
			DayNum = day;
			OrigFrom = oFrom;
			OrigTo = oTo;
			Offset = offset;
			ChartFrom = OrigFrom + Offset;
			ChartTo = OrigTo + Offset;
			StartDay = start;
			EndDay = end;
			OrigSessionStart = oSessionStart == -1L ? OrigFrom : oSessionStart;
			OrigSessionEnd = oSessionEnd == -1L ? OrigTo : oSessionEnd;
			OrigSessionStartUnadjusted = OrigSessionStart;
			OrigSessionEndUnadjusted = OrigSessionEnd;
			RealSessionStart = realSessionStart;
			RealSessionEnd = realSessionEnd;
			IsExtended = isExtended;
			Rollover = rollOver;
			FirstTick = -1;
			LastTick = -1;
			FullDayNum = -1;
			// float.MinValue means high, open or close has no value yet, and float.MaxValue means
			// the same for low. UpdateHighLow checks for these sentinels so the first price is
			// stored.
			DayHighSingle = float.MinValue;
			DayLowSingle = float.MaxValue;
			DayHighX = 0L;
			DayLowX = 0L;
			DayOpenSingle = float.MinValue;
			DayCloseSingle = float.MinValue;
			DayHighSingleRegSession = float.MinValue;
			DayLowSingleRegSession = float.MaxValue;
			DayOpenSingleRegSession = float.MinValue;
			DayCloseSingleRegSession = float.MinValue;
			DayHighSinglePreSession = float.MinValue;
			DayLowSinglePreSession = float.MaxValue;
			DayOpenSinglePreSession = float.MinValue;
			DayCloseSinglePreSession = float.MinValue;
			DayHighSinglePostSession = float.MinValue;
			DayLowSinglePostSession = float.MaxValue;
			DayOpenSinglePostSession = float.MinValue;
			DayCloseSinglePostSession = float.MinValue;
			VWAPNum = 0;
			VWAPDen = 0;
			VWAP = 0;
			StartCandle = -1;
			SessionStartCandle = -1;
			EndCandle = 0;
			SessionEndCandle = 0;
			// -999 marks a coloring coordinate as unset, and ResetPrePostMarketColoring puts the
			// same marker back.
			ChartCoordPremarketColorStart = -999;
			ChartCoordPremarketColorEnd = -999;
			ChartCoordPostmarketColorStart = -999;
			ChartCoordPostmarketColorEnd = -999;
		}

		/// <summary>
		/// Negates the stored prices. For the whole day, high and low also swap: high 10 and low 8
		/// become high -8 and low -10. The session fields are only negated. Post-session values and
		/// VWAPDen are left as they are.
		/// </summary>
		public void Invert()
		{
			float dh = DayHighSingle;
			DayHighSingle = -DayLowSingle;
			DayLowSingle = -dh;
			DayOpenSingle = -DayOpenSingle;
			DayCloseSingle = -DayCloseSingle;
			DayHighSingleRegSession = -DayHighSingleRegSession;
			DayLowSingleRegSession = -DayLowSingleRegSession;
			DayOpenSingleRegSession = -DayOpenSingleRegSession;
			DayCloseSingleRegSession = -DayCloseSingleRegSession;
			DayHighSinglePreSession = -DayHighSinglePreSession;
			DayLowSinglePreSession = -DayLowSinglePreSession;
			DayOpenSinglePreSession = -DayOpenSinglePreSession;
			DayCloseSinglePreSession = -DayCloseSinglePreSession;
			VWAPNum = -VWAPNum;
			VWAP = -VWAP;
		}

		/// <summary>
		/// This joins 2 trade days into a single candlestick
		/// </summary>
		public void ExtendToRollover()
		{
			// Moves the end to Rollover. The chart end gets the same Offset, so ChartTo - OrigTo
			// still equals Offset.
			ChartTo = Rollover + Offset;
			OrigTo = Rollover;
			IsExtended = true;
		}

		public void ResetPrePostMarketColoring()
		{
			ChartCoordPremarketColorStart = -999;
			ChartCoordPremarketColorEnd = -999;
			ChartCoordPostmarketColorStart = -999;
			ChartCoordPostmarketColorEnd = -999;
		}

		/// <summary>
		/// The day, regular, pre and post sets are updated on their own, and each set whose flag is
		/// true gets the price. OnlyPreSession skips only the whole-day set. With ShouldInvert,
		/// high follows the smallest price and low the largest. A sentinel test is needed there
		/// because no price compares below float.MinValue. Example: prices 5 then 3 give high 5,
		/// then high 3.
		/// </summary>
		public void UpdateHighLow(float price, bool RegSession, bool PreSession, bool PostSession, Int64 QuoteTimeTicks, bool OnlyPreSession = false, bool ShouldInvert = false)
		{
			if (!OnlyPreSession)
			{
				if (ShouldInvert==false)
				{
					if (price > DayHighSingle)
					{
						DayHighSingle = price;
						DayHighX = QuoteTimeTicks;
					}
					if (price < DayLowSingle)
					{
						DayLowSingle = price;
						DayLowX = QuoteTimeTicks;
					}
				}
				else
				{
					if (DayHighSingle == float.MinValue || price < DayHighSingle)
					{
						DayHighSingle = price;
						DayHighX = QuoteTimeTicks;
					}
					if (DayLowSingle == float.MaxValue || price > DayLowSingle)
					{
						DayLowSingle = price;
						DayLowX = QuoteTimeTicks;
					}
				}

				// Open is written only while it still holds the sentinel. Close is always the
				// latest price.
				DayOpenSingle = DayOpenSingle == float.MinValue ? price : DayOpenSingle;
				DayCloseSingle = price;
			}

			if (RegSession)
			{
				if (ShouldInvert == false)
				{
					DayHighSingleRegSession = (price > DayHighSingleRegSession) ? price : DayHighSingleRegSession;
					DayLowSingleRegSession = (price < DayLowSingleRegSession) ? price : DayLowSingleRegSession;
				}
				else
				{
					DayHighSingleRegSession = (DayHighSingleRegSession == float.MinValue || price < DayHighSingleRegSession) ? price : DayHighSingleRegSession;
					DayLowSingleRegSession = (DayLowSingleRegSession == float.MaxValue || price > DayLowSingleRegSession) ? price : DayLowSingleRegSession;
				}
				DayOpenSingleRegSession = DayOpenSingleRegSession == float.MinValue ? price : DayOpenSingleRegSession;
				DayCloseSingleRegSession = price;
			}

			if (PreSession)
			{

				if (ShouldInvert == false)
				{
					DayHighSinglePreSession = (price > DayHighSinglePreSession) ? price : DayHighSinglePreSession;
					DayLowSinglePreSession = (price < DayLowSinglePreSession) ? price : DayLowSinglePreSession;
				}
				else
				{
					DayHighSinglePreSession = (DayHighSinglePreSession < price || DayHighSinglePreSession == float.MinValue) ? price : DayHighSinglePreSession;
					DayLowSinglePreSession = (DayLowSinglePreSession > price || DayLowSinglePreSession == float.MaxValue) ? price : DayLowSinglePreSession;
				}

				DayOpenSinglePreSession = DayOpenSinglePreSession == float.MinValue ? price : DayOpenSinglePreSession;
				DayCloseSinglePreSession = price;
			}

			if (PostSession)
			{
				if (ShouldInvert == false)
				{
					DayHighSinglePostSession = (price > DayHighSinglePostSession) ? price : DayHighSinglePostSession;
					DayLowSinglePostSession = (price < DayLowSinglePostSession) ? price : DayLowSinglePostSession;
				}
				else
				{
					DayHighSinglePostSession = (DayHighSinglePostSession < price || DayHighSinglePostSession == float.MinValue) ? price : DayHighSinglePostSession;
					DayLowSinglePostSession = (DayLowSinglePostSession > price || DayLowSinglePostSession == float.MaxValue) ? price : DayLowSinglePostSession;
				}

				DayOpenSinglePostSession = DayOpenSinglePostSession == float.MinValue ? price : DayOpenSinglePostSession;
				DayCloseSinglePostSession = price;
			}
		}

		public DateTime OrigFromDT
		{
			get => new DateTime(OrigFrom);
			set => OrigFrom = value.Ticks;
		}
		public DateTime OrigToDT
		{
			get => new DateTime(OrigTo);
			set => OrigTo = value.Ticks;
		}
		/// <summary>
		/// This is raw data, could be huge distortion due to spikes
		/// </summary>
		public double DayHigh
		{
			get => DayHighSingle.ToDouble();
		}

		/// <summary>
		/// This is raw data, could be huge distortion due to spikes
		/// </summary>
		public double DayLow
		{
			get => DayLowSingle.ToDouble();
		}

		public double DayOpen
		{
			get => DayOpenSingle.ToDouble();
		}

		public double DayClose
		{
			get => DayCloseSingle.ToDouble();
		}

		public double DayHighRegSession
		{
			get => DayHighSingleRegSession.ToDouble();
		}

		public double DayLowRegSession
		{
			get => DayLowSingleRegSession.ToDouble();
		}

		public double DayOpenRegSession
		{
			get => DayOpenSingleRegSession.ToDouble();
		}

		public double DayCloseRegSession
		{
			get => DayCloseSingleRegSession.ToDouble();
		}

		public double DayHighPreSession
		{
			get => DayHighSinglePreSession.ToDouble();
		}

		public double DayLowPreSession
		{
			get => DayLowSinglePreSession.ToDouble();
		}

		public double DayOpenPreSession
		{
			get => DayOpenSinglePreSession.ToDouble();
		}

		public double DayClosePreSession
		{
			get => DayCloseSinglePreSession.ToDouble();
		}


		public double DayHighPostSession
		{
			get => DayHighSinglePostSession.ToDouble();
		}

		public double DayLowPostSession
		{
			get => DayLowSinglePostSession.ToDouble();
		}

		public double DayOpenPostSession
		{
			get => DayOpenSinglePostSession.ToDouble();
		}

		public double DayClosePostSession
		{
			get => DayCloseSinglePostSession.ToDouble();
		}


		/// <summary>
		/// Returns -1 before OrigFrom, 1 after OrigTo and 0 inside, with both ends counted as
		/// inside. The test uses original ticks, not chart ticks.
		/// </summary>
		public int IsTimeInsideOffset(DateTime time)
		{
			if (time.Ticks < OrigFrom)
				return -1;
			if (time.Ticks > OrigTo)
				return 1;
			return 0;
		}

		/// <summary>
		/// Every time is shifted by a fixed -5 hours, and zero or minimum values are shown as
		/// DateTime.MinValue. These checks keep AddHours from going below tick zero, which would
		/// throw. A Rollover under 5 hours first gets one day added: 3h becomes 27h, then 22h.
		/// </summary>
		public string ForShow
		{
			get
			{
				DateTime rollover = new DateTime(Rollover);
				if (Rollover < 5 * TimeSpan.TicksPerHour)
					rollover = rollover.AddDays(1);
				rollover = rollover.AddHours(-5);
				return $"day #{DayNum}: Orig: {(OrigFromDT == DateTime.MinValue ? DateTime.MinValue : OrigFromDT.AddHours(-5))} - {(OrigToDT == DateTime.MinValue ? DateTime.MinValue : OrigToDT.AddHours(-5))}, offset: {new TimeSpan(Offset)}, Chart: {(ChartFrom == 0 ? DateTime.MinValue : new DateTime(ChartFrom).AddHours(-5))} - {(ChartTo == 0 ? DateTime.MinValue : new DateTime(ChartTo).AddHours(-5))}, session {(OrigSessionStart == 0 ? DateTime.MinValue : new DateTime(OrigSessionStart).AddHours(-5))} - {(OrigSessionEnd == 0 ? DateTime.MinValue : new DateTime(OrigSessionEnd).AddHours(-5))}, rollover {rollover}, real session {(RealSessionStart == 0L ? DateTime.MinValue : new DateTime(RealSessionStart).AddHours(-5))} - {(RealSessionEnd == 0L ? DateTime.MinValue : new DateTime(RealSessionEnd).AddHours(-5))}";
			}
		}

		/// <summary>
		/// This should be a global function.
		/// </summary>
		/// <param name="Offsets"></param>
		/// <param name="recIndex"></param>
		/// <param name="price"></param>
		/// <param name="QuoteTimeTicks"></param>
		/// <param name="withChartOffsets"></param>
		public static void UpdateHighLow(TimeOffset[] Offsets, int recIndex, float price, Int64 QuoteTimeTicks, bool withChartOffsets = false, bool ShouldInvert = false)
		{
			// This copy is only read for flags and bounds. The updates below go through
			// Offsets[...] so that they are kept.
			TimeOffset offs = Offsets[recIndex];

			// The session bounds are compared against the chart-shifted time only when
			// withChartOffsets is true. The stored time qTime is in original ticks either way.
			Int64 offstest = withChartOffsets ? offs.Offset : 0;
			Int64 qTime = QuoteTimeTicks - offstest;
			bool RegSession = true;
			bool PreSession = false;
			bool PostSession = false;

			// A quote is pre-market only on a StartDay record and only before the unadjusted
			// session start. It is post-market only on an EndDay record and at or after the
			// session end. Otherwise it is regular. Example: Offset 100, withChartOffsets, session
			// start 1000: a quote at 1050 is below 1100, so it is pre-market and stored at 950.
			if (offs.StartDay && QuoteTimeTicks < offs.OrigSessionStartUnadjusted + offstest)
			{
				RegSession = false;
				PreSession = true;
			}
			else if (offs.EndDay && QuoteTimeTicks >= offs.OrigSessionEndUnadjusted + offstest)
			{
				RegSession = false;
				PostSession = true;
			}

			Offsets[recIndex].UpdateHighLow(price, RegSession, PreSession, PostSession, qTime, false, ShouldInvert);

			// When this record does not end the day, the same quote also updates the next record.
			// If that one does not end the day either, it updates the one after, so at most three
			// records change. The Length checks stop the loop at the end of the array.
			if (recIndex < Offsets.Length - 1 && Offsets[recIndex].EndDay == false)
			{
				Offsets[recIndex + 1].UpdateHighLow(price, RegSession, PreSession, PostSession, qTime, false, ShouldInvert);
				if (recIndex < Offsets.Length - 2 && Offsets[recIndex + 1].EndDay == false)
				{
					Offsets[recIndex + 2].UpdateHighLow(price, RegSession, PreSession, PostSession, qTime, false, ShouldInvert);
				}
			}
		}
	}
}
