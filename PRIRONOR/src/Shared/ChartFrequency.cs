using System.Text.RegularExpressions;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// How much time (or how many trades) one bar of a chart holds: a count and a unit, "t" (ticks),
	/// "s", "min", "h", "d", "w" or "mo" ("5min", "1d", "100t").
	/// </summary>
	public class ChartFrequency
	{
		public ChartFrequency(string frequency)
		{
			Match m = Regex.Match(frequency ?? "", @"^\s*(\d+)\s*([a-z]+)\s*$");
			if (!m.Success)
			{
				IsInvalid = true;
				return;
			}
			string unit = m.Groups[2].Value;
			if (!Regex.IsMatch(unit, "^(t|s|min|h|d|w|mo)$")) Err = "Unknown chart frequency unit '" + unit + "'";
			else if (int.Parse(m.Groups[1].Value) == 0) Err = "Chart frequency count has to be 1 or more";
			IsInvalid = Err != null;
		}

		public bool IsInvalid { get; }

		/// <summary>
		/// What is wrong with the frequency; null when it is valid or could not be read at all.
		/// </summary>
		public string Err { get; }
	}
}
