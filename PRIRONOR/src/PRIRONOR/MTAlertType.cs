using System;

namespace PRIRONOR
{
	/// <summary>
	/// What an alert watches for; an alert may watch both directions.
	/// </summary>
	[Flags]
	public enum MTAlertType
	{
		CrossingUpRangePercent = 1,
		CrossingDownRangePercent = 2,
		PivotPointUp = 4,
		PivotPointDown = 8,
	}
}
