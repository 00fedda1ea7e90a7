using System;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// One leg of an Order; its JSON names are the member names.
	/// </summary>
	public class TradeLeg
	{
		public string Symbol { get; set; }
		public TradeAction Action { get; set; }
		public decimal Quantity { get; set; }
		public TradeOrderType OrderType { get; set; }
		public decimal LimitPrice { get; set; }
		public string LimitPriceType { get; set; }
		public decimal StopPrice { get; set; }
		public string StopPriceType { get; set; }
		public string Routing { get; set; }
		public decimal DisplaySize { get; set; }
		public string TIF { get; set; }
		public DateTime TIFDate { get; set; }
		public string SpInstructions { get; set; }
	}
}
