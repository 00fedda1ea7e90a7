using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using Newtonsoft.Json.Linq;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.Trading;

namespace PRIRONOR
{
	// The window: built from its layout record, loaded, its panels, menus, symbol and ticket.
	public partial class LevelIIWindow
	{
		/// <summary>
		/// The Level II window of a layout record: its symbol, site, options, columns and panels.
		/// </summary>
		public LevelIIWindow(MTLayoutBase layout) : base(layout)
		{
			InitializeComponent();
			_layout = layout as MTLayoutLevelII ?? new MTLayoutLevelII(layout);
			if (!string.IsNullOrEmpty(_layout.Symbol)) Symbol = new MTSymbol(_layout.Symbol.ToUpperInvariant());
			_quotesActive = _layout.QuotesActive;
			StreamRefreshInterval = _layout.StreamRefreshInterval;
			_mirrorView = _layout.MirrorView;
			_hideOddLots = _layout.HideOddLots;
			_hidePostPreNYSE = _layout.HidePostPreNYSE;
			_showLULD = _layout.ShowLULD;
			_showOpenOrders = _layout.ShowOpenOrders;
			_roundLots = _layout.RoundLots;
			_showImbalance = _layout.ShowImbalance;
			_fontSizeIncrease = _layout.FontSizeIncrease;
			_colorSchemeID = _layout.ColorSchemeID;
			_l2DataSort = _layout.L2DataSort;
			if (_layout.Columns?.Count > 0) _currentView = new ColumnView(_layout.Columns);
			ShowDisplaySize = _layout.ShowDisplaySize;
			ShowSiteName = _layout.ShowSiteName;
			ShowLevelI = _layout.ShowLevelI;
			ShowVWAPExchangeRow = _layout.ShowVWAPExchangeRow;
			ShowPositionInfo = _layout.ShowPositionInfo;
			ShowAggregateLevels = _layout.ShowAggregateLevels;
			ShowAggregateGraph = _layout.ShowAggregateGraph;
			ShowTradeBalances = _layout.ShowTradeBalances;
			ShowTradeQTYTabs = _layout.ShowTradeQTYTabs;
			TradeShowTicket = _layout.TradeShowTicket;
			TradeShowSavedOrders = _layout.TradeShowSavedOrders;
			TradeUC.TicketParent = this;
			qtyPanel.Ticket = TradeUC;
			balancesPanel.AccountKey = AccountKey;
			Grid.ContextMenuStrip = MainPopupMenu;
			if (useNEWL1Panel)
			{
				quotePanel = new LevelIQuotePanel { Name = "quotePanel", Dock = DockStyle.Top };
				panelMain.Controls.Add(quotePanel);
				panelMain.Controls.SetChildIndex(quotePanel, panelMain.Controls.GetChildIndex(splitLevel1));
				panelMain.Controls.SetChildIndex(splitLevel1, panelMain.Controls.Count - 1);
			}
			foreach (Label label in splitLevel1.Panel1.Controls.OfType<Label>().Concat(splitLevel1.Panel2.Controls.OfType<Label>()))
				label.AutoSize = true;
			Text = "Level II " + StrSymbol;
		}

		/// <summary>
		/// Builds the menus, columns and panels, shows the symbol's data and takes the layout's
		/// site (which subscribes the symbol), then follows the account's orders and positions.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			PopulatePanelsList();
			PopulateRibOptions();
			PopulateColumnList();
			ColorSchemeID = _colorSchemeID;
			GridFontChange(0);
			LoadSymbol();
			ribCBShowOpenOrders.Checked = ShowOpenOrders;
			ribNumAggregates.Enabled = ShowAggregateLevels > 0;
			if (ShowAggregateLevels > 0) ribNumAggregates.Value = ShowAggregateLevels;
			panSource.Visible = ShowSiteName;
			splitLevel1.Visible = useOLDL1Panel && ShowLevelI;
			if (useNEWL1Panel) quotePanel.Visible = ShowLevelI;
			panTradeTicketUC.Visible = TradingEnabled && TradeShowTicket;
			qtyPanel.Visible = TradingEnabled && ShowTradeQTYTabs;
			balancesPanel.Visible = TradingEnabled && ShowTradeBalances;
			if (TradingEnabled && TradeShowTicket && MTSettings.ACCOUNT_AllowSavedOrders && TradeShowSavedOrders) orderTypePanel.Visible = true;
			balancesPanel.UpdateData();
			qtyPanel.UpdateTabs(true);
			TradeUC.UpdateDisplaySize();
			UpdateTradeNotice();
			UpdateL1Height();
			UpdatePanelPositions();
			BorderColor = GetAccountKeyColor(AccountKey);
			MTTradeManager.Current.TransactionsChanged += TradeManager_TransactionsChanged;
			MTTradeManager.Current.PositionsChanged += TradeManager_PositionsChanged;
			IsLoaded = true;
			StreamerID = _layout.StreamerID;
			PopulateSources();
			if (ShowImbalance) ImbalancesPanelShow(false, default(DateTime));
			(TradeUC as TradeTicketCompactUC)?.ForceResize();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			StreamUnsubscribe();
			if (lastSymData != null) lastSymData.Changed -= SymbolData_Changed;
			if (imbalancesPanelCreated) Imbalances.Changed -= Imbalances_Changed;
			MTTradeManager.Current.TransactionsChanged -= TradeManager_TransactionsChanged;
			MTTradeManager.Current.PositionsChanged -= TradeManager_PositionsChanged;
			base.OnFormClosed(e);
		}

