/*
 * Request handlers for the API server that read and change two kinds of trading and charting
 * state: the limit-to-close expiry time and the symbol linked to a colour group. Others return
 * JSON snapshots of symbol data for a single symbol or a whole portfolio. Each handler checks
 * required parameters with HasParameters and answers a missing one as BadRequest. Replies are
 * queued on APICommQueue.OutMessage rather than returned, and carry the request's IsXML flag,
 * SessionID and reqID so the reply reaches the right caller in the right format. The two expiry
 * handlers read the stored time through a task and reply from its continuation, after the handler
 * has returned.
 */
namespace PRIRONOR.APIServer
{
    using PRIRONOR.StoredData;
    using PRIRONOR.APIServer;
    using PRIRONOR.Charting;
    using PRIRONOR.Shared;
    using PRIRONOR.Util;

    using Newtonsoft.Json.Linq;

    using System;
    using System.Net;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    public partial class APIServer
    {
        private void ProcessSetLimitToCloseExpireTime(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            string strInvalid;
            if ((strInvalid = HasParameters("endDate", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, strInvalid, reqID, null), false));
                return;
            }

            // An endDate that does not parse becomes DateTime.MinValue, which the continuation
            // treats as "no new value".
            DateTime newTime = JSONUtil.GetJPropertyString(JSON, "endDate", "").TryParse(DateTime.MinValue);
            // The current expiry is fetched first so the continuation can tell whether the request
            // changed anything. ExecuteSynchronously asks for the continuation to run on the
            // thread that completes the fetch where possible.
            MTSettings.TRADE_GetLimitToCloseExpireTime().ContinueWith(ant =>
            {
                DateTime t = ant.Result;
                // Example: endDate "garbage" parses to MinValue, so nothing is assigned, the
                // property still equals t, and the caller gets a "not changed" BadRequest. Sending
                // the same time that is already stored gives the same failure reply.
                if (newTime > DateTime.MinValue)
                {
                    MTSettings.TRADE_LimitToCloseExpireTime = newTime;
                }
                // t is the value before any assignment, compared with the value read back from the
                // property after it.
                if (t == MTSettings.TRADE_LimitToCloseExpireTime) // no change
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", System.Net.HttpStatusCode.BadRequest, $"Expiration not changed: {MTSettings.TRADE_LimitToCloseExpireTime}", reqID, null), false));
                else // updated
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", System.Net.HttpStatusCode.OK, $"Expiration updated to {MTSettings.TRADE_LimitToCloseExpireTime}", reqID, null), false));
            }, TaskContinuationOptions.ExecuteSynchronously).LogExceptions();
        }

        private void ProcessGetLimitToCloseExpireTime(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            // The reply is sent from the continuation, so it is queued only after the stored time
            // has been read.
            MTSettings.TRADE_GetLimitToCloseExpireTime().ContinueWith(ant =>
            {
                DateTime t = ant.Result;
                JObject resobj = new JObject();
                resobj["endDate"] = t;
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", System.Net.HttpStatusCode.OK, resobj, reqID, null), false));
            },TaskContinuationOptions.ExecuteSynchronously).LogExceptions();
        }

        private void ProcessSetLinkedSymbol(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            string strInvalid;
            if ((strInvalid = HasParameters("sym,color", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, strInvalid, reqID, null), false));
                return;
            }
            // The symbol is upper-cased so "msft" and "MSFT" name the same symbol; the
            // null-conditional keeps a null value from throwing here.
            string sym = JSONUtil.GetJPropertyString(JSON, "sym", null)?.ToUpperInvariant();
            string color = JSONUtil.GetJPropertyString(JSON, "color", null);

