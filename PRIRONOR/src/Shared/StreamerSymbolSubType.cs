namespace PRIRONOR.Shared
{
	/// <summary>
	/// The kind of data a site streams; None asks for every site. L2_L1only is a Level II
	/// subscription made for its Level I data; SFrame and the Snapshot kinds are the snapshot
	/// requests of sites that send snapshots instead of a stream.
	/// </summary>
	public enum StreamerSymbolSubType
	{
		None,
		/// <summary>Sites that stream quotes (L1 or L2).</summary>
		DataStreamer,
		L1,
		L2,
		TRADE,
		FundData,
		L2_L1only,
		Unknown,
		SFrame,
		SnapshotL1Change,
		SnapshotSLbl,
		SnapshotLUpd,
		/// <summary>The last sales and the limit up/limit down (LULD) price bands.</summary>
		LastSalesAndSpread,
	}
}
