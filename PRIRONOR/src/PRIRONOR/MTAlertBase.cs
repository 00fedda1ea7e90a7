using System.Xml.Serialization;

namespace PRIRONOR
{
	/// <summary>
	/// A user's alert as it is kept in the user's data (MTAlertManager).
	/// </summary>
	[XmlInclude(typeof(MTAlertPivotPoints))]
	public class MTAlertBase
	{
		public string ID { get; set; }
		public string Desc { get; set; }
		public MTAlertType AlertType { get; set; }
		public MTAlertCategory AlertCategory { get; set; }
		public MTAlertFlags AlertFlags { get; set; }
		/// <summary>
		/// The alert's price; for a range cross, the percent (0 to 100) of the day's range.
		/// </summary>
		public double MainPrice { get; set; }
		/// <summary>
		/// The alert's symbol, or its symbols separated by commas.
		/// </summary>
		public string internalSymbols;

		public string GetSymbols()
		{
			return internalSymbols;
		}
	}
}
