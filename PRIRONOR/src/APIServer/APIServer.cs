/*
 * Serves client requests that arrive as queue items in XML or JSON. Each request is parsed into a
 * JObject and handed, by its case-insensitive "cmd", to a handler in _commands, and every reply is
 * queued on APICommQueue.OutMessage under the request's session and reqID. Sessions are added to
 * _sessions when they open and removed when they close, so a handler may find its caller already
 * gone. StartServer replaces any running server and subscribes it to the trade manager's balance,
 * transaction and position events; StopServer undoes this. Those events reach only the sessions
 * whose TradingStreamers hold the event's account key, which ProcessStartTradingAccount fills in.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using Newtonsoft.Json.Linq;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR.APIServer
{
    /// <summary>
    /// The local API server: its sessions, the dispatcher that gives each request (its "cmd") to
    /// its Process handler, and the trading reports sent to the sessions that started the account.
    /// </summary>
    public partial class APIServer
    {
        /// <summary>
        /// Keyed by session ID. Its Values property gives a snapshot, so the trade event loops can
        /// enumerate it while sessions open and close.
        /// </summary>
        private readonly ConcurrentDictionary<long, APIServerSession> _sessions = new ConcurrentDictionary<long, APIServerSession>();
        /// <summary>
        /// Maps a command name to its handler, which takes (cmd, reqID, item, JSON); it is filled
        /// only in the constructor.
        /// </summary>
        private readonly Dictionary<string, Action<string, string, CommQueueItem, JObject>> _commands;

        /// <summary>
        /// The running API server; null when none runs.
        /// </summary>
        public static APIServer CurrentServer { get; private set; }

        /// <summary>
        /// Lookup ignores case, so a request with cmd "getbalances" reaches ProcessGetBalances. The
        /// last argument of ProcessSendTrade is true for NewOrder and false for ModifyOrder.
        /// </summary>
        public APIServer()
        {
            // The command names are the handlers' names without "Process"; NewOrder and ModifyOrder both go to ProcessSendTrade.
            _commands = new Dictionary<string, Action<string, string, CommQueueItem, JObject>>(StringComparer.OrdinalIgnoreCase)
            {
                { "SetLimitToCloseExpireTime", ProcessSetLimitToCloseExpireTime },
                { "GetLimitToCloseExpireTime", ProcessGetLimitToCloseExpireTime },
                { "SetLinkedSymbol", ProcessSetLinkedSymbol },
                { "GetLinkedSymbol", ProcessGetLinkedSymbol },
                { "GetPortSnapshot", ProcessGetPortSnapshot },
                { "GetSymbolSnapshot", ProcessGetSymbolSnapshot },
                { "AddToPort", ProcessAddToPort },
                { "RemoveFromPort", ProcessRemoveFromPort },
                { "EnumDataStreamers", ProcessEnumDataStreamers },
                { "StartTradingAccount", ProcessStartTradingAccount },
                { "GetBalances", ProcessGetBalances },
                { "GetTransactions", ProcessGetTransactions },
                { "GetPositions", ProcessGetPositions },
                { "NewOrder", (cmd, reqID, item, JSON) => ProcessSendTrade(cmd, reqID, item, JSON, true) },
                { "ModifyOrder", (cmd, reqID, item, JSON) => ProcessSendTrade(cmd, reqID, item, JSON, false) },
            };
        }

        /// <summary>
        /// Starts the server at the port (in place of one running) as CurrentServer.
        /// </summary>
        public static APIServer StartServer(int port)
        {
            // The old server is unsubscribed and stopped first; otherwise it would keep receiving
            // trade events next to the new one.
            StopServer();
            var server = new APIServer();
            server.Start(port);
            // Subscriptions are made only after Start, and CurrentServer is set last, so callers
            // see the server only once it is started and subscribed.
            MTTradeManager.Current.BalancesChanged += server.Trade_BalancesChanged;
            MTTradeManager.Current.TransactionsChanged += server.Trade_TransactionsChanged;
            MTTradeManager.Current.PositionsChanged += server.Trade_PositionsChanged;
            CurrentServer = server;
            return server;
        }

        public static void StopServer()
        {
            APIServer server = CurrentServer;
            // With no server running there is nothing to undo, so calling StopServer twice is
            // harmless.
            if (server == null) return;
            // Cleared before unsubscribing and stopping, so CurrentServer never returns a server
            // that is being stopped.
            CurrentServer = null;
            MTTradeManager.Current.BalancesChanged -= server.Trade_BalancesChanged;
            MTTradeManager.Current.TransactionsChanged -= server.Trade_TransactionsChanged;
            MTTradeManager.Current.PositionsChanged -= server.Trade_PositionsChanged;
            server.Stop();
        }

        /// <summary>
        /// Sends a window's report (MTContentWindow.SendInfoToAPI) to every client.
        /// </summary>
        public void SendInfoToAPI(JObject json)
        {
            // The report goes out as JSON with cmd "WindowInfo", status OK and no reqID, since it
            // answers no request.
            APICommQueue.OutMessage.Add(new CommQueueItem(false, 0, JSONResponse(false, "WindowInfo", "OK", HttpStatusCode.OK, json, null), true));
        }

        protected override void OnSessionOpened(long sessionID)
        {
            // The indexer is used, so a reused session ID replaces the earlier session object.
            _sessions[sessionID] = new APIServerSession(this, sessionID);
        }

        protected override void OnSessionClosed(long sessionID)
        {
            // Removing an ID that is already gone is not an error. Handlers still running for this
            // session then get false from GetServerSession.
            _sessions.TryRemove(sessionID, out _);
        }

        /// <summary>
        /// Gives the request to the handler its "cmd" names; a payload with "Command" (an Order,
        /// Cancel or Flatten key) is checked by CheckKeyJSON and sent back checked. An unknown
        /// command, an unreadable request and whatever a handler throws get a "fail" reply.
        /// </summary>
        protected override void ProcessItem(CommQueueItem item)
        {
            // These start as null so the catch block can still reply when parsing fails; cmd then
            // stays null in the reply.
            string cmd = null, reqID = null;
            JObject JSON = null;
            try
            {
                // XML is converted first so that every handler sees the same JObject form.
                JSON = item.IsXML ? XMLToJSON(item.Message) : ParseJSON(item.Message);
                cmd = JSONUtil.GetJPropertyString(JSON, "cmd", "");
                reqID = JSONUtil.GetJPropertyString(JSON, "reqID", null);
                // Records the format of the session's most recent request on the session.
                if (_sessions.TryGetValue(item.SessionID, out APIServerSession S))
                    S.IsXML = item.IsXML;
                // A "Command" key takes precedence, so such a request never reaches a handler even
                // if its cmd names one.
                if (JSON.ContainsKey("Command"))
                {
                    // Null means the check passed. The OK reply echoes JSON["Command"]; otherwise
                    // the error text goes back with status 400.
                    string error = CheckKeyJSON(JSON, reqID);
                    if (error == null)
                        APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", HttpStatusCode.OK, JSON["Command"], reqID), false));
                    else
                        APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, error, reqID), false));
                }
                else if (_commands.TryGetValue(cmd, out var handler))
                    handler(cmd, reqID, item, JSON);
                else
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, "unknown command " + cmd, reqID), false));
            }
            catch (Exception ex)
            {
                if (MTLogging.Level(1)) Trace.WriteLine($"API REQUEST FAILED: {item.Message}: {ex.Message}", LOGTags.INFO);
                // The status shows how far the request got. If JSON is still null, parsing threw
                // and the reply is 400 "unreadable request: ...". If JSON was parsed, the check or
                // a handler threw and the reply is 500 "request failed: ...".
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", JSON == null ? HttpStatusCode.BadRequest : HttpStatusCode.InternalServerError,
                    (JSON == null ? "unreadable request: " : "request failed: ") + ex.Message, reqID), false));
            }
        }

        /// <summary>
        /// The session of the connection; false (logged) when it has closed.
        /// </summary>
        private bool GetServerSession(string callerName, long sessionID, JObject JSON, out APIServerSession S)
        {
            // On failure TryGetValue leaves S null, and the caller's name and the request are
            // logged.
            if (_sessions.TryGetValue(sessionID, out S)) return true;
            if (MTLogging.Level(1)) Trace.WriteLine($"{callerName}: session {sessionID} has closed: {JSON}", LOGTags.INFO);
            return false;
        }

        private string GetCURRENTPortID()
        {
            return MTSettings.Portfolios.CurrentPortID;
        }

        /// <summary>
        /// Starts the trading account for this session: its balances, orders and positions are sent
        /// to it from now on, and it may trade in it.
        /// </summary>
        private void ProcessStartTradingAccount(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            // A closed session gets no reply at all.
            if (!GetServerSession("ProcessStartTradingAccount", item.SessionID, JSON, out APIServerSession S))
                return;
            string e;
            // HasParameters returns null when accountKey is present; otherwise its text is sent
            // back as a 400.
            if ((e = HasParameters("accountKey", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, e, reqID), false));
                return;
            }
            var accountKey = JSONUtil.GetJPropertyString(JSON, "accountKey", null);
            PRIRONOR.Streamer.Streamer Ts = MTTradeManager.Current.GetTradeStreamer(accountKey, true, false);
            // An account key the trade manager cannot resolve is answered with 404 "invalid
            // accountKey " plus the key.
            if (Ts == null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.NotFound, "invalid accountKey " + accountKey, reqID), false));
                return;
            }
            // The trade event handlers read TradingStreamers under the same lock. Because the OK
            // is queued inside the lock, any report for this account that waits on the lock is
            // queued after it.
            lock (S)
            {
                // The indexer is used, so starting the same account twice just replaces its
                // streamer.
                S.TradingStreamers[accountKey] = Ts;
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", HttpStatusCode.OK, "Trading account " + accountKey + " started", reqID), false));
            }
        }

        /// <summary>
        /// Pushes the balances to each session that started this account, checking each session
        /// under its own lock. The EventArgsWithReqID has null values because the push answers no
        /// request.
        /// </summary>
        private void Trade_BalancesChanged(MTTradeBalances balances)
        {
            // The loop works on a snapshot, so a session that opens during it misses this report.
            foreach (APIServerSession S in _sessions.Values)
                lock (S)
                {
                    if (S.TradingStreamers.ContainsKey(balances.AccountKey))
                        S.BalancesChanged(balances, new APIServerSession.EventArgsWithReqID(null, null));
                }
        }

        /// <summary>
        /// Forwards order and transaction changes the same way as Trade_BalancesChanged: only to
        /// sessions holding the account key, and with no reqID.
        /// </summary>
        private void Trade_TransactionsChanged(MTTradeTransactions transactions)
        {
            foreach (APIServerSession S in _sessions.Values)
                lock (S)
                {
                    if (S.TradingStreamers.ContainsKey(transactions.AccountKey))
                        S.TransactionsChanged(transactions, new APIServerSession.EventArgsWithReqID(null, null));
                }
        }

        /// <summary>
        /// Forwards position changes to the sessions that started the account, under each session's
        /// lock and with no reqID.
        /// </summary>
        private void Trade_PositionsChanged(MTTradePositions positions)
        {
            foreach (APIServerSession S in _sessions.Values)
                lock (S)
                {
                    if (S.TradingStreamers.ContainsKey(positions.AccountKey))
                        S.PositionsChanged(positions, new APIServerSession.EventArgsWithReqID(null, null));
                }
        }
    }
}
