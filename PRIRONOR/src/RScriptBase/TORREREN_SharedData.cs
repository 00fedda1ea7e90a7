using Newtonsoft.Json.Linq;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System;
using System.Threading;

namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// What the TORREREN (the vendor's own) service shares with the rest of the program: the
	/// account it logged in, the API client keys, the server-side user preferences and the
	/// schedule of the hard-to-borrow (HTB) list download.
	/// </summary>
	public static class TORREREN_SharedData
	{
		/// <summary>
		/// Set when the program tries the TORREREN login, whatever its result; only then is there an HTB schedule.
		/// </summary>
		public static bool IsTorrerenApp;
		/// <summary>
		/// Set on a build that runs as a server, which the vendor may restart remotely.
		/// </summary>
		public static bool IsServerBuild;
		public static bool IsHLDemo { get; internal set; }
		public static bool IsHLPremium { get; internal set; }
		public static string AppUserEmail { get; internal set; }
		public static string CurrentEnvPrefix;
		public static string APIClientID { get; private set; }
		public static string APIClientSecret { get; private set; }
		public static string LoginUsername { get; private set; }
		public static Streamer.Streamer LoginStreamer { get; private set; }
		/// <summary>
		/// When the HTB list is next due; DateTime.MaxValue when nothing is scheduled.
		/// </summary>
		public static DateTime NextHTB { get; private set; } = DateTime.MaxValue;
		private static readonly Random _random = new Random();

		/// <summary>
		/// Schedules the next HTB download: now, or spread over the next 30 minutes when
		/// randomized (2 minutes when lowRandomize), so that not every client asks at once. Without
		/// force an earlier schedule is kept.
		/// </summary>
		public static void ScheduleNextHTB(bool force, bool randomize, bool lowRandomize = false)
		{
			int maxSeconds = lowRandomize ? 120 : randomize ? 1800 : 0;
			DateTime next = DateTime.UtcNow.AddSeconds(_random.Next(maxSeconds + 1));
			if (force || next < NextHTB) NextHTB = next;
		}

		public static void SetLoginInfo(object streamer, object site, string username, string password, string apiClientID, string apiClientSecret)
		{
			LoginUsername = username;
			APIClientID = apiClientID;
			APIClientSecret = apiClientSecret;
		}

		public static void UpdateLoginStreamer(Streamer.Streamer streamer)
		{
			LoginStreamer = streamer;
		}

		/// <summary>
		/// Stores a preference of the user on the vendor's server.
		/// </summary>
		public static void SetUserPreference(object streamer, object site, object window, CancellationToken token, string key, JObject value)
		{
			MTSettings.AppAccount.MTServerAPICallAsync("SETUSERPREF", "key=" + key.UrlEncode() + "&value=" + value.ToString(Newtonsoft.Json.Formatting.None).UrlEncode()).Wait(token);
		}

		/// <summary>
		/// The user's preference stored on the vendor's server, or null.
		/// </summary>
		public static string GetUserPreference(object streamer, object site, object window, CancellationToken token, string key)
		{
			var request = MTSettings.AppAccount.MTServerAPICallAsync("GETUSERPREF", "key=" + key.UrlEncode());
			request.Wait(token);
			string page = request.Result;
			if (page == null || !page.Contains("<Value>")) return null;
			return page.SubstringAfter("<Value>").SubstringBefore("</Value>").UrlDecode();
		}
	}
}
