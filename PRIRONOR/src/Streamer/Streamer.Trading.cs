using Newtonsoft.Json;
using PRIRONOR.Trading;

namespace PRIRONOR.Streamer
{
    /// <summary>
    /// The streamer's trading commands to its site's broker, sent by the loop as TRADE requests;
    /// the broker's answers and account reports come in through the script (StreamerScript).
    /// </summary>
    public partial class Streamer
    {
        /// <summary>
        /// Sends a new order, or a change of one (order.CommandType), to the broker; its fills come
        /// back in the account's reports.
        /// </summary>
        public void TradeSendCommand(Order order)
        {
            QueueRequest("TRADE", (order.CommandType == TradeCommandType.New ? "ORDER " : "MODIFY ") + order.TargetAccountID + " " + JsonConvert.SerializeObject(order));
        }

        /// <summary>
        /// Asks the broker for the account's orders; without forceRefresh only when it has reported none.
        /// </summary>
        public void TradeReqTransactions(string accountID, bool forceRefresh)
        {
            if (forceRefresh || MTTradeManager.Current.GetTransactions(MTTradeManager.GetAccountKey(StreamerID, accountID)) == null)
                QueueRequest("TRADE", "TXS " + accountID);
        }

        /// <summary>
        /// Asks the broker for the account's positions; without forceRefresh only when it has reported none.
        /// </summary>
        public void TradeReqPositions(string accountID, bool forceRefresh)
        {
            if (forceRefresh || MTTradeManager.Current.GetPositions(MTTradeManager.GetAccountKey(StreamerID, accountID)) == null)
                QueueRequest("TRADE", "POSITIONS " + accountID);
        }

        /// <summary>
        /// Connects a trading streamer that needs no trade stream yet, for its trade commands, and
        /// asks the broker for its accounts; the script subscribes to each account's trade data.
        /// </summary>
        private void SetupCommandRequests()
        {
            if (!StreamerScript.SetUpConnection()) return;
            QueueRequest("TRADE", "ACCOUNTS");
            State = StreamerStates.ConnectionSetup;
        }
    }
}
