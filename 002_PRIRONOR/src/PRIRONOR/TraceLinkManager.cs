using System;
using System.Collections.Generic;

namespace PRIRONOR
{
	/// <summary>
	/// The trace link groups: charts with the same link colour share a value (the traced bar's
	/// time; 0 when none traces), and are told when it changes.
	/// </summary>
	public class TraceLinkManager
	{
		private readonly Dictionary<int, long> _values = new Dictionary<int, long>();

		/// <summary>
		/// Raised with the link colour whose value changed.
		/// </summary>
		public event Action<int> GroupValueChanged;

		public void SetGroupValue(int linkColor, long value)
		{
			lock (_values)
			{
				if (_values.TryGetValue(linkColor, out long old) && old == value) return;
				_values[linkColor] = value;
			}
			GroupValueChanged?.Invoke(linkColor);
		}
	}
}
