using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1Ribbon;
using PRIRONOR.Config;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;

namespace PRIRONOR
{
	// The window's state: its layout record, options, panels, streamer and depth.
	public partial class LevelIIWindow
	{
		/// <summary>
		/// The refresh interval (seconds) a window switches to when it is refreshed by hand while
		/// its quotes are off.
		/// </summary>
		private const int PassiveRefreshInterval = 5;

		private readonly MTLayoutLevelII _layout;
		private ImbalancesPanel _imbalancesPanel;
		private TradeSavedOrdersPanel _orderTypePanel;
		private string _streamerID;
		private bool _quotesActive;
		private bool _mirrorView;
		private bool _hideOddLots;
		private bool _hidePostPreNYSE;
		private bool _showLULD;
		private bool _showOpenOrders;
		private bool _roundLots;
		private bool _showImbalance;
		private float _fontSizeIncrease;
		private string _colorSchemeID;
		private L2Sort _l2DataSort;
		private ColumnView _currentView;
		private int _quoteRefreshPeriod = 1;
		private bool _lastUpdateColorsActiveStatus;
		private readonly L2ColumnList allColumns = new L2ColumnList();

		/// <summary>
		/// The data of the window's symbol, which the streamer updates; null before a symbol is set.
		/// </summary>
		private SymbolData lastSymData;
		private Streamer.Streamer CurrentStreamer;
		private int StreamSubID;
		private bool StreamerSupportsLULD;
		private readonly bool useNEWL1Panel = MTSettings.LEVELII_QuotePanel;
		private readonly bool useOLDL1Panel = !MTSettings.LEVELII_QuotePanel;

		private RibbonToggleButton menuLevel1;
		private RibbonToggleButton menuVWAPExchange;
		private RibbonToggleButton menuPosition;
		private RibbonToggleButton menuHidePostPreNYSE;

		private bool ShowSiteName;
		private bool ShowLevelI;
		private bool ShowVWAPExchangeRow;
		private bool ShowPositionInfo;
		private int ShowAggregateLevels;
		private bool ShowAggregateGraph;
		private bool ShowTradeBalances;
		private bool ShowTradeQTYTabs;
		private bool TradeShowTicket;
		private bool TradeShowSavedOrders;

		/// <summary>
		/// Whether the ticket shows the order's display size.
		/// </summary>
		public bool ShowDisplaySize { get; private set; }

		/// <summary>
		/// Set by the Panels menu: the imbalance panel shows even without an active imbalance
		/// (until imbManualTillDT, when one is set).
		/// </summary>
		private bool _imbalancesShowManual;
		private DateTime imbManualTillDT;
		private DateTime imbPanelIgnoreShowTillDT;
		private bool lastIsShown;

		private string OldGridStyles;
		private int lastNumVisiblePanels;
		private Color valueGreenColor = Color.Green;
		private static int newcount;
		private bool Do_ribCBShowOpenedOrdersChecked = true;
		/// <summary>
		/// The IDs of the hotkeys open in an editor from this window.
		/// </summary>
		private readonly List<string> OpenedEditors = new List<string>();

		/// <summary>
		/// The depth shown: the bid and ask levels in L2DataSort order, after the options' filters.
		/// </summary>
		private List<DepthLevel> _bids = new List<DepthLevel>();
		private List<DepthLevel> _asks = new List<DepthLevel>();
		/// <summary>
		/// The size of the account's open orders at each price, on each side.
		/// </summary>
		private Dictionary<double, double> _bidOrders = new Dictionary<double, double>();
		private Dictionary<double, double> _askOrders = new Dictionary<double, double>();
		private bool _redrawPending;
		private bool _populatingSources;

		public event EventHandler StreamerIDChanged;
		public event EventHandler QuotesActiveChanged;

		private bool orderTypePanelCreated => _orderTypePanel != null;

		/// <summary>
		/// The Hot Buttons panel, made (above the ticket) on first use.
		/// </summary>
		private TradeSavedOrdersPanel orderTypePanel
		{
			get
			{
				if (_orderTypePanel == null)
				{
					_orderTypePanel = new TradeSavedOrdersPanel { Name = "orderTypePanel", Dock = DockStyle.Top, Visible = false, RunSavedOrder = key => JSONPaste(key.JSON.ToString(), false, true, key.UniqueID) };
					panelMain.Controls.Add(_orderTypePanel);
					panelMain.Controls.SetChildIndex(_orderTypePanel, panelMain.Controls.GetChildIndex(qtyPanel) + 1);
					UpdatePanelPositions();
				}
				return _orderTypePanel;
			}
		}

		/// <summary>
		/// Whether the streamer's site sends Level I quotes.
		/// </summary>
		private bool IsL1Streamer => MTSettings.CurrentApp.GetSite(StreamerID)?.Supports(Shared.StreamerSymbolSubType.L1) == true;

		private bool ImbalancesShowManual => _imbalancesShowManual && (imbManualTillDT == default(DateTime) || DateTime.UtcNow < imbManualTillDT);

		private bool ImbalancePanelIsShown => imbalancesPanelCreated && imbalancesPanel.Visible;

		/// <summary>
		/// The symbol's last price; 0 before it has one.
		/// </summary>
		public double QuoteLast => lastSymData?.Last ?? 0;
	}
}
