using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using C1.Win.C1Command;
using Microsoft.Web.WebView2.Core;
using PRIRONOR.Config;
using PRIRONOR.HTTPHandler;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Threaded;
using PRIRONOR.Util;

namespace PRIRONOR
{
    /// <summary>
    /// The searches of the headline search window. Each tab's Run reads its site page by page into
    /// the symbol grid and the raw results, keeps the symbols whose price is in the tab's range and
    /// adds them to the portfolio chosen in Send To; pressing Run again cancels it.
    /// </summary>
    public partial class HeadlineSearch
    {
        static readonly Regex TableRow = new Regex(@"<tr\b[^>]*>(.*?)</tr>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        static readonly Regex TableCell = new Regex(@"<t([hd])\b[^>]*>(.*?)</t\1>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        static readonly Regex Tag = new Regex(@"<[^>]*>");
        static readonly Regex CSVField = new Regex("(?:^|,)(\"(?:[^\"]|\"\")*\"|[^,]*)");
        static readonly Regex FinVizFilters = new Regex(@"([?&]f=)([^&#]*)");

        readonly object _searchLock = new object();
        DataTable shownTable = null;
        int shownTab = -1;

        #region Window
        private void HeadlineSearch_Load(object sender, EventArgs e)
        {
            MAIN_Server = MTSettings.CurrentApp.CommandLineGetValue("/SEARCHURL") ?? MAIN_Server;
            if (_layoutParams is MTLayoutHeadlineSearch layout)
            {
                ParamMinPrice = layout.ParamMinPrice;
                ParamMaxPrice = layout.ParamMaxPrice;
                layout.SearchURLHistory1.ForEach(SearchURLHistory1.Add);
                layout.SearchURLHistory2.ForEach(SearchURLHistory2.Add);
                layout.SearchURLHistory4.ForEach(SearchURLHistory4.Add);
                CurrentLoginID = layout.LoginID;
                CurrentLoginPass = string.IsNullOrEmpty(layout.LoginPassCrypt) ? null : MTSettings.AccountCryptObj.DecryptStr2Str(layout.LoginPassCrypt);
            }
            ShowHistory(cmbURL1, SearchURLHistory1);
            ShowHistory(cmbURL2, SearchURLHistory2);
            ShowHistory(cmbURL4, SearchURLHistory4);
            txtLoginID2.Text = txtLoginID3.Text = txtLoginID4.Text = CurrentLoginID;
            txtLoginPassword2.Text = txtLoginPassword3.Text = txtLoginPassword4.Text = CurrentLoginPass;

            ignoreNumScrollUnitsChange = true;
            numScrollUnits.Value = BrowserAutoScrollUnits;
            ignoreNumScrollUnitsChange = false;

            cmbTargetPort.Items.Add("(none)");
            lock (MTSettings.Portfolios.Items)
                cmbTargetPortData.AddRange(MTSettings.Portfolios.Items);
            cmbTargetPortData.ForEach(port => cmbTargetPort.Items.Add(port.Name));
            cmbTargetPort.SelectedIndex = 0;
        }

        /// <summary>
        /// Keeps the price bounds, the URLs searched and the login in the window's layout record.
        /// </summary>
        public override void UpdateLayoutParams()
        {
            base.UpdateLayoutParams();
            if (!(_layoutParams is MTLayoutHeadlineSearch layout))
                return;
            layout.ParamMinPrice = ParamMinPrice;
            layout.ParamMaxPrice = ParamMaxPrice;
            layout.SearchURLHistory1 = SearchURLHistory1.ToList();
            layout.SearchURLHistory2 = SearchURLHistory2.ToList();
            layout.SearchURLHistory4 = SearchURLHistory4.ToList();
            layout.LoginID = CurrentLoginID;
            layout.LoginPassCrypt = string.IsNullOrEmpty(CurrentLoginPass) ? null : MTSettings.AccountCryptObj.EncryptStr2Str(CurrentLoginPass);
        }

        /// <summary>
        /// The news and filings tabs each keep the last results of their searches, to show them
        /// again when they are chosen again.
        /// </summary>
        private void Tabs_SelectedIndexChanging(object sender, SelectedIndexChangingEventArgs e)
        {
            switch (shownTab)
            {
                case 1:
                    backupNewsTable = shownTable;
                    backupNewsText = txtResults.Text;
                    break;
                case 2:
                    backupFilingsTable = shownTable;
                    backupFilingsText = txtResults.Text;
                    break;
            }
        }

        private void Tabs_SelectedTabChanged(object sender, EventArgs e)
        {
            if (Tabs.SelectedIndex == 1 && backupNewsTable != null)
                ShowResults(backupNewsTable, backupNewsText, 1);
            else if (Tabs.SelectedIndex == 2 && backupFilingsTable != null)
                ShowResults(backupFilingsTable, backupFilingsText, 2);
        }

        private void Browser_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (!e.IsSuccess)
                MTError.AddError(MTErrorObj.ErrorTypes.WebView, MTErrorObj.Severities.High, MTErrorObj.Actions.Retry, exception: e.InitializationException);
        }

