using System;
using System.Collections.Generic;
using PRIRONOR.Trading;

namespace PRIRONOR.Config
{
	/// <summary>
	/// The saved layout of a Level II window: its symbol, the site whose streamer sends it, its
	/// columns, options and panels, and (MTLayoutTradeBase) the account it trades in.
	/// </summary>
	[Serializable]
	public class MTLayoutLevelII : MTLayoutTradeBase
	{
		public MTLayoutLevelII()
		{
			WindowType = typeof(LevelIIWindow).FullName;
		}

		public MTLayoutLevelII(MTLayoutBase baseParams) : base(baseParams)
		{
		}

		public string Symbol { get; set; }
		public string StreamerID { get; set; }
		public bool QuotesActive { get; set; } = true;
		/// <summary>
		/// How often a snapshot site refreshes the window, in seconds.
		/// </summary>
		public int StreamRefreshInterval { get; set; } = 1;
		public List<string> Columns { get; set; }
		public L2Sort L2DataSort { get; set; }
		public string ColorSchemeID { get; set; }
		public float FontSizeIncrease { get; set; }
		public bool MirrorView { get; set; }
		public bool HideOddLots { get; set; }
		public bool HidePostPreNYSE { get; set; }
		public bool ShowLULD { get; set; }
		public bool ShowOpenOrders { get; set; }
		public bool RoundLots { get; set; }
		public bool ShowDisplaySize { get; set; }
		public bool ShowImbalance { get; set; } = true;
		public bool ShowSiteName { get; set; } = true;
		public bool ShowLevelI { get; set; } = true;
		public bool ShowVWAPExchangeRow { get; set; }
		public bool ShowPositionInfo { get; set; } = true;
		/// <summary>
		/// How many price levels the aggregate view shows; 0 hides it.
		/// </summary>
		public int ShowAggregateLevels { get; set; }
		public bool ShowAggregateGraph { get; set; }
		public bool ShowTradeBalances { get; set; }
		public bool ShowTradeQTYTabs { get; set; }
		public bool TradeShowTicket { get; set; } = true;
		public bool TradeShowSavedOrders { get; set; }
	}
}
