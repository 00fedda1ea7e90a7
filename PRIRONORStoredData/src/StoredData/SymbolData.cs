using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRIRONOR.StoredData
{
	/// <summary>
	/// A symbol's quote data, its ticks and its Level II depth; the switches below change how it
	/// is checked when merged.
	/// </summary>
	public class SymbolData : SymbolPersistentData
	{
		public static bool CHECK_PremarketGap;
		public static bool ValidateMergeData;
		private readonly List<TickQuote> _ticks = new List<TickQuote>();
		private readonly List<DepthLevel> _bids = new List<DepthLevel>();
		private readonly List<DepthLevel> _asks = new List<DepthLevel>();

		public SymbolData(string sym)
			: base(sym)
		{
		}

		/// <summary>
		/// Guards the quote fields, the ticks and the depth. Readers hold the read lock around
		/// NumTicks and GetTick, so that the ticks do not change between the two.
		/// </summary>
		[JsonIgnore]
		public ReaderWriterLockSlim SymbolLock { get; } = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		/// <summary>
		/// Raised through SData.OnSymbolChanged on each update of the symbol.
		/// </summary>
		public event EventHandler<SymbolDataEventArgs> Changed;

		public int NumTicks
		{
			get { return _ticks.Count; }
		}

		/// <summary>
		/// The tick at index 0 (oldest) to NumTicks - 1 (newest).
		/// </summary>
		public TickQuote GetTick(int index)
		{
			return _ticks[index];
		}

		/// <summary>
		/// The newest tick; an empty tick when there is none.
		/// </summary>
		public TickQuote GetLastTick()
		{
			SymbolLock.EnterReadLock();
			try
			{
				return _ticks.Count == 0 ? new TickQuote() : _ticks[_ticks.Count - 1];
			}
			finally
			{
				SymbolLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Appends a streamed tick. A tick older than the last one, or one repeating it, is not
		/// added (false).
		/// </summary>
		public bool AddTick(TickQuote tick)
		{
			SymbolLock.EnterWriteLock();
			try
			{
				if (_ticks.Count > 0)
				{
					TickQuote last = _ticks[_ticks.Count - 1];
					if (tick.QuoteTimeTicks < last.QuoteTimeTicks) return false;
					if (tick.QuoteTimeTicks == last.QuoteTimeTicks && tick.Price == last.Price && tick.Bid == last.Bid && tick.Ask == last.Ask) return false;
				}
				_ticks.Add(tick);
				return true;
			}
			finally
			{
				SymbolLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Merges backfilled ticks, oldest first: they replace the stored ticks of their time range.
		/// </summary>
		public void MergeTicks(IList<TickQuote> ticks)
		{
			if (ticks.Count == 0) return;
			SymbolLock.EnterWriteLock();
			try
			{
				long from = ticks[0].QuoteTimeTicks, to = ticks[ticks.Count - 1].QuoteTimeTicks;
				int start = _ticks.FindIndex(t => t.QuoteTimeTicks >= from);
				if (start < 0) start = _ticks.Count;
				int end = _ticks.FindIndex(start, t => t.QuoteTimeTicks > to);
				if (end < 0) end = _ticks.Count;
				_ticks.RemoveRange(start, end - start);
				_ticks.InsertRange(start, ticks);
			}
			finally
			{
				SymbolLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// The bid levels from the highest price, or the ask levels from the lowest.
		/// </summary>
		public DepthLevel[] GetDepth(bool bids)
		{
			SymbolLock.EnterReadLock();
			try
			{
				return (bids ? _bids : _asks).ToArray();
			}
			finally
			{
				SymbolLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Sets a participant's size at a price on one side; a size of 0 removes the level.
		/// </summary>
		public void SetDepthLevel(bool bid, DepthLevel level)
		{
			SymbolLock.EnterWriteLock();
			try
			{
				List<DepthLevel> side = bid ? _bids : _asks;
				side.RemoveAll(l => l.Price == level.Price && l.MMID == level.MMID);
				if (level.Size <= 0) return;
				int index = side.FindIndex(l => bid ? l.Price < level.Price : l.Price > level.Price);
				side.Insert(index < 0 ? side.Count : index, level);
			}
			finally
			{
				SymbolLock.ExitWriteLock();
			}
		}

		public void ClearDepth()
		{
			SymbolLock.EnterWriteLock();
			try
			{
				_bids.Clear();
				_asks.Clear();
			}
			finally
			{
				SymbolLock.ExitWriteLock();
			}
		}

		internal void OnChanged(SymbolDataEventArgs e)
		{
			Changed?.Invoke(this, e);
		}

		/// <summary>
		/// The record as JSON: its public values by name, written by the serializer given (the
		/// default one for null).
		/// </summary>
		public JObject GetJSON(JsonSerializer serializer)
		{
			return JObject.FromObject(this, serializer ?? JsonSerializer.CreateDefault());
		}

		/// <summary>
		/// The last price's change from the previous close; 0 while either is not known.
		/// </summary>
		public double Change => Last != 0 && PrevCloseRaw != 0 ? Last - PrevCloseRaw : 0;
	}
}