        private string BuildURLDocohNews(string symbol)
        {
            return MAIN_Server + "company/" + symbol.UrlEncode() + "/news";
        }

        private string BuildURLDocohFilings(string symbol)
        {
            return MAIN_Server + "company/" + symbol.UrlEncode() + "/filings";
        }

        private void numScrollUnits_ValueChanged(object sender, EventArgs e)
        {
            if (!ignoreNumScrollUnitsChange)
                BrowserAutoScrollUnits = (int)numScrollUnits.Value;
        }

        /// <summary>
        /// Pressed, the browser takes the space right of the symbols and the raw results go below
        /// it; released, the two change places.
        /// </summary>
        private void btBrowserResultsOnRight_CheckedChanged(object sender, EventArgs e)
        {
            splitResultsBrowser.Dock = btBrowserResultsOnRight.Checked ? DockStyle.Fill : DockStyle.Bottom;
            splitResultsRaw.Dock = btBrowserResultsOnRight.Checked ? DockStyle.Bottom : DockStyle.Fill;
        }

        /// <summary>
        /// Steps the font of the symbol grid and the raw results by change points (not below 6);
        /// with reset both go back to the size they had before the first change.
        /// </summary>
        private void FormFontChange(float change, bool reset)
        {
            if (_baseFontSize == 0)
                _baseFontSize = GridSymbols.Font.Size;
            float size = reset ? _baseFontSize : Math.Max(6, GridSymbols.Font.Size + change);
            GridSymbols.Font = new Font(GridSymbols.Font.FontFamily, size);
            txtResults.Font = GridSymbols.Font;
        }
        #endregion

        #region Runs
        /// <summary>
        /// The FinViz screener: its URL with the price filter chosen, read from row r onwards.
        /// </summary>
        private void btRun1_Click(object sender, EventArgs e)
        {
            if (CancelRun(searchTask1, cancelSource1) || !TakeURL(cmbURL1, SearchURLHistory1))
                return;
            string url = cmbURL1.Text.Trim();
            if (finVizPriceCodeLookup.TryGetValue(cmbPriceUnder.Text, out string code) && code.Length > 0)
                url = AddFinVizFilter(url, "sh_price_" + code);
            int maxPages = (int)numMaxPages1.Value;
            DateTime? minDate = dateMinDate1.Checked ? dateMinDate1.Value.Date : (DateTime?)null;
            string search = txtSearch1.Text;
            cancelSource1 = new CancellationTokenSource();
            searchTask1 = StartSearch(0, btRun1, null, null, 0, (double)numMaxPrice1.Value, cancelSource1.Token, (http, table, raw, token) =>
                ReadPages(http, (page, read) => UrlHelper.BuildURL(url, "r=" + (read + 1)), maxPages, int.MaxValue, minDate, search, table, raw, token));
        }

