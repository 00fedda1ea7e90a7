using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PRIRONOR.Stubs;
using PRIRONOR.Trading;
using Xunit;

namespace PRIRONOR.Tests
{
	/// <summary>
	/// A client of the local API server: one request per line, one reply per line.
	/// </summary>
	internal class APIClient : IDisposable
	{
		private readonly TcpClient _client;
		private readonly StreamReader _reader;
		private readonly StreamWriter _writer;

		public APIClient(int port)
		{
			_client = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 5000 };
			_reader = new StreamReader(_client.GetStream(), Encoding.UTF8);
			_writer = new StreamWriter(_client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
		}

		public void Send(string line) => _writer.WriteLine(line);

		public string ReadLine() => _reader.ReadLine();

		/// <summary>
		/// Sends the request and reads its answer (the next reply of its command).
		/// </summary>
		public JObject Ask(object request)
		{
			Send(JsonConvert.SerializeObject(request));
			return Next((string)JObject.FromObject(request)["cmd"] ?? "");
		}

		/// <summary>
		/// The next reply of the command (a report or an answer) that matches, skipping the others.
		/// </summary>
		public JObject Next(string cmd, Func<JObject, bool> match = null)
		{
			while (true)
			{
				var reply = JObject.Parse(ReadLine());
				if ((string)reply["cmd"] == cmd && (match == null || match(reply))) return reply;
			}
		}

		public void Dispose() => _client.Close();
	}

	/// <summary>
	/// The local API server as the program starts it after the login, reached as a client reaches it.
	/// </summary>
	[Collection("App")]
	public class APIServerTests : IDisposable
	{
		private readonly AppFixture _fx;
		private readonly APIClient _client;

		public APIServerTests(AppFixture fixture)
		{
			_fx = fixture;
			if (APIServer.APIServer.CurrentServer == null)
			{
				MTSettings.API_ServerPort = AppFixture.FreePort();
				MTSettings.Portfolios.Load();
				_fx.App.StartAPIServer();
			}
			_client = new APIClient(MTSettings.API_ServerPort);
		}

		public void Dispose() => _client.Dispose();

		private static void AssertReply(JObject reply, string status, HttpStatusCode code, string message = null)
		{
			Assert.Equal(status, (string)reply["status"]);
			Assert.Equal((int)code, (int)reply["code"]);
			if (message != null) Assert.Equal(message, (string)reply["message"]);
		}

		[Fact]
		public void TheServerRunsFromTheLoginToTheShutdownAndNotOnATakenPort()
		{
			APIServer.APIServer.StopServer();
			Assert.Null(APIServer.APIServer.CurrentServer);
			Assert.Throws<SocketException>(() => new APIClient(MTSettings.API_ServerPort));
			var taken = new TcpListener(IPAddress.Loopback, MTSettings.API_ServerPort);
			taken.Start();
			_fx.App.StartAPIServer();
			taken.Stop();
			Assert.Null(APIServer.APIServer.CurrentServer);
			_fx.App.StartAPIServer();
			using (var client = new APIClient(MTSettings.API_ServerPort))
				AssertReply(client.Ask(new { cmd = "EnumDataStreamers", reqID = "1" }), "OK", HttpStatusCode.OK);
		}

		[Fact]
		public void TheDispatcherAnswersUnknownUnreadableAndFailingRequestsAndXML()
		{
			AssertReply(_client.Ask(new { cmd = "NoSuchThing", reqID = "7" }), "fail", HttpStatusCode.BadRequest, "unknown command NoSuchThing");
			_client.Send("{not json");
			AssertReply(JObject.Parse(_client.ReadLine()), "fail", HttpStatusCode.BadRequest);
			// An "items" entry that is not an object is skipped.
			var reply = _client.Ask(new { cmd = "AddToPort", reqID = "8", @new = true, items = new object[] { 5, null } });
			AssertReply(reply, "OK", HttpStatusCode.OK);
			Assert.Equal("8", (string)reply["reqID"]);

			_client.Send("<request><cmd>GetSymbolSnapshot</cmd><reqID>9</reqID><sym>nosuchsym</sym></request>");
			var xml = new System.Xml.XmlDocument();
			xml.LoadXml(_client.ReadLine());
			Assert.Equal("404", xml.SelectSingleNode("/response/code").InnerText);
			Assert.Equal("No data found for sym NOSUCHSYM", xml.SelectSingleNode("/response/message").InnerText);
			Assert.Equal("9", xml.SelectSingleNode("/response/reqID").InnerText);
		}