		/// <summary>
		/// Keeps the widths the grid's columns were last given, before the columns are made again.
		/// </summary>
		private void SaveView()
		{
			foreach (C1.Win.C1FlexGrid.Column col in Grid.Cols)
				if (col.Name != null && col.Name.StartsWith("B_")) CurrentView.Widths[col.Name.Substring(2)] = col.Width;
		}

		/// <summary>
		/// Writes the window's symbol, site, account, options, columns and panels into its layout record.
		/// </summary>
		public override void UpdateLayoutParams()
		{
			base.UpdateLayoutParams();
			SaveView();
			_layout.Symbol = StrSymbol;
			_layout.StreamerID = StreamerID;
			_layout.AccountKey = AccountKey;
			_layout.QuotesActive = QuotesActive;
			_layout.StreamRefreshInterval = StreamRefreshInterval;
			_layout.Columns = CurrentView.ColumnIDs.ToList();
			_layout.L2DataSort = L2DataSort;
			_layout.ColorSchemeID = ColorSchemeID;
			_layout.FontSizeIncrease = FontSizeIncrease;
			_layout.MirrorView = MirrorView;
			_layout.HideOddLots = HideOddLots;
			_layout.HidePostPreNYSE = HidePostPreNYSE;
			_layout.ShowLULD = ShowLULD;
			_layout.ShowOpenOrders = ShowOpenOrders;
			_layout.RoundLots = RoundLots;
			_layout.ShowDisplaySize = ShowDisplaySize;
			_layout.ShowImbalance = _showImbalance;
			_layout.ShowSiteName = ShowSiteName;
			_layout.ShowLevelI = ShowLevelI;
			_layout.ShowVWAPExchangeRow = ShowVWAPExchangeRow;
			_layout.ShowPositionInfo = ShowPositionInfo;
			_layout.ShowAggregateLevels = ShowAggregateLevels;
			_layout.ShowAggregateGraph = ShowAggregateGraph;
			_layout.ShowTradeBalances = ShowTradeBalances;
			_layout.ShowTradeQTYTabs = ShowTradeQTYTabs;
			_layout.TradeShowTicket = TradeShowTicket;
			_layout.TradeShowSavedOrders = TradeShowSavedOrders;
		}

		#region Symbol and source

		/// <summary>
		/// Takes the data of the window's symbol from SData (adding the symbol when it is new) and
		/// shows it; its changes are followed from now on.
		/// </summary>
		private void LoadSymbol()
		{
			if (lastSymData != null) lastSymData.Changed -= SymbolData_Changed;
			lastSymData = string.IsNullOrEmpty(StrSymbol) ? null : MTSettings.CurrentApp.SDATA.AddSymbolItem(StrSymbol);
			if (lastSymData != null) lastSymData.Changed += SymbolData_Changed;
			if (imbalancesPanelCreated) imbalancesPanel.Symbol = StrSymbol;
			Text = "Level II " + StrSymbol;
			PopulateColumns();
			GetDepthData();
			RedrawDepth();
			UpdateLevelI();
		}

		/// <summary>
		/// Shows another symbol: the old one is unsubscribed, the new one subscribed on the same site.
		/// </summary>
		private void ChangeSymbol(string symbol)
		{
			symbol = symbol?.Trim().ToUpperInvariant();
			if (string.IsNullOrEmpty(symbol) || symbol == StrSymbol) return;
			StreamUnsubscribe();
			Symbol = new MTSymbol(symbol);
			LoadSymbol();
			if (QuotesActive)
				StreamSubscribe(false);
			else if (TradingEnabled)
				StreamSubscribe(false, true);
		}

