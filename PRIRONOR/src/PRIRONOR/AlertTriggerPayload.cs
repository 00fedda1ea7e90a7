using PRIRONOR.StoredData;

namespace PRIRONOR
{
	/// <summary>
	/// What triggered an alert: the symbol (Key), the direction, the price, the quote, and for a
	/// level alert the level (RefValue) and its name (Tag).
	/// </summary>
	public class AlertTriggerPayload
	{
		public string Key { get; set; }
		public MTAlertType AlertType { get; set; }
		public MTSymbol Symbol { get; set; }
		public double TriggerValue { get; set; }
		public TickQuote TriggerQuote { get; set; }
		public double RefValue { get; set; }
		public string Tag { get; set; }
	}
}