		[Fact]
		public void TheLimitToCloseExpiryIsSetOnlyWhenItChanges()
		{
			AssertReply(_client.Ask(new { cmd = "SetLimitToCloseExpireTime" }), "fail", HttpStatusCode.BadRequest, "Missing parameters: endDate");
			var when = new DateTime(2031, 3, 4, 15, 30, 0);
			var reply = _client.Ask(new { cmd = "SetLimitToCloseExpireTime", reqID = "1", endDate = "2031-03-04T15:30:00" });
			AssertReply(reply, "OK", HttpStatusCode.OK, $"Expiration updated to {when}");
			Assert.Equal(when, MTSettings.TRADE_LimitToCloseExpireTime);
			Assert.Equal(when, (DateTime)_client.Ask(new { cmd = "GetLimitToCloseExpireTime", reqID = "2" })["message"]["endDate"]);
			AssertReply(_client.Ask(new { cmd = "SetLimitToCloseExpireTime", endDate = "2031-03-04 15:30" }), "fail", HttpStatusCode.BadRequest, $"Expiration not changed: {when}");
			AssertReply(_client.Ask(new { cmd = "SetLimitToCloseExpireTime", endDate = "next tuesday" }), "fail", HttpStatusCode.BadRequest, $"Expiration not changed: {when}");

			// Closed (the shutdown saves the account) and started again: the login saves the account before anything reads the expiry.
			MTSettings.AppAccount.Save();
			MTSettings.TRADE_LimitToCloseExpireTime = DateTime.MinValue;
			_fx.LogIn().Save();
			Assert.Equal(when, (DateTime)_client.Ask(new { cmd = "GetLimitToCloseExpireTime" })["message"]["endDate"]);
		}

		[Fact]
		public void ALinkedGroupsSymbolIsSwitchedAndRead()
		{
			AssertReply(_client.Ask(new { cmd = "SetLinkedSymbol", sym = "msft", color = "Active" }), "OK", HttpStatusCode.OK, "linked group symbol switched");
			AssertReply(_client.Ask(new { cmd = "SetLinkedSymbol", sym = "ibm", color = "red" }), "OK", HttpStatusCode.OK);
			Assert.Equal("MSFT", (string)_client.Ask(new { cmd = "GetLinkedSymbol", color = "ACTIVE" })["message"]["sym"]);
			Assert.Equal("IBM", (string)_client.Ask(new { cmd = "GetLinkedSymbol", color = "Red" })["message"]["sym"]);
			Assert.Equal(JTokenType.Null, _client.Ask(new { cmd = "GetLinkedSymbol", color = "yellow" })["message"]["sym"].Type);
			AssertReply(_client.Ask(new { cmd = "SetLinkedSymbol", sym = "ibm", color = "pink" }), "fail", HttpStatusCode.BadRequest, "bad color");
			AssertReply(_client.Ask(new { cmd = "GetLinkedSymbol", color = "pink" }), "fail", HttpStatusCode.BadRequest, "bad color");
			AssertReply(_client.Ask(new { cmd = "SetLinkedSymbol", sym = "ibm" }), "fail", HttpStatusCode.BadRequest, "Missing parameters: color");
			// A blank symbol gets no reply: the next reply is the next request's.
			_client.Send("{\"cmd\":\"SetLinkedSymbol\",\"sym\":\" \",\"color\":\"red\",\"reqID\":\"blank\"}");
			Assert.Equal("after", (string)_client.Ask(new { cmd = "GetLinkedSymbol", color = "red", reqID = "after" })["reqID"]);
		}