		/// <summary>
		/// Opens the typed-symbol entry with the character typed; Enter shows the symbol.
		/// </summary>
		private void ShowTypedSymbol(string keyStr)
		{
			typedSymbolBox.Location = new Point(2, panelMain.Top + 2);
			typedSymbolBox.Text = keyStr;
			typedSymbolBox.Visible = true;
			typedSymbolBox.BringToFront();
			typedSymbolBox.Focus();
			typedSymbolBox.Select(typedSymbolBox.Text.Length, 0);
			EditingTextSoNoNewSymbol = true;
		}

		private void typedSymbolBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode != Keys.Enter && e.KeyCode != Keys.Escape) return;
			e.SuppressKeyPress = true;
			string symbol = typedSymbolBox.Text;
			ActiveControl = Grid;
			typedSymbolBox_Leave(sender, e);
			if (e.KeyCode == Keys.Enter) ChangeSymbol(symbol);
		}

		private void typedSymbolBox_Leave(object sender, EventArgs e)
		{
			typedSymbolBox.Visible = false;
			EditingTextSoNoNewSymbol = false;
		}

		/// <summary>
		/// Lists the sites that send Level II in the source box, the window's selected.
		/// </summary>
		private void PopulateSources(object Dummy = null)
		{
			if (IsClosed || IsDisposed) return;
			_populatingSources = true;
			try
			{
				cbSource.Items.Clear();
				foreach (SiteSettingsGeneric site in MTSettings.CurrentApp.GetSiteList(StreamerSymbolSubType.L2))
				{
					cbSource.Items.Add(site);
					if (site.ID == StreamerID) cbSource.SelectedItem = site;
				}
				cbSource.DisplayMember = "Name";
			}
			finally
			{
				_populatingSources = false;
			}
		}

		private void cbSource_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!_populatingSources && cbSource.SelectedItem is SiteSettingsGeneric site) StreamerID = site.ID;
		}

		private void OnStreamerIDChanged(EventArgs e)
		{
			lblSource.Text = MTSettings.CurrentApp.GetSite(StreamerID)?.Name ?? "No source";
			StreamerIDChanged?.Invoke(this, e);
		}

		private void OnQuotesActiveChanged(EventArgs e)
		{
			QuotesActiveChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Turns the window's quotes on or off; with save the layout keeps it.
		/// </summary>
		private void SetQuotesActive(bool active, bool save)
		{
			QuotesActive = active;
			if (save) _layout.QuotesActive = active;
		}

		#endregion

		#region Menus, panels and look

		private void ribMenuPanels_DropDown(object sender, EventArgs e)
		{
			foreach (RibbonToggleButton item in ribMenuPanels.Items.OfType<RibbonToggleButton>())
			{
				switch (item.Name)
				{
					case "SOURCE": item.Pressed = ShowSiteName; break;
					case "LEVELI": item.Pressed = ShowLevelI; break;
					case "VWAPEXCHANGE": item.Pressed = ShowVWAPExchangeRow; break;
					case "IMB": item.Pressed = ShowImbalance; break;
					case "AGGREGATE": item.Pressed = ShowAggregateLevels > 0; break;
					case "GRAPH": item.Pressed = ShowAggregateGraph; break;
					case "TRADE_POSITION": item.Pressed = ShowPositionInfo; break;
					case "TRADE_BALANCES": item.Pressed = ShowTradeBalances; break;
					case "TRADE_QTYTABS": item.Pressed = ShowTradeQTYTabs; break;
					case "TRADE_SAVEDORDERS": item.Pressed = TradeShowSavedOrders; break;
				}
			}
		}

		private void ribMenuColumns_DropDown(object sender, EventArgs e)
		{
			foreach (RibbonToggleButton item in ribMenuColumns.Items.OfType<RibbonToggleButton>())
				item.Pressed = CurrentView.Contains(item.Name);
		}

		private void MenuColumns_Click(object sender, EventArgs e)
		{
			if (!(sender is RibbonToggleButton theButton)) return;
			SaveView();
			CurrentView.Show(theButton.Name, theButton.Pressed, allColumns);
			PopulateColumns();
			RedrawDepth();
		}

		private void ribNumAggregates_ValueChanged(object sender, EventArgs e)
		{
			if (ShowAggregateLevels == 0) return;
			ShowAggregateLevels = (int)ribNumAggregates.Value;
			RedrawDepth();
		}

		/// <summary>
		/// What each option does, shown on its menu item.
		/// </summary>
		private void SetMenuActionToolTips()
		{
			foreach (RibbonItem item in ribMenuOptions.Items)
			{
				switch (item.Name)
				{
					case "HIDEODDLOTS": item.ToolTip = "Leaves out the levels of less than a round lot"; break;
					case "ROUNDLOTS": item.ToolTip = "Shows the sizes in round lots of 100 shares"; break;
					case "SHOWOPENORDERS": item.ToolTip = "Shows the account's open orders at their prices"; break;
					case "SHOWLULD": item.ToolTip = "Shows the limit up/limit down price bands, where the site sends them"; break;
					case "SHOWDISPLAYSIZE": item.ToolTip = "Shows the display size in the trade ticket"; break;
					case "HIDEPOSTPRENYSE": item.ToolTip = "Leaves out the NYSE levels outside the regular session"; break;
				}
			}
		}

		private void UpdateFontTooltips()
		{
			float size = Grid.Font.Size;
			ribBtFontGrow.ToolTip = $"Larger grid font ({size:0.#} pt now, Ctrl+Plus)";
			ribBtFontShrink.ToolTip = $"Smaller grid font ({size:0.#} pt now, Ctrl+Minus)";
		}

		/// <summary>
		/// Makes the grids' font larger or smaller by delta points, from the window's own font.
		/// </summary>
		private void GridFontChange(float delta)
		{
			float increase = Math.Max(-4f, Math.Min(12f, _fontSizeIncrease + delta));
			Font font = new Font(Font.FontFamily, Font.Size + increase);
			Grid.Font = font;
			AggGrid.Font = font;
			FontSizeIncrease = increase;
			ResizeAllGridColumns(true);
		}

		private void ribBtFontGrow_Click(object sender, EventArgs e)
		{
			GridFontChange(0.5f);
		}

		private void ribBtFontShrink_Click(object sender, EventArgs e)
		{
			GridFontChange(-0.5f);
		}

		/// <summary>
		/// Colours the grids (and through them the Level I area) in a colour scheme.
		/// </summary>
		private void SetColorScheme(string schemeID)
		{
			Grid.ColorSchemeID = schemeID;
			AggGrid.ColorSchemeID = schemeID;
			AggGraph.BackColor = GridColorScheme.Get(schemeID).Back;
			UpdateLevelIColors(true);
		}

		/// <summary>
		/// Lays the Level I rows out: last, change and volume beside bid, ask and high/low, then
		/// the VWAP and exchange row and the position row when they are shown.
		/// </summary>
		private void UpdateL1Height()
		{
			const int rowHeight = 17;
			bool position = ShowPositionInfo && TradingEnabled;
			Label[][] rows =
			{
				new[] { labelLast, labelValLast, labelBid, labelValBid },
				new[] { labelChange, labelValChange, labelAsk, labelValAsk },
				new[] { labelVolume, labelValVolume, labelHighLow, labelValHighLow },
				ShowVWAPExchangeRow ? new[] { labelVWAP, labelValVWAP, labelExchange, labelValExchange } : null,
				position ? new[] { labelPosQTY, labelValPosQTY } : null,
			};
			foreach (Label label in new[] { labelVWAP, labelValVWAP, labelExchange, labelValExchange, labelPosQTY, labelValPosQTY })
				label.Visible = false;
			int y = 2;
			foreach (Label[] row in rows.Where(r => r != null))
			{
				for (int i = 0; i < row.Length; i++)
				{
					row[i].Location = new Point(i % 2 == 0 ? 2 : 44, y);
					row[i].Visible = true;
				}
				y += rowHeight;
			}
			splitLevel1.Height = y + 2;
		}

		/// <summary>
		/// Shows the imbalance panel while the symbol's imbalance is active, or always after the
		/// Panels menu (manual) turned it on (until hideManualAtUTC, when one is given). The panel
		/// is made on the first call, and from then on the window follows the imbalances.
		/// </summary>
		private void ImbalancesPanelShow(bool manual, DateTime hideManualAtUTC)
		{
			if (manual)
			{
				_imbalancesShowManual = ShowImbalance;
				imbManualTillDT = hideManualAtUTC;
			}
			bool show = ShowImbalance && (MTSettings.IsSymbolImbalanceActive(StrSymbol) || ImbalancesShowManual);
			imbalancesPanel.Visible = show;
			imbalancesPanel.UpdateImbalance();
			if (show) UpdatePanelPositions();
		}

		/// <summary>
		/// Tells, above the ticket, when the window's account has no broker connection.
		/// </summary>
		private void UpdateTradeNotice()
		{
			bool connected = MTTradeManager.Current.GetTradeStreamer(AccountKey, false, false) != null;
			labelTradeNotice.Text = TradingEnabled && !connected ? $"Account {AccountKey} is not connected" : "";
			labelTradeNotice.Visible = labelTradeNotice.Text.Length > 0;
		}

		#endregion

		#region Ticket and Hot Buttons

		/// <summary>
		/// Puts the order of a hotkey's JSON (its first Command's Order, with its Vars) in the
		/// ticket: its side, quantity, type, limit price, display size and time in force, worked
		/// out from the symbol's quote. With clearTicket the fields it leaves out take their
		/// defaults. When its Send is "true" (and allowSend), the order is sent, with the hotkey's
		/// ID, for the window to hear how it went (HotkeyReferrer).
		/// </summary>
		private void JSONPaste(string json, bool clearTicket, bool allowSend, string hotkeyID)
		{
			JObject key = JSONUtil.JObjectParse(json);
			JObject order = (key?["Command"] as JArray)?.Select(c => c["Order"]).OfType<JObject>().FirstOrDefault();
			if (order == null || TradeUC == null) return;
			var eval = new MTInterpreter();
			eval.SetPrice((decimal)(lastSymData?.Last ?? 0));
			eval.SetBid((decimal)(lastSymData?.Bid ?? 0));
			eval.SetAsk((decimal)(lastSymData?.Ask ?? 0));
			foreach (JProperty var in (key["Vars"] as JObject)?.Properties().Where(p => p.Value.Type == JTokenType.String) ?? Enumerable.Empty<JProperty>())
				eval.SetVariable(HotkeyRun.GetVarName(var.Name, false), HotkeyRun.EvalExpression(eval, (string)var.Value, out string _));
			decimal Value(JToken field, decimal current)
			{
				object value = field == null ? null : HotkeyRun.EvalExpression(eval, (string)field, out string _);
				return value == null || value is string ? current : Convert.ToDecimal(value);
			}

			JObject leg = (order["Legs"] as JArray)?.FirstOrDefault() as JObject ?? new JObject();
			if (clearTicket)
			{
				TradeUC.Quantity = 100;
				TradeUC.DisplaySize = 0;
				TradeUC.TIF = OrderTimeInForce.Day.ToString();
			}
			TradeUC.Action = "Sell".Equals((string)leg["Action"], StringComparison.OrdinalIgnoreCase) ? TradeAction.SELL : TradeAction.BUY;
			TradeUC.Quantity = Value(leg["Quantity"], TradeUC.Quantity);
			TradeUC.OrderType = "Market".Equals((string)leg["OrderType"], StringComparison.OrdinalIgnoreCase) || leg["OrderType"] == null && leg["LimitPrice"] == null ? TradeOrderType.MKT : TradeOrderType.LMT;
			TradeUC.LimitPrice = Value(leg["LimitPrice"], TradeUC.LimitPrice);
			TradeUC.DisplaySize = Value(leg["DisplaySize"], TradeUC.DisplaySize);
			if (leg["TIF"] != null) TradeUC.TIF = (string)leg["TIF"];
			if (!allowSend || !"true".Equals((string)order["Send"], StringComparison.OrdinalIgnoreCase)) return;
			string reqID = hotkeyID + ":" + DateTime.UtcNow.Ticks;
			lock (HotkeyReferrer) HotkeyReferrer[reqID] = this;
			TradeUC.SendOrder(reqID);
		}

		private void TradeManager_TransactionsChanged(MTTradeTransactions transactions)
		{
			if (transactions.AccountKey != AccountKey || IsClosed || IsDisposed) return;
			UIPost(a =>
			{
				if (IsClosed || IsDisposed) return;
				UpdateTradeNotice();
				if (!ShowOpenOrders) return;
				GetDepthData();
				RedrawDepth();
			}, "LevelIIWindow.TransactionsChanged");
		}

		private void TradeManager_PositionsChanged(MTTradePositions positions)
		{
			if (positions.AccountKey != AccountKey || IsClosed || IsDisposed) return;
			UIPost(a =>
			{
				if (!IsClosed && !IsDisposed) UpdateLevelI();
			}, "LevelIIWindow.PositionsChanged");
		}

		#endregion
	}
}
