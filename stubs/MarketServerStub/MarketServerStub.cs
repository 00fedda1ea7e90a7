// Stands in for the vendor's market-data server, which the streamers reach at MTSettings.FeedURL
// (/FEEDURL=tcp://host:port/). It replays the trades and quotes of a CSV file (and the Level II
// levels of an optional depth CSV) in real time from its start, streams them to the subscribed
// connections and answers full-quote, snapshot and backfill requests from what it has replayed.
// The rows of the (New York) days before the files' last day are its history, replayed at the start; a
// quote's open, high, low and volume are its day's. Everything it sends comes from the files.
//
// Quotes CSV: symbol,time,price,size,bid,ask,bidsize,asksize (a row without a price is a quote
// only). Depth CSV: symbol,time,side(B|A),price,size,mmid (size 0 removes the level), or side I
// for an auction imbalance: the reference price, the size (negative to sell, 0 ends it) and the
// exchange. Times are UTC (ISO 8601); a first line starting with "symbol" is a header.
//
// Protocol (lines over TCP): the client sends "SUB symbol L1|L2", "UNSUB symbol L1|L2" and
// requests "COMMAND reqID args", answered up to "END reqID" (or "ERR reqID text"): "QUOTE reqID
// symbols", "SNAP reqID L1|L2 symbols", "BACKFILL reqID symbol". The server greets with HELLO and
// sends "Q symbol time last lastSize bid ask bidSize askSize volume open high low prevClose" (a
// quote-only row leaves last, lastSize and volume as they were; prevClose is the last trade of
// the day, in New York, before the day the symbol's rows end on, 0 for none), "T symbol
// time price size bid ask" (backfill), "DCLR symbol" and "D symbol B|A price size mmid" (depth),
// "IMB symbol time refPrice size exchange" (imbalances, to the Level II subscribers).
// More commands are added to the dispatcher (Commands); the broker's are in MarketServerStub.2.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PRIRONOR.Stubs
{
	public partial class MarketServerStub
	{
		/// <summary>
		/// A connection and its subscriptions ("SYMBOL L1", "SYMBOL L2").
		/// </summary>
		public class Client
		{
			public TcpClient Tcp;
			public StreamWriter Writer;
			public readonly HashSet<string> Subscriptions = new HashSet<string>();

			public void Send(IEnumerable<string> lines)
			{
				lock (this)
				{
					foreach (string line in lines) Writer.Write(line + "\n");
					Writer.Flush();
				}
			}
		}

		/// <summary>
		/// What has been replayed of a symbol.
		/// </summary>
		private class SymbolState
		{
			public DateTime Time;
			public double Last, LastSize, Bid, Ask, BidSize, AskSize, Volume, Open, High, Low;
			public readonly List<string> Trades = new List<string>();
			public readonly SortedDictionary<string, string> Book = new SortedDictionary<string, string>();
		}

		private static readonly TimeZoneInfo NewYork = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
		private readonly TcpListener _listener;
		private readonly List<KeyValuePair<DateTime, string[]>> _events = new List<KeyValuePair<DateTime, string[]>>();
		private readonly Dictionary<string, SymbolState> _symbols = new Dictionary<string, SymbolState>();
		private readonly Dictionary<string, double> _prevCloses = new Dictionary<string, double>();
		private readonly List<Client> _clients = new List<Client>();
		private readonly List<string> _requests = new List<string>();
		private readonly ManualResetEventSlim _stop = new ManualResetEventSlim();
		private Thread _acceptThread, _replayThread;

		/// <summary>
		/// The commands by name, each called with the connection and the line's fields.
		/// </summary>
		public readonly Dictionary<string, Action<Client, string[]>> Commands = new Dictionary<string, Action<Client, string[]>>();

		public MarketServerStub(int port, string quotesFile, string depthFile = null)
		{
			_listener = new TcpListener(IPAddress.Loopback, port);
			_listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			foreach (string[] row in ReadCsv(quotesFile)) _events.Add(new KeyValuePair<DateTime, string[]>(ParseTime(row[1]), row));
			foreach (var rows in _events.GroupBy(e => e.Value[0], e => new { Day = Day(e.Key), e.Key, Price = Number(e.Value[2]) }))
			{
				var close = rows.Where(r => r.Day < rows.Max(l => l.Day) && r.Price > 0).OrderBy(r => r.Key).LastOrDefault();
				if (close != null) _prevCloses[rows.Key] = close.Price;
			}
			if (depthFile != null)
				foreach (string[] row in ReadCsv(depthFile)) _events.Add(new KeyValuePair<DateTime, string[]>(ParseTime(row[1]), new[] { "D" }.Concat(row).ToArray()));
			_events = _events.OrderBy(e => e.Key).ToList();
			Commands["SUB"] = Subscribe;
			Commands["UNSUB"] = (client, f) => { lock (_symbols) client.Subscriptions.Remove(f[1] + " " + f[2]); };
			Commands["QUOTE"] = (client, f) => Answer(client, f[1], f[2].Split(',').SelectMany(QuoteLines));
			Commands["SNAP"] = (client, f) => Answer(client, f[1], f[3].Split(',').SelectMany(s => f[2] == "L2" ? BookLines(s) : QuoteLines(s)));
			Commands["BACKFILL"] = (client, f) => Answer(client, f[1], TradeLines(f[2]));
			AddBrokerCommands();
		}

		/// <summary>
		/// The lines received so far.
		/// </summary>
		public string[] Requests
		{
			get { lock (_requests) return _requests.ToArray(); }
		}

		public void Start()
		{
			_listener.Start();
			DateTime start = DateTime.UtcNow;
			_acceptThread = new Thread(Accept) { IsBackground = true, Name = "MarketServerStub" };
			_acceptThread.Start();
			_replayThread = new Thread(() => Replay(start)) { IsBackground = true, Name = "MarketServerStub replay" };
			_replayThread.Start();
		}

		public void Stop()
		{
			_stop.Set();
			_listener.Stop();
			lock (_symbols)
				foreach (Client client in _clients) client.Tcp.Close();
			_acceptThread?.Join(5000);
			_replayThread?.Join(5000);
		}

		private static IEnumerable<string[]> ReadCsv(string file)
		{
			return File.ReadAllLines(file).Where(l => l.Trim().Length > 0 && !l.StartsWith("symbol", StringComparison.OrdinalIgnoreCase)).Select(l => l.Split(',').Select(f => f.Trim()).ToArray());
		}

		private static DateTime ParseTime(string text)
		{
			return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		/// <summary>
		/// The New York day of a UTC time.
		/// </summary>
		private static DateTime Day(DateTime time)
		{
			return TimeZoneInfo.ConvertTimeFromUtc(time, NewYork).Date;
		}

		private static double Number(string text)
		{
			return string.IsNullOrEmpty(text) ? 0 : double.Parse(text, CultureInfo.InvariantCulture);
		}

		private static string Text(double value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		private static string Text(DateTime time)
		{
			return time.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
		}

		private SymbolState State(string symbol)
		{
			lock (_symbols) return _symbols.TryGetValue(symbol, out SymbolState state) ? state : null;
		}

		/// <summary>
		/// Publishes each row when its time has come, counted from the time of the last day's first
		/// row (the days before are published at once).
		/// </summary>
		private void Replay(DateTime start)
		{
			if (_events.Count == 0) return;
			DateTime first = _events.First(e => Day(e.Key) == Day(_events[_events.Count - 1].Key)).Key;
			foreach (var e in _events)
			{
				TimeSpan wait = start + (e.Key - first) - DateTime.UtcNow;
				if (wait > TimeSpan.Zero && _stop.Wait(wait)) return;
				string[] r = e.Value;
				lock (_symbols)
				{
					string symbol = r[0] == "D" ? r[1] : r[0];
					if (!_symbols.TryGetValue(symbol, out SymbolState s)) _symbols[symbol] = s = new SymbolState();
					if (r[0] == "D" && r[3] == "I")
					{
						Broadcast(symbol + " L2", $"IMB {symbol} {r[2]} {r[4]} {r[5]} {r[6]}");
						continue;
					}
					if (r[0] == "D")
					{
						string key = (r[3] == "B" ? "B" : "A") + " " + r[4] + " " + r[6];
						if (Number(r[5]) > 0) s.Book[key] = r[5];
						else s.Book.Remove(key);
						Broadcast(symbol + " L2", $"D {symbol} {r[3]} {r[4]} {r[5]} {r[6]}");
						continue;
					}
					if (Day(s.Time) != Day(e.Key)) s.Open = s.High = s.Volume = 0;
					s.Time = e.Key;
					if (Number(r[2]) > 0)
					{
						s.Last = Number(r[2]);
						s.LastSize = Number(r[3]);
						s.Volume += s.LastSize;
						if (s.Open == 0) s.Open = s.Low = s.Last;
						s.High = Math.Max(s.High, s.Last);
						s.Low = Math.Min(s.Low, s.Last);
					}
					if (r.Length > 4 && r[4] != "") s.Bid = Number(r[4]);
					if (r.Length > 5 && r[5] != "") s.Ask = Number(r[5]);
					if (r.Length > 6 && r[6] != "") s.BidSize = Number(r[6]);
					if (r.Length > 7 && r[7] != "") s.AskSize = Number(r[7]);
					if (Number(r[2]) > 0) s.Trades.Add($"T {symbol} {Text(s.Time)} {Text(s.Last)} {Text(s.LastSize)} {Text(s.Bid)} {Text(s.Ask)}");
					Broadcast(symbol + " L1", QuoteLines(symbol).First());
					FillOpenOrders(symbol);
				}
			}
		}

		private void Broadcast(string subscription, string line)
		{
			foreach (Client client in _clients.Where(c => c.Subscriptions.Contains(subscription)).ToList())
				Send(client, new[] { line });
		}

		private IEnumerable<string> QuoteLines(string symbol)
		{
			SymbolState s = State(symbol);
			if (s == null) return new string[0];
			return new[] { $"Q {symbol} {Text(s.Time)} {Text(s.Last)} {Text(s.LastSize)} {Text(s.Bid)} {Text(s.Ask)} {Text(s.BidSize)} {Text(s.AskSize)} {Text(s.Volume)} {Text(s.Open)} {Text(s.High)} {Text(s.Low)} {Text(_prevCloses.TryGetValue(symbol, out double prevClose) ? prevClose : 0)}" };
		}

		private IEnumerable<string> BookLines(string symbol)
		{
			SymbolState s = State(symbol);
			if (s == null) return new string[0];
			lock (_symbols) return new[] { "DCLR " + symbol }.Concat(s.Book.Select(l => $"D {symbol} {l.Key.Split(' ')[0]} {l.Key.Split(' ')[1]} {l.Value} {l.Key.Split(' ')[2]}")).ToList();
		}

		private IEnumerable<string> TradeLines(string symbol)
		{
			SymbolState s = State(symbol);
			if (s == null) return new string[0];
			lock (_symbols) return s.Trades.ToList();
		}

		/// <summary>
		/// A Level II subscription gets the symbol's book at once.
		/// </summary>
		private void Subscribe(Client client, string[] f)
		{
			lock (_symbols)
			{
				client.Subscriptions.Add(f[1] + " " + f[2]);
				if (f[2] == "L2") Send(client, BookLines(f[1]));
			}
		}

		private void Answer(Client client, string reqID, IEnumerable<string> lines)
		{
			Send(client, lines.Concat(new[] { "END " + reqID }).ToList());
		}

		private void Send(Client client, IEnumerable<string> lines)
		{
			try
			{
				client.Send(lines);
			}
			catch (Exception)
			{
				client.Tcp.Close();	//the reader thread then drops it
			}
		}

		private void Accept()
		{
			while (!_stop.IsSet)
			{
				TcpClient tcp;
				try
				{
					tcp = _listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;	//stopped
				}
				Client client = new Client { Tcp = tcp, Writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) };
				lock (_symbols) _clients.Add(client);
				Send(client, new[] { "HELLO" });
				new Thread(() => Serve(client)) { IsBackground = true, Name = "MarketServerStub client" }.Start();
			}
		}

		private void Serve(Client client)
		{
			try
			{
				StreamReader reader = new StreamReader(client.Tcp.GetStream(), Encoding.UTF8);
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					lock (_requests) _requests.Add(line);
					string[] f = line.Split(' ');
					try
					{
						if (Commands.TryGetValue(f[0], out Action<Client, string[]> command)) command(client, f);
						else Send(client, new[] { $"ERR {(f.Length > 1 ? f[1] : "0")} unknown command {f[0]}" });
					}
					catch (Exception ex) when (ex is IndexOutOfRangeException || ex is FormatException)
					{
						Send(client, new[] { $"ERR {(f.Length > 1 ? f[1] : "0")} bad request" });
					}
				}
			}
			catch (IOException) { /*closed*/ }
			catch (ObjectDisposedException) { /*closed*/ }
			lock (_symbols) _clients.Remove(client);
			client.Tcp.Close();
		}

		/// <summary>
		/// Serves on the port args[0] the quotes of args[1] and the depth of args[2], with the broker's
		/// accounts of /ACCOUNTS=ID:cash,..., until Enter is pressed or the process is killed.
		/// </summary>
		public static void Main(string[] args)
		{
			string accounts = args.FirstOrDefault(a => a.StartsWith("/ACCOUNTS=", StringComparison.OrdinalIgnoreCase));
			args = args.Where(a => a != accounts).ToArray();
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: MarketServerStub port quotes.csv [depth.csv] [/ACCOUNTS=ID:cash,...]");
				return;
			}
			MarketServerStub server = new MarketServerStub(int.Parse(args[0]), args[1], args.Length > 2 ? args[2] : null);
			foreach (string account in (accounts?.Substring(10) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				server.AddAccount(account.Split(':')[0], Number(account.Split(':')[1]));
			server.Start();
			Console.WriteLine($"MarketServerStub: replaying {args[1]} on tcp://127.0.0.1:{args[0]}/");
			// Without a console (input closed) it runs until killed.
			if (Console.ReadLine() == null)
				Thread.Sleep(Timeout.Infinite);
			server.Stop();
		}
	}
}
