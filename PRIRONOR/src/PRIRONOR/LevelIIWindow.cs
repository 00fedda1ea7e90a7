/*
 * Runs one Level II depth window: it keeps a quote-stream subscription matched to the selected
 * streamer ID and refresh settings, applies display toggles, builds an imbalances panel only when
 * one is first needed, and fills the ribbon menus for panels, options and columns. Display-option
 * setters do nothing on an unchanged value, and act only once IsLoaded is true, calling SaveView,
 * PopulateColumns, GetDepthData and RedrawDepth in that order. Ribbon toggle buttons are built
 * with Name and Tag set to a key, and the click handlers dispatch on Name, reading Pressed as the
 * new value. Imbalance events are throttled for five seconds and then posted to the UI thread
 * through UIPost.
 */
using C1.Win.C1Ribbon;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using PRIRONOR.Util;
using PRIRONOR.Shared;
using PRIRONOR.Trading;

namespace PRIRONOR
{
    public partial class LevelIIWindow : TradeWindowBase, ITradeTicketParent, IMTData, ISharableObject
	{
	    /// <summary>
	    /// True once the lazy getter below has built the panel, so callers can test for it without
	    /// creating it.
	    /// </summary>
	    private bool	imbalancesPanelCreated	{ get => _imbalancesPanel != null; }
	    /// <summary>
	    /// Any read of this property creates the panel if it is absent. That includes the trace in
	    /// Imbalances_Changed. The getter also subscribes to Imbalances.Changed here, once, at
	    /// creation time.
	    /// </summary>
	    private ImbalancesPanel	imbalancesPanel
	    {
	        get
	        {
	            if (_imbalancesPanel == null)
	            {
	                _imbalancesPanel = new ImbalancesPanel();
                    // Both callbacks read lastSymData and return 0 until symbol data has arrived.
                    _imbalancesPanel.GetPrevClose = GetPrevClose;
                    _imbalancesPanel.GetLastPrice = GetLastPrice;
                    panelMain.Controls.Add(_imbalancesPanel);
	                _imbalancesPanel.Dock = DockStyle.Top;
	                _imbalancesPanel.Name = "imbalancesPanel";
					int childindex = 0;
					if (useNEWL1Panel)
                        childindex = panelMain.Controls.GetChildIndex(quotePanel);
                    else
                        childindex = panelMain.Controls.GetChildIndex(splitLevel1);

                    panelMain.Controls.SetChildIndex(_imbalancesPanel, childindex);
	                _imbalancesPanel.Symbol = StrSymbol;
	                _imbalancesPanel.ContextMenuStrip = MainPopupMenu;
	                // Handle creation is forced now only when both of these debug settings are on.
	                if (MTSettings.DEBUG_UseCC && MTSettings.DEBUG_UseNewSTARTUP)
	                    _imbalancesPanel.CreateControl();
	                Imbalances.Changed += Imbalances_Changed;
	            }
	            return _imbalancesPanel;
	        }
	    }

		private double GetPrevClose()
		{
			return lastSymData?.PrevCloseRaw ?? 0d;
		}

		private double GetLastPrice()
		{
			return lastSymData?.Last ?? 0d;
		}

		#region Properties

