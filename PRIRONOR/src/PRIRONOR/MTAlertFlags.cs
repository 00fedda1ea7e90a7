using System;

namespace PRIRONOR
{
	/// <summary>
	/// An alert's options. Under BasedOnMASK, the price the alert follows: the last trade kept
	/// inside the spread (None and BasedOnLASTInsideSpread), the bid, the ask or the last trade.
	/// </summary>
	[Flags]
	public enum MTAlertFlags
	{
		None = 0,
		BasedOnLASTInsideSpread = 1,
		BasedOnBID = 2,
		BasedOnASK = 3,
		BasedOnLAST = 4,
		BasedOnMASK = 7,
	}
}
