using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;
using PRIRONOR.Trading;

namespace PRIRONOR.APIServer
{
	/// <summary>
	/// A client connection of the API server: the trading accounts it started, and the replies with
	/// their balances, orders and positions (sent when asked and whenever the broker reports new
	/// ones).
	/// </summary>
	public class APIServerSession
	{
		private readonly APIServer _server;
		/// <summary>
		/// Each order as last sent to this client, by OrderID, to tell which ones changed.
		/// </summary>
		private readonly Dictionary<string, string> _sentTransactions = new Dictionary<string, string>();

		public APIServerSession(APIServer server, long sessionID)
		{
			_server = server;
			SessionID = sessionID;
		}

		public long SessionID { get; }
		/// <summary>
		/// Whether the client's last request was XML; replies go to it in that format.
		/// </summary>
		public bool IsXML { get; set; }
		/// <summary>
		/// The trading streamers of the accounts this client started, by account key.
		/// </summary>
		public Dictionary<string, PRIRONOR.Streamer.Streamer> TradingStreamers { get; } = new Dictionary<string, PRIRONOR.Streamer.Streamer>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The request a reply answers (null for a report nobody asked for) and, for orders, only the
		/// "changes" since the last sent, or all (any other mode).
		/// </summary>
		public class EventArgsWithReqID : EventArgs
		{
			public EventArgsWithReqID(string reqID, string mode)
			{
				ReqID = reqID;
				Mode = mode;
			}

			public string ReqID { get; }
			public string Mode { get; }
		}

		public void BalancesChanged(MTTradeBalances balances, EventArgsWithReqID e)
		{
			Send("Balances", JObject.FromObject(balances), e.ReqID);
		}

		public void TransactionsChanged(MTTradeTransactions transactions, EventArgsWithReqID e)
		{
			JArray list = new JArray();
			lock (_sentTransactions)
			{
				foreach (TradeTransaction transaction in transactions.Items.ToArray())
				{
					JObject json = JObject.FromObject(transaction);
					string text = json.ToString();
					if (e.Mode != "changes" || !_sentTransactions.TryGetValue(transaction.OrderID, out string sent) || sent != text)
						list.Add(json);
					_sentTransactions[transaction.OrderID] = text;
				}
			}
			JObject res = new JObject();
			res["accountKey"] = transactions.AccountKey;
			res["transactions"] = list;
			Send("Transactions", res, e.ReqID);
		}

		public void PositionsChanged(MTTradePositions positions, EventArgsWithReqID e)
		{
			Send("Positions", JObject.FromObject(positions), e.ReqID);
		}

		private void Send(string cmd, JObject message, string reqID)
		{
			APICommQueue.OutMessage.Add(new CommQueueItem(IsXML, SessionID, _server.JSONResponse(IsXML, cmd, "OK", HttpStatusCode.OK, message, reqID), false));
		}
	}
}
