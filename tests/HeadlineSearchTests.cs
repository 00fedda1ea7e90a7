/*
 * Tests the HeadlineSearch window, opened through App.OpenContentWindow with an
 * MTLayoutHeadlineSearch record, against SearchSiteStub serving pages from SearchSiteData.txt.
 * Each of the four tabs has its own numbered controls and search task. The Run helper selects a
 * tab, clicks its button and pumps messages until the task completes and the button reads Run
 * again. The tests check which symbols reach GridSymbols and which requests the stub saw, along
 * with login handling, cancelling, grid keys and drag, and what the layout saves and restores.
 * Dispose closes the windows, stops the stub and deletes the layout file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using C1.Win.C1Command;
using C1.Win.C1FlexGrid;
using PRIRONOR.Browser;
using PRIRONOR.Config;
using PRIRONOR.Stubs;
using Xunit;

namespace PRIRONOR.Tests
{
	/// <summary>
	/// The headline search window, opened by the layout, searching SearchSiteStub started with
	/// tests/SearchSiteData.txt (three rows a page).
	/// </summary>
	[Collection("App")]
	public class HeadlineSearchTests : IDisposable
	{
		private readonly AppFixture _fx;
		/// <summary>
		/// The free port is picked when the test class is constructed; /SEARCHURL points each new
		/// App at the stub listening there.
		/// </summary>
		private readonly string _url = $"http://127.0.0.1:{AppFixture.FreePort()}/";
		private SearchSiteStub _site;
		/// <summary>
		/// Each test builds a fresh App and makes it current, so layout saves and loads touch only
		/// that App.
		/// </summary>
		private App _app;

		public HeadlineSearchTests(AppFixture fixture)
		{
			_fx = fixture;
			MTSettings.TRADE_ErrorTooltipDuration = 1;
		}

		public void Dispose()
		{
			foreach (var window in Application.OpenForms.OfType<MTContentWindow>().ToArray()) window.Close();
			MTSettings.CurrentApp = _fx.App;
			_site?.Stop();
			if (File.Exists(App.LayoutFileName)) File.Delete(App.LayoutFileName);
		}

		private HeadlineSearch Open(int delayMs = 0, MTLayoutHeadlineSearch layout = null)
		{
			// The 3 is the number of rows per page the stub serves.
			_site = new SearchSiteStub(_url, Path.Combine(AppContext.BaseDirectory, "SearchSiteData.txt"), 3, delayMs);
			_site.Start();
			_app = new App(new[] { "/SEARCHURL=" + _url });
			MTSettings.CurrentApp = _app;
			return (HeadlineSearch)_app.OpenContentWindow(layout ?? new MTLayoutHeadlineSearch());
		}

		private static T F<T>(HeadlineSearch w, string name) => AppFixture.Field<T>(w, name);

		/// <summary>
		/// Presses the Run of a tab (on that tab) and waits until the results are shown.
		/// </summary>
		private static void Run(HeadlineSearch w, int tab)
		{
			// The button's grandparent is its tab page; that tab is selected first because the
			// grid shows the results of the selected tab.
			F<C1DockingTab>(w, "Tabs").SelectedTab = (TabPage)F<Button>(w, "btRun" + tab).Parent.Parent;
			F<Button>(w, "btRun" + tab).PerformClick();
			// The run is done when the task has completed and the button has turned from Cancel
			// back to Run.
			Assert.True(AppFixture.Pump(() => F<Task>(w, "searchTask" + tab).IsCompleted && F<Button>(w, "btRun" + tab).Text == "Run"));
		}

		private static string[] Symbols(HeadlineSearch w)
		{
			var grid = F<BaseGrid>(w, "GridSymbols");
			// The fixed header rows are skipped, so only result rows are read, from column 0.
			return Enumerable.Range(grid.Rows.Fixed, grid.Rows.Count - grid.Rows.Fixed).Select(r => (string)grid[r, 0]).ToArray();
		}

		/// <summary>
		/// This is a substring match, so a path selects every request that mentions it.
		/// </summary>
		private string[] Requests(string path) => _site.Requests.Where(r => r.Contains(path)).ToArray();

		[Fact]
		public void WindowOpensFromItsLayoutRecordWithItsFourTabs()
		{
			var w = Open();
			var tabs = F<C1DockingTab>(w, "Tabs");
			Assert.True(w.Visible);
			Assert.Equal(new[] { "FinViz", "News", "Filings", "Symbol Download" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
			// The price combo is filled from the keys of the private lookup, in the same order.
			Assert.Equal(F<System.Collections.Generic.Dictionary<string, string>>(w, "finVizPriceCodeLookup").Keys, F<ComboBox>(w, "cmbPriceUnder").Items.Cast<string>());
			// The list starts with "(none)", followed by every portfolio's name.
			Assert.Equal(new[] { "(none)" }.Concat(MTSettings.Portfolios.Items.Select(p => p.Name)), F<ComboBox>(w, "cmbTargetPort").Items.Cast<string>());
			Assert.Same(F<Panel>(w, "splitResultsBrowser"), F<MTWebBrowser>(w, "Browser").Parent);
			Assert.Equal("SYMBOL", F<BaseGrid>(w, "GridSymbols").Cols[0].Name);
		}

		[Fact]
		public void FinVizRunFollowsThePagesFiltersByPriceAndSendsTheSymbolsToThePortfolio()
		{
			var port = new PortfolioSimple("Scans") { PortID = "SCANS" };
			MTSettings.Portfolios.Add(port);
			var w = Open();
			// The choice is made by name, so the portfolio added above must already exist when the
			// window opens.
			F<ComboBox>(w, "cmbTargetPort").SelectedItem = "Scans";
			F<ComboBox>(w, "cmbURL1").Text = _url + "screener.ashx?v=111&f=exch_nyse,sh_price_o1";
			// "Under $30" replaces sh_price_o1 in the URL with sh_price_u30, as the first request
			// shows.
			F<ComboBox>(w, "cmbPriceUnder").SelectedItem = "Under $30";
			Run(w, 1);
			// F, T and NOK are the NYSE symbols under $30, the latest news first: two pages.
			Assert.Equal(new[] { "NOK", "F", "T" }, Symbols(w));
			// Pages go by row offset: with three rows a page, r=1 and then r=4.
			Assert.Equal(new[] { "r=1", "r=4" }, Requests("screener").Select(r => r.Substring(r.LastIndexOf('r'))));
			Assert.Contains("f=exch_nyse,sh_price_u30&", Requests("screener")[0]);
			Assert.Contains("Nokia wins a 5G network contract", F<TextBox>(w, "txtResults").Text);
			// The found symbols are also added to the selected portfolio, in grid order.
			Assert.Equal(new[] { "NOK", "F", "T" }, port.SymbolList.Select(i => i.Symbol));
			// The URL goes into the history as typed, before the price filter was swapped in.
			Assert.Equal(new[] { _url + "screener.ashx?v=111&f=exch_nyse,sh_price_o1" }, w.SearchURLHistory1);

			// The last prices are full quotes the filter asks the streamer for (once), from the market-data
			// server's file, into the started App's store: at most $10 keeps NOK only.
			string quotes = Path.Combine(_fx.Root, "search-quotes.csv");
			// The last prices are 4.4, 11.2 and 22.6, so a $10 cap keeps only the first, and a $5
			// floor on top of it keeps none.
			File.WriteAllLines(quotes, new[] { "NOK,2026-12-10T14:30:00Z,4.4,100", "F,2026-12-10T14:30:00Z,11.2,100", "T,2026-12-10T14:30:00Z,22.6,100" });
			// The market stub listens on the fixture's feed port, so the App's streamer reaches
			// it.
			var market = new MarketServerStub(new Uri(_fx.FeedURL).Port, quotes);
			MTSettings.CurrentApp = _fx.App;
			var streamer = _fx.App.StreamSys.GetStreamer("TORREREN", null, null, true, "test");
			try
			{
				market.Start();
				// LoginAccepted is called directly, so the streamer starts without a real login
				// exchange.
				AppFixture.Call(streamer.StreamerScript, "LoginAccepted", (string)null);
				streamer.Resume();
				F<NumericUpDown>(w, "numMaxPrice1").Value = 10;
				Run(w, 1);
				Assert.Equal(new[] { "NOK" }, Symbols(w));
				w.ParamMinPrice = 5;
				Run(w, 1);
				Assert.Empty(Symbols(w));
				// Each symbol is quoted only once across both runs, so the second run filters on
				// prices already stored.
				Assert.Equal(new[] { "NOK", "F", "T" }, market.Requests.Where(r => r.StartsWith("QUOTE ")).Select(r => r.Split(' ')[2]));
			}
			finally
			{
				// Both are disposed in finally, so neither the streamer nor the server outlives a
				// failed test.
				streamer.Dispose();
				market.Stop();
			}
		}

		[Fact]
		public void NewsRunLogsInStopsAtTheMinDateAndARowShowsItsNewsScrolled()
		{
			var w = Open();
			F<ComboBox>(w, "cmbURL4").Text = _url + "news";
			F<TextBox>(w, "txtLoginID4").Text = "trader";
			F<TextBox>(w, "txtLoginPassword4").Text = "pa55word";
			var minDate = F<DateTimePicker>(w, "dateMinDate4");
			minDate.Value = new DateTime(2026, 12, 9);
			// Checking the picker is what turns the minimum date on for the run.
			minDate.Checked = true;
			Run(w, 4);
			// DWAC, a SPAC, is left out; the 2026-12-08 headline on page 3 ends the run.
			Assert.Equal(new[] { "NOK", "F", "AAPL", "T", "SIRI" }, Symbols(w));
			// The login is posted once, before the news pages, and paging stops after page 3.
			Assert.Equal(new[] { "POST /login", "GET /news?page=1", "GET /news?page=2", "GET /news?page=3" }, _site.Requests);
			Assert.Equal("trader", w.CurrentLoginID);

			// The browser scrolls by numScrollUnits once the page loads, so window.scrollY reads
			// 40.
			F<NumericUpDown>(w, "numScrollUnits").Value = 40;
			w.Height = 420;
			var browser = F<MTWebBrowser>(w, "Browser");
			int loaded = 0;
			browser.NavigationCompleted += (s, e) => loaded++;
			// Row 0 is the header, so row 3 is the third result, AAPL; setting Row navigates the
			// browser to it.
			F<BaseGrid>(w, "GridSymbols").Row = 3;
			Assert.Equal(_url + "company/AAPL/news", browser.URL);
			// Navigation finishes asynchronously, so Pump waits for the event before the page text
			// is read.
			Assert.True(AppFixture.Pump(() => loaded == 1));
			Assert.Contains("Apple opens its developer conference registration", browser.Text);
			Assert.Equal("40", browser.ExecuteScriptAsync("window.scrollY").Result);
		}

		[Fact]
		public void FilingsNeedTheLoginKeepTheSearchTextAndARowShowsItsFilings()
		{
			var w = Open();
			F<ComboBox>(w, "cmbURL2").Text = _url + "filings";
			Run(w, 2);
			// Without a login, the 401 appears as a toast and no symbols are listed.
			Assert.Empty(Symbols(w));
			Assert.Contains("401 Unauthorized", AppFixture.Toast(w));

			F<TextBox>(w, "txtLoginID2").Text = "trader";
			F<TextBox>(w, "txtLoginPassword2").Text = "wrong";
			Run(w, 2);
			// A wrong password reports the refusal in the results box instead of a toast.
			Assert.Contains("refused (401 Unauthorized)", F<TextBox>(w, "txtResults").Text);

			F<TextBox>(w, "txtLoginPassword2").Text = "pa55word";
			F<TextBox>(w, "txtSearch2").Text = "8-k";
			Run(w, 2);
			// The search text "8-k" keeps only the matching filings, and the filings grid gets its
			// own four columns.
			Assert.Equal(new[] { "F", "T", "IMO" }, Symbols(w));
			Assert.Equal(new[] { "SYMBOL", "DATE", "FORM", "TITLE" }, F<BaseGrid>(w, "GridSymbols").Cols.Select(c => c.Name));
			// Row 2 is the second result, T.
			F<BaseGrid>(w, "GridSymbols").Row = 2;
			Assert.Equal(_url + "company/T/filings", F<MTWebBrowser>(w, "Browser").URL);

			// The filings tab shows its results again after the FinViz tab.
			F<ComboBox>(w, "cmbURL1").Text = _url + "screener.ashx?f=exch_amex";
			Run(w, 1);
			Assert.Equal(new[] { "IMO", "UEC" }, Symbols(w));
			// Tab index 2 is the filings tab; switching back shows its stored results instead of
			// those from tab 1.
			F<C1DockingTab>(w, "Tabs").SelectedIndex = 2;
			Assert.Equal(new[] { "F", "T", "IMO" }, Symbols(w));
		}

		[Fact]
		public void SymbolDownloadReadsTheCheckedExchangesUpToMaxSymbols()
		{
			var w = Open();
			F<TextBox>(w, "txtLoginID3").Text = "trader";
			F<TextBox>(w, "txtLoginPassword3").Text = "pa55word";
			F<CheckBox>(w, "cbNASDAQ3").Checked = false;
			F<CheckBox>(w, "cbAMEX3").Checked = true;
			// A limit of 5 symbols stops the run on the second page, after 3 + 2 rows.
			F<NumericUpDown>(w, "numMaxSymbols3").Value = 5;
			Run(w, 3);
			Assert.Equal(new[] { "F", "T", "NOK", "GE", "IMO" }, Symbols(w));
			// The checked exchanges go out as one comma-separated list.
			Assert.Equal(new[] { "GET /symbols?exchange=NYSE,AMEX&page=1", "GET /symbols?exchange=NYSE,AMEX&page=2" }, Requests("symbols"));
			// Row 2, column 1 holds the name of the second symbol, T.
			Assert.Equal("AT&T Inc.", F<BaseGrid>(w, "GridSymbols")[2, 1]);

			F<CheckBox>(w, "cbNYSE3").Checked = F<CheckBox>(w, "cbAMEX3").Checked = false;
			F<Button>(w, "btRun3").PerformClick();
			Assert.Equal("Check at least one exchange", AppFixture.Toast(w));
		}

		[Fact]
		public void RunAgainCancelsTheRunAndABlankURLIsRefused()
		{
			var w = Open(delayMs: 5000);
			F<Button>(w, "btRun1").PerformClick();
			// A blank URL leaves searchTask1 null, because no task is started.
			Assert.Null(F<Task>(w, "searchTask1"));
			Assert.Equal("Enter the URL to search", AppFixture.Toast(w));

			F<ComboBox>(w, "cmbURL1").Text = _url + "screener.ashx";
			F<Button>(w, "btRun1").PerformClick();
			Assert.Equal("Cancel", F<Button>(w, "btRun1").Text);
			// Waits until the stub has the first request, so the next click cancels a run that is
			// in progress.
			Assert.True(AppFixture.Pump(() => _site.Requests.Length == 1));
			var watch = Stopwatch.StartNew();
			// Run clicks Cancel here; finishing well inside the stub's 5000 ms delay shows that
			// the pending request was abandoned.
			Run(w, 1);
			Assert.InRange(watch.ElapsedMilliseconds, 0, 4000);
			Assert.Contains("--- Cancelled: 0 symbols", F<TextBox>(w, "txtResults").Text);
			// Only one request went out, so cancelling also stopped the paging.
			Assert.Single(_site.Requests);
		}

		[Fact]
		public void GridKeysZoomSelectAllCopyAndDragCarryTheSymbols()
		{
			var w = Open();
			F<ComboBox>(w, "cmbURL1").Text = _url + "screener.ashx?f=exch_amex";
			Run(w, 1);
			var grid = F<BaseGrid>(w, "GridSymbols");
			// Keys go straight to the grid's ProcessCmdKey; true means the grid handled the key.
			bool Key(Keys keys) => (bool)AppFixture.Call(grid, "ProcessCmdKey", new Message(), keys);

			float size = grid.Font.Size;
			// Ctrl+Plus grows the font by half a point but reports the key as unhandled;
			// Ctrl+Minus shrinks it back.
			Assert.False(Key(Keys.Control | Keys.Oemplus));
			Assert.Equal(size + 0.5f, grid.Font.Size);
			Key(Keys.Control | Keys.Subtract);
			Assert.Equal(size, grid.Font.Size);

			Assert.True(Key(Keys.Control | Keys.A));
			// Select all covers the two result rows, 1 and 2.
			Assert.Equal((1, 2), (grid.Selection.TopRow, grid.Selection.BottomRow));
			Clipboard.Clear();
			Assert.True(Key(Keys.Control | Keys.C));
			// Copy gives one symbol per line, each ending in CRLF; Ctrl+Insert gives the same
			// text.
			Assert.Equal("IMO\r\nUEC\r\n", Clipboard.GetText());
			Clipboard.Clear();
			Assert.True(Key(Keys.Control | Keys.Insert));
			Assert.Equal("IMO\r\nUEC\r\n", Clipboard.GetText());
			// Ctrl+B has no mapping, so the grid leaves it unhandled.
			Assert.False(Key(Keys.Control | Keys.B));

			// GridGetDragData is private and overloaded, so the parameter types pick the
			// C1FlexGrid version.
			var drag = (DataObject)typeof(HeadlineSearch).GetMethod("GridGetDragData", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(C1FlexGrid) }, null).Invoke(w, new object[] { grid });
			Assert.Equal("IMO\r\nUEC\r\n", drag.GetText());
			// A press on the selected rows arms the drag, which keeps the selection until the button is up.
			int y = grid.RowHeight * 3 / 2;
			AppFixture.Call(grid, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 10, y, 0));
			AppFixture.Call(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, y, 0));
			Assert.True(F<MTDragDropManager>(w, "DDManager").CanDragRow);
			// While the drag is armed, moving the current row keeps the selection.
			grid.Row = 2;
			Assert.Equal((1, 2), (grid.Selection.TopRow, grid.Selection.BottomRow));
			AppFixture.Call(grid, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 10, y, 0));
			// Once the button is up, the same move collapses the selection to row 2.
			grid.Row = 2;
			Assert.Equal((2, 2), (grid.Selection.TopRow, grid.Selection.BottomRow));
		}

		[Fact]
		public void LayoutKeepsThePriceBoundsTheURLsAndTheLoginAndRestoresThem()
		{
			var w = Open();
			// The price bounds and URLs set here must survive shutdown and LoadLayout.
			w.ParamMinPrice = 1.5M;
			w.ParamMaxPrice = 80;
			F<ComboBox>(w, "cmbURL2").Text = _url + "filings";
			F<ComboBox>(w, "cmbURL4").Text = _url + "news";
			F<TextBox>(w, "txtLoginID4").Text = "trader";
			F<TextBox>(w, "txtLoginPassword4").Text = "pa55word";
			Run(w, 2);
			Run(w, 4);
			_app.AppShutdown("end of the first run", true, false);
			Assert.DoesNotContain("pa55word", File.ReadAllText(App.LayoutFileName));

			var next = new App(new[] { "/SEARCHURL=" + _url });
			MTSettings.CurrentApp = next;
			AppFixture.Call(next, "LoadLayout");
			var again = Application.OpenForms.OfType<HeadlineSearch>().Single(x => !x.IsClosed);
			Assert.Equal((1.5M, 80M), (again.ParamMinPrice, again.ParamMaxPrice));
			// Only URLs that were actually run enter the history: the news URL in its combo list,
			// the filings URL in SearchURLHistory2, and nothing for tab 1.
			Assert.Equal(new[] { _url + "news" }, F<ComboBox>(again, "cmbURL4").Items.Cast<string>());
			Assert.Equal(new[] { _url + "filings" }, again.SearchURLHistory2);
			Assert.Empty(again.SearchURLHistory1);
			// The password returns even though the layout file does not contain it as typed, and
			// the login set on tab 4 appears on tabs 2 and 3.
			Assert.Equal(("trader", "pa55word"), (F<TextBox>(again, "txtLoginID2").Text, F<TextBox>(again, "txtLoginPassword3").Text));
		}
	}
}