		[Fact]
		public void PortfoliosAreAddedUpdatedAndRemovedAndKeptInTheUsersData()
		{
			AssertReply(_client.Ask(new { cmd = "AddToPort", portID = "P1" }), "fail", HttpStatusCode.BadRequest, "Missing parameters: needs syms or items");
			AssertReply(_client.Ask(new { cmd = "AddToPort", portID = "current", @new = true, sym = "A" }), "fail", HttpStatusCode.BadRequest, "cannot use current portID when new");
			AssertReply(_client.Ask(new { cmd = "AddToPort", sym = "A" }), "fail", HttpStatusCode.BadRequest, "need portID if not new");
			string added = (string)_client.Ask(new { cmd = "AddToPort", @new = true, sym = new[] { "msft", "aapl", "MSFT" } })["message"];
			string portID = added.Split(' ')[1];
			Assert.Equal($"portfolio {portID} added", added);
			Assert.True(MTSettings.Portfolios.TryGetValue(portID, out PortfolioBase port));
			Assert.Equal("***New Portfolio from API***", port.Name);
			Assert.Equal("MSFT,AAPL", port.GetSymbolsString(true, true));
			AssertReply(_client.Ask(new { cmd = "AddToPort", @new = true, portID, sym = "X" }), "fail", HttpStatusCode.BadRequest, $"portfolio {portID} already exists");

			var list = ((PortfolioSimple)port).SymbolList;
			string msftID = list[0].ItemID;
			AssertReply(_client.Ask(new
			{
				cmd = "AddToPort", portID, name = "Tech", sym = "ibm, aapl",
				items = new object[] { new { itemID = msftID, sym = "msft", qty = 10, paid = 250.5, note = "core", purchaseDate = "2026-01-05" }, new { itemID = "X1", qty = "3" } }
			}), "OK", HttpStatusCode.OK, $"portfolio {portID} updated");
			Assert.Equal("Tech", port.Name);
			Assert.Equal(new[] { "MSFT", "AAPL", "---", "IBM" }, list.Select(i => i.Symbol));
			Assert.Equal(10, list[0].QTY);
			Assert.Equal(250.5, list[0].Paid);
			Assert.Equal(new DateTime(2026, 1, 5), list[0].PurchaseDate);
			Assert.Equal(3, list.Single(i => i.ItemID == "X1").QTY);

			AssertReply(_client.Ask(new { cmd = "RemoveFromPort", portID }), "fail", HttpStatusCode.BadRequest, "Missing parameters: itemID");
			AssertReply(_client.Ask(new { cmd = "RemoveFromPort", portID = "NOPE", itemID = "X1" }), "fail", HttpStatusCode.BadRequest, "portfolio NOPE does not exist");
			AssertReply(_client.Ask(new { cmd = "RemoveFromPort", portID, itemID = new[] { "X1", "ibm" } }), "OK", HttpStatusCode.OK, $"portfolio {portID} updated");
			Assert.Equal("MSFT,AAPL", port.GetSymbolsString(true, true));

			MTSettings.Portfolios.Load();
			Assert.True(MTSettings.Portfolios.TryGetValue(portID, out PortfolioBase loaded));
			Assert.Equal("Tech", loaded.Name);
			Assert.Equal(msftID, ((PortfolioSimple)loaded).SymbolList[0].ItemID);
			string zip = Path.Combine(_fx.Root, "ports.zip");
			AppFixture.Call(typeof(MTSendLogFile), "BuildZip", zip, ExportContent.Portfolios, CancellationToken.None);
			using (var archive = ZipFile.OpenRead(zip))
				Assert.Equal("Portfolios/" + Path.GetFileName(PortfolioList.FileName), archive.Entries.Single().FullName);
		}

		[Fact]
		public void SnapshotsOfAPortfolioAndOfASymbolComeFromTheStore()
		{
			_fx.App.SDATA.AddSymbolItem("SNAPA").CompanyName = "Snap A";
			_fx.App.SDATA.AddSymbolItem("SNAPB");
			string added = (string)_client.Ask(new { cmd = "AddToPort", @new = true, portID = "SNAPS", sym = "snapa,snapb,unheld" })["message"];
			Assert.Equal("portfolio SNAPS added", added);
			var snap = (JArray)_client.Ask(new { cmd = "GetPortSnapshot", portID = "SNAPS" })["message"];
			Assert.Equal(new[] { "SNAPA", "SNAPB" }, snap.Select(s => (string)s["Symbol"]));
			MTSettings.Portfolios.CurrentPortID = "SNAPS";
			Assert.Equal(2, ((JArray)_client.Ask(new { cmd = "GetPortSnapshot", portID = "Current" })["message"]).Count);
			AssertReply(_client.Ask(new { cmd = "GetPortSnapshot", portID = "NOPE" }), "fail", HttpStatusCode.NotFound, "no such portID");

			Assert.Equal("Snap A", (string)_client.Ask(new { cmd = "GetSymbolSnapshot", sym = "snapa" })["message"]["CompanyName"]);
			// As XML the reply is one that a strict reader takes.
			_client.Send("<request><cmd>GetSymbolSnapshot</cmd><sym>snapa</sym></request>");
			var xml = new System.Xml.XmlDocument();
			xml.Load(System.Xml.XmlReader.Create(new StringReader(_client.ReadLine())));
			Assert.Equal("Snap A", xml.SelectSingleNode("/response/message/CompanyName").InnerText);
			Assert.Equal("SNAPA", xml.SelectSingleNode("/response/message/Symbol").InnerText);
			AssertReply(_client.Ask(new { cmd = "GetSymbolSnapshot", sym = "unheld" }), "fail", HttpStatusCode.NotFound, "No data found for sym UNHELD");
		}

