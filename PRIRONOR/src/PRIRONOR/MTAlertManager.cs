using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.TaskbarNotifier;
using PRIRONOR.Util;

namespace PRIRONOR
{
	/// <summary>
	/// The user's alerts, kept in the user's data, and a handler for each by its type. Every quote
	/// change (or backfill) of a symbol in SData goes to each handler: on the streamer's thread, or
	/// for a handler with DoAsyncUpdates in its own queue of calls. A trigger is logged and shown
	/// in a taskbar notification.
	/// </summary>
	public class MTAlertManager
	{
		private readonly List<MTAlertBase> _alerts = new List<MTAlertBase>();
		/// <summary>
		/// Each alert's handler (by alert ID) and the last of its queued calls.
		/// </summary>
		private readonly Dictionary<string, Tuple<MTAlertHandler, Task>> _handlers = new Dictionary<string, Tuple<MTAlertHandler, Task>>();

		public MTAlertManager(SData sdata)
		{
			sdata.SymbolChanged += SData_SymbolChanged;
		}

		/// <summary>
		/// The user's alert file, in the user's roaming data.
		/// </summary>
		public static string FileName => Path.Combine(MTSettings.UserRoamingDataPath, MTSettings.FileNameFromUserName(MTSettings.AppAccount?.Username) + "_Alerts.xml");

		public List<MTAlertBase> Alerts
		{
			get
			{
				lock (_alerts) return _alerts.ToList();
			}
		}

		/// <summary>
		/// Reads the user's alerts in place of those held and starts their handlers.
		/// </summary>
		public void Load()
		{
			List<MTAlertBase> saved = null;
			if (File.Exists(FileName))
			{
				try
				{
					using (FileStream stream = File.OpenRead(FileName))
						saved = (List<MTAlertBase>)new XmlSerializer(typeof(List<MTAlertBase>)).Deserialize(stream);
				}
				catch (InvalidOperationException)
				{
					// An unreadable file holds no alerts.
				}
			}
			lock (_alerts)
			{
				_alerts.Clear();
				Handlers().ForEach(h => h.DisarmAll());
				lock (_handlers) _handlers.Clear();
				foreach (MTAlertBase alert in saved ?? new List<MTAlertBase>())
				{
					_alerts.Add(alert);
					StartHandler(alert);
				}
			}
		}

		/// <summary>
		/// Writes the alerts to the user's alert file.
		/// </summary>
		public void Save()
		{
			Directory.CreateDirectory(MTSettings.UserRoamingDataPath);
			lock (_alerts)
			{
				using (FileStream stream = File.Create(FileName))
					new XmlSerializer(typeof(List<MTAlertBase>)).Serialize(stream, _alerts);
			}
		}

		/// <summary>
		/// Adds the alert (given an ID when it has none), starts its handler and saves the alerts.
		/// </summary>
		public void AddAlert(MTAlertBase alert)
		{
			if (string.IsNullOrEmpty(alert.ID)) alert.ID = MTUtil.GenerateShortID();
			lock (_alerts)
			{
				_alerts.Add(alert);
				StartHandler(alert);
			}
			Save();
		}

		/// <summary>
		/// Removes the alert and its handler, and saves the alerts; false when no alert has the ID.
		/// </summary>
		public bool RemoveAlert(string id)
		{
			lock (_alerts)
			{
				if (_alerts.RemoveAll(a => a.ID == id) == 0) return false;
				lock (_handlers)
				{
					if (_handlers.TryGetValue(id, out var entry)) entry.Item1.DisarmAll();
					_handlers.Remove(id);
				}
			}
			Save();
			return true;
		}

		/// <summary>
		/// Makes every handler forget what it keeps of the symbol.
		/// </summary>
		public void ClearCache(string symbol)
		{
			foreach (MTAlertHandler handler in Handlers())
				handler.ClearCache(symbol);
		}

		/// <summary>
		/// The alerts triggered since the start, oldest first (a chart shows its symbol's).
		/// </summary>
		public List<Charting.AlertLogEntry> Log
		{
			get
			{
				lock (_log) return _log.ToList();
			}
		}
		private readonly List<Charting.AlertLogEntry> _log = new List<Charting.AlertLogEntry>();

