// Stands in for the outside sites the headline search reads: a stock screener (its screener.ashx
// pages with price and exchange filters) and a news and filings site (its news and filings lists,
// its login, its symbol download and each company's news and filings pages). Everything it answers
// comes from a data file the user gives; lists are paged.
//
// The data file holds one record per line, fields separated by "|" ("#" starts a comment):
//   SYMBOL|symbol|company|exchange|price
//   NEWS|yyyy-MM-dd HH:mm|symbol|headline
//   FILING|yyyy-MM-dd HH:mm|symbol|form|title
//   LOGIN|username|password       (with any LOGIN line, the lists and the download need a login)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace PRIRONOR.Stubs
{
	public class SearchSiteStub
	{
		public const string DefaultPrefix = "http://127.0.0.1:8792/";

		private readonly HttpListener _listener = new HttpListener();
		private readonly List<string[]> _records = new List<string[]>();
		private readonly List<string> _requests = new List<string>();
		private readonly HashSet<string> _sessions = new HashSet<string>();
		private readonly int _pageSize;
		private readonly int _delayMs;
		private Thread _thread;

		/// <summary>
		/// Serves on prefix from the data file: pageSize rows a page, each list page answered after
		/// delayMs.
		/// </summary>
		public SearchSiteStub(string prefix, string dataFile, int pageSize = 20, int delayMs = 0)
		{
			_listener.Prefixes.Add(prefix);
			_pageSize = pageSize;
			_delayMs = delayMs;
			foreach (string line in File.ReadAllLines(dataFile))
			{
				if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
					_records.Add(line.Split('|').Select(f => f.Trim()).ToArray());
			}
		}

		/// <summary>
		/// The requests received so far, each as "METHOD path?query".
		/// </summary>
		public string[] Requests
		{
			get { lock (_requests) return _requests.ToArray(); }
		}

		public void Start()
		{
			_listener.Start();
			_thread = new Thread(Listen) { IsBackground = true, Name = "SearchSiteStub" };
			_thread.Start();
		}

		public void Stop()
		{
			_listener.Stop();
			_listener.Close();
			_thread?.Join(5000);
		}

		private IEnumerable<string[]> Records(string kind, int fields)
		{
			return _records.Where(r => r[0] == kind && r.Length >= fields);
		}

		private void Listen()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return;	//stopped
				}
				ThreadPool.QueueUserWorkItem(state => Answer(context));
			}
		}

		private void Answer(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			try
			{
				lock (_requests)
					_requests.Add(request.HttpMethod + " " + request.Url.PathAndQuery);
				string path = request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
				string[] parts = path.Split('/');
				bool loggedIn = !Records("LOGIN", 3).Any() || (request.Cookies["session"] != null && _sessions.Contains(request.Cookies["session"].Value));
				int status = 200;
				string type = "text/html";
				string body;

				if (path == "/login" && request.HttpMethod == "POST")
					body = Login(request, response, out status);
				else if (path.EndsWith("/screener.ashx"))
					body = Screener(request.QueryString["f"], Number(request.QueryString["r"], 1) - 1);
				else if ((path == "/news" || path == "/filings" || path == "/symbols") && !loggedIn)
				{
					status = 401;
					body = "<html><body>Please log in.</body></html>";
				}
				else if (path == "/news")
					body = List("NEWS", Page(request), new[] { "Date", "Ticker", "Headline" }, r => new[] { r[1], r[2], r[3] }, 4);
				else if (path == "/filings")
					body = List("FILING", Page(request), new[] { "Date", "Ticker", "Form", "Title" }, r => new[] { r[1], r[2], r[3], r[4] }, 5);
				else if (path == "/symbols")
				{
					type = "text/csv";
					body = Symbols(request.QueryString["exchange"], Page(request));
				}
				else if (parts.Length == 4 && parts[1] == "company" && (parts[3] == "news" || parts[3] == "filings"))
					body = Company(WebUtility.UrlDecode(parts[2]).ToUpperInvariant(), parts[3] == "news" ? "NEWS" : "FILING");
				else
				{
					status = 404;
					body = "<html><body>Not found</body></html>";
				}

				if (_delayMs > 0 && status == 200 && path != "/login")
					Thread.Sleep(_delayMs);
				byte[] reply = Encoding.UTF8.GetBytes(body);
				response.StatusCode = status;
				response.ContentType = type + "; charset=utf-8";
				response.ContentLength64 = reply.Length;
				response.OutputStream.Write(reply, 0, reply.Length);
				response.Close();
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("SearchSiteStub: " + ex.Message);
			}
		}

		private static int Number(string text, int fallback)
		{
			return int.TryParse(text, out int n) && n > 0 ? n : fallback;
		}

		private int Page(HttpListenerRequest request)
		{
			return (Number(request.QueryString["page"], 1) - 1) * _pageSize;
		}

		/// <summary>
		/// A form post with a username and password of a LOGIN line starts a session (a cookie).
		/// </summary>
		private string Login(HttpListenerRequest request, HttpListenerResponse response, out int status)
		{
			string form;
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
				form = reader.ReadToEnd();
			Dictionary<string, string> fields = form.Split('&').Select(f => f.Split(new[] { '=' }, 2))
				.GroupBy(f => WebUtility.UrlDecode(f[0])).ToDictionary(g => g.Key, g => g.First().Length > 1 ? WebUtility.UrlDecode(g.First()[1]) : "");
			fields.TryGetValue("username", out string user);
			fields.TryGetValue("password", out string pass);
			if (!Records("LOGIN", 3).Any(r => r[1] == user && r[2] == pass))
			{
				status = 401;
				return "<html><body>Invalid login.</body></html>";
			}
			string session = Guid.NewGuid().ToString("N");
			lock (_sessions)
				_sessions.Add(session);
			response.Headers.Add("Set-Cookie", "session=" + session + "; Path=/");
			status = 200;
			return "<html><body>Logged in as " + WebUtility.HtmlEncode(user) + ".</body></html>";
		}

		private static DateTime Date(string text)
		{
			return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? date : DateTime.MinValue;
		}

		private static double Price(string[] symbol)
		{
			return double.TryParse(symbol[4], NumberStyles.Float, CultureInfo.InvariantCulture, out double price) ? price : 0;
		}

		/// <summary>
		/// Whether a symbol passes the screener's filters: sh_price_uN (under N), sh_price_oN
		/// (over N), sh_price_AtoB and exch_nasd/nyse/amex; other filters pass all.
		/// </summary>
		private static bool Passes(string[] symbol, string filter)
		{
			double price = Price(symbol);
			if (filter.StartsWith("sh_price_u"))
				return price < Number(filter.Substring(10), int.MaxValue);
			if (filter.StartsWith("sh_price_o"))
				return price > Number(filter.Substring(10), 0);
			if (filter.StartsWith("sh_price_") && filter.Contains("to"))
			{
				string[] range = filter.Substring(9).Split(new[] { "to" }, StringSplitOptions.None);
				return price >= Number(range[0], 0) && price <= Number(range[1], int.MaxValue);
			}
			if (filter.StartsWith("exch_"))
				return symbol[3].StartsWith(filter.Substring(5), StringComparison.OrdinalIgnoreCase);
			return true;
		}

		/// <summary>
		/// The screener's page from row start: the symbols passing the filters, each with its
		/// latest headline, the latest first.
		/// </summary>
		private string Screener(string filters, int start)
		{
			string[] filterList = (filters ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			var rows = Records("SYMBOL", 5).Where(s => filterList.All(f => Passes(s, f)))
				.Select(s => new { Symbol = s, News = Records("NEWS", 4).Where(n => n[2].Equals(s[1], StringComparison.OrdinalIgnoreCase)).OrderByDescending(n => Date(n[1])).FirstOrDefault() })
				.OrderByDescending(x => x.News == null ? DateTime.MinValue : Date(x.News[1]))
				.Select(x => new[] { x.Symbol[1], x.Symbol[2], x.Symbol[3], x.Symbol[4], x.News?[1] ?? "", x.News?[3] ?? "" });
			return Table(new[] { "Ticker", "Company", "Exchange", "Price", "Date", "Headline" }, rows.Skip(start).Take(_pageSize));
		}

		/// <summary>
		/// A page of news or filings from row start, the latest first.
		/// </summary>
		private string List(string kind, int start, string[] header, Func<string[], string[]> cells, int fields)
		{
			var rows = Records(kind, fields).OrderByDescending(r => Date(r[1])).Select(cells);
			return Table(header, rows.Skip(start).Take(_pageSize));
		}

		/// <summary>
		/// A page of the symbol download from row start, as CSV: the symbols of the exchanges asked for.
		/// </summary>
		private string Symbols(string exchanges, int start)
		{
			string[] wanted = (exchanges ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			StringBuilder sb = new StringBuilder("Symbol,Company,Exchange,Price\r\n");
			foreach (string[] s in Records("SYMBOL", 5).Where(s => wanted.Contains(s[3], StringComparer.OrdinalIgnoreCase)).Skip(start).Take(_pageSize))
				sb.Append(string.Join(",", s.Skip(1).Take(4).Select(f => f.Contains(",") || f.Contains("\"") ? "\"" + f.Replace("\"", "\"\"") + "\"" : f))).Append("\r\n");
			return sb.ToString();
		}

		/// <summary>
		/// A company's news or filings page: its name and all its headlines or filings, the latest first.
		/// </summary>
		private string Company(string symbol, string kind)
		{
			string[] company = Records("SYMBOL", 5).FirstOrDefault(s => s[1].Equals(symbol, StringComparison.OrdinalIgnoreCase));
			StringBuilder sb = new StringBuilder("<html><head><title>").Append(WebUtility.HtmlEncode(symbol)).Append("</title></head><body>");
			sb.Append("<h1>").Append(WebUtility.HtmlEncode(symbol + " " + (company?[2] ?? ""))).Append("</h1>");
			sb.Append("<h2>").Append(kind == "NEWS" ? "News" : "Filings").Append("</h2>");
			foreach (string[] r in Records(kind, 4).Where(r => r[2].Equals(symbol, StringComparison.OrdinalIgnoreCase)).OrderByDescending(r => Date(r[1])))
				sb.Append("<p>").Append(WebUtility.HtmlEncode(string.Join(" ", r.Skip(1).Where((f, i) => i != 1)))).Append("</p>");
			return sb.Append("</body></html>").ToString();
		}

		private static string Table(string[] header, IEnumerable<string[]> rows)
		{
			StringBuilder sb = new StringBuilder("<html><body><table>\r\n<tr>");
			foreach (string h in header)
				sb.Append("<th>").Append(h).Append("</th>");
			sb.Append("</tr>\r\n");
			foreach (string[] row in rows)
			{
				sb.Append("<tr>");
				foreach (string cell in row)
					sb.Append("<td>").Append(WebUtility.HtmlEncode(cell)).Append("</td>");
				sb.Append("</tr>\r\n");
			}
			return sb.Append("</table></body></html>").ToString();
		}

		/// <summary>
		/// Serves on args[1] (or the default prefix) from the data file args[0], args[2] rows a page
		/// (20), each list page after args[3] ms (0), until Enter is pressed or the process is killed.
		/// </summary>
		public static void Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("usage: SearchSiteStub datafile [prefix] [pagesize] [delayms]");
				return;
			}
			string prefix = args.Length > 1 ? args[1] : DefaultPrefix;
			SearchSiteStub server = new SearchSiteStub(prefix, args[0], args.Length > 2 ? int.Parse(args[2]) : 20, args.Length > 3 ? int.Parse(args[3]) : 0);
			server.Start();
			Console.WriteLine("SearchSiteStub: serving " + args[0] + " on " + prefix);
			// Without a console (input closed) it runs until killed.
			if (Console.ReadLine() == null)
				Thread.Sleep(Timeout.Infinite);
			server.Stop();
		}
	}
}
