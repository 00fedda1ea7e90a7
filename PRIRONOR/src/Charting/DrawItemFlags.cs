using System;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// Options of a drawing item: an intraday line may extend past its left or right point.
	/// </summary>
	[Flags]
	public enum DrawItemFlags
	{
		None = 0,
		IntradayExtendLeft = 1,
		IntradayExtendRight = 2
	}
}
