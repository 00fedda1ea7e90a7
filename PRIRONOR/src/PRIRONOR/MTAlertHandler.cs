using System;
using System.Collections.Generic;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;

namespace PRIRONOR
{
	/// <summary>
	/// The base of the handlers MTAlertManager creates for its alerts: the symbols an alert is
	/// armed for, the price it follows, and when it may trigger.
	/// </summary>
	public abstract class MTAlertHandler
	{
		private static readonly TimeZoneInfo Eastern = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
		private readonly HashSet<string> _armed = new HashSet<string>();
		private int _subID;

		protected MTAlertHandler(MTAlertManager newManager, MTAlertBase newAlertDef)
		{
			AlertManager = newManager;
			AlertDef = newAlertDef;
		}

		public MTAlertManager AlertManager { get; }
		public MTAlertBase AlertDef { get; }
		public string AlertID => AlertDef.ID;
		/// <summary>
		/// The manager calls QuoteChanged off the streamer's thread, one call after the other.
		/// </summary>
		public bool DoAsyncUpdates { get; protected set; }
		/// <summary>
		/// The first Level I site's streamer, which the alert's armed symbols are subscribed at.
		/// </summary>
		protected Streamer.Streamer DataStreamer { get; private set; }

		/// <summary>
		/// Arms the alert for a symbol, so its quote changes may trigger it: the alert subscribes
		/// the symbol's Level I quotes at the data streamer.
		/// </summary>
		public virtual void ArmAlert(string key)
		{
			if (string.IsNullOrWhiteSpace(key)) return;
			lock (_armed)
			{
				_armed.Add(key);
				if (DataStreamer == null)
				{
					DataStreamer = MTSettings.CurrentApp.StreamSys.GetStreamer(MTSettings.CurrentApp.GetSiteList(StreamerSymbolSubType.L1)[0].ID, null, null, false, "Alerts");
					_subID = DataStreamer.Subscribe(0);
				}
				DataStreamer.AddSymbol(key, StreamerSymbolSubType.L1, _subID);
			}
		}

		/// <summary>
		/// Disarms the alert for all its symbols and ends their subscriptions.
		/// </summary>
		public void DisarmAll()
		{
			lock (_armed)
			{
				foreach (string key in _armed) DataStreamer.RemoveSymbol(key, StreamerSymbolSubType.L1, _subID);
				_armed.Clear();
			}
		}

		/// <summary>
		/// Forgets what the handler keeps of the symbol (key).
		/// </summary>
		public abstract void ClearCache(string key);

		public abstract AlertUpdateResponse QuoteChanged(SymbolData dataSource, SymbolDataEventArgs e, AlertUpdateResponse callType);

		/// <summary>
		/// Whether the alert is armed for the symbol.
		/// </summary>
		public bool CanTrigger(string symbol)
		{
			lock (_armed) return _armed.Contains(symbol);
		}

		/// <summary>
		/// The symbol's current price the alert follows (AlertFlags).
		/// </summary>
		public double ActionPrice(SymbolData sdata)
		{
			return BasedOn(sdata.Bid, sdata.Ask, sdata.Last);
		}

		/// <summary>
		/// The price the alert follows, of a tick.
		/// </summary>
		public double HistPrice(TickQuote tick)
		{
			return BasedOn(tick.Bid, tick.Ask, tick.Price);
		}

		private double BasedOn(double bid, double ask, double last)
		{
			switch (AlertDef.AlertFlags & MTAlertFlags.BasedOnMASK)
			{
				case MTAlertFlags.BasedOnBID:
					return bid;
				case MTAlertFlags.BasedOnASK:
					return ask;
				case MTAlertFlags.BasedOnLAST:
					return last;
				default:
					// The last trade, kept inside the spread; without an ask only the bid bounds it.
					double price = Math.Max(bid, last);
					return ask != 0 ? Math.Min(ask, price) : price;
			}
		}

		/// <summary>
		/// Whether the symbol has market quotes to alert on (a portfolio symbol is priced by its
		/// portfolio).
		/// </summary>
		public bool IsAlertableSymbol(SymbolData sdata)
		{
			return !sdata.IsPortfolio;
		}

		/// <summary>
		/// Whether the symbol's last quote came in the regular session, 9:30 to 16:00 Eastern.
		/// </summary>
		public bool IsRTH(string symbol)
		{
			SymbolData sdata = MTSettings.CurrentApp.SDATA.FindSymbolItem(symbol);
			var eastern = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(sdata.TimeStamp, DateTimeKind.Utc), Eastern).TimeOfDay;
			return eastern >= new TimeSpan(9, 30, 0) && eastern < new TimeSpan(16, 0, 0);
		}
	}
}
