/*
 * Tests the Level II window against a MarketServerStub that replays the Quotes and Depth CSVs and
 * trades as the broker. The constructor writes the CSVs to the fixture's root, starts the stub on
 * the feed's port with account ACC1, and puts both sites' streamers into the state a login leaves
 * them in. Open builds an AAPL layout, has the app open it, and waits for the subscription and the
 * first book. Sent counts the requests the stub received, Side reads grid columns, and Menu and
 * Press drive the ribbon and keys through protected methods. Dispose closes the windows, disposes
 * the streamers, stops the stub, empties the hotkeys and deletes the layout file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using PRIRONOR.Config;
using PRIRONOR.SettingsUI;
using PRIRONOR.Shared;
using PRIRONOR.Stubs;
using PRIRONOR.Trading;
using Xunit;

namespace PRIRONOR.Tests
{
	/// <summary>
	/// The Level II window as the layout opens it, its streamers behind the login and fed by a
	/// MarketServerStub replaying the CSVs below (and trading at its broker).
	/// </summary>
	[Collection("App")]
	public class LevelIIWindowTests : IDisposable
	{
		/// <summary>
		/// AAPL last trades at 190.10 with bid 190.05 x 300 and ask 190.15; Open waits for that
		/// last price on its label.
		/// </summary>
		private const string Quotes = "symbol,time,price,size,bid,ask,bidsize,asksize\nAAPL,2024-03-01T14:30:00.000Z,190.10,100,190.05,190.15,300,200\nMSFT,2024-03-01T14:30:00.010Z,410.20,50,410.10,410.30,100,100\n";
		/// <summary>
		/// The book at the start (sent on subscribing, by participant), two levels streamed 3 s
		/// later in this order, then an imbalance.
		/// </summary>
		private const string Depth = @"symbol,time,side,price,size,mmid
AAPL,2024-03-01T14:30:00.000Z,B,190.05,300,NSDQ
AAPL,2024-03-01T14:30:00.000Z,B,190.05,500,ARCA
AAPL,2024-03-01T14:30:00.000Z,B,190.05,50,EDGX
AAPL,2024-03-01T14:30:00.000Z,A,190.15,200,NSDQ
AAPL,2024-03-01T14:30:00.000Z,A,190.20,900,NYSE
AAPL,2024-03-01T14:30:03.000Z,B,189.95,200,ZZZZ
AAPL,2024-03-01T14:30:03.000Z,B,189.95,600,AAAA
AAPL,2024-03-01T14:30:03.500Z,I,190.12,-25000,NYSE
";
		/// <summary>
		/// The window's account key, which refers to the ACC1 account the stub holds.
		/// </summary>
		private const string Key = "ALARICL:ACC1";
		private readonly AppFixture _fx;
		private readonly MarketServerStub _market;
		/// <summary>
		/// Set only by StartAccount, so Dispose disposes it only when a test started the account.
		/// </summary>
		private Streamer.Streamer _trade;

		public LevelIIWindowTests(AppFixture fixture)
		{
			_fx = fixture;
			MTSettings.CurrentApp = _fx.App;
			Directory.CreateDirectory(_fx.Root);
			string quotes = Path.Combine(_fx.Root, "l2quotes.csv"), depth = Path.Combine(_fx.Root, "l2depth.csv");
			File.WriteAllText(quotes, Quotes);
			File.WriteAllText(depth, Depth);
			// The stub listens on the port taken from FeedURL, which is where the streamers
			// connect.
			_market = new MarketServerStub(new Uri(_fx.FeedURL).Port, quotes, depth);
			_market.AddAccount("ACC1", 100000);
			_market.Start();
			// The sites' streamers as a successful login leaves them.
			foreach (string site in new[] { "TORREREN", "QUOTEMEDIA" })
				AppFixture.Call(_fx.App.StreamSys.GetStreamer(site, null, null, true, "test").StreamerScript, "LoginAccepted", (string)null);
		}

		public void Dispose()
		{
			// ToArray copies the list, because closing a form removes it from OpenForms.
			foreach (var window in Application.OpenForms.OfType<LevelIIWindow>().ToArray()) window.Close();
			foreach (string site in new[] { "TORREREN", "QUOTEMEDIA" }) _fx.App.StreamSys.GetStreamer(site, null, null, true, "test").Dispose();
			_trade?.Dispose();
			_market.Stop();
			foreach (MTHotkeyRec key in MTSettings.Hotkeys.Items.ToArray()) MTSettings.Hotkeys.Remove(key.UniqueID);
			// SaveLayout and the layout test write this file, so it is deleted to keep later tests
			// from loading it.
			if (File.Exists(App.LayoutFileName)) File.Delete(App.LayoutFileName);
		}

		private void StartAccount() => _trade = _fx.StartTradeStreamer();

		private LevelIIWindow Open(Action<MTLayoutLevelII> set = null, bool waitForDepth = true)
		{
			// TORREREN streams. Callers change the layout through set before the window opens.
			var layout = new MTLayoutLevelII { Symbol = "AAPL", StreamerID = "TORREREN" };
			set?.Invoke(layout);
			var w = (LevelIIWindow)_fx.App.OpenContentWindow(layout);
			// SData keeps the symbol's data of earlier tests until the book comes again on subscribing.
			if (waitForDepth) Assert.True(AppFixture.Pump(() => Sent("SUB AAPL L2") >= 1 && Side(w, "B", "PRICE").Length == 3 && F<Label>(w, "labelValLast").Text == "190.10"));
			return w;
		}

		private static T F<T>(object target, string name) => AppFixture.Field<T>(target, name);

		/// <summary>
		/// How often the market server got the line, or the request (with any reqID after the command).
		/// </summary>
		private int Sent(string line, string args = null) => _market.Requests.Count(r => args == null ? r == line : r.StartsWith(line + " ") && r.EndsWith(" " + args));

		private static void WaitForPosts(LevelIIWindow w)
		{
			// The flag is set by an action posted through UIPost, and the pump waits for it, so
			// posts queued before it have had their chance to run.
			bool done = false;
			w.UIPost(a => done = true);
			Assert.True(AppFixture.Pump(() => done));
		}

		/// <summary>
		/// The grid's rows: each side's cells of the columns named, joined by spaces.
		/// </summary>
		private static string[] Side(LevelIIWindow w, string side, params string[] cols)
		{
			var grid = F<BaseGrid>(w, "Grid");
			// Columns are named side + "_" + name, for example "B_MMID". If any named column is
			// missing (hidden), the result is empty.
			if (cols.Any(c => grid.Cols[side + "_" + c] == null)) return new string[0];
			// Reads from the first non-fixed row and drops blank rows, so a side with fewer levels
			// than the grid has rows gives fewer entries.
			return Enumerable.Range(grid.Rows.Fixed, grid.Rows.Count - grid.Rows.Fixed)
				.Select(r => string.Join(" ", cols.Select(c => grid[r, grid.Cols[side + "_" + c].Index])).Trim()).Where(t => t.Length > 0).ToArray();
		}

		/// <summary>
		/// Drops a ribbon menu down and clicks one of its items, as the user does.
		/// </summary>
		private static RibbonToggleButton Menu(LevelIIWindow w, string menu, string item)
		{
			var ribbonMenu = F<RibbonMenu>(w, menu);
			// OnDropDown is protected, so it is called by reflection before the click and again
			// after it, and the caller reads the button's state after the second call.
			AppFixture.Call(ribbonMenu, "OnDropDown");
			var button = (RibbonToggleButton)ribbonMenu.Items.First(i => i.Name == item);
			if (item != null) AppFixture.Call(button, "OnClick", EventArgs.Empty);
			AppFixture.Call(ribbonMenu, "OnDropDown");
			return button;
		}

		/// <summary>
		/// ProcessCmdKey is called with an empty Message and returns whether the control handled
		/// the key.
		/// </summary>
		private static bool Press(Control c, Keys key) => (bool)AppFixture.Call(c, "ProcessCmdKey", new Message(), key);

		[Fact]
		public void GridShowsTheDepthInL2DataSortOrderAndFollowsItsChanges()
		{
			var w = Open();
			Assert.Equal(1, Sent("SUB AAPL L1"));
			Assert.Equal(1, Sent("SUB AAPL L2"));
			// The CSV sends NSDQ, ARCA, EDGX at 190.05, and the grid shows them by MMID: ARCA,
			// EDGX, NSDQ.
			Assert.Equal(new[] { "ARCA 190.05 500", "EDGX 190.05 50", "NSDQ 190.05 300" }, Side(w, "B", "MMID", "PRICE", "SIZE"));
			Assert.Equal(new[] { "NSDQ 190.15 200", "NYSE 190.20 900" }, Side(w, "A", "MMID", "PRICE", "SIZE"));
			// The label shows the quote's bid size (300), not the book's total at that price.
			Assert.Equal("190.05 x 300", F<Label>(w, "labelValBid").Text);

			// The levels streamed later keep their order at a price; by size the larger comes first.
			Assert.True(AppFixture.Pump(() => Side(w, "B", "MMID").Length == 5));
			Assert.Equal(new[] { "ARCA", "EDGX", "NSDQ", "ZZZZ", "AAAA" }, Side(w, "B", "MMID"));
			// By PriceSize the 190.05 rows run ARCA 500, NSDQ 300, EDGX 50, and the 189.95 rows
			// run AAAA 600, ZZZZ 200. ribBtTEST_Click is invoked after each change before the rows
			// are read.
			w.L2DataSort = L2Sort.PriceSize;
			AppFixture.Call(w, "ribBtTEST_Click", null, EventArgs.Empty);
			Assert.Equal(new[] { "ARCA", "NSDQ", "EDGX", "AAAA", "ZZZZ" }, Side(w, "B", "MMID"));
			// By PriceMMID both prices sort alphabetically, so AAAA comes before ZZZZ.
			w.L2DataSort = L2Sort.PriceMMID;
			AppFixture.Call(w, "ribBtTEST_Click", null, EventArgs.Empty);
			Assert.Equal(new[] { "ARCA", "EDGX", "NSDQ", "AAAA", "ZZZZ" }, Side(w, "B", "MMID"));
		}

		[Fact]
		public void StreamerIDChangesUnsubscribeRefuseUnknownSitesAndResubscribe()
		{
			var w = Open();
			int changes = 0;
			w.StreamerIDChanged += (s, e) => changes++;
			// An unknown site leaves no streamer and a subscription id of 0. It raises the event
			// once and unsubscribes both L2 and L1 at the stub.
			w.StreamerID = "NOSITE";
			Assert.Null(F<Streamer.Streamer>(w, "CurrentStreamer"));
			Assert.Equal(0, F<int>(w, "StreamSubID"));
			Assert.Equal(1, changes);
			Assert.True(AppFixture.Pump(() => Sent("UNSUB AAPL L2") == 1 && Sent("UNSUB AAPL L1") == 1));

			w.StreamerID = "TORREREN";
			Assert.Equal(2, changes);
			Assert.NotEqual(0, F<int>(w, "StreamSubID"));
			Assert.True(AppFixture.Pump(() => Sent("SUB AAPL L2") == 2));
			// Setting the same id again raises no event.
			w.StreamerID = "TORREREN";
			Assert.Equal(2, changes);

			// Removing only the LEVELI flag keeps the streamer. Removing the site without flags
			// clears it and counts as the third change.
			w.RemoveStreamerID("TORREREN", StreamerSymbolSubTypeFlags.LEVELI);
			Assert.Equal("TORREREN", w.StreamerID);
			w.RemoveStreamerID("TORREREN");
			Assert.Null(w.StreamerID);
			Assert.Equal(3, changes);
		}

		[Fact]
		public void RefreshSettingsAndForceRefreshOnSnapshotAndStreamingSites()
		{
			StartAccount();
			// QUOTEMEDIA with quotes off, and no wait for depth, since this window gets no L2
			// until quotes come on.
			var w = Open(l => { l.StreamerID = "QUOTEMEDIA"; l.QuotesActive = false; l.AccountKey = Key; }, false);
			var streamer = F<Streamer.Streamer>(w, "CurrentStreamer");
			// Zero is raised to 1.
			w.StreamRefreshInterval = 0;
			Assert.Equal(1, w.StreamRefreshInterval);
			w.UpdateStreamRefreshPeriod(60);
			// The period is given in seconds and reaches the streamer in milliseconds: 60 becomes
			// 60000.
			Assert.Equal(60000, streamer.GetRefreshInterval(F<int>(w, "StreamSubID")));
			w.AutoRefreshTimeFrameID = "US_EXT";
			Assert.Equal("US_EXT", w.AutoRefreshTimeFrameID);

			// Quotes off, the ticket's Level I still comes; a refresh turns them on at the passive
			// interval and asks the account's orders and positions.
			Assert.True(AppFixture.Pump(() => Sent("SNAP", "L1 AAPL") >= 1));
			Assert.Equal(0, Sent("SUB AAPL L2"));
			// The refresh turns quotes on and sets the interval to 5.
			w.ForceRefresh();
			Assert.True(F<bool>(w, "_quotesActive"));
			Assert.Equal(5, w.StreamRefreshInterval);
			Assert.True(AppFixture.Pump(() => Sent("SUB AAPL L2") == 1 && Sent("TRADE", "TXS ACC1") >= 1 && Sent("TRADE", "POSITIONS ACC1") >= 1));
			Assert.True(AppFixture.Pump(() => F<Label>(w, "labelValLast").Text == "190.10"));
			Thread.Sleep(1500);
			int snaps = Sent("SNAP", "L1 AAPL");
			w.ForceRefresh();
			Assert.True(AppFixture.Pump(() => Sent("SNAP", "L1 AAPL") > snaps, 2500));

			// A streaming site is not refreshed.
			var s = Open(l => l.QuotesActive = false, false);
			// On TORREREN the refresh leaves quotes off and the interval at 1.
			s.ForceRefresh();
			Assert.False(F<bool>(s, "_quotesActive"));
			Assert.Equal(1, s.StreamRefreshInterval);
		}

		[Fact]
		public void ShowLULDSubscribesWhereTheSiteSendsItAndShowImbalanceNeedsImbalances()
		{
			var site = _fx.App.GetSite("TORREREN");
			// The site is shared by the tests in the collection, so its SupportedSubs is restored
			// in finally.
			string subs = site.SupportedSubs;
			try
			{
				var w = Open();
				// w turns LULD on while the site lacks "LastSalesAndSpread|"; the count of exactly
				// one below shows that w subscribed to none.
				w.ShowLULD = true;
				site.SupportedSubs += "LastSalesAndSpread|";
				var luld = Open();
				luld.ShowLULD = true;
				Assert.True(AppFixture.Pump(() => Sent("SUB AAPL LULD") == 1));
				luld.ShowLULD = false;
				Assert.True(AppFixture.Pump(() => Sent("UNSUB AAPL LULD") == 1));

				// Setting ShowImbalance has no effect while MTSettings.ShowImbalances is off. Once
				// that setting is on, the getter reports true without the property being set
				// again.
				w.ShowImbalance = true;
				Assert.False(w.ShowImbalance);
				MTSettings.ShowImbalances = true;
				Assert.True(w.ShowImbalance);
			}
			finally
			{
				site.SupportedSubs = subs;
				MTSettings.ShowImbalances = false;
			}
		}

		[Fact]
		public void PanelsOptionsAndColumnsMenusShowWhatTheyNameAndThePanelsKeepTheirOrder()
		{
			var w = Open();
			// Menu clicks the item, so the asserts read the state after the click: Source's panel
			// is hidden and Aggregate's is shown.
			Assert.False(Menu(w, "ribMenuPanels", "SOURCE").Pressed);
			Assert.False(F<Panel>(w, "panSource").Visible);
			Assert.True(Menu(w, "ribMenuPanels", "AGGREGATE").Pressed);
			Assert.True(F<Panel>(w, "panAgg").Visible);
			Assert.True(F<RibbonNumericBox>(w, "ribNumAggregates").Enabled);
			// The first aggregate row sums each side's top price: bids at 190.05 give 300 + 500 +
			// 50 = 850, and the ask at 190.15 gives 200.
			Assert.Equal(new[] { "190.05", "850", "190.15", "200" }, Enumerable.Range(0, 4).Select(c => F<BaseGrid>(w, "AggGrid")[1, c]));

			Assert.True(Menu(w, "ribMenuOptions", "HIDEODDLOTS").Pressed);
			// Hiding odd lots removes EDGX's 50 shares.
			Assert.Equal(new[] { "ARCA", "NSDQ" }, Side(w, "B", "MMID"));
			Assert.True(Menu(w, "ribMenuOptions", "ROUNDLOTS").Pressed);
			// Round lots show sizes in hundreds: 500 becomes 5 and 300 becomes 3.
			Assert.Equal(new[] { "5", "3" }, Side(w, "B", "SIZE"));
			Menu(w, "ribMenuOptions", "SHOWOPENORDERS");
			Assert.True(F<RibbonCheckBox>(w, "ribCBShowOpenOrders").Checked);
			Assert.NotNull(F<BaseGrid>(w, "Grid").Cols["A_ORDERS"]);
			// Without the site's LULD, or an account, those options stay off.
			Assert.False(Menu(w, "ribMenuOptions", "SHOWLULD").Enabled);
			Assert.False(Menu(w, "ribMenuOptions", "SHOWOPENORDERS").Enabled);

			// With MMID hidden the column is missing, so Side returns nothing, while PRICE still
			// shows the two levels left after EDGX is hidden.
			Assert.False(Menu(w, "ribMenuColumns", "MMID").Pressed);
			Assert.Empty(Side(w, "B", "MMID"));
			Assert.Equal(new[] { "190.05", "190.05" }, Side(w, "B", "PRICE"));

			var ticket = F<Panel>(w, "panTradeTicketUC");
			// A global setting, so it is reset in finally.
			MTSettings.TRADE_L2_TicketOnButtom = true;
			try
			{
				// The ticket moves only when UpdatePanelPositions runs. Until then, after the
				// setting is reset, IsPanelOrderValid reports false.
				AppFixture.Call(w, "UpdatePanelPositions");
				Assert.Equal(DockStyle.Bottom, ticket.Dock);
				Assert.True((bool)AppFixture.Call(w, "IsPanelOrderValid"));
			}
			finally
			{
				MTSettings.TRADE_L2_TicketOnButtom = false;
			}
			Assert.False((bool)AppFixture.Call(w, "IsPanelOrderValid"));
			AppFixture.Call(w, "UpdatePanelPositions");
			Assert.Equal(DockStyle.Top, ticket.Dock);
			Assert.True((bool)AppFixture.Call(w, "IsPanelOrderValid"));
		}

		[Fact]
		public void ImbalanceFromTheFeedShowsItsPanelAtMostOnceIn5Seconds()
		{
			MTSettings.ShowImbalances = true;
			try
			{
				// AAPL's imbalance is zeroed before opening, so the one sent in Depth 3.5 s after
				// subscribing is what shows the panel.
				Imbalances.Update("AAPL", DateTime.UtcNow, 0, 0, "");
				var w = Open();
				var panel = F<ImbalancesPanel>(w, "_imbalancesPanel");
				Assert.False(panel.Visible);
				Assert.True(AppFixture.Pump(() => panel.Visible));
				// The depth row's size of -25000 reads as Sell 25,000 @ 190.12 NYSE, and Last
				// +0.02 is 190.12 minus the 190.10 last trade.
				Assert.StartsWith("Imb Sell 25,000 @ 190.12 NYSE   Last +0.02", panel.Controls[0].Text);
				panel.Visible = false;
				Imbalances.Update("AAPL", DateTime.UtcNow, 190.12, -26000, "NYSE");
				// Once hidden, the panel stays hidden for a new imbalance within the 5 s, checked
				// here over 500 ms.
				Assert.False(AppFixture.Pump(() => panel.Visible, 500));
				// Moving imbPanelIgnoreShowTillDT to now ends that hold, so the next update shows
				// the panel.
				AppFixture.SetField(w, "imbPanelIgnoreShowTillDT", DateTime.UtcNow);
				Imbalances.Update("AAPL", DateTime.UtcNow, 190.12, -26000, "NYSE");
				Assert.True(AppFixture.Pump(() => panel.Visible));
				// The imbalance ends: the change gets through at once.
				Imbalances.Update("AAPL", DateTime.UtcNow, 190.12, 0, "NYSE");
				Assert.True(AppFixture.Pump(() => !panel.Visible));
			}
			finally
			{
				MTSettings.ShowImbalances = false;
			}
		}

		[Fact]
		public void KeysLeaveNumberEditsMoveTheOrderLinkSizeTheFontAndTypeASymbol()
		{
			StartAccount();
			var w = Open(l => { l.AccountKey = Key; l.TradeShowTicket = false; });
			var grid = F<BaseGrid>(w, "Grid");
			var ticket = F<TradeTicketBaseUC>(w, "TradeUC");
			w.InNumTextEdit = true;
			w.ActiveControl = ticket;
			// With a number being edited, Escape is handled and moves the focus from the ticket to
			// the grid.
			Assert.True(Press(w, Keys.Escape));
			Assert.Same(grid, w.ActiveControl);
			w.InNumTextEdit = false;

			// Two open buy limits below the market; Down and Up select them in the account.
			Assert.False(Press(w, Keys.Down));
			foreach (decimal price in new[] { 181m, 180m })
			{
				ticket.LimitPrice = price;
				Assert.True(ticket.SendOrder(null));
			}
			Assert.True(AppFixture.Pump(() => TradeAccountView.GetOpenOrders(Key).Count(o => o.Symbol == "AAPL") == 2));
			var orders = TradeAccountView.GetOpenOrders(Key).Where(o => o.Symbol == "AAPL").ToList();
			// Two Downs select the second order in the list, and Up goes back to the first.
			Assert.True(Press(w, Keys.Down));
			Assert.True(Press(w, Keys.Down));
			Assert.Equal(orders[1].OrderID, TradeAccountView.GetSelectedOrderID(Key));
			Assert.True(Press(w, Keys.Up));
			Assert.Equal(orders[0].OrderID, TradeAccountView.GetSelectedOrderID(Key));

			float size = grid.Font.Size;
			// Ctrl with plus makes the grid font 0.5 pt larger, and Ctrl with minus makes it
			// smaller again.
			Press(grid, Keys.Control | Keys.Oemplus);
			Assert.Equal(size + 0.5f, grid.Font.Size);
			Press(grid, Keys.Control | Keys.OemMinus);
			Assert.Equal(size, grid.Font.Size);

			// A letter typed on the grid opens the symbol box holding it. Enter then switches the
			// window to the new symbol, subscribing MSFT L2 and unsubscribing AAPL L2.
			Press(grid, Keys.M);
			var box = F<TextBox>(w, "typedSymbolBox");
			Assert.True(box.Visible);
			Assert.Equal("M", box.Text);
			box.Text = "MSFT";
			AppFixture.Call(w, "typedSymbolBox_KeyDown", box, new KeyEventArgs(Keys.Enter));
			Assert.Equal("MSFT", w.StrSymbol);
			Assert.True(AppFixture.Pump(() => Sent("SUB MSFT L2") == 1 && Sent("UNSUB AAPL L2") == 1));
		}

		[Fact]
		public void HotButtonsAreMadeInTheEditorAndPutInTheTicketOrSentToTheAccount()
		{
			StartAccount();
			var w = Open(l => { l.AccountKey = Key; l.TradeShowSavedOrders = true; });
			var ticket = F<TradeTicketBaseUC>(w, "TradeUC");
			ticket.Quantity = 200;
			ticket.LimitPrice = 190.15m;
			// New opens the hotkey editor on a key whose id starts with "new". Saving gives it
			// another id and stores it as the one active key.
			AppFixture.Call(w, "DoSavedOrders", StoredOrderDropdownActions.New, null);
			HotkeyEditor editor = Application.OpenForms.OfType<HotkeyEditor>().Single(e => !e.IsClosed);
			Assert.StartsWith("new", editor.CurrentKey.UniqueID);
			editor.Invoke((Action)(() => AppFixture.Call(editor, "btSave_Click", null, EventArgs.Empty)));
			MTHotkeyRec key = MTSettings.Hotkeys.ActiveKeys.Single();
			Assert.False(key.UniqueID.StartsWith("new"));
			// The description comes from the ticket. The limit is stored relative to the price:
			// 190.15 - 190.10 = 0.05.
			Assert.Equal("Buy 200 LMT", key.ShortDesc);
			Assert.Equal("Price + 0.05", (string)key.JSON["Command"][0]["Order"]["Legs"][0]["LimitPrice"]);
			Menu(w, "ribMenuPanels", "TRADE_SAVEDORDERS");
			Assert.True(AppFixture.Pump(() => F<TradeSavedOrdersPanel>(w, "_orderTypePanel").Controls[0].Controls.Count == 1));

			AppFixture.Call(w, "DoSavedOrders", StoredOrderDropdownActions.Edit, key.UniqueID);
			editor = Application.OpenForms.OfType<HotkeyEditor>().Single(e => !e.IsClosed);
			Assert.Equal(key.UniqueID, editor.CurrentKey.UniqueID);
			// Edit opens the editor on a copy of the key, so cancelling leaves the stored key
			// untouched.
			Assert.NotSame(key, editor.CurrentKey);
			editor.Invoke((Action)(() => AppFixture.Call(editor, "btCancel_Click", null, EventArgs.Empty)));

			ticket.Quantity = 1;
			ticket.LimitPrice = 1;
			// Drop sets the key's Drop to true and loads its order into the ticket, replacing the
			// 1 and 1 with 200 at 190.15, and it sends nothing.
			AppFixture.Call(w, "DoSavedOrders", StoredOrderDropdownActions.Drop, key.UniqueID);
			Assert.Equal("true", (string)key.JSON["Command"][0]["Order"]["Drop"]);
			Assert.Equal(new[] { 200m, 190.15m }, new[] { ticket.Quantity, ticket.LimitPrice });
			Assert.Empty(MTTradeManager.Current.GetTransactions(Key).Items.Where(t => t.Symbol == "AAPL"));

			// Sent, the buy limit above the last price fills at the broker and shows in the account.
			AppFixture.Call(w, "DoSavedOrders", StoredOrderDropdownActions.Send, key.UniqueID);
			// Send sets Drop back to false before sending.
			Assert.Equal("false", (string)key.JSON["Command"][0]["Order"]["Drop"]);
			Assert.True(AppFixture.Pump(() => MTTradeManager.Current.GetTransactions(Key).Items.Any(t => t.Symbol == "AAPL" && t.Status == "Filled" && t.FilledQTY == 200)));
			// HotkeyReferrer records this window under a key that starts with the hotkey's id.
			Assert.Contains(MTContentWindow.HotkeyReferrer, r => r.Key.StartsWith(key.UniqueID) && r.Value == w);
			Assert.True(AppFixture.Pump(() => F<Label>(w, "labelValPosQTY").Text == "200"));

			foreach (DialogResult answer in new[] { DialogResult.Cancel, DialogResult.OK })
			{
				// Delete waits on a modal TaskDialog. The WinForms timer still ticks inside the
				// dialog's loop and answers it: Cancel keeps the key and OK deletes it.
				var timer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
				timer.Tick += (s, e) => { foreach (Form dialog in Application.OpenForms.OfType<TaskDialog.TaskDialog>().ToArray()) dialog.DialogResult = answer; };
				AppFixture.Call(w, "DoSavedOrders", StoredOrderDropdownActions.Delete, key.UniqueID);
				timer.Dispose();
				Assert.Equal(answer == DialogResult.Cancel, MTSettings.Hotkeys.GetItem(key.UniqueID) != null);
			}
			Assert.Empty(MTSettings.Hotkeys.ActiveKeys);
		}

		[Fact]
		public void ARecordWithoutColumnsShowsTheDefaultViewWhichTheLayoutKeepsWithTheWindowsPlace()
		{
			// A record as the README describes it, without <Columns>.
			Directory.CreateDirectory(MTSettings.UserRoamingDataPath);
			// The record sets only Symbol and StreamerID.
			File.WriteAllText(App.LayoutFileName, "<ArrayOfMTLayoutBase xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'><MTLayoutBase xsi:type='MTLayoutLevelII'><Symbol>AAPL</Symbol><StreamerID>TORREREN</StreamerID></MTLayoutBase></ArrayOfMTLayoutBase>");
			LevelIIWindow Load()
			{
				// LoadLayout is non-public. The local function waits until the three bid levels
				// show.
				AppFixture.Call(_fx.App, "LoadLayout");
				var w = Application.OpenForms.OfType<LevelIIWindow>().Single();
				Assert.True(AppFixture.Pump(() => Side(w, "B", "MMID", "PRICE", "SIZE").Length == 3));
				return w;
			}
			var first = Load();
			first.Bounds = new Rectangle(60, 70, 520, 640);
			AppFixture.Call(_fx.App, "SaveLayout");
			first.Close();
			// After a save the file also lists the columns (PRICE among them), and the window's
			// bounds survive a reload.
			Assert.Contains("<string>PRICE</string>", File.ReadAllText(App.LayoutFileName));
			Assert.Equal(new Rectangle(60, 70, 520, 640), Load().Bounds);
		}

		[Fact]
		public void PrintPreviewRendersInThePrintSchemeAndRestoresTheWindowsOwn()
		{
			var w = Open();
			var grid = F<BaseGrid>(w, "Grid");
			var doc = new C1.C1Preview.C1PrintDocument();
			// RenderPrintPreview returns true once the page has been added.
			Assert.True(w.RenderPrintPreview(doc, null, CancellationToken.None));
			// A point just inside the grid's lower-left corner, where the grid has no rows.
			Point empty = new Point(8 + grid.Parent.Left + grid.Left + 5, 8 + grid.Parent.Top + grid.Top + grid.Height - 5);
			// That area prints white, while the window's own black and its LIIDEFAULT scheme are
			// put back afterwards.
			Assert.Equal(Color.White.ToArgb(), ((Bitmap)doc.Pages.Single()).GetPixel(empty.X, empty.Y).ToArgb());
			Assert.Equal(Color.Black, grid.Styles.EmptyArea.BackColor);
			Assert.Equal("LIIDEFAULT", grid.ColorSchemeID);
			// A cancelled token makes the render return false and add no page.
			Assert.False(w.RenderPrintPreview(doc, null, new CancellationToken(true)));
			Assert.Single(doc.Pages);
		}

		[Fact]
		public void ThemeChangesKeepTheGridsSchemeAndTheActiveWindowHighlightsItsLevelI()
		{
			var w = Open(l => l.AccountKey = Key);
			var level1 = F<SplitContainer>(w, "splitLevel1");
			w.IsActive = false;
			Assert.True(AppFixture.Pump(() => level1.BackColor == Color.Black));
			w.IsActive = true;
			Assert.True(AppFixture.Pump(() => level1.BackColor == Color.LightYellow));
			w.IsActive = false;

			w.ForceReapplyVisualStyleOrTheme(VisualStyle.Office2016Black);
			WaitForPosts(w);
			Assert.Equal(Color.SeaGreen, F<Button>(F<TradeTicketBaseUC>(w, "TradeUC"), "btBuy").BackColor);
			Assert.Equal(Color.Black, F<BaseGrid>(w, "Grid").Styles.Normal.BackColor);
			Assert.Equal(Color.Black, level1.BackColor);
			Assert.False(w.BorderColor.IsEmpty);

			w.ForceReapplyVisualStyleOrTheme(VisualStyle.Custom);
			Assert.True(AppFixture.Pump(() => level1.BackColor == PRIRONOR.Util.MTThemes.GetColor(PRIRONOR.Util.Theme_Color.BACKGROUND)));
			// With highlighting off, activating the window does not turn the area yellow within
			// 500 ms. The setting is restored in finally.
			MTSettings.LEVELII_HighlightLevelI = false;
			try
			{
				w.IsActive = true;
				Assert.False(AppFixture.Pump(() => level1.BackColor == Color.LightYellow, 500));
			}
			finally
			{
				MTSettings.LEVELII_HighlightLevelI = true;
			}
		}
	}
}
