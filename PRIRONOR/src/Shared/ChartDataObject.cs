using System;
using System.Collections.Generic;
using System.Linq;
using PRIRONOR.Charting;
using PRIRONOR.StoredData;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// A chart's data, built from a symbol's ticks in SData: its days (Offsets, Eastern calendar
	/// days, oldest to newest, the newest holding the latest tick), its bars (ChartCandles), of
	/// CandleSize each, or of CandleTicks ticks each on a tick chart, and its ticks (ChartTicks).
	/// Intraday time charts keep their times on a chart axis without the gaps between days: a
	/// day's chart time is its real (UTC) time plus the day's Offset. Unless built with
	/// noLiveUpdates, it follows the symbol's new ticks (Update) and raises DataChanged.
	/// </summary>
	public class ChartDataObject : IDisposable
	{
		/// <summary>
		/// The number of days the account may chart (0 = no limit).
		/// </summary>
		public static int NumDaysRestricted;

		private static readonly TimeZoneInfo Eastern = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
		private readonly bool _noLiveUpdates;
		private readonly List<long> _dayChartStart = new List<long>();
		private int _ticksRead;
		private int _lastCandleDay = -1;

		public ChartDataObject(string id, SymbolData symbol, bool noLiveUpdates)
		{
			ID = id;
			Symbol = symbol;
			_noLiveUpdates = noLiveUpdates;
			if (!noLiveUpdates) Symbol.Changed += Symbol_Changed;
		}

		public string ID { get; }
		public SymbolData Symbol { get; }
		public string TimeframeID { get; set; }
		public bool NeedsBidAsk { get; set; }
		/// <summary>
		/// How many of the latest days with ticks the chart holds.
		/// </summary>
		public int NumDays { get; set; } = 5;
		public MTChartType ChartType { get; set; }
		/// <summary>
		/// The length of a bar, in DateTime ticks.
		/// </summary>
		public long CandleSize { get; set; } = TimeSpan.TicksPerMinute;
		/// <summary>
		/// The ticks per bar of a tick chart; 0 for a chart of CandleSize bars.
		/// </summary>
		public int CandleTicks { get; set; }
		public ChartExtendedHoursDisplay ShowExtendedHours { get; set; }
		/// <summary>
		/// Keeps the real times on the chart axis, with the gaps between days.
		/// </summary>
		public bool ForceIgnoreBreaks { get; set; }
		public bool Killed { get; private set; }

		public TimeOffset[] Offsets { get; private set; } = new TimeOffset[0];
		public List<ChartCandle> ChartCandles { get; } = new List<ChartCandle>();
		/// <summary>
		/// The chart's ticks, their times moved onto the chart's time axis (milliseconds).
		/// </summary>
		public List<TickQuote> ChartTicks { get; } = new List<TickQuote>();
		/// <summary>
		/// When the data must be built again: the end of its newest day (DateTime ticks, UTC).
		/// </summary>
		public long NextFullRecalcTimeStamp { get; private set; }

		/// <summary>
		/// Whether the bottom axis is time (milliseconds of chart time); else it counts bars, as on
		/// tick charts and charts of daily bars.
		/// </summary>
		public bool ChartIsTimeBased => CandleTicks == 0 && CandleSize < TimeSpan.TicksPerDay;
		/// <summary>
		/// The bottom axis units one bar takes.
		/// </summary>
		public double XPerBar => ChartIsTimeBased ? CandleSize / (double)TimeSpan.TicksPerMillisecond : 1;
		/// <summary>
		/// The number of bars the chart holds.
		/// </summary>
		public int ElementCountSetting => ChartCandles.Count;
		/// <summary>
		/// The first bar shown.
		/// </summary>
		public int StartIndex { get; set; }
		/// <summary>
		/// Extra bottom axis units between bars, and half of it.
		/// </summary>
		public double BarSpace { get; set; }
		public double HalfBarSpace => BarSpace / 2;
		public bool HasLastBar => ChartCandles.Count > 0;

		/// <summary>
		/// Raised (on the streamer's thread) when the symbol has new ticks: for Update after a
		/// quote, for FullRecalc after a backfill.
		/// </summary>
		public event EventHandler<SymbolDataEventArgs> DataChanged;

		/// <summary>
		/// Builds the chart again from the symbol's ticks, keeping its latest NumDays days (no more
		/// than NumDaysRestricted when that is set).
		/// </summary>
		public void FullRecalc()
		{
			Offsets = new TimeOffset[0];
			_dayChartStart.Clear();
			ChartCandles.Clear();
			ChartTicks.Clear();
			_lastCandleDay = -1;
			var ticks = ReadTicks(0);
			int numDays = NumDaysRestricted > 0 ? Math.Min(NumDays, NumDaysRestricted) : NumDays;
			var days = ticks.Select(t => EasternDayStart(t.QuoteTimeTicks * TimeSpan.TicksPerMillisecond)).Distinct().OrderBy(d => d).ToList();
			long firstDay = days.Count > numDays ? days[days.Count - numDays] : long.MinValue;
			foreach (var tick in ticks)
				if (tick.QuoteTimeTicks * TimeSpan.TicksPerMillisecond >= firstDay) AddTick(tick);
		}

		/// <summary>
		/// Adds the symbol's ticks that came since the last build or update; true when one made a
		/// new bar.
		/// </summary>
		public bool Update()
		{
			if (Killed) return false;
			int count = ChartCandles.Count;
			foreach (var tick in ReadTicks(_ticksRead))
				AddTick(tick);
			return ChartCandles.Count != count;
		}

		/// <summary>
		/// The real (UTC) time of a chart time, both in DateTime ticks.
		/// </summary>
		public long ChartToOrig(long chartTicks)
		{
			for (int d = _dayChartStart.Count - 1; d > 0; d--)
				if (chartTicks >= _dayChartStart[d]) return chartTicks - Offsets[d].Offset;
			return Offsets.Length > 0 ? chartTicks - Offsets[0].Offset : chartTicks;
		}

		/// <summary>
		/// The real (UTC) time, in DateTime ticks, of a bottom axis value: a chart time in
		/// milliseconds, or a bar number (the bar's start) when the axis counts bars.
		/// </summary>
		public long ChartXToOrig(double x)
		{
			if (ChartIsTimeBased) return ChartToOrig((long)Math.Round(x) * TimeSpan.TicksPerMillisecond);
			if (ChartCandles.Count == 0) return 0;
			int index = Math.Max(0, Math.Min(ChartCandles.Count - 1, (int)Math.Round(x)));
			return ChartToOrig(ChartCandles[index].Timestamp * TimeSpan.TicksPerMillisecond);
		}

		/// <summary>
		/// The bottom axis value of a bar; past either end, one bar's units further per bar.
		/// </summary>
		public double IndexToX(int index)
		{
			if (!ChartIsTimeBased || ChartCandles.Count == 0) return index;
			if (index < 0) return ChartCandles[0].Timestamp + index * XPerBar;
			if (index >= ChartCandles.Count) return ChartCandles[ChartCandles.Count - 1].Timestamp + (index - ChartCandles.Count + 1) * XPerBar;
			return ChartCandles[index].Timestamp;
		}

		/// <summary>
		/// Stops following the symbol's ticks.
		/// </summary>
		public void Kill()
		{
			if (!Killed && !_noLiveUpdates) Symbol.Changed -= Symbol_Changed;
			Killed = true;
		}

		private void Symbol_Changed(object sender, SymbolDataEventArgs e)
		{
			if (e.ChangeType != SymbolDataChangeType.Depth) DataChanged?.Invoke(this, e);
		}

		public void Dispose()
		{
			Kill();
			ChartCandles.Clear();
			ChartTicks.Clear();
		}

		/// <summary>
		/// Adds a tick to its day, its bar and the chart's ticks. A filtered tick, one without a
		/// price and one older than the newest day are left out.
		/// </summary>
		private void AddTick(TickQuote tick)
		{
			if (tick.IsFilteredOrDeleted || tick.Price <= 0) return;
			long utc = tick.QuoteTimeTicks * TimeSpan.TicksPerMillisecond;
			double price = tick.Price.ToDouble(), size = tick.Size.ToDouble();
			int d = Offsets.Length - 1;
			if (d < 0 || utc > Offsets[d].OrigTo)
				d = StartDay(utc);
			else if (utc < Offsets[d].OrigFrom)
				return;
			long chartTicks = utc + Offsets[d].Offset;
			if (Offsets[d].FirstTick < 0) Offsets[d].FirstTick = ChartTicks.Count;
			Offsets[d].LastTick = ChartTicks.Count;
			tick.QuoteTimeTicks = chartTicks / TimeSpan.TicksPerMillisecond;
			ChartTicks.Add(tick);
			TimeOffset.UpdateHighLow(Offsets, d, (float)price, chartTicks, true);

			var last = ChartCandles.Count > 0 ? ChartCandles[ChartCandles.Count - 1] : null;
			long barStart = CandleTicks == 0 ? BarStart(utc, Offsets[d].OrigFrom) + Offsets[d].Offset : chartTicks;
			bool sameBar = last != null && _lastCandleDay == d && (CandleTicks == 0 ? last.Timestamp == barStart / TimeSpan.TicksPerMillisecond : last.NumTicks < CandleTicks);
			if (sameBar)
			{
				last.High = Math.Max(last.High, price);
				last.Low = Math.Min(last.Low, price);
				last.Close = price;
				last.Volume += size;
				last.NumTicks++;
				return;
			}
			ChartCandles.Add(new ChartCandle { Timestamp = barStart / TimeSpan.TicksPerMillisecond, Open = price, High = price, Low = price, Close = price, Volume = size, NumTicks = 1 });
			_lastCandleDay = d;
			if (Offsets[d].StartCandle < 0) Offsets[d].StartCandle = ChartCandles.Count - 1;
			Offsets[d].EndCandle = ChartCandles.Count - 1;
		}

		/// <summary>
		/// The start of the time bar holding the time, counting bars from the day's start.
		/// </summary>
		private long BarStart(long utc, long dayStart)
		{
			return dayStart + (utc - dayStart) / CandleSize * CandleSize;
		}

		/// <summary>
		/// Adds the Eastern day of the tick at utc, its regular session 9:30 to 16:00; on an
		/// intraday time chart (unless ForceIgnoreBreaks) its Offset puts its first bar one bar
		/// after the chart's last bar.
		/// </summary>
		private int StartDay(long utc)
		{
			long dayStart = EasternDayStart(utc);
			var date = TimeZoneInfo.ConvertTimeFromUtc(new DateTime(dayStart, DateTimeKind.Utc), Eastern).Date;
			long dayEnd = TimeZoneInfo.ConvertTimeToUtc(date.AddDays(1), Eastern).Ticks;
			long sessionStart = TimeZoneInfo.ConvertTimeToUtc(date.AddHours(9.5), Eastern).Ticks;
			long sessionEnd = TimeZoneInfo.ConvertTimeToUtc(date.AddHours(16), Eastern).Ticks;
			long firstBar = CandleTicks == 0 ? BarStart(utc, dayStart) : utc;
			long offset = 0;
			if (ChartIsTimeBased && !ForceIgnoreBreaks && ChartCandles.Count > 0)
				offset = ChartCandles[ChartCandles.Count - 1].Timestamp * TimeSpan.TicksPerMillisecond + CandleSize - firstBar;
			var offsets = Offsets;
			Array.Resize(ref offsets, offsets.Length + 1);
			offsets[offsets.Length - 1] = new TimeOffset(offsets.Length - 1, dayStart, dayEnd - 1, offset, true, true, sessionStart, sessionEnd, dayEnd);
			Offsets = offsets;
			_dayChartStart.Add(firstBar + offset);
			NextFullRecalcTimeStamp = dayEnd;
			return offsets.Length - 1;
		}

		private static long EasternDayStart(long utc)
		{
			var eastern = TimeZoneInfo.ConvertTimeFromUtc(new DateTime(utc, DateTimeKind.Utc), Eastern);
			return TimeZoneInfo.ConvertTimeToUtc(eastern.Date, Eastern).Ticks;
		}

		/// <summary>
		/// The symbol's ticks from index on, read under its lock.
		/// </summary>
		private List<TickQuote> ReadTicks(int from)
		{
			var ticks = new List<TickQuote>();
			Symbol.SymbolLock.EnterReadLock();
			try
			{
				for (int i = from; i < Symbol.NumTicks; i++) ticks.Add(Symbol.GetTick(i));
				_ticksRead = Symbol.NumTicks;
			}
			finally
			{
				Symbol.SymbolLock.ExitReadLock();
			}
			return ticks;
		}
	}
}