		[Fact]
		public void TheDataStreamersAreListedWithTheUsersSettingsMarked()
		{
			Assert.NotNull(MTSettings.Sites["QUOTEMEDIA"]);
			var list = (JArray)_client.Ask(new { cmd = "EnumDataStreamers" })["message"];
			Assert.Equal(new[] { "TORREREN", "QUOTEMEDIA" }, list.Select(s => (string)s["streamerID"]));
			Assert.Equal("QuoteMedia", (string)list[1]["name"]);
			Assert.True((bool)list[1]["isSet"]);
		}

		[Fact]
		public void KeyCommandsAreCheckedAndStampedWithTheReqID()
		{
			var reply = _client.Ask(new { cmd = "Key", reqID = "K1", Command = new { Disabled = true, Order = new { Account = "SIM:ACC1", Symbol = "MSFT" } } });
			AssertReply(reply, "OK", HttpStatusCode.OK);
			Assert.Equal("K1", (string)reply["message"]["reqID"]);
			Assert.Equal("K1", (string)reply["message"]["Order"]["reqID"]);
			Assert.False(((JObject)reply["message"]).ContainsKey("Disabled"));

			reply = _client.Ask(new { cmd = "Key", reqID = "K2", Command = new object[] { new { Cancel = new { Account = "A", Symbol = "MSFT" } }, new { Flatten = new { Account = "A", Symbol = "MSFT" } } } });
			AssertReply(reply, "OK", HttpStatusCode.OK);
			Assert.Equal("K2", (string)reply["message"][0]["Cancel"]["reqID"]);
			Assert.Equal("K2", (string)reply["message"][1]["reqID"]);
			Assert.False(((JObject)reply["message"][1]["Flatten"]).ContainsKey("reqID"));

			AssertReply(_client.Ask(new { Command = new { Order = new { Account = "Default", Symbol = "MSFT" } } }), "fail", HttpStatusCode.BadRequest, "Order must have non-Default Account");
			AssertReply(_client.Ask(new { Command = new { Cancel = new { Account = "A", Symbol = "Symbol" } } }), "fail", HttpStatusCode.BadRequest, "Cancel must have non-Default Symbol");
			AssertReply(_client.Ask(new { Command = new { Flatten = new { Symbol = "MSFT" } } }), "fail", HttpStatusCode.BadRequest, "Flatten must have Account");
			AssertReply(_client.Ask(new { Command = new object[] { new { Order = new { Account = "A", Symbol = "B" } }, "x" } }), "fail", HttpStatusCode.BadRequest, "Invalid Command sub-item");
			AssertReply(_client.Ask(new { Command = new { Buy = 1 } }), "fail", HttpStatusCode.BadRequest, "Command has to contain Order, Cancel or Flatten");
		}

