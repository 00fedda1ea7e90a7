// Stand-in for the WebView2 core types (Microsoft.Web.WebView2.Core): the browser runtime does not
// exist on these machines. The data of the browser core becoming ready.
using System;

namespace Microsoft.Web.WebView2.Core
{
	/// <summary>
	/// The end of the browser core's start: the exception that stopped it, or null when it is ready.
	/// </summary>
	public class CoreWebView2InitializationCompletedEventArgs : EventArgs
	{
		public CoreWebView2InitializationCompletedEventArgs(Exception ex)
		{
			InitializationException = ex;
		}

		public Exception InitializationException { get; }

		public bool IsSuccess => InitializationException == null;
	}
}
