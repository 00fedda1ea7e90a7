using PRIRONOR.HTTPHandler;

namespace PRIRONOR.Streamer
{
	/// <summary>
	/// What the streamers share: the HTTP host through which they, and the account's calls to the
	/// vendor's servers, send their requests.
	/// </summary>
	public abstract class streamerBase
	{
		public static readonly HTTPHost CommonHTTPHost = new HTTPHost();
	}
}
