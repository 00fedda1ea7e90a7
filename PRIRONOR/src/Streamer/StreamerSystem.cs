using PRIRONOR.RScriptBase;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRONOR.Streamer
{
	/// <summary>
	/// The program's streamers: one data streamer per site, and one trading streamer per site login.
	/// </summary>
	public class StreamerSystem
	{
		private readonly Dictionary<string, Streamer> _streamers = new Dictionary<string, Streamer>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, Streamer> _tradeStreamers = new Dictionary<string, Streamer>(StringComparer.OrdinalIgnoreCase);
		private readonly List<long> _skippedLogins = new List<long>();
		private bool _killAllDone;

		/// <summary>
		/// Set when the program's streamer system has ended its streamers; every streamer's loop
		/// then ends.
		/// </summary>
		public static bool KillAllDone => MTSettings.CurrentApp?.StreamSys._killAllDone == true;

		/// <summary>
		/// The data streamer of a site with the user's login for it, created and started (paused
		/// when asked) when there is none or the last one was killed; a paused streamer is
		/// resumed when asked unpaused. The window and the consumer's name do not change it.
		/// </summary>
		public Streamer GetStreamer(string siteID, SiteSettingsUser userInfo, object window, bool paused, string consumer)
		{
			lock (_streamers)
			{
				bool created = !_streamers.TryGetValue(siteID, out Streamer streamer) || streamer.IsKilled;
				if (created)
				{
					SiteSettingsUser user = userInfo ?? MTSettings.Sites[siteID];
					streamer = new Streamer(siteID) { ForQuotes = true, Username = user.Username, Password = user.Password, ExtraField = user.ExtraField };
					_streamers[siteID] = streamer;
				}
				if (created || !paused) streamer.Start(paused);
				return streamer;
			}
		}

		/// <summary>
		/// The trading streamer of the trade login's site, created when there is none yet or the
		/// last one was killed; the window is not used.
		/// </summary>
		public Streamer GetTradeStreamer(TradeSettingsUser trade, object window, bool start, bool forQuotes)
		{
			lock (_tradeStreamers)
			{
				if (!_tradeStreamers.TryGetValue(trade.SiteID, out Streamer streamer) || streamer.IsKilled)
				{
					streamer = new Streamer(trade.SiteID) { ForTrading = true, ForQuotes = forQuotes };
					_tradeStreamers[trade.SiteID] = streamer;
				}
				if (start) streamer.Start(false);
				return streamer;
			}
		}

		/// <summary>
		/// The trading streamer of an account; null when no streamer has reported the account.
		/// </summary>
		public Streamer GetTradeStreamer(Trading.TradeAccount account)
		{
			return Trading.MTTradeManager.Current.GetTradeStreamer(account?.AccountKey, false, false);
		}

		/// <summary>
		/// Notes a streamer that was paused instead of logging in while a layout loaded.
		/// </summary>
		public void StreamerSkippedLogin(long instanceID)
		{
			lock (_skippedLogins) _skippedLogins.AddIfNotExist(instanceID);
			// One that skipped as the layout finished loading logs in at once.
			if (!MTSettings.CurrentApp.InLayoutReloadDelayed) LoginSkippedStreamers();
		}

		/// <summary>
		/// Lets the streamers that skipped their login while the layout loaded log in now.
		/// </summary>
		public void LoginSkippedStreamers()
		{
			List<Streamer> streamers;
			lock (_streamers) streamers = _streamers.Values.ToList();
			lock (_skippedLogins)
			{
				foreach (Streamer streamer in streamers.Where(s => _skippedLogins.Contains(s.InstanceID)))
					streamer.Resume();
				_skippedLogins.Clear();
			}
		}

		/// <summary>
		/// Ends every streamer's loop, as the program ends.
		/// </summary>
		public void KillAll()
		{
			_killAllDone = true;
			lock (_streamers)
				lock (_tradeStreamers)
					foreach (Streamer streamer in _streamers.Values.Concat(_tradeStreamers.Values).ToList())
						streamer.Dispose();
		}
	}
}