        /// <summary>
        /// The filings search: its URL read page by page.
        /// </summary>
        private void btRun2_Click(object sender, EventArgs e)
        {
            if (CancelRun(searchTask2, cancelSource2) || !TakeURL(cmbURL2, SearchURLHistory2))
                return;
            cancelSource2 = new CancellationTokenSource();
            searchTask2 = RunPagedSearch(2, btRun2, cmbURL2.Text.Trim(), numMaxPages2, dateMinDate2, txtSearch2, txtLoginID2, txtLoginPassword2, numMinPrice2, numMaxPrice2, cancelSource2.Token);
        }

        /// <summary>
        /// The symbol download: the symbols of the exchanges checked, from the site, up to Max Symbols.
        /// </summary>
        private void btRun3_Click(object sender, EventArgs e)
        {
            if (CancelRun(searchTask3, cancelSource3))
                return;
            string exchanges = string.Join(",", new[] { cbNASDAQ3, cbNYSE3, cbAMEX3 }.Where(cb => cb.Checked).Select(cb => cb.Text));
            if (exchanges.Length == 0)
            {
                ErrorTooltipShow("Check at least one exchange", 0);
                return;
            }
            int maxSymbols = (int)numMaxSymbols3.Value;
            string url = MAIN_Server + "symbols?exchange=" + exchanges;
            CurrentLoginID = txtLoginID3.Text;
            CurrentLoginPass = txtLoginPassword3.Text;
            cancelSource3 = new CancellationTokenSource();
            searchTask3 = StartSearch(3, btRun3, CurrentLoginID, CurrentLoginPass, (double)numMinPrice3.Value, (double)numMaxPrice3.Value, cancelSource3.Token, (http, table, raw, token) =>
                ReadPages(http, (page, read) => url + "&page=" + page, int.MaxValue, maxSymbols, null, null, table, raw, token));
        }

        /// <summary>
        /// The news search: its URL read page by page.
        /// </summary>
        private void btRun4_Click(object sender, EventArgs e)
        {
            if (CancelRun(searchTask4, cancelSource4) || !TakeURL(cmbURL4, SearchURLHistory4))
                return;
            cancelSource4 = new CancellationTokenSource();
            searchTask4 = RunPagedSearch(1, btRun4, cmbURL4.Text.Trim(), numMaxPages4, dateMinDate4, txtSearch4, txtLoginID4, txtLoginPassword4, numMinPrice4, numMaxPrice4, cancelSource4.Token);
        }

        /// <summary>
        /// A search of a site's list (news or filings) read with page=1, 2, ... from the URL, logged
        /// in with the tab's login when one is given.
        /// </summary>
        private Task RunPagedSearch(int tab, Button btRun, string url, MTNumericEdit maxPages, C1.Win.Calendar.C1DateEdit minDate, TextBox search, TextBox loginID, TextBox loginPass, MTNumericEdit minPrice, MTNumericEdit maxPrice, CancellationToken token)
        {
            int pages = (int)maxPages.Value;
            DateTime? since = minDate.Checked ? minDate.Value.Date : (DateTime?)null;
            string text = search.Text;
            CurrentLoginID = loginID.Text;
            CurrentLoginPass = loginPass.Text;
            return StartSearch(tab, btRun, CurrentLoginID, CurrentLoginPass, (double)minPrice.Value, (double)maxPrice.Value, token, (http, table, raw, tok) =>
                ReadPages(http, (page, read) => UrlHelper.BuildURL(url, "page=" + page), pages, int.MaxValue, since, text, table, raw, tok));
        }

        /// <summary>
        /// True when the tab's search is running: a press of Run then cancels it.
        /// </summary>
        private static bool CancelRun(Task searchTask, CancellationTokenSource cancelSource)
        {
            if (searchTask == null || searchTask.IsCompleted)
                return false;
            cancelSource.Cancel();
            return true;
        }

        const int MaxURLHistory = 20;

        /// <summary>
        /// Refuses a blank URL; any other goes to the top of the tab's history (the last
        /// MaxURLHistory kept).
        /// </summary>
        private bool TakeURL(MTThemedComboBox cmbURL, TList<string> history)
        {
            string url = cmbURL.Text.Trim();
            if (url.Length == 0)
            {
                ErrorTooltipShow("Enter the URL to search", 0);
                return false;
            }
            List<string> urls = history.Where(u => u != url).Take(MaxURLHistory - 1).ToList();
            history.RemoveAll(u => true);
            history.Add(url);
            urls.ForEach(history.Add);
            ShowHistory(cmbURL, history);
            cmbURL.Text = url;
            return true;
        }

