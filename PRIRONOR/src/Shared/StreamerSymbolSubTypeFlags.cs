using System;

namespace PRIRONOR.Shared
{
	/// <summary>
	/// Sets of subscription kinds: the snapshot kinds a site supports, and the kinds a streamer
	/// has subscribed.
	/// </summary>
	[Flags]
	public enum StreamerSymbolSubTypeFlags
	{
		None = 0,
		Snapshot = 1,
		SnapshotL1Change = 2,
		SnapshotSessionLabels = 4,
		SnapshotLastUpdated = 8,
		LEVELI = 16,
		LEVELII_BID = 32,
		TRADE = 64,
		ALL = 127,
	}
}