		/// <summary>
		/// LookupSource is recomputed on every set, even an unchanged one. The rest runs only on a
		/// real change.
		/// </summary>
		public string StreamerID
		{
			get { return _streamerID; }

			set
			{
				LookupSource = PRIRONOR.Shared.LookupSymbols.LookupSourceFromStreamerID(value);

				if (_streamerID != value)
				{
					try
					{
						if (MTLogging.Level(10))
						{
							Trace.WriteLine(string.Format("LevelIIWindow.StreamerID SET - Changing from {0} to {1}", _streamerID, value));
						}

						// Unsubscribe from current, throw-away stream
						StreamUnsubscribe();

						// The streamer and subscription ID are cleared before the new ID is
						// stored. A blank ID, an unknown site or no streamer therefore leaves the
						// window with no stream, and the finally still raises the change event.
						CurrentStreamer = null;
						StreamSubID = 0;

						_streamerID = value;
						if (string.IsNullOrWhiteSpace(_streamerID))
						{
							return;
						}

						if (!MTSettings.CurrentApp.SiteExists(_streamerID))
						{
							return;
						}

						CurrentStreamer = MTSettings.CurrentApp.StreamSys.GetStreamer(_streamerID, null, null, false, "LevelII");
						if (CurrentStreamer == null)
						{
							return;
						}

						// The returned subscription ID is what ChangeRefresh and ForceRefresh use
						// later to address this window's stream.
						StreamSubID = CurrentStreamer.Subscribe(StreamRefreshInterval);

						PRIRONOR.RScriptBase.SiteSettingsGeneric Site = MTSettings.CurrentApp.GetSite(_streamerID);
						// An unknown site gives false, which disables the Show LULD option in
						// ribMenuOptions_DropDown.
						StreamerSupportsLULD = Site?.Supports(StreamerSymbolSubType.LastSalesAndSpread) ?? false;

						// With quotes off but trading on, the window still subscribes, using the
						// trading-only form of the call.
						if (QuotesActive)
							StreamSubscribe(false);
						else if (TradingEnabled)
							StreamSubscribe(false, true);
					}
					finally
					{
						OnStreamerIDChanged(EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Before load, or during a layout reload, only the flag is stored and the streams are left
		/// alone. The change event fires either way.
		/// </summary>
		private bool QuotesActive
		{
			get { return _quotesActive; }

			set
			{
				if (_quotesActive != value)
				{
					_quotesActive = value;

					if ((IsLoaded) && (!MTSettings.CurrentApp.InLayoutReload))
					{
						if (value)
						{
							StreamSubscribe();
						}
						else
						{
							// Passing TradingEnabled keeps the trading part of the subscription
							// when quotes are switched off.
							StreamUnsubscribe(null, TradingEnabled);
						}
					}

					OnQuotesActiveChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Mirroring only rearranges columns, so it rebuilds and redraws without refetching depth
		/// data.
		/// </summary>
		private bool MirrorView
		{
			get { return _mirrorView; }

			set
			{
				if (_mirrorView != value)
				{
					_mirrorView = value;

					if (IsLoaded)
					{
						SaveView();
						PopulateColumns();
						RedrawDepth();
					}
				}
			}
		}

		/// <summary>
		/// Filtering odd lots changes which rows exist, so depth is refetched before the redraw.
		/// </summary>
		private bool HideOddLots
		{
			get { return _hideOddLots; }

			set
			{
				if (_hideOddLots != value)
				{
					_hideOddLots = value;

					if (IsLoaded)
					{
						SaveView();
						PopulateColumns();
						GetDepthData();
						RedrawDepth();
					}
				}
			}
		}

		/// <summary>
		/// This option only refetches depth. It does not save the view or rebuild columns here.
		/// </summary>
		private bool HidePostPreNYSE
		{
			get { return _hidePostPreNYSE; }

			set
			{
				if (_hidePostPreNYSE != value)
				{
					_hidePostPreNYSE = value;

					if (IsLoaded)
					{
						GetDepthData();
					}
				}
			}
		}

		/// <summary>
		/// The LULD subscription is updated first, so the refetch that follows can use the new
		/// state.
		/// </summary>
		public bool ShowLULD
		{
			get { return _showLULD; }

			set
			{
				if (_showLULD != value)
				{
					_showLULD = value;

					if (IsLoaded)
					{
						UpdateLULDsub();
						SaveView();
						PopulateColumns();
						GetDepthData();
						RedrawDepth();
					}
				}
			}
		}

		private bool ShowOpenOrders
		{
			get { return _showOpenOrders; }

			set
			{
				if (_showOpenOrders != value)
				{
					_showOpenOrders = value;

					if (IsLoaded)
					{
						SaveView();
						PopulateColumns();
						GetDepthData();
						RedrawDepth();
					}
				}
			}
		}

		private bool RoundLots
		{
			get { return _roundLots; }

			set
			{
				if (_roundLots != value)
				{
					_roundLots = value;

					if (IsLoaded)
					{
						SaveView();
						PopulateColumns();
						GetDepthData();
						RedrawDepth();
					}
				}
			}
		}

        /// <summary>
        /// The getter returns false whenever the global ShowImbalances setting is off, whatever was
        /// stored. The setter stores without any check.
        /// </summary>
        public bool ShowImbalance
        {
            get
            {
                if (!MTSettings.ShowImbalances)
                    return false;
                return _showImbalance;
            }

            set
            {
                _showImbalance = value;
            }

        }

		private float FontSizeIncrease
		{
			get
			{
				return _fontSizeIncrease;
			}

			// Tooltips are refreshed on every assignment, even when the value is unchanged.
			set
			{
				_fontSizeIncrease = value;
				UpdateFontTooltips();
			}
		}

		/// <summary>
		/// The getter replaces a null or blank ID with "LIIDEFAULT" and keeps it. The setter
		/// reapplies the scheme even when the ID is unchanged.
		/// </summary>
		private string ColorSchemeID
		{
			get
			{
				if (string.IsNullOrWhiteSpace(_colorSchemeID))
				{
					_colorSchemeID = "LIIDEFAULT";
				}
				return _colorSchemeID;
			}

			set
			{
				if (_colorSchemeID != value)
				{
					_colorSchemeID = value;
				}

				SetColorScheme(ColorSchemeID);
			}
		}
		#endregion

		#region Overrides

		/// <summary>
		/// Switches to the "LII-PRINT" scheme and forces the grids and graph to repaint, so the
		/// captured image uses it. It then renders and restores the scheme the grid had before.
		/// </summary>
		public override bool RenderPrintPreview(C1.C1Preview.C1PrintDocument printDoc, ProgressWindow progressWin, System.Threading.CancellationToken cancelToken)
		{
			string oldColorScheme = Grid.ColorSchemeID;
			ColorSchemeID = "LII-PRINT";
			base.Update();
			Refresh();
			Grid.Update();
			AggGrid.Update();
			AggGraph.Update();
			bool result = MTPrintPreview.RenderMTContentWindowImage(this, printDoc, 8f, progressWin, cancelToken);
			ColorSchemeID = oldColorScheme;
			return result;
		}

		#endregion

		#region Private Readonly Properties

		/// <summary>
		/// Integer division counts the whole rows that fit. For example, Height 205 with RowHeight
		/// 20 gives 10, so more than 10 rows counts as needing the bar.
		/// </summary>
		protected bool IsVertScrollBarVisible => Grid.Height / Grid.RowHeight < Grid.Rows.Count;
	
		public L2Sort L2DataSort
		{
			get { return _l2DataSort; }
			set { _l2DataSort = value; }
		}
		/// <summary>
		/// Built from allColumns on first read. A null assignment is ignored and keeps the existing
		/// view.
		/// </summary>
		protected ColumnView CurrentView
		{
			get
			{
				if (_currentView == null)
				{
					_currentView = allColumns.MakeDefaultView();
				}
				return _currentView;
			}

			set
			{
				if (value != null)
				{
					_currentView = value;
				}
			}
		}

		#endregion

		#region Auto-Refresh

		/// <summary>
		/// Clamped to at least 1, so 0 or -5 is stored as 1.
		/// </summary>
		public int StreamRefreshInterval
		{
			get { return _quoteRefreshPeriod; }
			set { _quoteRefreshPeriod = Math.Max(1, value); }
		}

		/// <summary>
		/// Reads and writes the timeframe on the current streamer. It gives null, or does nothing,
		/// when there is no streamer. The setter keeps the current refresh interval.
		/// </summary>
		public virtual string AutoRefreshTimeFrameID
		{
			get
			{
				if (CurrentStreamer == null) return null;
				return CurrentStreamer.StreamerTimeframe.ID;
			}
			set
			{
				if (CurrentStreamer == null) return;
				CurrentStreamer.ChangeRefresh(StreamSubID, StreamRefreshInterval, value);
			}
		}
		#endregion

		public override bool AllowPrint => true;

		/// <summary>
		/// Stores the period through the clamping property, then pushes it to the streamer with the
		/// current timeframe.
		/// </summary>
		public void UpdateStreamRefreshPeriod(int value)
		{
			StreamRefreshInterval = value;
			if (CurrentStreamer == null) return;
			CurrentStreamer.ChangeRefresh(StreamSubID, value, AutoRefreshTimeFrameID);
		}

		/// <summary>
		/// Trading transactions and positions are requested whether or not a quote streamer exists.
		/// A quote refresh happens only for snapshot streamers.
		/// </summary>
		public void ForceRefresh()
		{
			if (TradingEnabled)
			{
				var tradestreamer = MTSettings.CurrentApp.StreamSys.GetTradeStreamer(Account);
				if (tradestreamer != null)
				{
					tradestreamer.TradeReqTransactions(Account.AccountID, true);
					tradestreamer.TradeReqPositions(Account.AccountID, true);
				}
			}

			if (CurrentStreamer == null || !CurrentStreamer.IsSnapshotQuotes)
				return;

			if (MTLogging.Level(10))
			{
				Trace.WriteLine(string.Format("LevelIIWindow - MANUAL REFRESH REQUESTED for: {0}, {1}", Symbol, StreamerID));
			}

			// A refresh of an idle window first sets the passive interval and turns quotes on, so
			// the forced refresh has an active subscription.
			if (!QuotesActive)
			{
				StreamRefreshInterval = PassiveRefreshInterval;
				CurrentStreamer.ChangeRefresh(StreamSubID, StreamRefreshInterval, AutoRefreshTimeFrameID);
				SetQuotesActive(true, true);
			}

			CurrentStreamer.ForceRefresh(StreamSubID);
		}

		/// <summary>
		/// Each loop index maps to a fixed menu entry. A continue skips an entry that does not
		/// apply, such as the old-L1-only items or Imbalance when imbalances are globally off.
		/// </summary>
		private void PopulatePanelsList(object Dummy = null)
		{
			if (IsClosed || IsDisposed)
				return;

			try
			{
				RibbonMenu theMenu = ribMenuPanels;
				theMenu.Items.Clear();

				string strItemDesc = null;
				string itemKey = null;
				for (int i = 0; i < 10; ++i)
				{
					switch (i)
					{
						case 0: itemKey = "SOURCE"; strItemDesc = "Source Name"; break;
						case 1: itemKey = "LEVELI"; strItemDesc = "Level I Quote"; break;
                        case 2: { if (!useOLDL1Panel) continue; itemKey = "VWAPEXCHANGE"; strItemDesc = "VWAP && Exchange"; break; }
                        case 3: { if (!MTSettings.ShowImbalances) continue; itemKey = "IMB"; strItemDesc = "Imbalance"; break; }
                        case 4: itemKey = "AGGREGATE"; strItemDesc = "Aggregate Depth"; break;
							case 5: itemKey = "GRAPH"; strItemDesc = "Depth Graph"; break;
							// The separator is added before the check, so it appears even when the
							// position item is skipped.
							case 6: theMenu.Items.Add(new RibbonSeparator()); if (!useOLDL1Panel) continue; itemKey = "TRADE_POSITION"; strItemDesc = "Trade: Position"; break;
							case 7: itemKey = "TRADE_BALANCES"; strItemDesc = "Trade: Balances"; break;
							case 8: itemKey = "TRADE_QTYTABS"; strItemDesc = "Trade: Quantity Tabs"; break;
							case 9: itemKey = "TRADE_SAVEDORDERS"; strItemDesc = "Trade: Hot Buttons"; break;
						default: break;
					}

					// Looks up display text under the key "L2Panel_" plus the item key, also
					// passing the English text.
					strItemDesc = MTTranslate.Main.GetMiscString("L2Panel_" + itemKey, strItemDesc, true);

					RibbonToggleButton newItem = new RibbonToggleButton
					{
						Name = itemKey,
						Text = strItemDesc,
						Tag = itemKey,
						SelectableInListItem = true,
						CanDepress = true,
						CanBeAddedToQat = false
					};
					newItem.Click += MenuPanels_Click;
					theMenu.Items.Add(newItem);
                    // These three buttons are kept so MenuPanels_Click can enable and press them.
                    // Without the old L1 panel, the VWAP and position buttons are not assigned
                    // here.
                    switch (itemKey)
                    {
                        case "LEVELI":
                            menuLevel1 = newItem;
                            break;
                        case "VWAPEXCHANGE":
                            menuVWAPExchange = newItem;
                            break;
                        case "TRADE_POSITION":
                            menuPosition = newItem;
                            break;
                    }
				}
			}
			catch (Exception error)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Misc, MTErrorObj.Severities.Silent, MTErrorObj.Actions.ShowError, null, null, error);
			}
		}

		/// <summary>
		/// All six options are always added. Only Show Display Size gets its pressed state here;
		/// the others are synced each time the menu drops down.
		/// </summary>
		private void PopulateRibOptions(object Dummy = null)
		{
			if (IsClosed || IsDisposed)
				return;

			try
			{
				RibbonMenu theMenu = ribMenuOptions;
				theMenu.Items.Clear();

				string strItemDesc = null;
				string itemKey = null;
				for (int i = 0; i < 6; ++i)
				{
					switch (i)
					{
						case 0: itemKey = "HIDEODDLOTS"; strItemDesc = "Hide Odd Lots"; break;
						case 1: itemKey = "ROUNDLOTS"; strItemDesc = "Show Sizes as 100s"; break;
						case 2: itemKey = "SHOWOPENORDERS"; strItemDesc = "Show Open Orders"; break;
						case 3: itemKey = "SHOWLULD"; strItemDesc = "Show LULD"; break;
						case 4: itemKey = "SHOWDISPLAYSIZE"; strItemDesc = "Show Display Size"; break;
						case 5: itemKey = "HIDEPOSTPRENYSE"; strItemDesc = "Hide Ext. Hours NYSE"; break;
						default: break;
					}

					strItemDesc = MTTranslate.Main.GetMiscString("L2Options_" + itemKey, strItemDesc, true);

					RibbonToggleButton newItem = new RibbonToggleButton
					{
						Name = itemKey,
						Text = strItemDesc,
						Tag = itemKey,
						SelectableInListItem = true,
						CanDepress = true,
						CanBeAddedToQat = false
					};
					newItem.Click += MenuOptions_Click;
					theMenu.Items.Add(newItem);

					switch (itemKey)
					{
						case "SHOWDISPLAYSIZE": newItem.Pressed = ShowDisplaySize; break;
						case "HIDEPOSTPRENYSE": menuHidePostPreNYSE = newItem; break;
					}
				}
				SetMenuActionToolTips();
			}
			catch (Exception error)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Misc, MTErrorObj.Severities.Silent, MTErrorObj.Actions.ShowError, null, null, error);
			}
		}

		/// <summary>
		/// Saves the view, then dispatches on the button Name. Panels being shown usually call
		/// UpdatePanelPositions, and hidden ones call UpdateFocusAfterPanelChange.
		/// </summary>
		private void MenuPanels_Click(object sender, EventArgs e)
		{
			try
			{
				SaveView();

				RibbonToggleButton theButton = sender as RibbonToggleButton;
				if (theButton == null) return;

				string theName = theButton.Name;
				if (string.IsNullOrWhiteSpace(theName)) return;

				bool hotButtonsShown;

				switch (theName)
				{
					case "SOURCE":
						panSource.Visible = ShowSiteName = theButton.Pressed;
						if (ShowSiteName) UpdatePanelPositions(); else UpdateFocusAfterPanelChange();
						break;
					case "LEVELI":
						ShowLevelI = theButton.Pressed && IsL1Streamer;
                        if (useNEWL1Panel) quotePanel.Visible = ShowLevelI;
                        splitLevel1.Visible = useOLDL1Panel && ShowLevelI;
                        if (useOLDL1Panel)
                        {
                            menuVWAPExchange.Enabled = ShowLevelI;
                            menuPosition.Enabled = ShowLevelI && TradingEnabled;
                            if (ShowLevelI)
                            {
                                menuVWAPExchange.Pressed = ShowVWAPExchangeRow;
                                menuPosition.Pressed = ShowPositionInfo;
                            }
                            else
                            {
                                menuVWAPExchange.Pressed = true;
                                menuVWAPExchange.Pressed = false;
                                menuPosition.Pressed = true;
                                menuPosition.Pressed = false;
                            }                            
                        }
                        if (ShowLevelI) { UpdatePanelPositions(); UpdateL1Height(); }
						UpdateFocusAfterPanelChange();
						break;
                    case "VWAPEXCHANGE":
                        ShowVWAPExchangeRow = theButton.Pressed;
                        UpdateL1Height();
                        break;
                    case "TRADE_POSITION":
						ShowPositionInfo = theButton.Pressed;
						UpdateL1Height();
						break;
                    case "IMB":
                        ShowImbalance = theButton.Pressed;
                        ImbalancesPanelShow(true, default(DateTime));
						UpdateFocusAfterPanelChange();
						break;
					case "AGGREGATE":
						// The level count comes from the spinner, and 0 means hidden. A press with
						// the spinner at 5 shows 5 levels.
						ShowAggregateLevels = theButton.Pressed ? (int)ribNumAggregates.Value : 0;
						ribNumAggregates.Enabled = theButton.Pressed;
						PopulateColumns();
						RedrawDepth();
						UpdateFocusAfterPanelChange();
						break;
					case "GRAPH":
						ShowAggregateGraph = theButton.Pressed;
						RedrawDepth();
						UpdateFocusAfterPanelChange();
						break;
					case "TRADE_BALANCES":
						ShowTradeBalances = theButton.Pressed;
						balancesPanel.Visible = ShowTradeBalances;
						balancesPanel.UpdateData();
						if (ShowTradeBalances) UpdatePanelPositions(); else UpdateFocusAfterPanelChange();
						break;
					case "TRADE_QTYTABS":
						ShowTradeQTYTabs = theButton.Pressed;
						qtyPanel.Visible = ShowTradeQTYTabs;
						qtyPanel.UpdateTabs(true);
						if (ShowTradeQTYTabs) UpdatePanelPositions(); else UpdateFocusAfterPanelChange();
						break;
					case "TRADE_SAVEDORDERS":
						TradeShowSavedOrders = theButton.Pressed;
						// Hot buttons show only when trading is on, the ticket is shown, the
						// account setting allows saved orders, and this toggle is pressed.
						hotButtonsShown = _tradingEnabled && TradeShowTicket && MTSettings.ACCOUNT_AllowSavedOrders && TradeShowSavedOrders;
						orderTypePanel.Visible = hotButtonsShown;
						orderTypePanel.UpdateButtonColors();
						if (TradeShowSavedOrders) UpdatePanelPositions(); else UpdateFocusAfterPanelChange();
						break;
					default:
						break;
				}
			}
			catch (Exception error)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Misc, MTErrorObj.Severities.Silent, MTErrorObj.Actions.ShowError, null, null, error);
			}
		}

		/// <summary>
		/// Each property setter does its own refresh. Round lots also resizes the columns, open
		/// orders mirrors to the ribbon checkbox, and display size updates the trade ticket.
		/// </summary>
		private void MenuOptions_Click(object sender, EventArgs e)
		{
			try
			{
				SaveView();

				RibbonToggleButton theButton = sender as RibbonToggleButton;
				if (theButton == null) return;

				string theName = theButton.Name;
				if (string.IsNullOrWhiteSpace(theName)) return;

				switch (theName)
				{
					case "HIDEODDLOTS":
						HideOddLots = theButton.Pressed;
						break;
					case "HIDEPOSTPRENYSE":
						HidePostPreNYSE = theButton.Pressed;
						break;

					case "ROUNDLOTS":
						RoundLots = theButton.Pressed;
						ResizeAllGridColumns(false);
						break;
					case "SHOWOPENORDERS":
						ShowOpenOrders = theButton.Pressed;
						ribCBShowOpenOrders.Checked = ShowOpenOrders;
						break;
					case "SHOWLULD":
						ShowLULD = theButton.Pressed;
						break;
					case "SHOWDISPLAYSIZE":
						ShowDisplaySize = theButton.Pressed;
						if (TradeUC != null)
                        {

                            TradeUC.UpdateDisplaySize();
                            TradeTicketCompactUC newuc = TradeUC as TradeTicketCompactUC;
                            // Only the compact ticket type gets a forced resize after the
                            // display-size change.
                            if (newuc != null)
                                newuc.ForceResize();
                        }

						break;
					default:
						break;
				}
			}
			catch (Exception error)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Misc, MTErrorObj.Severities.Silent, MTErrorObj.Actions.ShowError, null, null, error);
			}
		}

