namespace PRIRONOR.Charting
{
	/// <summary>
	/// A chart's data; NumDaysRestricted is the number of days the account may chart (0 = no limit).
	/// </summary>
	public class ChartDataObject
	{
		public static int NumDaysRestricted;
	}
}
