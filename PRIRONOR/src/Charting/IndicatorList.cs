using System.Collections.Generic;
using System.Linq;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// The indicators the user may add to a chart.
	/// </summary>
	public class IndicatorList : List<IndicatorListMember>
	{
		/// <summary>
		/// Adds the indicator, or with replace false keeps the one already listed for its type.
		/// </summary>
		public void Add(IndicatorListMember member, bool replace)
		{
			int index = FindIndex(m => m.IndicatorType == member.IndicatorType);
			if (index < 0) Add(member);
			else if (replace) this[index] = member;
		}
	}
}
