using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Streamer;
using PRIRONOR.Trading;
using PRIRONOR.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// The script of the program's sites. It logs in through the vendor's sign-in service (the
	/// TORREREN login) and streams from the market-data server that MTSettings.FeedURL names, over
	/// a line protocol: the script sends "SUB symbol kind", "UNSUB symbol kind" (kind L1, L2,
	/// TRADE or LULD) and requests "COMMAND reqID args" (QUOTE symbol, SNAP L1|L2 symbols, BACKFILL symbol),
	/// each answered up to "END reqID" or "ERR reqID text". The server greets with HELLO and sends
	/// "Q symbol time last lastSize bid ask bidSize askSize volume open high low prevClose" (Level I),
	/// "T symbol time price size bid ask" (a backfilled tick), "DCLR symbol" (depth cleared) and
	/// "D symbol B|A price size mmid" (a depth level), and to Level II subscribers "IMB symbol time
	/// refPrice size exchange" (an auction imbalance). Sites listing snapshot kinds in their
	/// SupportedSubs get snapshots instead of a stream. The broker behind the same server answers
	/// the TRADE requests (ACCOUNTS, ORDER, MODIFY, TXS, POSITIONS) with "ACCT accountID" (each
	/// account is then subscribed to as "accountID TRADE"), and reports an account's orders, positions
	/// and balances as "TXS|POS|BAL accountID json".
	/// </summary>
	public class StreamerScript : IL1StreamerScript, IL2StreamerScript, IOAuthStreamerScript, ISnapshotStreamerScript
	{
		/// <summary>
		/// How often snapshots are refreshed, in milliseconds.
		/// </summary>
		public const int SnapshotRefreshInterval = 1000;
		private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);
		private readonly Streamer.Streamer _streamer;
		private readonly SiteSettingsGeneric _site;
		private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();
		private readonly StringBuilder _received = new StringBuilder();
		/// <summary>
		/// The unanswered requests by ID: command, arguments and when they were sent.
		/// </summary>
		private readonly Dictionary<long, Tuple<string, string, DateTime>> _pending = new Dictionary<long, Tuple<string, string, DateTime>>();
		private readonly Dictionary<string, List<TickQuote>> _backfills = new Dictionary<string, List<TickQuote>>();
		private readonly HashSet<SymbolData> _depthChanged = new HashSet<SymbolData>();
		private TcpClient _client;
		private long _lastReqID;
		private DateTime _nextConnect;
		private string _lastStats;

		public StreamerScript(Streamer.Streamer streamer, SiteSettingsGeneric site)
		{
			_streamer = streamer;
			_site = site;
		}

		public bool LoggedIn { get; private set; }
		/// <summary>
		/// Set when the server has greeted the connection.
		/// </summary>
		public bool Connected { get; private set; }
		/// <summary>
		/// The trading hours the streamer follows; the sites stream US equities.
		/// </summary>
		public TimeFrame StreamerTimeframe { get; set; } = new TimeFrame("US");
		public int NumActiveControlRequests { get { lock (_pending) return _pending.Count; } }
		public int MaxConcurrentControlRequests => 4;
		public long LastActivityTimeTicks { get; private set; }
		/// <summary>
		/// After how long without data (in ticks) the site wants a new login; 0 for never.
		/// </summary>
		public long InactivityLoginTime { get; set; }
		public MTIndexSiteSupportedList IndexSiteSupportedList => null;
		public bool UseSeparateL1SubWithL2 => true;
		public bool AllowDOMCustPriceInc => true;
		public bool IsOAUTH => _site?.IsOAUTH == true;

		public StreamerSymbolSubTypeFlags SupportedSnapTypes
		{
			get
			{
				StreamerSymbolSubTypeFlags flags = StreamerSymbolSubTypeFlags.None;
				foreach (StreamerSymbolSubType kind in new[] { StreamerSymbolSubType.SFrame, StreamerSymbolSubType.SnapshotL1Change, StreamerSymbolSubType.SnapshotSLbl, StreamerSymbolSubType.SnapshotLUpd })
					if (_site?.Supports(kind) == true) flags |= StreamerSymbolList.SnapshotFlag(kind);
				return flags;
			}
		}

		public int GetFixedRefreshInterval(StreamerSymbolSubType subType)
		{
			return (SupportedSnapTypes & StreamerSymbolList.SnapshotFlag(subType)) != 0 ? SnapshotRefreshInterval : 0;
		}

		public int GetMaxSymbolsPerRequest(StreamerSymbolSubType subType)
		{
			return 50;
		}

		/// <summary>
		/// True (skip) while a snapshot request of the kind is still unanswered.
		/// </summary>
		public bool Throttle(StreamerSymbolSubType subType)
		{
			string prefix = WireKind(subType) + " ";
			lock (_pending) return _pending.Values.Any(p => p.Item1 == "SNAP" && p.Item2.StartsWith(prefix));
		}

		public string StreamInLastStats()
		{
			return _lastStats;
		}

		private static string WireKind(StreamerSymbolSubType sub)
		{
			if (sub == StreamerSymbolSubType.LastSalesAndSpread) return "LULD";
			return sub == StreamerSymbolSubType.TRADE ? "TRADE" : sub == StreamerSymbolSubType.L2 || sub == StreamerSymbolSubType.L2_L1only || sub == StreamerSymbolSubType.SFrame ? "L2" : "L1";
		}

		#region Login
		public void StartLogin(string username, string password, string extraField)
		{
			Login($"uid={(username ?? "").UrlEncode()}&pwd={MTUtil.GetPasswordHash(password ?? "")}", password);
		}

		public void StartLogin(string CK, string CS, string AT, string AS)
		{
			Login($"ck={CK.UrlEncode()}&cs={MTUtil.GetPasswordHash(CS)}&at={AT.UrlEncode()}&as={MTUtil.GetPasswordHash(AS ?? "")}", CS);
		}

		/// <summary>
		/// Sends the credentials to the sign-in service and sets the streamer's state from its
		/// reply: LoggedIn when accepted; ErrorState when the reply is empty; INITIALIZED otherwise
		/// (refused, or a reply without ResponseStatus); paused but when accepted.
		/// </summary>
		private void Login(string credentials, string secret)
		{
			Disconnect();
			LoggedIn = false;
			_streamer.State = StreamerStates.LoggingIn;
			var httpInst = streamerBase.CommonHTTPHost.GetInstance(_streamer);
			httpInst.UserAgent = MTSettings.AppUserAgent;
			httpInst.LogURLFilter = (source) => source.Replace(MTUtil.GetPasswordHash(secret ?? ""), "<**********>");
			string reply = httpInst.POST(MTSettings.AuthAPIURL, $"cmd=STREAMLOGIN&site={_streamer.StreamerID.UrlEncode()}&{credentials}&AppVer={MTSettings.AppVersion}&MID={MTSettings.MachineID}");
			if (string.IsNullOrWhiteSpace(reply))
			{
				_streamer.LastErrorMessage = $"Login server not reachable ({httpInst.StatusCode})";
				_streamer.Pause();
				_streamer.State = StreamerStates.ErrorState;
				return;
			}
			var pageReader = new MTPageReader(reply);
			try
			{
				pageReader.SkipToTag("ResponseStatus", true);
				if (pageReader.ReadToTag("/ResponseStatus") == "OK")
				{
					pageReader.Rewind();
					string email = null;
					if (pageReader.Exists("<Email>"))
					{
						pageReader.SkipToTag("Email", true);
						email = pageReader.ReadToTag("/Email");
					}
					LoginAccepted(email);
					return;
				}
				pageReader.Rewind();
				pageReader.SkipToTag("ErrorDetail", true);
				_streamer.LastErrorMessage = pageReader.ReadToTag("/ErrorDetail");
			}
			catch (EndOfStreamException) { /*a reply without the tag*/ }
			if (string.IsNullOrWhiteSpace(_streamer.LastErrorMessage)) _streamer.LastErrorMessage = "Login refused";
			if (MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine($"STREAMER LOGIN REFUSED: StreamerID={_streamer.StreamerID}, {_streamer.LastErrorMessage}", LOGTags.INFO);
			if (!_streamer.InAppLogin) _streamer.ScriptNotify(StreamerNotify.LoginFailed);
			_streamer.Pause();
			_streamer.State = StreamerStates.INITIALIZED;
		}

		/// <summary>
		/// What an accepted login leaves: the account's e-mail noted, the script logged in and the
		/// streamer LoggedIn.
		/// </summary>
		private void LoginAccepted(string email)
		{
			if (email != null) TORREREN_SharedData.AppUserEmail = email;
			LoggedIn = true;
			_streamer.State = StreamerStates.LoggedIn;
		}
		#endregion

		#region Connection
		/// <summary>
		/// Connects to the market-data server; false (tried again at most once a second) when it
		/// cannot be reached.
		/// </summary>
		public bool SetUpConnection()
		{
			if (DateTime.UtcNow < _nextConnect) return false;
			_nextConnect = DateTime.UtcNow.AddSeconds(1);
			Disconnect();
			Uri feed = new Uri(MTSettings.FeedURL);
			TcpClient client = new TcpClient();
			try
			{
				if (!client.ConnectAsync(feed.Host, feed.Port).Wait(2000)) throw new SocketException((int)SocketError.TimedOut);
			}
			catch (Exception ex) when (ex is SocketException || ex is AggregateException)
			{
				client.Close();
				if (MTLogging.Level(LogLevelFilter.INFORMATION)) Trace.WriteLine($"StreamerID={_streamer.StreamerID}: market-data server {feed} not reachable: {ex.GetBaseException().Message}", LOGTags.INFO);
				return false;
			}
			_client = client;
			_streamer.ResubscribeAll();
			return true;
		}

		public void Disconnect()
		{
			_client?.Close();
			_client = null;
			Connected = false;
			_received.Clear();
			lock (_pending) _pending.Clear();
			_backfills.Clear();
		}

		private void Send(string line)
		{
			byte[] data = Encoding.UTF8.GetBytes(line + "\n");
			_client.GetStream().Write(data, 0, data.Length);
		}

		public void Subscribe(StreamerSymbol item)
		{
			Send($"SUB {item.Symbol} {WireKind(item.Sub)}");
		}

		public void Unsubscribe(StreamerSymbol item)
		{
			Send($"UNSUB {item.Symbol} {WireKind(item.Sub)}");
		}

		/// <summary>
		/// Sends a request; false when there is no connection.
		/// </summary>
		public bool SendRequest(string command, string args)
		{
			if (_client == null) return false;
			long id = ++_lastReqID;
			lock (_pending) _pending[id] = Tuple.Create(command, args, DateTime.UtcNow);
			Send($"{command} {id} {args}");
			return true;
		}

		public void RequestSnapshot(StreamerSymbolSubType subType, List<StreamerSymbol> symbols)
		{
			SendRequest("SNAP", WireKind(subType) + " " + string.Join(",", symbols.Select(s => s.Symbol).Distinct()));
		}

		public void ExpireRequests()
		{
			lock (_pending)
			{
				foreach (var request in _pending.Where(p => DateTime.UtcNow - p.Value.Item3 > RequestTimeout).ToList())
				{
					_pending.Remove(request.Key);
					MTError.WriteLine(MTErrorObj.ErrorTypes.Status, $"{request.Value.Item1} {request.Value.Item2}: no answer", source: _streamer.StreamerID);
				}
			}
		}
		#endregion

		#region Stream
		/// <summary>
		/// Reads what the server has sent and brings it into the symbols' data. A closed
		/// connection sets the streamer back to LoggedIn, to connect again, and throws.
		/// </summary>
		public void StreamIn()
		{
			if (_client == null) return;
			Stopwatch watch = Stopwatch.StartNew();
			Socket socket = _client.Client;
			int bytes = 0, lines = 0;
			bool closed;
			try
			{
				while (socket.Available > 0)
				{
					byte[] buffer = new byte[socket.Available];
					int read = socket.Receive(buffer);
					char[] chars = new char[_decoder.GetCharCount(buffer, 0, read)];
					_decoder.GetChars(buffer, 0, read, chars, 0);
					_received.Append(chars);
					bytes += read;
				}
				closed = socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0;
			}
			catch (SocketException)
			{
				closed = true;
			}
			string text = _received.ToString();
			int end = text.LastIndexOf('\n');
			if (end >= 0)
			{
				_received.Remove(0, end + 1);
				foreach (string line in text.Substring(0, end).Split('\n'))
				{
					ProcessLine(line.TrimEnd('\r'));
					lines++;
				}
			}
			foreach (SymbolData sd in _depthChanged) MTSettings.CurrentApp.SDATA.OnSymbolChanged(sd, SymbolDataChangeType.Depth);
			_depthChanged.Clear();
			_lastStats = $"lines={lines}, bytes={bytes}, {watch.ElapsedMilliseconds}ms";
			if (!closed) return;
			Disconnect();
			_streamer.State = StreamerStates.LoggedIn;
			throw new IOException("The market-data server closed the connection");
		}

		private void ProcessLine(string line)
		{
			LastActivityTimeTicks = DateTime.UtcNow.Ticks;
			string[] f = line.Split(' ');
			SymbolData sd;
			switch (f[0])
			{
				case "HELLO":
					Connected = true;
					break;
				case "Q":
					ApplyQuote(f);
					break;
				case "T":
					if (!_backfills.TryGetValue(f[1], out List<TickQuote> ticks)) _backfills[f[1]] = ticks = new List<TickQuote>();
					ticks.Add(new TickQuote { QuoteTimeTicks = ParseTime(f[2]).Ticks / TimeSpan.TicksPerMillisecond, Price = ParseFloat(f[3]), Size = ParseFloat(f[4]), Bid = ParseFloat(f[5]), Ask = ParseFloat(f[6]) });
					break;
				case "DCLR":
					sd = GetSymbolData(f[1], false);
					sd.ClearDepth();
					_depthChanged.Add(sd);
					break;
				case "D":
					sd = GetSymbolData(f[1], false);
					sd.SetDepthLevel(f[2] == "B", new DepthLevel { Price = ParseDouble(f[3]), Size = ParseFloat(f[4]), MMID = f[5] });
					_depthChanged.Add(sd);
					break;
				case "IMB":
					Imbalances.Update(f[1], ParseTime(f[2]), ParseDouble(f[3]), ParseDouble(f[4]), f[5]);
					break;
				case "ACCT":
					_streamer.AddSymbol(f[1], StreamerSymbolSubType.TRADE);
					break;
				case "TXS":
					MTTradeManager.Current.UpdateTransactions(new MTTradeTransactions { AccountKey = MTTradeManager.GetAccountKey(_streamer.StreamerID, f[1]), Items = TradeJSON<List<TradeTransaction>>(line, f) });
					MTTradeManager.Current.AddAccount(_streamer, f[1]);
					break;
				case "POS":
					MTTradeManager.Current.UpdatePositions(new MTTradePositions { AccountKey = MTTradeManager.GetAccountKey(_streamer.StreamerID, f[1]), Items = TradeJSON<List<TradePosition>>(line, f) });
					break;
				case "BAL":
					MTTradeBalances balances = TradeJSON<MTTradeBalances>(line, f);
					balances.AccountKey = MTTradeManager.GetAccountKey(_streamer.StreamerID, f[1]);
					MTTradeManager.Current.UpdateBalances(balances);
					break;
				case "END":
				case "ERR":
					EndRequest(long.Parse(f[1], CultureInfo.InvariantCulture), f[0] == "ERR" ? line : null);
					break;
			}
		}

		private void ApplyQuote(string[] f)
		{
			SymbolData sd = GetSymbolData(f[1], true);
			DateTime time = ParseTime(f[2]);
			sd.SymbolLock.EnterWriteLock();
			try
			{
				// A trade adds to the day's volume; a quote-only line (bid and ask) leaves it and adds no tick.
				bool trade = ParseDouble(f[9]) != sd.Volume;
				sd.TimeStamp = time;
				sd.Last = ParseDouble(f[3]);
				sd.LastVol = ParseFloat(f[4]);
				sd.Bid = ParseDouble(f[5]);
				sd.Ask = ParseDouble(f[6]);
				sd.BidSize = ParseFloat(f[7]);
				sd.AskSize = ParseFloat(f[8]);
				sd.Volume = ParseDouble(f[9]);
				sd.Open = ParseDouble(f[10]);
				sd.High = ParseDouble(f[11]);
				sd.Low = ParseDouble(f[12]);
				sd.PrevCloseRaw = ParseDouble(f[13]);
				if (trade) sd.AddTick(new TickQuote { QuoteTimeTicks = time.Ticks / TimeSpan.TicksPerMillisecond, Price = (float)sd.Last, Size = sd.LastVol, Bid = (float)sd.Bid, Ask = (float)sd.Ask });
			}
			finally
			{
				sd.SymbolLock.ExitWriteLock();
			}
			MTSettings.CurrentApp.SDATA.OnSymbolChanged(sd, SymbolDataChangeType.QuoteUpdate);
		}

		/// <summary>
		/// A request's answer is complete; a backfill's ticks are merged into the symbol's.
		/// </summary>
		private void EndRequest(long id, string error)
		{
			Tuple<string, string, DateTime> request;
			lock (_pending)
			{
				if (!_pending.TryGetValue(id, out request)) return;
				_pending.Remove(id);
			}
			if (error != null)
			{
				MTError.WriteLine(MTErrorObj.ErrorTypes.Status, $"{request.Item1} {request.Item2}: {error}", source: _streamer.StreamerID);
				return;
			}
			if (request.Item1 != "BACKFILL" || !_backfills.TryGetValue(request.Item2, out List<TickQuote> ticks)) return;
			_backfills.Remove(request.Item2);
			SymbolData sd = GetSymbolData(request.Item2, false);
			sd.MergeTicks(ticks);
			MTSettings.CurrentApp.SDATA.OnSymbolChanged(sd, SymbolDataChangeType.Backfill);
		}

		private SymbolData GetSymbolData(string symbol, bool levelI)
		{
			lock (_streamer.L1OtherSymbolsAndData)
			{
				if (_streamer.L1SymbolsAndData.TryGetValue(symbol, out SymbolData sd) || _streamer.L1OtherSymbolsAndData.TryGetValue(symbol, out sd)) return sd;
				sd = MTSettings.CurrentApp.SDATA.AddSymbolItem(symbol);
				if (sd.TimeFrameID == "") sd.TimeFrameID = StreamerTimeframe.ID;
				(levelI ? _streamer.L1SymbolsAndData : _streamer.L1OtherSymbolsAndData)[symbol] = sd;
				return sd;
			}
		}

		/// <summary>
		/// The JSON after a broker report's kind and account.
		/// </summary>
		private static T TradeJSON<T>(string line, string[] f)
		{
			return JsonConvert.DeserializeObject<T>(line.Substring(f[0].Length + f[1].Length + 2));
		}

		private static DateTime ParseTime(string text)
		{
			return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		private static double ParseDouble(string text)
		{
			return double.Parse(text, CultureInfo.InvariantCulture);
		}

		private static float ParseFloat(string text)
		{
			return float.Parse(text, CultureInfo.InvariantCulture);
		}
		#endregion
	}
}
