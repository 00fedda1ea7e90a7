namespace PRIRONOR.Charting
{
	/// <summary>
	/// A trade shown on a chart as a bead at its price.
	/// </summary>
	public class TradeBead
	{
		public double Price;
	}
}
