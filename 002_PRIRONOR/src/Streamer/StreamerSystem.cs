using PRIRONOR.RScriptBase;
using System;
using System.Collections.Generic;

namespace PRIRONOR.Streamer
{
	/// <summary>
	/// The program's streamers, one per site login.
	/// </summary>
	public class StreamerSystem
	{
		private readonly Dictionary<string, Streamer> _tradeStreamers = new Dictionary<string, Streamer>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The trading streamer of the trade login's site, created when there is none yet. The
		/// other arguments are not used by the login.
		/// </summary>
		public Streamer GetTradeStreamer(TradeSettingsUser trade, object window, bool start, bool forQuotes)
		{
			lock (_tradeStreamers)
			{
				if (!_tradeStreamers.TryGetValue(trade.SiteID, out Streamer streamer))
				{
					streamer = new Streamer(trade.SiteID);
					_tradeStreamers.Add(trade.SiteID, streamer);
				}
				if (start) streamer.Start(false);
				return streamer;
			}
		}
	}
}
