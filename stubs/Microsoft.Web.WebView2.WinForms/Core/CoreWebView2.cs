// Stand-in for the WebView2 core types (Microsoft.Web.WebView2.Core): the browser runtime does not
// exist on these machines. The browser core of a WebView2 control once it is ready.
namespace Microsoft.Web.WebView2.Core
{
	/// <summary>
	/// The ready browser core of a WebView2 control; the control loads the pages itself.
	/// </summary>
	public class CoreWebView2
	{
		internal CoreWebView2()
		{
		}
	}
}
