using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRONOR.Streamer
{
	/// <summary>
	/// A streamer's subscriptions. Streamed ones wait until the loop sends them; those of a kind
	/// the script serves by snapshots come due every GetFixedRefreshInterval. Subscriptions added
	/// before the login wait in the idle list until IdleToAdd.
	/// </summary>
	public class StreamerSymbolList
	{
		private readonly Streamer _streamer;
		private readonly List<StreamerSymbol> _items = new List<StreamerSymbol>();
		private readonly List<StreamerSymbol> _idle = new List<StreamerSymbol>();
		private readonly List<StreamerSymbol> _removed = new List<StreamerSymbol>();

		public StreamerSymbolList(Streamer streamer)
		{
			_streamer = streamer;
		}

		public event EventHandler ListChanged;

		/// <summary>
		/// True while streamed subscriptions wait to be sent to or removed from the server.
		/// </summary>
		public bool Changed
		{
			get { lock (_items) return _removed.Count > 0 || _items.Exists(i => !i.Sent && i.SnapshotType == StreamerSymbolSubType.Unknown); }
		}

		/// <summary>
		/// The snapshot flag of a snapshot kind; None for the other kinds.
		/// </summary>
		public static StreamerSymbolSubTypeFlags SnapshotFlag(StreamerSymbolSubType subType)
		{
			switch (subType)
			{
				case StreamerSymbolSubType.SFrame: return StreamerSymbolSubTypeFlags.Snapshot;
				case StreamerSymbolSubType.SnapshotL1Change: return StreamerSymbolSubTypeFlags.SnapshotL1Change;
				case StreamerSymbolSubType.SnapshotSLbl: return StreamerSymbolSubTypeFlags.SnapshotSessionLabels;
				case StreamerSymbolSubType.SnapshotLUpd: return StreamerSymbolSubTypeFlags.SnapshotLastUpdated;
				default: return StreamerSymbolSubTypeFlags.None;
			}
		}

		private static StreamerSymbolSubTypeFlags SubFlag(StreamerSymbolSubType sub)
		{
			switch (sub)
			{
				case StreamerSymbolSubType.L1: return StreamerSymbolSubTypeFlags.LEVELI;
				case StreamerSymbolSubType.L2:
				case StreamerSymbolSubType.L2_L1only: return StreamerSymbolSubTypeFlags.LEVELII_BID;
				case StreamerSymbolSubType.TRADE: return StreamerSymbolSubTypeFlags.TRADE;
				default: return StreamerSymbolSubTypeFlags.None;
			}
		}

		/// <summary>
		/// Level I comes by SnapshotL1Change and Level II by SFrame snapshots when the script
		/// supports them; otherwise they are streamed.
		/// </summary>
		private StreamerSymbolSubType SnapshotTypeOf(StreamerSymbolSubType sub)
		{
			StreamerSymbolSubType kind = sub == StreamerSymbolSubType.L1 ? StreamerSymbolSubType.SnapshotL1Change
				: sub == StreamerSymbolSubType.L2 || sub == StreamerSymbolSubType.L2_L1only ? StreamerSymbolSubType.SFrame : StreamerSymbolSubType.Unknown;
			return (_streamer.SupportedSnapTypes & SnapshotFlag(kind)) != 0 ? kind : StreamerSymbolSubType.Unknown;
		}

		public void Add(StreamerSymbol item, bool idle)
		{
			lock (_items)
			{
				if (_items.Concat(_idle).Any(i => i.Symbol == item.Symbol && i.Sub == item.Sub && i.SubID == item.SubID)) return;
				item.SnapshotType = SnapshotTypeOf(item.Sub);
				(idle ? _idle : _items).Add(item);
			}
			if (!idle) ListChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Removes a subscriber's subscription; the server is told once no subscriber of the
		/// symbol's kind is left.
		/// </summary>
		public void Remove(string symbol, StreamerSymbolSubType sub, int subID)
		{
			lock (_items)
			{
				_idle.RemoveAll(i => i.Symbol == symbol && i.Sub == sub && i.SubID == subID);
				foreach (StreamerSymbol item in _items.FindAll(i => i.Symbol == symbol && i.Sub == sub && i.SubID == subID))
				{
					_items.Remove(item);
					if (item.Sent && !_items.Exists(i => i.Symbol == symbol && i.Sub == sub)) _removed.Add(item);
				}
			}
			ListChanged?.Invoke(this, EventArgs.Empty);
		}

		public void IdleToAdd()
		{
			lock (_items)
			{
				if (_idle.Count == 0) return;
				_items.AddRange(_idle);
				_idle.Clear();
			}
			ListChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Takes the streamed subscriptions to send, marking them sent, and those to remove.
		/// </summary>
		public void TakeSubChanges(out List<StreamerSymbol> adds, out List<StreamerSymbol> removes)
		{
			lock (_items)
			{
				adds = _items.FindAll(i => !i.Sent && i.SnapshotType == StreamerSymbolSubType.Unknown);
				adds.ForEach(i => i.Sent = true);
				removes = new List<StreamerSymbol>(_removed);
				_removed.Clear();
			}
		}

		/// <summary>
		/// After a new connection every streamed subscription is sent again and every snapshot
		/// is due at once.
		/// </summary>
		public void ResetSent()
		{
			lock (_items)
			{
				foreach (StreamerSymbol item in _items)
				{
					item.Sent = false;
					item.NextSnapshotTicks = 0;
				}
				_removed.Clear();
			}
		}

		public StreamerSymbolSubTypeFlags GetSubscribedTypes()
		{
			lock (_items) return _items.Aggregate(StreamerSymbolSubTypeFlags.None, (flags, i) => flags | SubFlag(i.Sub));
		}

		public int GetSnapshotListCount(StreamerSymbolSubType subType)
		{
			long now = DateTime.UtcNow.Ticks;
			lock (_items) return _items.Count(i => i.SnapshotType == subType && i.NextSnapshotTicks <= now);
		}

		/// <summary>
		/// Up to max of the subscriptions whose snapshot of the kind is due; each next comes due
		/// after the kind's fixed refresh interval, or its subscriber's when that is longer.
		/// </summary>
		public List<StreamerSymbol> GetSnapshotList(StreamerSymbolSubType subType, int max)
		{
			long now = DateTime.UtcNow.Ticks;
			int fixedInterval = _streamer.GetFixedRefreshInterval(subType);
			lock (_items)
			{
				List<StreamerSymbol> due = _items.Where(i => i.SnapshotType == subType && i.NextSnapshotTicks <= now).Take(max).ToList();
				due.ForEach(i => i.NextSnapshotTicks = now + Math.Max(fixedInterval, _streamer.GetRefreshInterval(i.SubID)) * TimeSpan.TicksPerMillisecond);
				return due;
			}
		}

		/// <summary>
		/// The snapshots of a subscriber's subscriptions come due at once.
		/// </summary>
		public void RefreshNow(int subID)
		{
			lock (_items)
				foreach (StreamerSymbol item in _items.Where(i => i.SubID == subID))
					item.NextSnapshotTicks = 0;
		}

		public bool HasSubSymbol(string symbol, StreamerSymbolSubTypeFlags flags, int subID)
		{
			lock (_items) return _items.Exists(i => i.Symbol == symbol && i.SubID == subID && ((SubFlag(i.Sub) | SnapshotFlag(i.SnapshotType)) & flags) != 0);
		}
	}
}
