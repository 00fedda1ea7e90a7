using System.Collections.Generic;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// An order for the broker (read from the API's "order" JSON): new, or a change of the order
	/// OrderID, in the account TargetAccountID.
	/// </summary>
	public class Order
	{
		public string OrderID { get; set; }
		public string TargetAccountID { get; set; }
		public string Symbol { get; private set; }
		public List<TradeLeg> Legs { get; set; } = new List<TradeLeg>();
		public TradeCommandType CommandType { get; set; }
		/// <summary>
		/// The reqID of the API request that sent it.
		/// </summary>
		public string APIReqID { get; set; }

		public void SetSymbol(string symbol)
		{
			Symbol = symbol;
		}

		public TradeLeg GetLeg(int index)
		{
			return Legs[index];
		}
	}
}
