// Stand-in for the WebView2 WinForms control (Microsoft.Web.WebView2.WinForms): the browser runtime
// it needs does not exist on these machines, so this is a plain browser that loads a page over HTTP,
// shows the page's text and runs only the window scroll scripts.
using System;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
	/// <summary>
	/// A browser control: setting Source loads the page and shows its text (Text), which scrolls;
	/// NavigationCompleted is raised when the load ends.
	/// </summary>
	public class WebView2 : Control
	{
		static readonly HttpClient Http = new HttpClient();
		static readonly Regex ScrollCall = new Regex(@"^\s*window\.scroll\s*\(\s*(-?[\d.]+)\s*,\s*(-?[\d.]+)\s*\)\s*;?\s*$");
		static readonly Regex ScrollRead = new Regex(@"^\s*window\.scrollY\s*;?\s*$");

		Uri _source;
		bool _pageShown;
		int _scrollY;
		ulong _navigationId;
		Color _defaultBackgroundColor = Color.White;

		public WebView2()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint
				| ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
		}

		/// <summary>Raised once the browser core is ready (CoreWebView2 set).</summary>
		public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;
		/// <summary>Raised when a page load ends, loaded or failed.</summary>
		public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

		/// <summary>The browser core; null until it is ready.</summary>
		public CoreWebView2 CoreWebView2 { get; private set; }

		/// <summary>Whether things dragged in from outside may be dropped on the page.</summary>
		public bool AllowExternalDrop { get; set; } = true;

		/// <summary>The colour shown where no page is.</summary>
		public Color DefaultBackgroundColor
		{
			get { return _defaultBackgroundColor; }
			set { _defaultBackgroundColor = value; Invalidate(); }
		}

		/// <summary>
		/// The address of the page; setting it readies the core if needed and loads the page.
		/// </summary>
		public Uri Source
		{
			get { return _source; }
			set
			{
				EnsureCoreWebView2Async();
				Load(value);
			}
		}

		/// <summary>
		/// Readies the browser core once, raising CoreWebView2InitializationCompleted.
		/// </summary>
		public Task EnsureCoreWebView2Async()
		{
			if (CoreWebView2 == null)
			{
				CoreWebView2 = new CoreWebView2();
				CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(null));
			}
			return Task.FromResult(0);
		}

		/// <summary>
		/// Runs a script on the page. Only window.scroll(x, y), which scrolls the page vertically, and
		/// reading window.scrollY are known; their JSON result is given. Any other script
		/// fails with NotSupportedException.
		/// </summary>
		public Task<string> ExecuteScriptAsync(string javaScript)
		{
			Match m = ScrollCall.Match(javaScript);
			if (m.Success)
			{
				ScrollTo((int)double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
				return Task.FromResult("null");
			}
			if (ScrollRead.IsMatch(javaScript))
				return Task.FromResult(_scrollY.ToString(CultureInfo.InvariantCulture));

			TaskCompletionSource<string> failed = new TaskCompletionSource<string>();
			failed.SetException(new NotSupportedException("The stand-in browser runs only the window scroll scripts: " + javaScript));
			return failed.Task;
		}

		/// <summary>
		/// Fetches the page and shows its text; a load started later wins over this one.
		/// </summary>
		async void Load(Uri uri)
		{
			_source = uri;
			ulong id = ++_navigationId;
			string text = null;
			try
			{
				if (uri.AbsoluteUri == "about:blank")
					text = "";
				else
				{
					using (HttpResponseMessage response = await Http.GetAsync(uri))
						text = HtmlToText(await response.Content.ReadAsStringAsync());
				}
			}
			catch (Exception)
			{
				// No answer (refused, unknown host, a scheme HTTP does not serve): the load failed.
			}

			if (id != _navigationId)
				return;
			_pageShown = text != null;
			Text = text ?? "";
			_scrollY = 0;
			Invalidate();
			NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs());
		}

		/// <summary>
		/// The readable text of a page: scripts, styles and tags dropped, entities decoded, one line
		/// per block, blank lines left out.
		/// </summary>
		static string HtmlToText(string html)
		{
			string s = Regex.Replace(html, @"<(script|style)\b.*?</\1\s*>|<!--.*?-->", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			s = Regex.Replace(s, @"<(br|/p|/div|/h\d|/li|/tr|/title)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
			s = WebUtility.HtmlDecode(Regex.Replace(s, @"<[^>]*>", ""));

			string[] lines = s.Split('\n');
			for (int i = 0; i < lines.Length; i++)
				lines[i] = Regex.Replace(lines[i], @"\s+", " ").Trim();
			return string.Join("\r\n", Array.FindAll(lines, l => l.Length > 0));
		}

		#region Scrolling and painting

		const TextFormatFlags PageTextFlags = TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix;

		int ContentHeight => TextRenderer.MeasureText(Text, Font, new Size(Math.Max(1, ClientSize.Width - 8), 0), PageTextFlags).Height + 8;

		/// <summary>
		/// Scrolls to a vertical position, kept between the top and the end of the text.
		/// </summary>
		void ScrollTo(int y)
		{
			_scrollY = Math.Max(0, Math.Min(y, ContentHeight - ClientSize.Height));
			Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			base.OnMouseDown(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			ScrollTo(_scrollY - e.Delta * 3 * Font.Height / 120);
			base.OnMouseWheel(e);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			ScrollTo(_scrollY);
		}

		/// <summary>
		/// A page is shown as black text on white, scrolled; without one the default background.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(_pageShown ? Color.White : _defaultBackgroundColor);
			if (_pageShown)
			{
				Rectangle area = new Rectangle(4, 4 - _scrollY, Math.Max(1, ClientSize.Width - 8), ContentHeight);
				TextRenderer.DrawText(e.Graphics, Text, Font, area, Color.Black, PageTextFlags);
			}
			base.OnPaint(e);
		}

		#endregion
	}
}
