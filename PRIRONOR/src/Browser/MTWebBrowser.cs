using System;
using Microsoft.Web.WebView2.WinForms;

namespace PRIRONOR.Browser
{
	/// <summary>
	/// The program's browser control: a WebView2 that loads the page at URL.
	/// </summary>
	public class MTWebBrowser : WebView2
	{
		/// <summary>
		/// Whether the browser core is ready; once it is, CoreWebView2InitializationCompleted does
		/// not come again.
		/// </summary>
		public bool IsInitialized => CoreWebView2 != null;

		/// <summary>
		/// The address of the page shown; setting it loads that page.
		/// </summary>
		public string URL
		{
			get { return Source?.AbsoluteUri; }
			set { Source = new Uri(value); }
		}

		/// <summary>
		/// Readies the browser core once the control is on screen.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			EnsureCoreWebView2Async();
		}
	}
}
