using System.Collections.Generic;

namespace PRIRONOR
{
	/// <summary>
	/// The trace link groups: charts with the same link colour share a value (the traced bar's
	/// time; 0 when none traces).
	/// </summary>
	public class TraceLinkManager
	{
		private readonly Dictionary<int, long> _values = new Dictionary<int, long>();

		public void SetGroupValue(int linkColor, long value)
		{
			lock (_values) _values[linkColor] = value;
		}
	}
}
