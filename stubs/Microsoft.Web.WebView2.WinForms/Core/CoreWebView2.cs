// Stand-in for the WebView2 core types (Microsoft.Web.WebView2.Core): the browser runtime does not
// exist on these machines. The browser core of a WebView2 control once it is ready.
using System;

namespace Microsoft.Web.WebView2.Core
{
	/// <summary>
	/// The ready browser core of a WebView2 control: the page address and navigation.
	/// </summary>
	public class CoreWebView2
	{
		readonly WinForms.WebView2 _view;

		internal CoreWebView2(WinForms.WebView2 view)
		{
			_view = view;
		}

		/// <summary>The address of the current page.</summary>
		public string Source => _view.Source?.AbsoluteUri ?? "about:blank";

		/// <summary>Loads the page at the address.</summary>
		public void Navigate(string uri)
		{
			_view.Source = new Uri(uri);
		}
	}
}
