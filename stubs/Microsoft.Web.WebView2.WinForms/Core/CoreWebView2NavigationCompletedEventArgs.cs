// Stand-in for the WebView2 core types (Microsoft.Web.WebView2.Core): the browser runtime does not
// exist on these machines. The data of a finished page load.
using System;

namespace Microsoft.Web.WebView2.Core
{
	/// <summary>
	/// A finished page load: whether the page came, its HTTP status (0 when no answer came) and the
	/// load's number.
	/// </summary>
	public class CoreWebView2NavigationCompletedEventArgs : EventArgs
	{
		internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess, int httpStatusCode, ulong navigationId)
		{
			IsSuccess = isSuccess;
			HttpStatusCode = httpStatusCode;
			NavigationId = navigationId;
		}

		public bool IsSuccess { get; }
		public int HttpStatusCode { get; }
		public ulong NavigationId { get; }
	}
}
