using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Util;
using PRIRONOR.Util.ServerShared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace PRIRONOR.Streamer
{
    /// <summary>
    /// What the streamer's loop works with: its thread, pausing, the symbol list, and the queued
    /// requests that each step of the loop sends through the script.
    /// </summary>
    public partial class Streamer
    {
        /// <summary>
        /// The sites whose access prompt was shown this session.
        /// </summary>
        private static readonly List<string> restrictedPromptedSites = new List<string>();
        private readonly ManualResetEventSlim _pauseit = new ManualResetEventSlim(false);
        private volatile bool _pauseRequested;
        private volatile bool _killit;
        private Thread _thread;
        private volatile StreamerStatus _status;
        private long _lastFailedRetryTime;
        private long _lastSubChanges;
        private int _lastSnapSent;
        private long _pauseSubChangesCount;
        private readonly bool supportsFundData;
        private readonly StreamerSymbolList _symlist;
        private readonly ConcurrentDictionary<string, ConcurrentQueue<string>> _requests = new ConcurrentDictionary<string, ConcurrentQueue<string>>();
        /// <summary>
        /// The refresh interval of each subscriber, in seconds, by its ID.
        /// </summary>
        private readonly ConcurrentDictionary<int, int> _subRefresh = new ConcurrentDictionary<int, int>();
        private int _lastSubID;

        public StreamerScript StreamerScript { get; private set; }
        public bool ForQuotes { get; set; }
        public bool ForTrading { get; set; }
        public bool IsTrading => ForTrading && TradeSiteInfo != null;
        /// <summary>
        /// Set once the streamer has reached the server; only such streamers are retried when suspended.
        /// </summary>
        public bool HasConnected { get; set; }
        public bool IsKilled => _killit;
        /// <summary>
        /// Quote streamers wait with their login while a layout loads; the account's login does not.
        /// </summary>
        public bool DelayLoginDuringLayout => ForQuotes && !InAppLogin;
        public SiteSettingsUser UserSiteInfo => MTSettings.Sites[StreamerID];
        /// <summary>
        /// The data of the symbols the server sent Level I quotes for, and of the symbols of its
        /// other data, by symbol. The lock of L1OtherSymbolsAndData guards both.
        /// </summary>
        public Dictionary<string, SymbolData> L1SymbolsAndData { get; } = new Dictionary<string, SymbolData>();
        public Dictionary<string, SymbolData> L1OtherSymbolsAndData { get; } = new Dictionary<string, SymbolData>();

        public StreamerStatus Status
        {
            get => _status;
            set
            {
                if (_status == value) return;
                _status = value;
                OnStatusChanged(new StatusChangedEventArgs(value));
            }
        }

        public bool InactivityLoginNeeded => StreamerScript.InactivityLoginTime > 0 && DateTime.UtcNow.Ticks - StreamerScript.LastActivityTimeTicks > StreamerScript.InactivityLoginTime;

        private void StartThread()
        {
            lock (_pauseit)
            {
                if (_thread != null) return;
                _thread = new Thread(Main) { IsBackground = true, Name = "Streamer " + StreamerID };
                _thread.Start();
            }
        }

        public void Pause()
        {
            _pauseRequested = true;
            _pauseit.Reset();
        }

        /// <summary>
        /// Lets the loop run on; a suspended streamer, or one whose login was refused, logs in again.
        /// </summary>
        public void Resume()
        {
            if (_state == StreamerStates.Suspended || _state == StreamerStates.INITIALIZED) State = StreamerStates.NotStarted;
            Status = StreamerStatus.Active;
            _pauseit.Set();
        }

        /// <summary>
        /// Ends the loop and closes the connection.
        /// </summary>
        public void Dispose()
        {
            _killit = true;
            _pauseit.Set();
            if (_thread != null && _thread != Thread.CurrentThread) _thread.Join(5000);
            StreamerScript.Disconnect();
        }

        #region Symbols and requests
        /// <summary>
        /// Subscribes a subscriber (subID) to a symbol's data of one kind.
        /// </summary>
        public void AddSymbol(string symbol, StreamerSymbolSubType sub, int subID = 0)
        {
            _symlist.Add(new StreamerSymbol(symbol, sub, subID), _state < StreamerStates.LoggedIn);
        }

        public void RemoveSymbol(string symbol, StreamerSymbolSubType sub, int subID = 0)
        {
            _symlist.Remove(symbol, sub, subID);
        }

        /// <summary>
        /// A new subscriber: its ID, for its AddSymbol calls. Its snapshots come every
        /// refreshInterval seconds, or at the script's fixed interval when that is longer.
        /// </summary>
        public int Subscribe(int refreshInterval)
        {
            int subID = Interlocked.Increment(ref _lastSubID);
            _subRefresh[subID] = refreshInterval;
            return subID;
        }

        /// <summary>
        /// Changes a subscriber's refresh interval (seconds) and the trading hours (timeframe ID)
        /// the streamer follows.
        /// </summary>
        public void ChangeRefresh(int subID, int refreshInterval, string timeFrameID)
        {
            _subRefresh[subID] = refreshInterval;
            if (!string.IsNullOrEmpty(timeFrameID) && timeFrameID != StreamerTimeframe?.ID) StreamerScript.StreamerTimeframe = new TimeFrame(timeFrameID);
        }

        /// <summary>
        /// The subscriber's snapshots come due at once.
        /// </summary>
        public void ForceRefresh(int subID)
        {
            _symlist.RefreshNow(subID);
        }

        /// <summary>
        /// A subscriber's refresh interval in milliseconds; 0 for one that did not subscribe.
        /// </summary>
        public int GetRefreshInterval(int subID)
        {
            return _subRefresh.TryGetValue(subID, out int seconds) ? seconds * 1000 : 0;
        }

        /// <summary>
        /// Asks the server for the symbol's past ticks.
        /// </summary>
        public void RequestBackfill(string symbol)
        {
            QueueRequest("BACKFILL", symbol);
        }

        /// <summary>
        /// Queues a request that the loop sends when its step comes: QUOTE, BACKFILL, CHAIN, NEWS,
        /// TRADE or FUND, with the command's arguments.
        /// </summary>
        public void QueueRequest(string command, string args)
        {
            _requests.GetOrAdd(command, c => new ConcurrentQueue<string>()).Enqueue(args);
        }

        /// <summary>
        /// A new connection subscribes everything again.
        /// </summary>
        internal void ResubscribeAll()
        {
            _symlist.ResetSent();
        }

        /// <summary>
        /// Sends the queued requests of one kind while the script has room for them; true when
        /// any was sent.
        /// </summary>
        private bool SendQueued(string command)
        {
            bool sent = false;
            if (!_requests.TryGetValue(command, out ConcurrentQueue<string> queue)) return false;
            while (StreamerScript.NumActiveControlRequests < StreamerScript.MaxConcurrentControlRequests && queue.TryPeek(out string args) && StreamerScript.SendRequest(command, args))
            {
                queue.TryDequeue(out args);
                sent = true;
            }
            return sent;
        }

        /// <summary>
        /// Sends the streamed subscriptions added and removed since the last call, unless
        /// PauseSubChanges holds them. New Level I symbols ask for a full quote (true).
        /// </summary>
        private bool DoStreamingSubChanges()
        {
            if (SubChangesPaused) return false;
            _symlist.TakeSubChanges(out List<StreamerSymbol> adds, out List<StreamerSymbol> removes);
            foreach (StreamerSymbol item in removes) StreamerScript.Unsubscribe(item);
            bool fullQuotes = false;
            foreach (StreamerSymbol item in adds)
            {
                StreamerScript.Subscribe(item);
                if (item.Sub != StreamerSymbolSubType.L1) continue;
                QueueRequest("QUOTE", item.Symbol);
                fullQuotes = true;
            }
            return fullQuotes;
        }

        private bool DoBackfills() { return SendQueued("BACKFILL"); }
        private void DoFullQuotes() { SendQueued("QUOTE"); }
        private void DoChainRequests() { SendQueued("CHAIN"); }
        private void DoNewsStoryRequests() { SendQueued("NEWS"); }
        private void DoTradeCommands() { SendQueued("TRADE"); }
        private void DoFundDataRequests() { SendQueued("FUND"); }

        /// <summary>
        /// Drops the script's requests that went unanswered too long.
        /// </summary>
        private void DoEvents()
        {
            StreamerScript.ExpireRequests();
        }
        #endregion

        #region Login checks and notifications
        private bool TradeStreamRequired()
        {
            return TradeStreamRequired(_symlist.GetSubscribedTypes());
        }

        /// <summary>
        /// A live trade stream is needed once something subscribes to the account's trade data.
        /// </summary>
        private bool TradeStreamRequired(StreamerSymbolSubTypeFlags subscribed)
        {
            return (subscribed & StreamerSymbolSubTypeFlags.TRADE) != 0;
        }

        /// <summary>
        /// A site the app does not list is a custom site, which the account must allow.
        /// </summary>
        private LoginFlags GetRequiredUserPermissions()
        {
            return MTSettings.CurrentApp.GetSite(StreamerID) == null ? LoginFlags.AllowCustomSite : LoginFlags.NONE;
        }

        private void CheckCUSTStreamer(string streamerID)
        {
            if (MTSettings.CurrentApp.GetSite(streamerID) == null && MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine($"StreamerID={streamerID}, InstanceID={InstanceID} is a custom site", LOGTags.INFO);
        }

        /// <summary>
        /// Tells the user, as a notification, what the streamer needs; LoginNeeded also starts a
        /// new login.
        /// </summary>
        public void ScriptNotify(StreamerNotify notify)
        {
            string title, message;
            switch (notify)
            {
                case StreamerNotify.Configure:
                    title = "Site keys missing";
                    message = "Enter the site's OAuth keys (CK, CS and AT) in its settings.";
                    break;
                case StreamerNotify.EventSubscriptionError:
                    title = "Connection error";
                    message = "The connection to the market-data server could not be set up; it is tried again.";
                    break;
                case StreamerNotify.LoginNeeded:
                    title = "Login needed";
                    message = "The site asks for a new login after inactivity.";
                    State = StreamerStates.NotStarted;
                    break;
                default:
                    title = "Login failed";
                    message = LastErrorMessage;
                    break;
            }
            ScriptPrompt.Notify(new ScriptPrompt.NotificationEventRec { StreamerID = StreamerID, EventID = notify.ToString(), Title = title, Message = message, CloseExisting = true });
        }
        #endregion
    }
}