        private static void ShowHistory(MTThemedComboBox cmbURL, TList<string> history)
        {
            cmbURL.Items.Clear();
            cmbURL.Items.AddRange(history.ToArray());
        }

        /// <summary>
        /// The screener URL with the filter in its f= list, in place of any price filter it had.
        /// </summary>
        private static string AddFinVizFilter(string url, string filter)
        {
            Match m = FinVizFilters.Match(url);
            if (!m.Success)
                return UrlHelper.BuildURL(url, "f=" + filter);
            string filters = string.Join(",", m.Groups[2].Value.Split(',').Where(f => f.Length > 0 && !f.StartsWith("sh_price_")).Concat(new[] { filter }));
            return url.Substring(0, m.Groups[2].Index) + filters + url.Substring(m.Groups[2].Index + m.Groups[2].Length);
        }
        #endregion

        #region Search
        /// <summary>
        /// Runs a search of the tab (its index) on a pool task while Run shows Cancel: read fills the table and the raw
        /// text through the HTTP instance (logged in when a login is given). Then, when the tab
        /// gives a price range (0 = none; the side not given is ParamMinPrice/ParamMaxPrice), only
        /// the symbols in it stay; SPACs go; the symbols go to the portfolio of Send To; and the
        /// window shows the table and the raw text. A cancelled or failed search shows what it read.
        /// </summary>
        private Task StartSearch(int tab, Button btRun, string loginID, string loginPass, double minPrice, double maxPrice, CancellationToken token, Action<HTTPInstance, DataTable, StringBuilder, CancellationToken> read)
        {
            btRun.Text = "Cancel";
            PortfolioBase target = cmbTargetPort.SelectedIndex > 0 ? cmbTargetPortData[cmbTargetPort.SelectedIndex - 1] : null;
            return Task.Run(() =>
            {
                DataTable table = new DataTable();
                StringBuilder raw = new StringBuilder();
                string end = null;
                try
                {
                    read(GetHTTP(loginID, loginPass, token), table, raw, token);
                }
                catch (OperationCanceledException)
                {
                    end = "Cancelled";
                }
                catch (Exception ex)
                {
                    end = ex.Message;
                    UIPost(a => ErrorTooltipShow(ex.Message, 0));
                }
                if (table.Columns.Count == 0)
                    table.Columns.Add("SYMBOL");

                if (minPrice > 0 || maxPrice > 0)
                    FilterByPrice(table, minPrice > 0 ? minPrice : (double)ParamMinPrice, maxPrice > 0 ? maxPrice : (double)ParamMaxPrice, token);
                foreach (DataRow row in table.Select().Where(r => SPACS.Contains("|" + r[0] + "|")))
                    table.Rows.Remove(row);

                List<string> symbols = table.Rows.Cast<DataRow>().Select(r => (string)r[0]).Distinct().ToList();
                if (target != null && symbols.Count > 0)
                {
                    symbols.ForEach(sym => target.AddSymbol(new PortItem(sym), false));
                    target.OnItemsChanged();
                }
                raw.AppendLine($"--- {end ?? "Done"}: {symbols.Count} symbols{(target != null ? " sent to " + target.Name : "")}");
                UIPost(a =>
                {
                    ShowResults(table, raw.ToString(), tab);
                    btRun.Text = "Run";
                }, "HeadlineSearch results");
            });
        }

