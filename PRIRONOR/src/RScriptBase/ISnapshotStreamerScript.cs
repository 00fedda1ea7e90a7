using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using System.Collections.Generic;

namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// A script whose site answers snapshot requests, refreshed at fixed intervals.
	/// </summary>
	public interface ISnapshotStreamerScript
	{
		StreamerSymbolSubTypeFlags SupportedSnapTypes { get; }
		/// <summary>
		/// The refresh interval of the snapshot kind in milliseconds; 0 when the site does not
		/// send that kind.
		/// </summary>
		int GetFixedRefreshInterval(StreamerSymbolSubType subType);
		void RequestSnapshot(StreamerSymbolSubType subType, List<StreamerSymbol> symbols);
	}
}