            // A blank or whitespace sym is answered as a missing parameter.
            if (!string.IsNullOrWhiteSpace(sym))
            {
                MTLinkColor linkTo = MTLinkColor.NONE;

                // "active" is matched case-insensitively and mapped straight to the ACTIVE group,
                // without going through the enum lookup below.
                if (color.EqualsInvariantIgnoreCase("active"))
                {
                    linkTo = MTLinkColor.ACTIVE;
                    MTSettings.SymbolLinkMgr.SetGroupSymbol(linkTo, new MTSymbol(sym), "WSAPI", 0d);
                    APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", System.Net.HttpStatusCode.OK, "linked group symbol switched", reqID, null), false));
                }
                else
                {
                    // Any other colour is upper-cased and looked up as an MTLinkColor name; a
                    // result that is not an MTLinkColor means the name was not recognised.
                    object o = EnumUtil.GetStringEnum(typeof(MTLinkColor), color.ToUpperInvariant());
                    if (o is MTLinkColor)
                    {
                        linkTo = (MTLinkColor)o;
                        MTSettings.SymbolLinkMgr.SetGroupSymbol(linkTo, new MTSymbol(sym), "WSAPI", 0d);
                        APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", System.Net.HttpStatusCode.OK, "linked group symbol switched", reqID, null), false));
                    }
                    else
                    {
                        APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", System.Net.HttpStatusCode.BadRequest, "bad color", reqID, null), false));
                    }
                }
            }
            else
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, "Missing parameters: sym", reqID, null), false));
        }

        private void ProcessGetLinkedSymbol(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            string strInvalid;
            if ((strInvalid = HasParameters("color", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, strInvalid, reqID, null), false));
                return;
            }
            string color = JSONUtil.GetJPropertyString(JSON, "color", null);
            MTLinkColor linkTo = MTLinkColor.NONE;

            // The colour is resolved the same way as in ProcessSetLinkedSymbol's non-"active"
            // branch, but here "active" has no special case.
            object o = EnumUtil.GetStringEnum(typeof(MTLinkColor), color.ToUpperInvariant());
            if (o is MTLinkColor)
            {
                linkTo = (MTLinkColor)o;
                // A group with no symbol yields null, which is sent back as a null "sym" with
                // status OK rather than as an error.
                string sym = MTSettings.SymbolLinkMgr.GetGroupSymbol(linkTo)?.Symbol;
                JObject res = new JObject();
                res["sym"] = sym;
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", System.Net.HttpStatusCode.OK, res, reqID, null), false));
            }
            else
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", System.Net.HttpStatusCode.BadRequest, "bad color", reqID, null), false));
            }
        }

        private void ProcessGetPortSnapshot(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            string strInvalid;
            if ((strInvalid = HasParameters("portID", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, strInvalid, reqID, null), false));
                return;
            }
            string PortID = JSONUtil.GetJPropertyString(JSON, "portID", null);

            PortfolioBase pb = null;
            // "current" (any case) is swapped for the ID from GetCURRENTPortID before the
            // dictionary lookup.
            if (PortID.EqualsInvariantIgnoreCase("current"))
                PortID = GetCURRENTPortID();
            if (MTSettings.Portfolios.TryGetValue(PortID, out pb))
            {
                string symbols = pb.GetSymbolsString(true, true);
                // Whitespace is stripped before the CSV split so entries such as " IBM" match the
                // symbol store.
                string[] s = symbols.RemoveWhiteSpace().SplitCSV();
                JArray jt = new JArray();
                foreach (string sym in s)
                {
                    // Symbols with no stored data are skipped silently, so the array can be
                    // shorter than the portfolio or empty while the reply is still OK.
                    var sd = SData.Current.FindSymbolItem(sym, true);
                    if (sd != null)
                        jt.Add(sd.GetJSON(null));
                }
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", System.Net.HttpStatusCode.OK, jt, reqID, null), false));
            }
            else
            {
                // An unknown ID, including one that "current" resolved to, is reported as
                // NotFound, not BadRequest.
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.NotFound, "no such portID", reqID, null), false));
                return;
            }
        }

        private void ProcessGetSymbolSnapshot(string cmd, string reqID, CommQueueItem item, JObject JSON)
        {
            string strInvalid;
            if ((strInvalid = HasParameters("sym", JSON)) != null)
            {
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.BadRequest, strInvalid, reqID, null), false));
                return;
            }
            // Upper-cased as in the other symbol handlers so the lookup does not depend on the
            // caller's casing.
            string sym = JSONUtil.GetJPropertyString(JSON, "sym", null)?.ToUpperInvariant();
            SymbolData sd = SData.Current.FindSymbolItem(sym, true);
            if (sd == null)
            {
                // The message names the upper-cased symbol that was searched for, not the caller's
                // original spelling.
                APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "fail", HttpStatusCode.NotFound, $"No data found for sym {sym}", reqID, null), false));
                return;
            }

            JObject jo = sd.GetJSON(null);
            APICommQueue.OutMessage.Add(new CommQueueItem(item.IsXML, item.SessionID, JSONResponse(item.IsXML, cmd, "OK", System.Net.HttpStatusCode.OK, jo, reqID, null), false));
        }
    }
}
