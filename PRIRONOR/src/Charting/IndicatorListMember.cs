/*
 * Holds one indicator type, which is set once in the constructor.
 */
using System;

namespace PRIRONOR.Charting
{
	public class IndicatorListMember
	{
		public IndicatorListMember(Type indicatorType) { IndicatorType = indicatorType; }
		public Type IndicatorType { get; private set; }
	}
}
