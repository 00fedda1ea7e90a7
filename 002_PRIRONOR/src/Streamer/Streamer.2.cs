using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRONOR.Streamer
{
	/// <summary>
	/// A streamer's identity, login and state: Start logs in to the streamer's site, and the
	/// state tells how the login went.
	/// </summary>
	public partial class Streamer
	{
		private static long _lastInstanceID;
		private volatile StreamerStates _state = StreamerStates.NotStarted;

		public Streamer(string streamerID)
		{
			StreamerID = streamerID;
			InstanceID = Interlocked.Increment(ref _lastInstanceID);
		}

		public string StreamerID { get; private set; }
		public long InstanceID { get; private set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public string ExtraField { get; set; }
		/// <summary>
		/// Set while the program's own account logs in through this streamer.
		/// </summary>
		public bool InAppLogin { get; set; }
		public TradeSettingsUser TradeSiteInfo { get; private set; }
		public string LastErrorMessage { get; private set; }
		public StreamerStates State { get => _state; set => _state = value; }

		public void UpdateTradeSiteInfo(TradeSettingsUser trade)
		{
			TradeSiteInfo = trade;
		}

		/// <summary>
		/// Starts the login unless the streamer has already started.
		/// </summary>
		public void Start(bool paused)
		{
			if (State != StreamerStates.NotStarted || paused) return;
			ForceRelogin();
		}

		/// <summary>
		/// Logs in again with the current credentials.
		/// </summary>
		public void ForceRelogin()
		{
			State = StreamerStates.StartingLogin;
			LastErrorMessage = null;
			Task.Factory.StartNew(Login, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).LogExceptions("Streamer.Login " + StreamerID);
		}

		/// <summary>
		/// Sends the credentials to the site's sign-in service and sets the state from its reply:
		/// Connected when accepted, INITIALIZED when refused, ErrorState when there is no usable reply.
		/// </summary>
		private void Login()
		{
			State = StreamerStates.LoggingIn;
			var httpInst = streamerBase.CommonHTTPHost.GetInstance(this);
			httpInst.UserAgent = MTSettings.AppUserAgent;
			httpInst.LogURLFilter = (source) => source.Replace(MTUtil.GetPasswordHash(Password ?? ""), "<**********>");
			string reply = httpInst.POST(MTSettings.AuthAPIURL, $"cmd=STREAMLOGIN&site={StreamerID.UrlEncode()}&uid={(Username ?? "").UrlEncode()}&pwd={MTUtil.GetPasswordHash(Password ?? "")}&AppVer={MTSettings.AppVersion}&MID={MTSettings.MachineID}");
			if (string.IsNullOrWhiteSpace(reply))
			{
				LastErrorMessage = $"Login server not reachable ({httpInst.StatusCode})";
				State = StreamerStates.ErrorState;
				return;
			}
			var pageReader = new MTPageReader(reply);
			try
			{
				pageReader.SkipToTag("ResponseStatus", true);
				if (pageReader.ReadToTag("/ResponseStatus") == "OK")
				{
					pageReader.Rewind();
					if (pageReader.Exists("<Email>"))
					{
						pageReader.SkipToTag("Email", true);
						TORREREN_SharedData.AppUserEmail = pageReader.ReadToTag("/Email");
					}
					State = StreamerStates.Connected;
					return;
				}
				pageReader.Rewind();
				pageReader.SkipToTag("ErrorDetail", true);
				LastErrorMessage = pageReader.ReadToTag("/ErrorDetail");
			}
			catch (EndOfStreamException) { /*a reply without the tag*/ }
			if (string.IsNullOrWhiteSpace(LastErrorMessage)) LastErrorMessage = "Login refused";
			if (MTLogging.Level(10)) Trace.WriteLine($"STREAMER LOGIN REFUSED: StreamerID={StreamerID}, {LastErrorMessage}", LOGTags.INFO);
			State = StreamerStates.INITIALIZED;
		}
	}
}
