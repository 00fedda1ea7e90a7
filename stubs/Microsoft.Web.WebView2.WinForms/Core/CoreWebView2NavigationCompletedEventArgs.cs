// Stand-in for the WebView2 core types (Microsoft.Web.WebView2.Core): the browser runtime does not
// exist on these machines. The data of a finished page load.
using System;

namespace Microsoft.Web.WebView2.Core
{
	/// <summary>
	/// A finished page load, loaded or failed.
	/// </summary>
	public class CoreWebView2NavigationCompletedEventArgs : EventArgs
	{
		internal CoreWebView2NavigationCompletedEventArgs()
		{
		}
	}
}
