/*
 * Handlers for API requests that edit portfolios, list data streamers, read balances, transactions
 * and positions of a trading account, send new or modified orders, and validate command JSON. Each
 * Process method checks its JSON parameters step by step. On the first failure it queues one
 * "fail" response on APICommQueue.OutMessage and returns. The reply is addressed by the request's
 * session ID, keeps the request's IsXML flag and echoes reqID. The trading handlers first resolve
 * the caller's APIServerSession, then, under a lock on that session, check that the account's
 * trade streamer was started in it. They answer either through the session's change methods or
 * with a direct reply. CheckKeyJSON returns null when the command JSON is acceptable and an error
 * text otherwise, and it stamps reqID into the JSON as it goes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;
using Newtonsoft.Json;

namespace PRIRONOR.APIServer
{
    public partial class APIServer : APIBaseServer
    {
        /// <summary>
        /// Creates a portfolio or updates an existing one from the JSON, then merges in detailed
        /// entries from "items" and bare symbols from "sym". At least one of "items" or "sym" must
        /// be present.
        /// </summary>
        private void ProcessAddToPort(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            if (!JSON.ContainsKey("items") && !JSON.ContainsKey("sym"))
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, "Missing parameters: needs syms or items", reqID), false));
                return;
            }
            // A missing portID is only allowed when "new" is true; a fresh ID is generated for it
            // further down.
            string portID = JSONUtil.GetJPropertyString(JSON, "portID", null);
            bool IsNew = JSONUtil.GetJPropertyBoolean(JSON, "new", false);

            if (string.IsNullOrEmpty(portID) && !IsNew)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, "need portID if not new", reqID), false));
                return;
            }
            if (portID.EqualsInvariantIgnoreCase("current") && IsNew)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, "cannot use current portID when new",
                    reqID), false));
                return;
            }

            PortfolioBase portfolio = null;
            // The literal "current", in any letter case, is swapped for the ID returned by
            // GetCURRENTPortID before any lookup. The check above has already refused it together
            // with "new".
            if (portID.EqualsInvariantIgnoreCase("current"))
                portID = GetCURRENTPortID();
            if (IsNew)
            {
                // A new portfolio must not reuse an ID that is already present in
                // MTSettings.Portfolios.
                if (!string.IsNullOrEmpty(portID) && MTSettings.Portfolios.TryGetValue(portID, out portfolio))
                {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, "portfolio " + portID + " already exists", reqID), false));
                    return;
                }
                if (string.IsNullOrEmpty(portID))
                {
                    // Short IDs are drawn, trimmed and upper-cased until one is found that no
                    // portfolio uses. A collision just draws again.
                    do
                    {
                        portID = MTUtil.GenerateShortID().Trim().ToUpperInvariant();
                    } while (MTSettings.Portfolios.TryGetValue(portID, out portfolio));
                }
                var name = JSONUtil.GetJPropertyString(JSON, "name", null);
                if (string.IsNullOrEmpty(name))
                    name = "***New Portfolio from API***";
                // New portfolios are always PortfolioSimple. They are registered in
                // MTSettings.Portfolios before any item is added to them.
                portfolio = new PortfolioSimple(name);
                portfolio.PortID = portID;
                MTSettings.Portfolios.Add(portfolio);
            }
            else
            {
                if (string.IsNullOrEmpty(portID))
                {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest,
                        "need portID of existing portfolio (or specify new parameter)", reqID), false));
                    return;
                }
                if (!MTSettings.Portfolios.TryGetValue(portID, out portfolio))
                {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, "portfolio " + portID + " does not exist", reqID), false));
                    return;
                }
                // For an existing portfolio the name is only replaced when a non-empty "name" is
                // sent; otherwise the old name stays.
                var name = JSONUtil.GetJPropertyString(JSON, "name", null);
                if (!string.IsNullOrEmpty(name))
                    portfolio.Name = name;
            }
            var items = JSON["items"];
            if (items != null)
            {
                // "items" must be a JSON array. Any other token type rejects the whole request,
                // even though a new portfolio may already have been registered above.
                if (!(items is JArray))
                {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest,
                        "items needs to be an array", reqID), false));
                    return;
                }
                foreach (JObject jo in items.Select(t => t as JObject))
                {
                    // Null and non-object entries are skipped.
                    if (jo == null)
                        continue;
                    // Each item object is matched to an existing entry by itemID. A match is
                    // overwritten in place; otherwise a new entry is appended.
                    var itemID = JSONUtil.GetJPropertyString(jo, "itemID", null);
                    bool found = false;
                    // The cast requires the portfolio to be a PortfolioSimple so that its
                    // SymbolList can be searched.
                    foreach (PortItem pi in ((PortfolioSimple)portfolio).SymbolList)
                    {
                        if (pi.ItemID == itemID)
                        {
                            // Only the first symbol parsed from "sym" is used. "---" is stored
                            // when nothing parses; for example, "sym":"IBM,MSFT" yields IBM if the
                            // parser splits on commas.
                            var symbols = MTUtil.ParseSymbolsToArray(JSONUtil.GetJPropertyString(jo, "sym", null));
                            pi.Symbol = (symbols != null && symbols.Length > 0) ? symbols[0] : "---";
                            // Every field is overwritten, so a property left out of the item
                            // object takes whatever the JSONUtil getter returns when the key is
                            // absent, not the old value.
                            pi.QTY = JSONUtil.GetJPropertyDouble(jo, "qty");
                            pi.Paid = JSONUtil.GetJPropertyDouble(jo, "paid");
                            pi.Comm = JSONUtil.GetJPropertyDouble(jo, "comm");
                            pi.Note = JSONUtil.GetJPropertyString(jo, "note", null);
                            pi.PurchaseDate = JSONUtil.GetJPropertyDateTime(jo, "purchaseDate");
                            found = true;
                            break;
                        }
                    }
                    // Unmatched items become new PortItems. The itemID is only copied when one is
                    // given, so without it the PortItem keeps whatever ItemID its constructor set.
                    if (!found)
                    {
                        var symbols = MTUtil.ParseSymbolsToArray(JSONUtil.GetJPropertyString(jo, "sym", null));
                        var symbol = (symbols != null && symbols.Length > 0) ? symbols[0] : "---";
                        PortItem pi = new PortItem(symbol);
                        pi.QTY = JSONUtil.GetJPropertyDouble(jo, "qty");
                        pi.Paid = JSONUtil.GetJPropertyDouble(jo, "paid");
                        pi.Comm = JSONUtil.GetJPropertyDouble(jo, "comm");
                        pi.Note = JSONUtil.GetJPropertyString(jo, "note", null);
                        pi.PurchaseDate = JSONUtil.GetJPropertyDateTime(jo, "purchaseDate");
                        var pitem =  JSONUtil.GetJPropertyString(jo, "itemID", null);
                        if (!string.IsNullOrEmpty(pitem))
                            pi.ItemID = pitem;

                        portfolio.AddSymbol(pi, false);
                    }
                }
            }
            // "sym" may be a JSON array or a comma-separated string; GetJArrayOrCSV turns either
            // into a list.
            var slist = JSONUtil.GetJArrayOrCSV(JSON, "sym");
            if (slist != null && slist.Count > 0)
            {
                foreach (var s in slist)
                {
                    // Symbols are upper-cased and compared by exact string equality with existing
                    // entries. A symbol that is already held is skipped rather than duplicated.
                    var symbol = s.ToUpperInvariant();
                    bool found = false;
                    foreach (PortItem pi in ((PortfolioSimple)portfolio).SymbolList)
                    {
                        if (pi.Symbol == symbol)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        var symbols = MTUtil.ParseSymbolsToArray(JSONUtil.GetJPropertyString(symbol, null));
                        var ss = (symbols != null && symbols.Length > 0) ? symbols[0] : "---";
                        PortItem pi = new PortItem(JSONUtil.GetJPropertyString(ss,null));
                        // Bare symbols are added with zero quantity, price and commission, an
                        // empty note and DateTime.MinValue as purchase date.
                        pi.QTY = 0;
                        pi.Paid = 0;
                        pi.Comm = 0;
                        pi.Note = "";
                        pi.PurchaseDate = default(DateTime);

                        portfolio.AddSymbol(pi, false);
                    }
                }
            }
            // OnItemsChanged is called once, after both the "items" and the "sym" passes have run.
            portfolio.OnItemsChanged();
            // The success text depends on "new": "added" for a created portfolio, "updated"
            // otherwise.
            if (IsNew)
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", HttpStatusCode.OK, "portfolio " + portID + " added", reqID), false));
            else
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", HttpStatusCode.OK, "portfolio " + portID + " updated", reqID), false));
        }
        /// <summary>
        /// Removes entries from an existing portfolio. Both itemID and portID are required, and
        /// itemID may be an array or a comma-separated list.
        /// </summary>
        private void ProcessRemoveFromPort(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            string e;
            // HasParameters returns an error message naming what is missing, or null when every
            // listed key is present.
            if ((e = HasParameters("itemID,portID", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, e, reqID), false));
                return;
            }
            
            string portID = JSONUtil.GetJPropertyString(JSON, "portID", null);
            PortfolioBase portfolio = null;
            // As in ProcessAddToPort, "current" resolves to the ID from GetCURRENTPortID.
            if (portID.EqualsInvariantIgnoreCase("current"))
                portID = GetCURRENTPortID();

            if (!MTSettings.Portfolios.TryGetValue(portID, out portfolio))
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, "portfolio " + portID + " does not exist", reqID), false));
                return;
            }

            List<string> items = JSONUtil.GetJArrayOrCSV(JSON, "itemID");
            // The same list is applied twice: once as item IDs, and once joined with commas and
            // passed to RemoveSymbols. For example, ["A1","B2"] becomes "A1,B2" for the second
            // call.
            portfolio.RemoveSymbolIDs(items);
            portfolio.RemoveSymbols(string.Join(",", items), true);
            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", HttpStatusCode.OK, "portfolio " + portID + " updated", reqID), false));
        }
        /// <summary>
        /// Lists every data-streamer site the app knows, with its ID and name. The request JSON is
        /// not read.
        /// </summary>
        private void ProcessEnumDataStreamers(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            List<SiteSettingsGeneric> sitelist = MTSettings.CurrentApp.GetSiteList(StreamerSymbolSubType.DataStreamer);

            JArray ja = new JArray();
            foreach (var site in sitelist)
            {
                JObject jo = new JObject();
                jo["streamerID"] = site.ID;
                jo["name"] = site.Name;
                // "isSet" is only written, as true, for sites that have an entry in
                // MTSettings.Sites. For the others the property is left out rather than set to
                // false.
                if (MTSettings.Sites.ContainsKey(site.ID))
                    jo["isSet"] = true;
                ja.Add(jo);
            }
            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", HttpStatusCode.OK, ja, reqID), false));
        }
        /// <summary>
        /// Returns the balances of a trading account whose streamer was started in the caller's
        /// session. When GetServerSession fails, this method queues nothing itself.
        /// </summary>
        private void ProcessGetBalances(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            APIServerSession S = null;
            if (!GetServerSession("ProcessGetBalances", item.SessionID, JSON, out S))
                return;

            string e;
            if ((e = HasParameters("accountKey", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, e, reqID), false));
                return;
            }
            var accountKey = JSONUtil.GetJPropertyString(JSON, "accountKey", null);
            // A null streamer means the accountKey is unknown to the trade manager, which gives a
            // NotFound reply.
            PRIRONOR.Streamer.Streamer Ts = MTTradeManager.Current.GetTradeStreamer(accountKey, false, false);
            if (Ts == null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.NotFound, "invalid accountKey " + accountKey, reqID), false));
                return;
            }
            // The session lock keeps the session's TradingStreamers set steady while it is checked
            // and the reply is produced.
            lock (S)
            {
                if (S.TradingStreamers.ContainsKey(accountKey))
                {
                    // The reply goes through the session's BalancesChanged, with reqID attached.
                    // When no balances are cached yet, nothing is queued and the method still
                    // returns.
                    MTTradeBalances bals = MTTradeManager.Current.GetBalances(accountKey);
                    if (bals != null)
                        S.BalancesChanged(bals, new APIServerSession.EventArgsWithReqID(reqID, null));
                    return;
                }
            }
            // Reached only when the account is not among the session's started streamers.
            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.Unauthorized, "Trading account " + accountKey + " has not been started", reqID), false));
            return;
        }
        /// <summary>
        /// Returns the account's transactions from the cache, or with "forceRefresh" asks the
        /// streamer to request them again. "changesOnly" selects between sending changes and
        /// sending all.
        /// </summary>
        private void ProcessGetTransactions(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            APIServerSession S = null;
            if (!GetServerSession("ProcessGetTransactions", item.SessionID, JSON, out S))
                return;
            string e;
            if ((e = HasParameters("accountKey", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, e, reqID), false));
                return;
            }
            var accountKey = JSONUtil.GetJPropertyString(JSON, "accountKey", null);
            var onlychanges = JSONUtil.GetJPropertyBoolean(JSON, "changesOnly", false);
            PRIRONOR.Streamer.Streamer Ts = MTTradeManager.Current.GetTradeStreamer(accountKey, false, false);
            if (Ts == null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.NotFound, "invalid accountKey " + accountKey, reqID), false));
                return;
            }
            lock (S)
            {
                if (S.TradingStreamers.ContainsKey(accountKey))
                {
                    // With forceRefresh, only an acknowledgement is queued here. The note in it
                    // tells the client that changesOnly had no effect on this path.
                    if (JSONUtil.GetJPropertyBoolean(JSON, "forceRefresh"))
                    {
                        Ts.TradeReqTransactions(MTTradeManager.GetAccountIDFromKey(accountKey), true);
                        var note = onlychanges ? " the changesOnly setting is ignored because of the forceRefresh" : "";
                        APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", HttpStatusCode.OK, "Requesting transactions from account " + accountKey + note, reqID), false));
                    }
                    else
                    {
                        MTTradeTransactions transactions = MTTradeManager.Current.GetTransactions(accountKey);
                        if (transactions != null)
                            S.TransactionsChanged(transactions, new APIServerSession.EventArgsWithReqID(reqID, onlychanges ? "changes" : "all"));
                    }

                    return;
                }
            }
            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.Unauthorized, "Trading account " + accountKey + " has not been started", reqID), false));

        }
        /// <summary>
        /// Same flow as ProcessGetTransactions, but for positions and without a changesOnly option.
        /// </summary>
        private void ProcessGetPositions(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            APIServerSession S = null;
            if (!GetServerSession("ProcessGetPositions", item.SessionID, JSON, out S))
                return;

            string e;
            if ((e = HasParameters("accountKey", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, e, reqID), false));
                return;
            }
            var accountKey = JSONUtil.GetJPropertyString(JSON, "accountKey", null);
            PRIRONOR.Streamer.Streamer Ts = MTTradeManager.Current.GetTradeStreamer(accountKey, false, false);
            if (Ts == null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.NotFound, "invalid accountKey " + accountKey, reqID), false));
                return;
            }
            lock (S)
            {
                if (S.TradingStreamers.ContainsKey(accountKey))
                {
                    // forceRefresh goes to the streamer's TradeReqPositions with the account ID
                    // taken from the key and queues an acknowledgement. Otherwise cached
                    // positions, if any, go out through PositionsChanged.
                    if (JSONUtil.GetJPropertyBoolean(JSON, "forceRefresh"))
                    {
                        Ts.TradeReqPositions(MTTradeManager.GetAccountIDFromKey(accountKey), true);
                        APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", HttpStatusCode.OK, "Requesting positions from account " + accountKey, reqID), false));
                    }
                    else
                    {
                        MTTradePositions positions = MTTradeManager.Current.GetPositions(accountKey);
                        if (positions != null)
                            S.PositionsChanged(positions, new APIServerSession.EventArgsWithReqID(reqID, null));
                    }

                    return;
                }
            }
            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.Unauthorized, "Trading account " + accountKey + " has not been started", reqID), false));

        }
        /// <summary>
        /// Builds an Order from the JSON "order" object and passes it to the account's trade
        /// streamer. IsNew chooses between a new order and a modification of the order named by
        /// OrderID.
        /// </summary>
        private void ProcessSendTrade(string cmd, string reqID, CommQueueItem item, JObject JSON,bool IsNew)
        {
            APIServerSession S = null;
            if (!GetServerSession("ProcessSendTrade", item.SessionID, JSON, out S))
                return;

            string e;
            if ((e = HasParameters("accountKey", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, e, reqID), false));
                return;
            }
            var accountKey = JSONUtil.GetJPropertyString(JSON, "accountKey", null);
            PRIRONOR.Streamer.Streamer Ts = MTTradeManager.Current.GetTradeStreamer(accountKey, false, false);
            if (Ts == null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.NotFound, "invalid accountKey " + accountKey, reqID), false));
                return;
            }
            // The account ID derived from accountKey is written into the request's order as
            // targetAccountID, so any value the client sent there is overwritten.
            var accountid = MTTradeManager.GetAccountIDFromKey(accountKey);
            Order order;
            try
            {
                // When "order" is missing, the indexer returns null and the assignment throws. The
                // catch turns this, and any other failed write, into an "invalid order format"
                // reply.
                JSON["order"]["targetAccountID"] = accountid;
            }
            catch (Exception)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, "invalid order format", reqID), false));
                return;
            }
            lock (S)
            {
                if (!S.TradingStreamers.ContainsKey(accountKey))
                {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.Unauthorized, "Trading account " + accountKey + " has not been started", reqID), false));
                    return;
                }
                JObject jo = JSON["order"] as JObject;
                if (jo == null)
                {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, "Have to specify order", reqID), false));
                    return;
                }
                // OrderID defaults to an empty string. It is required only for modifications.
                var orderid = JSONUtil.GetJPropertyString(jo, "OrderID", "");
                if (string.IsNullOrEmpty(orderid) && !IsNew)
                {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, "Have to specify OrderID to modify", reqID), false));
                    return;
                }
                // The order needs a non-empty "Legs" array; the first leg is the one filled in
                // from the matched transaction below.
                JArray legs = jo["Legs"] as JArray;
                if (legs == null || legs.Count == 0)
                {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, "order must have Legs, at least one", reqID), false));
                    return;
                }
                if (string.IsNullOrEmpty(orderid) && !IsNew)
                {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, "Have to specify OrderID to modify", reqID), false));
                    return;
                }

                try
                {
                    // The order is rebuilt from the JObject text, so the targetAccountID written
                    // above is part of what gets deserialized.
                    order = JsonConvert.DeserializeObject<Order>(jo.ToString());

                    // ToList takes a copy of the transaction items, so the loop runs over a fixed
                    // snapshot.
                    var transactions = MTTradeManager.Current.GetTransactions(accountKey)?.Items.ToList();
                    if (transactions != null)
                    {
                        foreach (var transaction in transactions)
                        {
                            // The first transaction with the same OrderID supplies the symbol and
                            // action. It also supplies each first-leg field the client left out,
                            // so a modify that only sends LimitPrice keeps the existing quantity,
                            // type, stops, routing and TIF.
                            if (transaction.OrderID == orderid)
                            {
                                order.SetSymbol(transaction.Symbol);
                                TradeLeg leg1 = order.GetLeg(0);
                                JObject legJSON = legs.First as JObject;
                                leg1.Symbol = transaction.Symbol;
                                leg1.Action = transaction.Action;
                                // Key checks use nameof on the leg properties, so the JSON names
                                // must match the C# property names exactly, e.g. "Quantity", not
                                // "qty".
                                if (!legJSON.ContainsKey(nameof(leg1.Quantity)))
                                    leg1.Quantity = Convert.ToDecimal(transaction.RemainingQTY);
                                if (!legJSON.ContainsKey(nameof(leg1.OrderType)))
                                    leg1.OrderType = transaction.OrderType;
                                if (!legJSON.ContainsKey(nameof(leg1.LimitPrice)))
                                    leg1.LimitPrice = Convert.ToDecimal(transaction.LimitPrice);
                                if (!legJSON.ContainsKey(nameof(leg1.LimitPriceType)))
                                    leg1.LimitPriceType = transaction.LimitPriceType;
                                if (!legJSON.ContainsKey(nameof(leg1.StopPrice)))
                                    leg1.StopPrice = Convert.ToDecimal(transaction.StopPrice);
                                if (!legJSON.ContainsKey(nameof(leg1.StopPriceType)))
                                    leg1.StopPriceType = transaction.StopBasis;
                                if (!legJSON.ContainsKey(nameof(leg1.Routing)))
                                    leg1.Routing = transaction.Routing;
                                if (!legJSON.ContainsKey(nameof(leg1.DisplaySize)))
                                    leg1.DisplaySize = Convert.ToDecimal(transaction.DisplaySize);
                                if (!legJSON.ContainsKey(nameof(leg1.TIF)))
                                    leg1.TIF = transaction.TIF;
                                if (!legJSON.ContainsKey(nameof(leg1.TIFDate)))
                                    leg1.TIFDate = transaction.TIFDT;
                                if (!legJSON.ContainsKey(nameof(leg1.SpInstructions)))
                                    leg1.SpInstructions = transaction.SpInstructions;
                                break;
                            }
                        }
                    }
                }
                catch (JsonSerializationException ex)
                {
                    // The property named in the error is taken as the text between the first two
                    // double quotes of the exception message, and it is reported together with the
                    // JSON path.
                    var errorproperty = ex.Message.SubstringAfter("\"", StringComparison.InvariantCulture).SubstringBefore("\"", StringComparison.InvariantCulture);
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, "order invalid value \"" + errorproperty + "\" in " + ex.Path, reqID), false));
                    return;
                }
                catch (Exception ex)
                {
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, "order invalid format " + ex.Message, reqID), false));
                    return;
                }
                // CommandType and APIReqID are set after deserialization so that the client cannot
                // override them.
                order.CommandType = IsNew ? TradeCommandType.New : TradeCommandType.Modify;
                order.APIReqID = reqID;
            }
            // The command is sent to the streamer outside the session lock. The "order sent" reply
            // is queued afterwards under the lock, and it only confirms the hand-off to the
            // streamer.
            Ts.TradeSendCommand(order);
            lock (S)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", HttpStatusCode.OK, (IsNew ? "new" : "modify") + " order sent", reqID), false));
            }
        }
        /// <summary>
        /// Checks a "Command" JSON that holds a single object or an array of objects, each
        /// containing an Order, Cancel or Flatten body. Returns the first error text found, or
        /// null.
        /// </summary>
        private string CheckKeyJSON(JObject JSON, string reqID)
        {
            if (!JSON.ContainsKey("Command"))
                return "no Command parameter";

            List<JObject> cmds = new List<JObject>();
            // An array that holds any element which is not an object is rejected at once. A
            // Command that is neither an array nor an object leaves the list empty, and the method
            // returns null.
            if (JSON["Command"] is JArray)
            {
                JArray cl = (JArray)JSON["Command"];
                foreach (JToken ji in cl)
                {
                    if (ji is JObject)
                        cmds.Add(ji as JObject);
                    else
                        return "Invalid Command sub-item";
                }
            }
            else if (JSON["Command"] is JObject)
                cmds.Add(JSON["Command"] as JObject);
            foreach (JObject cmdo in cmds)
            {
                // reqID is written into every command object, changing the caller's JSON in place.
                if (!string.IsNullOrEmpty(reqID))
                    cmdo["reqID"] = reqID;

                // Any "Disabled" key is removed from each command before its body is checked.
                if (cmdo.ContainsKey("Disabled"))
                    cmdo.Remove("Disabled");

                // Order and Cancel bodies also get reqID; Flatten bodies do not. Account and
                // Symbol must be present and not objects.
                if (cmdo.ContainsKey("Order") && cmdo["Order"] is JObject)
                {
                    JObject body = cmdo["Order"] as JObject;
                    if (!string.IsNullOrEmpty(reqID))
                        body["reqID"] = reqID;
                    if (!body.ContainsKey("Account") || body["Account"] is JObject)
                        return "Order must have Account";
                    if (!body.ContainsKey("Symbol") || body["Symbol"] is JObject)
                        return "Order must have Symbol";
                    // The literal values "Default" for Account and "Symbol" for Symbol are
                    // rejected, so both fields must be filled with real values.
                    if (JSONUtil.GetJPropertyString(body,"Account") == "Default")
                        return "Order must have non-Default Account";
                    if (JSONUtil.GetJPropertyString(body, "Symbol") == "Symbol")
                        return "Order must have non-Default Symbol";
                }
                else if (cmdo.ContainsKey("Cancel") && cmdo["Cancel"] is JObject)
                {
                    JObject body = cmdo["Cancel"] as JObject;
                    if (!string.IsNullOrEmpty(reqID))
                        body["reqID"] = reqID;
                    if (!body.ContainsKey("Account") || body["Account"] is JObject)
                        return "Cancel must have Account";
                    if (!body.ContainsKey("Symbol") || body["Symbol"] is JObject)
                        return "Cancel must have Symbol";
                    if (JSONUtil.GetJPropertyString(body, "Account") == "Default")
                        return "Cancel must have non-Default Account";
                    if (JSONUtil.GetJPropertyString(body, "Symbol") == "Symbol")
                        return "Cancel must have non-Default Symbol";
                }
                else if (cmdo.ContainsKey("Flatten") && cmdo["Flatten"] is JObject)
                {
                    JObject body = cmdo["Flatten"] as JObject;
                    if (!body.ContainsKey("Account") || body["Account"] is JObject)
                        return "Flatten must have Account";
                    if (!body.ContainsKey("Symbol") || body["Symbol"] is JObject)
                        return "Flatten must have Symbol";
                    if (JSONUtil.GetJPropertyString(body, "Account") == "Default")
                        return "Flatten must have non-Default Account";
                    if (JSONUtil.GetJPropertyString(body, "Symbol") == "Symbol")
                        return "Flatten must have non-Default Symbol";
                }
                else
                    return "Command has to contain Order, Cancel or Flatten";
            }
            // Null means every command object passed the checks.
            return null;

        }
    }
}
