using System.Collections.Generic;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// The order and position capsules of a chart; both lists are guarded by the lock on
	/// TradeCapsuleList.
	/// </summary>
	public class ChartTradeCapsules
	{
		public List<TradeCapsule> TradeCapsuleList { get; } = new List<TradeCapsule>();
		public List<PosCapsule> PosCapsuleList { get; } = new List<PosCapsule>();
	}
}