		[Fact]
		public void BehindTheLoginAStartedAccountReportsAndTrades()
		{
			string quotes = Path.Combine(_fx.Root, "trade.csv");
			File.WriteAllText(quotes, "symbol,time,price,size\nMSFT,2026-01-05T14:30:00Z,100,100\n");
			var market = new MarketServerStub(new Uri(_fx.FeedURL).Port, quotes);
			market.AddAccount("ACC1", 100000);
			market.Start();
			// A trading streamer as a successful login leaves it (the account's login keeps TORREREN's).
			var streamer = _fx.StartTradeStreamer();
			try
			{
				const string key = "ALARICL:ACC1";

				AssertReply(_client.Ask(new { cmd = "GetBalances", accountKey = "ALARICL:NOPE" }), "fail", HttpStatusCode.NotFound, "invalid accountKey ALARICL:NOPE");
				AssertReply(_client.Ask(new { cmd = "GetPositions", accountKey = key }), "fail", HttpStatusCode.Unauthorized, $"Trading account {key} has not been started");
				AssertReply(_client.Ask(new { cmd = "NewOrder", accountKey = key, order = new { } }), "fail", HttpStatusCode.Unauthorized);
				AssertReply(_client.Ask(new { cmd = "StartTradingAccount", accountKey = key }), "OK", HttpStatusCode.OK, $"Trading account {key} started");
				_client.Send(JsonConvert.SerializeObject(new { cmd = "GetBalances", reqID = "B1", accountKey = key }));
				Assert.Equal(100000, (double)_client.Next("Balances", r => (string)r["reqID"] == "B1")["message"]["Equity"]);

				var buy = new { Symbol = "MSFT", Action = "BUY", Quantity = 10, OrderType = "MKT" };
				AssertReply(_client.Ask(new { cmd = "NewOrder", accountKey = key, order = new { Legs = new object[0] } }), "fail", HttpStatusCode.BadRequest, "order must have Legs, at least one");
				AssertReply(_client.Ask(new { cmd = "NewOrder", accountKey = key, order = new { Legs = new[] { new { Action = "HOLD" } } } }), "fail", HttpStatusCode.BadRequest, "order invalid value \"HOLD\" in Legs[0].Action");
				// An account whose transactions have not come yet takes the order too.
				var cached = AppFixture.Field<Dictionary<string, MTTradeTransactions>>(MTTradeManager.Current, "_transactions");
				lock (cached) cached.Remove(key);
				AssertReply(_client.Ask(new { cmd = "NewOrder", reqID = "N1", accountKey = key, order = new { Legs = new[] { buy } } }), "OK", HttpStatusCode.OK, "new order sent");
				var balances = _client.Next("Balances", r => (double)r["message"]["Cash"] == 99000)["message"];
				Assert.Equal(1000, (double)balances["MarketValue"]);
				// The broker reports the fill's positions before its transactions.
				_client.Next("Transactions", r => r["message"]["transactions"].Any(t => (string)t["Status"] == "Filled"));
				_client.Send(JsonConvert.SerializeObject(new { cmd = "GetPositions", reqID = "P1", accountKey = key }));
				var position = _client.Next("Positions", r => (string)r["reqID"] == "P1")["message"]["Items"].Single();
				Assert.Equal(10, (double)position["Quantity"]);
				Assert.Equal(100, (double)position["AvgPrice"]);

				// A limit below the last price stays open until it is modified to reach it.
				_client.Ask(new { cmd = "NewOrder", accountKey = key, order = new { Legs = new[] { new { Symbol = "MSFT", Action = "BUY", Quantity = 5, OrderType = "LMT", LimitPrice = 90 } } } });
				string orderID = (string)_client.Next("Transactions", r => r["message"]["transactions"].Any(t => (string)t["Status"] == "Open"))["message"]["transactions"].Last()["OrderID"];
				AssertReply(_client.Ask(new { cmd = "ModifyOrder", accountKey = key, order = new { Legs = new[] { buy } } }), "fail", HttpStatusCode.BadRequest, "Have to specify OrderID to modify");
				AssertReply(_client.Ask(new { cmd = "ModifyOrder", accountKey = key, order = new { OrderID = orderID, Legs = new[] { new { LimitPrice = 101 } } } }), "OK", HttpStatusCode.OK, "modify order sent");
				var filled = _client.Next("Transactions", r => r["message"]["transactions"].Any(t => (string)t["OrderID"] == orderID && (string)t["Status"] == "Filled"))["message"]["transactions"].Single(t => (string)t["OrderID"] == orderID);
				Assert.Equal(5, (double)filled["FilledQTY"]);
				Assert.Equal("BUY", (string)filled["Action"]);

				// Only what changed since it was last sent, or all of them; a refetch sends all.
				_client.Send(JsonConvert.SerializeObject(new { cmd = "GetTransactions", reqID = "T1", accountKey = key, changesOnly = true }));
				Assert.Empty(_client.Next("Transactions", r => (string)r["reqID"] == "T1")["message"]["transactions"]);
				_client.Send(JsonConvert.SerializeObject(new { cmd = "GetTransactions", reqID = "T2", accountKey = key }));
				Assert.Equal(2, _client.Next("Transactions", r => (string)r["reqID"] == "T2")["message"]["transactions"].Count());
				_client.Send(JsonConvert.SerializeObject(new { cmd = "GetTransactions", reqID = "T3", accountKey = key, changesOnly = true, forceRefresh = true }));
				Assert.EndsWith("ignored because of the forceRefresh", (string)_client.Next("GetTransactions")["message"]);
				Assert.Equal(2, _client.Next("Transactions")["message"]["transactions"].Count());
			}
			finally
			{
				streamer.Dispose();
				market.Stop();
			}
		}
	}
}
