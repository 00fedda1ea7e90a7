namespace PRIRONOR.Shared
{
	/// <summary>
	/// Which hours outside the regular session a chart includes.
	/// </summary>
	public enum ChartExtendedHoursDisplay
	{
		PreMarketAndAfterHours
	}
}
