using System;
using System.Collections.Generic;
using PRIRONOR.Config;
using PRIRONOR.Trading;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// The saved layout of a chart window: its symbol, the streamer that sends it and its bars, CandleSize long each (DateTime
	/// ticks) or of CandleTicks ticks each, the days it shows, its volume pane, its trace, its drawings and the scripts of its
	/// paintbars.
	/// </summary>
	[Serializable]
	public class MTLayoutChart : MTLayoutTradeBase
	{
		public MTLayoutChart()
		{
			WindowType = typeof(ChartWindow).FullName;
		}

		public MTLayoutChart(MTLayoutBase baseParams) : base(baseParams)
		{
		}

		public string Symbol { get; set; }
		/// <summary>
		/// The site whose streamer sends the symbol's ticks; none when empty.
		/// </summary>
		public string StreamerID { get; set; }
		public long CandleSize { get; set; } = TimeSpan.TicksPerMinute;
		public int CandleTicks { get; set; }
		public int NumDays { get; set; } = 5;
		public bool VolumePane { get; set; } = true;
		public bool TraceShowAlways { get; set; } = true;
		public List<ChartDrawItem> Drawings { get; set; } = new List<ChartDrawItem>();
		public List<string> Paintbars { get; set; } = new List<string>();
	}
}