        /// <summary>
        /// The HTTP instance a search reads through: without a login the program's common host;
        /// with one, a host of its own logged in to the site (MAIN_Server), again only when the
        /// login changed. A refused login throws.
        /// </summary>
        private HTTPInstance GetHTTP(string loginID, string loginPass, CancellationToken token)
        {
            HTTPInstance http;
            if (string.IsNullOrEmpty(loginID))
                http = Streamer.streamerBase.CommonHTTPHost.GetInstance(this);
            else
            {
                lock (_searchLock)
                {
                    if (LoggedInHTTP == null || LoggedInID != loginID || LoggedInPass != loginPass)
                    {
                        HTTPConnection host = new HTTPConnection();
                        http = host.GetInstance(this);
                        http.UserAgent = MTSettings.AppUserAgent;
                        http.CancellationToken = token;
                        if (http.POSTAsync(MAIN_Server + "login", "username=" + loginID.UrlEncode() + "&password=" + (loginPass ?? "").UrlEncode()).GetAwaiter().GetResult() == null)
                            throw new WebException($"Login to {MAIN_Server} refused ({(int)http.StatusCode} {http.StatusCode})");
                        LoggedInHTTP = host;
                        LoggedInID = loginID;
                        LoggedInPass = loginPass;
                    }
                    http = LoggedInHTTP.GetInstance(this);
                }
            }
            http.UserAgent = MTSettings.AppUserAgent;
            http.CancellationToken = token;
            return http;
        }

        /// <summary>
        /// Reads the pages pageURL gives (from the page number and the rows read so far) into the
        /// table: up to maxPages pages and maxRows rows, to the first page without rows, or to the
        /// first row dated before minDate (the sites list the newest first). Rows holding none of
        /// the search text are left out. The table's first column is the symbol (SYMBOL, the site's
        /// Ticker or Symbol); the others are named as the site names them.
        /// </summary>
        private static void ReadPages(HTTPInstance http, Func<int, int, string> pageURL, int maxPages, int maxRows, DateTime? minDate, string search, DataTable table, StringBuilder raw, CancellationToken token)
        {
            int read = 0;
            for (int page = 1; page <= maxPages; page++)
            {
                token.ThrowIfCancellationRequested();
                string url = pageURL(page, read);
                string text = http.GETAsync(url).GetAwaiter().GetResult();
                if (text == null)
                    throw new WebException($"{url}: {(int)http.StatusCode} {http.StatusCode}");
                raw.AppendLine(text);

                List<string[]> rows = ParseRows(text);
                if (rows.Count < 2)
                    return;
                string[] header = rows[0];
                int symCol = Array.FindIndex(header, h => h.Equals("Ticker", StringComparison.OrdinalIgnoreCase) || h.Equals("Symbol", StringComparison.OrdinalIgnoreCase));
                int dateCol = Array.FindIndex(header, h => h.Equals("Date", StringComparison.OrdinalIgnoreCase));
                if (symCol < 0)
                    throw new FormatException(url + ": no Ticker or Symbol column");
                if (table.Columns.Count == 0)
                {
                    table.Columns.Add("SYMBOL");
                    for (int c = 0; c < header.Length; c++)
                        if (c != symCol) table.Columns.Add(header[c].ToUpperInvariant());
                }

                foreach (string[] row in rows.Skip(1).Where(r => r.Length == header.Length))
                {
                    read++;
                    if (minDate != null && dateCol >= 0 && DateTime.TryParse(row[dateCol], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) && date < minDate)
                        return;
                    if (!string.IsNullOrEmpty(search) && !row.Any(cell => cell.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0))
                        continue;
                    table.Rows.Add(new[] { row[symCol].ToUpperInvariant() }.Concat(row.Where((cell, c) => c != symCol)).ToArray());
                    if (table.Rows.Count >= maxRows)
                        return;
                }
            }
        }

        /// <summary>
        /// The rows of a page, the header first: the cells of an HTML table's rows, or the fields
        /// of a CSV text's lines.
        /// </summary>
        private static List<string[]> ParseRows(string text)
        {
            if (text.IndexOf("<tr", StringComparison.OrdinalIgnoreCase) >= 0)
                return TableRow.Matches(text).Cast<Match>()
                    .Select(row => TableCell.Matches(row.Groups[1].Value).Cast<Match>().Select(cell => WebUtility.HtmlDecode(Tag.Replace(cell.Groups[2].Value, "")).Trim()).ToArray())
                    .Where(row => row.Length > 0).ToList();
            return text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => CSVField.Matches(line).Cast<Match>().Select(m => m.Groups[1].Value)
                    .Select(f => f.StartsWith("\"") ? f.Substring(1, f.Length - 2).Replace("\"\"", "\"") : f.Trim()).ToArray())
                .ToList();
        }

