using System;
using PRIRONOR.Trading;

namespace PRIRONOR.Streamer
{
	/// <summary>
	/// The streamer's trading commands to its broker.
	/// </summary>
	public partial class Streamer
	{
		// TEMPORARY (issue 8, before the streamer's connection lands): the broker commands go over it.
		public void TradeSendCommand(Order order)
		{
			throw new NotSupportedException("Trading needs the streamer's broker connection");
		}

		public void TradeReqTransactions(string accountID, bool forceRefresh)
		{
			throw new NotSupportedException("Trading needs the streamer's broker connection");
		}

		public void TradeReqPositions(string accountID, bool forceRefresh)
		{
			throw new NotSupportedException("Trading needs the streamer's broker connection");
		}
	}
}