		/// <summary>
		/// Logs the trigger (in Log, at its quote's time) and shows it in a taskbar notification,
		/// from the main thread.
		/// </summary>
		public void AlertTriggered(MTAlertHandler handler, AlertTriggerPayload payload)
		{
			string text = string.Format("{0} {1}{2} at {3}", payload.Key, payload.AlertType, payload.Tag == null ? "" : " " + payload.Tag + " " + payload.RefValue, payload.TriggerValue);
			DateTime time = payload.TriggerQuote.QuoteTimeTicks == 0 ? DateTime.UtcNow : new DateTime(payload.TriggerQuote.QuoteTimeTicks * TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
			lock (_log) _log.Add(new Charting.AlertLogEntry { LogDT = time, Symbol = payload.Key, Desc = handler.AlertDef.Desc + ": " + text });
			Trace.WriteLine(string.Format("ALERT TRIGGERED: ID={0}, Alert={1}: {2}", handler.AlertID, handler.AlertDef.Desc, text), LOGTags.INFO);
			var tbne = new TBNotifyEventGeneral
			{
				NotifyTitle = "CYVAVEX - Alert: " + handler.AlertDef.Desc,
				NotifyContent = text,
				Payload = payload
			};
			MTSettings.CurrentApp.AddAction(() => NotifyManager.AddEvent(tbne), null, "AlertTrigged(ID=" + handler.AlertID + ")");
		}

		/// <summary>
		/// Creates the handler of the alert's type; an alert on a list is armed for each of its symbols.
		/// </summary>
		private void StartHandler(MTAlertBase alert)
		{
			MTAlertHandler handler;
			if ((alert.AlertType & (MTAlertType.PivotPointUp | MTAlertType.PivotPointDown)) != 0)
				handler = new MTAlertHandlerPivotPoint(this, alert);
			else if ((alert.AlertType & (MTAlertType.CrossingUpRangePercent | MTAlertType.CrossingDownRangePercent)) != 0)
				handler = new MTAlertHandlerCrossRange(this, alert);
			else
				return;
			if (alert.AlertCategory != MTAlertCategory.SingleSymbol)
				foreach (string symbol in (alert.GetSymbols() ?? "").Split(','))
					handler.ArmAlert(symbol.Trim());
			lock (_handlers) _handlers[alert.ID] = Tuple.Create(handler, Task.CompletedTask);
		}

		private List<MTAlertHandler> Handlers()
		{
			lock (_handlers) return _handlers.Values.Select(h => h.Item1).ToList();
		}

		private void SData_SymbolChanged(object sender, SymbolDataEventArgs e)
		{
			if (e.ChangeType == SymbolDataChangeType.Depth) return;
			var sdata = (SymbolData)sender;
			foreach (MTAlertHandler handler in Handlers())
			{
				if (handler.DoAsyncUpdates)
					Queue(handler, sdata, e, AlertUpdateResponse.Full);
				else
					Update(handler, sdata, e, AlertUpdateResponse.Full);
			}
		}

		/// <summary>
		/// Calls the handler, unless its alert was removed meanwhile; a recalc it hands back is
		/// queued, to be done with the alert check.
		/// </summary>
		private void Update(MTAlertHandler handler, SymbolData sdata, SymbolDataEventArgs e, AlertUpdateResponse callType)
		{
			if (!IsCurrent(handler)) return;
			try
			{
				if (handler.QuoteChanged(sdata, e, callType) == AlertUpdateResponse.QueueFullRecalcWAlerts)
					Queue(handler, sdata, e, AlertUpdateResponse.FullRecalcWAlerts);
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Exception, MTErrorObj.Severities.WARNING, MTErrorObj.Actions.LOG, null, null, ex, "ALERT " + handler.AlertID + " " + sdata.Symbol);
			}
		}

		/// <summary>
		/// Runs the call after the handler's queued calls, off the caller's thread.
		/// </summary>
		private void Queue(MTAlertHandler handler, SymbolData sdata, SymbolDataEventArgs e, AlertUpdateResponse callType)
		{
			lock (_handlers)
			{
				if (!IsCurrent(handler)) return;
				_handlers[handler.AlertID] = Tuple.Create(handler, _handlers[handler.AlertID].Item2.ContinueWith(t => Update(handler, sdata, e, callType)));
			}
		}

		private bool IsCurrent(MTAlertHandler handler)
		{
			lock (_handlers) return _handlers.TryGetValue(handler.AlertID, out var entry) && entry.Item1 == handler;
		}
	}
}