		/// <summary>
		/// Re-syncs pressed and enabled states each time the menu opens, so the buttons match the
		/// current properties.
		/// </summary>
		private void ribMenuOptions_DropDown(object sender, EventArgs e)
		{
			foreach (RibbonItem item in ribMenuOptions.Items)
			{
				RibbonToggleButton theItem = item as RibbonToggleButton;
				switch (item.Name)
				{
					case "HIDEPOSTPRENYSE":
						theItem.Pressed = HidePostPreNYSE;
						break;
					case "HIDEODDLOTS":
						theItem.Pressed = HideOddLots;
						break;
					case "ROUNDLOTS":
						// Round lots is offered only for US stocks with a lot size of 100.
						// StrSymbol is used when no symbol data has arrived.
						theItem.Enabled = 100 == MTUtil.GetLotSize(lastSymData?.Symbol ?? StrSymbol) && MTSymbolContract.IsUSStockSymbol(lastSymData?.Symbol ?? StrSymbol);
                            
						theItem.Pressed = RoundLots;
						break;
					case "SHOWOPENORDERS":
						theItem.Pressed = ShowOpenOrders;
						theItem.Enabled = TradingEnabled;
						break;
					case "SHOWLULD":
						theItem.Pressed = ShowLULD;
						theItem.Enabled = StreamerSupportsLULD;
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Skips events that arrive while the window is closed, unloaded, reloading a layout,
		/// hiding imbalances, or for another symbol. It also skips when imbalances are inactive and
		/// no panel exists, since there is nothing to hide.
		/// </summary>
		private void Imbalances_Changed(object source, PRIRONOR.Shared.ImbalanceReserveEventArgs e)
		{
		    if (IsClosed || IsDisposed || !IsHandleCreated || !IsLoaded || IsLayoutLoadPending || !ShowImbalance || !e.IsRelevant(StrSymbol))
		        return;
		    bool isActive = MTSettings.IsSymbolImbalanceActive(StrSymbol);
		    if (!isActive && !imbalancesPanelCreated)
		        return;
		    // Throttle: for five seconds after a handled event, an event is skipped when the
		    // active state matches the last one. With manual display off, an event at t=0 marks
		    // the state active; an active event at t=3 is skipped, but an inactive one at t=3 gets
		    // through.
		    if (DateTime.UtcNow < imbPanelIgnoreShowTillDT && lastIsShown == isActive)
		        return;
		    imbPanelIgnoreShowTillDT = DateTime.UtcNow.AddSeconds(5);
		    lastIsShown = isActive || ImbalancesShowManual;

		    try
            {
                // The posted work re-checks closed state and recomputes shouldShow, because it
                // runs later on the UI thread. The panel is toggled only when the shown state
                // differs.
                UIPost((a) =>
                {
                    if (IsClosed || IsDisposed)
                        return;
                    bool shouldShow = MTSettings.IsSymbolImbalanceActive(StrSymbol) || ImbalancesShowManual;
                    if (ImbalancePanelIsShown != shouldShow)
                    {
                        ImbalancesPanelShow(false, default);
                        if (MTLogging.Level(10))
                            Trace.WriteLine($"LEVEL II IMBALANCES CHANGING from {!shouldShow} to {shouldShow} on Symbol={Symbol}, ImbalancePanelIsShown={ImbalancePanelIsShown}, Panel.Visible={imbalancesPanel.Visible}, win={SafeText}");
                    }
                }, null, MTErrorObj.Actions.NonInvasive);
            }
            catch (Exception error)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.Misc, MTErrorObj.Severities.Silent, MTErrorObj.Actions.NonInvasive, null, null, error);
                Trace.WriteLine("LevelIIWindow.Imbalances_Changed: ERROR STACK Trace:\r\n" + MiscUtil.GetStackTrace(10));
            }
		}

		#region Columns

		/// <summary>
		/// Lists columns in allColumns order and stops at the first "SEPARATOR" entry, so later
		/// columns get no menu item. Removing "Bid" turns "Bid Size" into "Size". The Tag holds the
		/// column object.
		/// </summary>
		private void PopulateColumnList(object Dummy = null)
		{
			if (IsClosed || IsDisposed)
				return;

			try
			{
				ribMenuColumns.Items.Clear();
				for (int i = 0; i < allColumns.Count; ++i)
				{
					if (allColumns[i].ColumnID == "SEPARATOR")
					{
						break;
					}
					RibbonToggleButton newItem = new RibbonToggleButton
					{
						Name = allColumns[i].ColumnID,
						Text = allColumns[i].FullName.Replace("Bid", "").Trim(),
						Tag = allColumns[i],
						SelectableInListItem = true,
						CanDepress = true
					};
					newItem.Click += MenuColumns_Click;
					ribMenuColumns.Items.Add(newItem);
				}
			}
			catch (Exception error)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Misc, MTErrorObj.Severities.Silent, MTErrorObj.Actions.ShowError, null, null, error);
			}
		}

		#endregion
	}
}
