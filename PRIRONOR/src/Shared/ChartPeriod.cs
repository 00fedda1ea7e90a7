using System.Text.RegularExpressions;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// How much history a chart shows: a count of days, weeks, months or years ("5d", "6m", "1y"),
	/// "ytd" or "max".
	/// </summary>
	public class ChartPeriod
	{
		public ChartPeriod(string period)
		{
			Match m = Regex.Match(period ?? "", @"^\s*(\d+)\s*[dwmy]\s*$");
			IsInvalid = !(period == "ytd" || period == "max" || (m.Success && int.Parse(m.Groups[1].Value) > 0));
		}

		public bool IsInvalid { get; }
	}
}
