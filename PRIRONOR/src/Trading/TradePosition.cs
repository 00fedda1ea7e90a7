namespace PRIRONOR.Trading
{
	/// <summary>
	/// What an account holds of a symbol, as the broker reports it.
	/// </summary>
	public class TradePosition
	{
		public string Symbol { get; set; }
		public double Quantity { get; set; }
		public double AvgPrice { get; set; }
		public double RealizedPL { get; set; }
	}
}
