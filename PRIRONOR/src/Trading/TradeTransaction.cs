using System;
using Newtonsoft.Json;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// An order of an account as the broker reports it: what was asked, how much is filled and
	/// when, and how it depends on another order (its parent). A chart's order capsule shows it.
	/// </summary>
	public class TradeTransaction
	{
		public string OrderID { get; set; }
		public string Symbol { get; set; }
		public TradeAction Action { get; set; }
		public TradeOrderType OrderType { get; set; }
		public double Quantity { get; set; }
		public double FilledQTY { get; set; }
		public double RemainingQTY { get; set; }
		public double FillPrice { get; set; }
		public double LimitPrice { get; set; }
		public string LimitPriceType { get; set; }
		public double StopPrice { get; set; }
		public string StopBasis { get; set; }
		public string Routing { get; set; }
		public double DisplaySize { get; set; }
		public string TIF { get; set; }
		public DateTime TIFDT { get; set; }
		public string SpInstructions { get; set; }
		/// <summary>
		/// "Open", "Filled" or "Rejected".
		/// </summary>
		public string Status { get; set; }
		/// <summary>
		/// When the order was filled (UTC).
		/// </summary>
		public DateTime FillTime { get; set; }
		public OrderConditionalType ConditionalType { get; set; }
		[JsonIgnore]
		public TradeTransaction ParentOrder { get; set; }
	}
}