        const int FullQuoteTTLMinutes = 5;
        const int FullQuoteWaitMs = 5000;

        /// <summary>
        /// Keeps the rows whose symbol's last price is between min and max. The prices are the
        /// symbols' full quotes, which the streamer brings into the symbol store: the symbols not
        /// asked for since the list was restarted (every FullQuoteTTLMinutes) are asked of the
        /// first Level I site's streamer and waited for, up to FullQuoteWaitMs or the search's
        /// cancel. A symbol without a quote goes.
        /// </summary>
        private void FilterByPrice(DataTable table, double min, double max, CancellationToken token)
        {
            lock (_searchLock)
            {
                searchMinPrice = min;
                searchMaxPrice = max;
                filterPriceSymbolList = new TList<string>();
                foreach (DataRow row in table.Rows)
                    filterPriceSymbolList.Add((string)row[0]);
                if (DateTime.UtcNow > fullQuoteTTL)
                {
                    fullQuoteSymList = new TList<MTSymbol>();
                    fullQuoteTTL = DateTime.UtcNow.AddMinutes(FullQuoteTTLMinutes);
                }
                List<string> ask = filterPriceSymbolList.Distinct().Where(sym => !fullQuoteSymList.Any(s => s.Symbol == sym)).ToList();
                if (ask.Count > 0)
                {
                    fullQuoteStreamer = MTSettings.CurrentApp.StreamSys.GetStreamer(MTSettings.CurrentApp.GetSiteList(StreamerSymbolSubType.L1)[0].ID, null, this, false, "HeadlineSearch");
                    HashSet<string> waiting = new HashSet<string>(ask);
                    ManualResetEventSlim quoted = new ManualResetEventSlim();
                    EventHandler<SymbolDataEventArgs> onQuote = (sender, e) =>
                    {
                        lock (waiting)
                            if (e.ChangeType == SymbolDataChangeType.QuoteUpdate && waiting.Remove(((SymbolData)sender).Symbol) && waiting.Count == 0)
                                quoted.Set();
                    };
                    SData.Current.SymbolChanged += onQuote;
                    foreach (string sym in ask)
                    {
                        fullQuoteSymList.Add(new MTSymbol(sym));
                        fullQuoteStreamer.QueueRequest("QUOTE", sym);
                    }
                    WaitHandle.WaitAny(new[] { quoted.WaitHandle, token.WaitHandle }, FullQuoteWaitMs);
                    SData.Current.SymbolChanged -= onQuote;
                }
                foreach (DataRow row in table.Select())
                {
                    SymbolData data = SData.Current?.FindSymbolItem((string)row[0], true);
                    if (data == null || data.Last < searchMinPrice || data.Last > searchMaxPrice)
                        table.Rows.Remove(row);
                }
            }
        }

        /// <summary>
        /// Shows the table of a search of the tab (its index) in the symbol grid, the symbol in
        /// column 0, and its raw text.
        /// </summary>
        private void ShowResults(DataTable table, string raw, int tab)
        {
            shownTable = table;
            shownTab = tab;
            GridSymbols.Rows.Count = GridSymbols.Rows.Fixed;
            GridSymbols.Cols.Count = table.Columns.Count;
            for (int c = 0; c < table.Columns.Count; c++)
                GridSymbols.Cols[c].Name = GridSymbols.Cols[c].Caption = table.Columns[c].ColumnName;
            GridSymbols.Rows.Count = GridSymbols.Rows.Fixed + table.Rows.Count;
            for (int r = 0; r < table.Rows.Count; r++)
                for (int c = 0; c < table.Columns.Count; c++)
                    GridSymbols[GridSymbols.Rows.Fixed + r, c] = table.Rows[r][c];
            txtResults.Text = raw;
        }
        #endregion
    }
}
