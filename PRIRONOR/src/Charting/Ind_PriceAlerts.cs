namespace PRIRONOR.Charting
{
	/// <summary>
	/// The price alerts drawn on a chart; its hits are the chart's displayed alerts, and its hint
	/// is that of the alert last found under the mouse.
	/// </summary>
	public class Ind_PriceAlerts : Indicator
	{
		private readonly DisplayedAlertList _alerts;

		public Ind_PriceAlerts(DisplayedAlertList alerts)
		{
			_alerts = alerts;
		}

		public override string HintToShow
		{
			get
			{
				var line = _alerts.LastDetected;
				return line == null ? "" : $"Alert: {line.Alert.Desc}<BR>at {line.sPrice}";
			}
			set { }
		}

		public override string ToString() => "Price Alerts";
	}
}
