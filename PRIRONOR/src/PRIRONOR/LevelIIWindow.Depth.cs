using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;

namespace PRIRONOR
{
	// The streamer subscription, the depth and Level I data, the grids and the graph.
	public partial class LevelIIWindow
	{
		#region Streamer

		/// <summary>
		/// Subscribes the symbol on the window's streamer: Level I and Level II, or with tradeOnly
		/// only Level I, which the ticket needs. With unsubscribeFirst the subscriptions it had
		/// are dropped first.
		/// </summary>
		private void StreamSubscribe(bool unsubscribeFirst = true, bool tradeOnly = false)
		{
			if (CurrentStreamer == null || string.IsNullOrEmpty(StrSymbol)) return;
			if (unsubscribeFirst) StreamUnsubscribe();
			CurrentStreamer.AddSymbol(StrSymbol, StreamerSymbolSubType.L1, StreamSubID);
			if (tradeOnly) return;
			CurrentStreamer.AddSymbol(StrSymbol, StreamerSymbolSubType.L2, StreamSubID);
			UpdateLULDsub();
		}

		/// <summary>
		/// Drops the symbol's subscriptions on a streamer (the window's when null); with keepTrade
		/// its Level I stays for the ticket.
		/// </summary>
		private void StreamUnsubscribe(Streamer.Streamer streamer = null, bool keepTrade = false)
		{
			streamer = streamer ?? CurrentStreamer;
			if (streamer == null || string.IsNullOrEmpty(StrSymbol)) return;
			streamer.RemoveSymbol(StrSymbol, StreamerSymbolSubType.L2, StreamSubID);
			streamer.RemoveSymbol(StrSymbol, StreamerSymbolSubType.LastSalesAndSpread, StreamSubID);
			if (!keepTrade) streamer.RemoveSymbol(StrSymbol, StreamerSymbolSubType.L1, StreamSubID);
		}

		/// <summary>
		/// The limit up/limit down bands come with the last sales subscription, taken while LULD is
		/// shown and the site sends it.
		/// </summary>
		private void UpdateLULDsub()
		{
			if (CurrentStreamer == null || string.IsNullOrEmpty(StrSymbol)) return;
			if (ShowLULD && StreamerSupportsLULD && QuotesActive)
				CurrentStreamer.AddSymbol(StrSymbol, StreamerSymbolSubType.LastSalesAndSpread, StreamSubID);
			else
				CurrentStreamer.RemoveSymbol(StrSymbol, StreamerSymbolSubType.LastSalesAndSpread, StreamSubID);
		}

		/// <summary>
		/// The symbol's data changed on the streamer's thread: the window shows it on its own, once
		/// for all the changes that came before it got to it.
		/// </summary>
		private void SymbolData_Changed(object sender, SymbolDataEventArgs e)
		{
			if (IsClosed || IsDisposed || _redrawPending) return;
			_redrawPending = true;
			UIPost(a =>
			{
				_redrawPending = false;
				if (IsClosed || IsDisposed) return;
				GetDepthData();
				RedrawDepth();
				UpdateLevelI();
			}, "LevelIIWindow.SymbolChanged");
		}

		#endregion

		#region Depth

		/// <summary>
		/// Reads the symbol's depth: the levels the options leave (no odd lots, no NYSE levels out
		/// of the regular session), at each price in L2DataSort order; and the account's open orders.
		/// </summary>
		private void GetDepthData()
		{
			_bids = SortLevels(lastSymData?.GetDepth(true) ?? new DepthLevel[0], true);
			_asks = SortLevels(lastSymData?.GetDepth(false) ?? new DepthLevel[0], false);
			_bidOrders = new Dictionary<double, double>();
			_askOrders = new Dictionary<double, double>();
			if (!ShowOpenOrders || !TradingEnabled) return;
			foreach (TradeTransaction order in TradeAccountView.GetOpenOrders(AccountKey).Where(o => o.Symbol == StrSymbol && o.OrderType == TradeOrderType.LMT))
			{
				Dictionary<double, double> side = order.Action == TradeAction.BUY ? _bidOrders : _askOrders;
				side[order.LimitPrice] = (side.TryGetValue(order.LimitPrice, out double size) ? size : 0) + order.RemainingQTY;
			}
		}

		private List<DepthLevel> SortLevels(IEnumerable<DepthLevel> levels, bool bids)
		{
			int lot = MTUtil.GetLotSize(StrSymbol);
			if (HideOddLots && lot > 1) levels = levels.Where(l => l.Size >= lot);
			if (HidePostPreNYSE && !IsRegularSession()) levels = levels.Where(l => l.MMID != "NYSE");
			var byPrice = bids ? levels.OrderByDescending(l => l.Price) : levels.OrderBy(l => l.Price);
			switch (L2DataSort)
			{
				case L2Sort.PriceSize: return byPrice.ThenByDescending(l => l.Size).ToList();
				case L2Sort.PriceMMID: return byPrice.ThenBy(l => l.MMID, StringComparer.Ordinal).ToList();
				default: return byPrice.ToList();
			}
		}

		/// <summary>
		/// Whether it is now NYSE's regular session (9:30 to 16:00 New York time, on weekdays).
		/// </summary>
		private static bool IsRegularSession()
		{
			DateTime ny = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time"));
			return ny.DayOfWeek != DayOfWeek.Saturday && ny.DayOfWeek != DayOfWeek.Sunday && ny.TimeOfDay >= new TimeSpan(9, 30, 0) && ny.TimeOfDay < new TimeSpan(16, 0, 0);
		}

		/// <summary>
		/// The grid's columns: the view's on the bid side, then on the ask side (mirrored, the
		/// ask's price next to the bid's, with MirrorView), each with the open orders when shown.
		/// </summary>
		private void PopulateColumns()
		{
			List<string> ids = CurrentView.ColumnIDs.Where(id => allColumns[id] != null).ToList();
			if (ShowOpenOrders) ids.Add("ORDERS");
			List<string> askIds = MirrorView ? Enumerable.Reverse(ids).ToList() : ids;
			Grid.Rows.Count = Grid.Rows.Fixed;
			Grid.Cols.Count = ids.Count + askIds.Count;
			for (int i = 0; i < Grid.Cols.Count; i++)
			{
				bool bid = i < ids.Count;
				L2Column column = allColumns[bid ? ids[i] : askIds[i - ids.Count]];
				Column col = Grid.Cols[i];
				col.Name = (bid ? "B_" : "A_") + column.ColumnID;
				col.Caption = bid ? column.FullName : column.FullName.Replace("Bid", "Ask");
				if (column.ColumnID == "SIZE" && RoundLots) col.Caption += " (100s)";
				col.Width = CurrentView.Widths.TryGetValue(column.ColumnID, out int width) ? width : column.Width;
			}
		}

		/// <summary>
		/// Shows the depth in the grid, row by row from the inside market, then the aggregate view
		/// and graph when they are shown.
		/// </summary>
		private void RedrawDepth()
		{
			CultureInfo culture = MTSettings.AppCulture;
			string selectedOrder = TradeAccountView.GetSelectedOrderID(AccountKey);
			double selectedPrice = TradeAccountView.GetOpenOrders(AccountKey).FirstOrDefault(o => o.OrderID == selectedOrder)?.LimitPrice ?? double.NaN;
			int rows = Math.Max(_bids.Count, _asks.Count);
			Grid.Rows.Count = Grid.Rows.Fixed + rows;
			foreach (Column col in Grid.Cols)
			{
				bool bid = col.Name.StartsWith("B_");
				List<DepthLevel> levels = bid ? _bids : _asks;
				for (int r = 0; r < rows; r++)
				{
					object value = null;
					if (r < levels.Count)
					{
						DepthLevel level = levels[r];
						switch (col.Name.Substring(2))
						{
							case "MMID": value = level.MMID; break;
							case "PRICE": value = level.Price.ToString("0.00##", culture); break;
							case "SIZE": value = (RoundLots ? level.Size / 100 : level.Size).ToString("#,##0.##", culture); break;
							case "ORDERS":
								bool first = r == 0 || levels[r - 1].Price != level.Price;
								if (first && (bid ? _bidOrders : _askOrders).TryGetValue(level.Price, out double orders))
									value = orders.ToString("#,##0", culture) + (level.Price == selectedPrice ? "*" : "");
								break;
						}
					}
					Grid[Grid.Rows.Fixed + r, col.Index] = value;
				}
			}
			ResizeAllGridColumns(false);

			panAgg.Visible = ShowAggregateLevels > 0;
			panGraph.Visible = ShowAggregateGraph;
			if (ShowAggregateLevels > 0)
			{
				var bids = Aggregate(_bids);
				var asks = Aggregate(_asks);
				AggGrid.Cols.Count = 4;
				string[] captions = { "Bid", "Bid Size", "Ask", "Ask Size" };
				for (int c = 0; c < 4; c++) AggGrid.Cols[c].Caption = captions[c];
				AggGrid.Rows.Count = AggGrid.Rows.Fixed + Math.Max(bids.Count, asks.Count);
				for (int r = 0; r < Math.Max(bids.Count, asks.Count); r++)
				{
					int row = AggGrid.Rows.Fixed + r;
					AggGrid[row, 0] = r < bids.Count ? bids[r].Key.ToString("0.00##", culture) : null;
					AggGrid[row, 1] = r < bids.Count ? bids[r].Value.ToString("#,##0", culture) : null;
					AggGrid[row, 2] = r < asks.Count ? asks[r].Key.ToString("0.00##", culture) : null;
					AggGrid[row, 3] = r < asks.Count ? asks[r].Value.ToString("#,##0", culture) : null;
				}
			}
			if (ShowAggregateGraph) AggGraph.Invalidate();
		}

		/// <summary>
		/// The total size at each of the first ShowAggregateLevels prices (at least one) of a side.
		/// </summary>
		private List<KeyValuePair<double, double>> Aggregate(List<DepthLevel> levels)
		{
			return levels.GroupBy(l => l.Price).Take(Math.Max(1, ShowAggregateLevels)).Select(g => new KeyValuePair<double, double>(g.Key, g.Sum(l => (double)l.Size))).ToList();
		}

		/// <summary>
		/// The depth graph: the bids' size added up from the inside price to the left, the asks' to
		/// the right, as bars as high as their share of the largest total.
		/// </summary>
		private void AggGraph_Paint(object sender, PaintEventArgs e)
		{
			var bids = Aggregate(_bids);
			var asks = Aggregate(_asks);
			double total = Math.Max(bids.Sum(b => b.Value), asks.Sum(a => a.Value));
			if (total <= 0) return;
			int slots = Math.Max(1, Math.Max(bids.Count, asks.Count));
			float half = AggGraph.Width / 2f, width = half / slots;
			using (var bidBrush = new SolidBrush(Grid.stylePositiveValue.GetForeColor()))
			using (var askBrush = new SolidBrush(Grid.styleNegativeValue.GetForeColor()))
			{
				double sum = 0;
				for (int i = 0; i < bids.Count; i++)
				{
					sum += bids[i].Value;
					float height = (float)(sum / total * AggGraph.Height);
					e.Graphics.FillRectangle(bidBrush, half - (i + 1) * width, AggGraph.Height - height, width - 1, height);
				}
				sum = 0;
				for (int i = 0; i < asks.Count; i++)
				{
					sum += asks[i].Value;
					float height = (float)(sum / total * AggGraph.Height);
					e.Graphics.FillRectangle(askBrush, half + i * width + 1, AggGraph.Height - height, width - 1, height);
				}
			}
		}

		/// <summary>
		/// Fits each grid column to its widest text; without shrink a column only grows.
		/// </summary>
		private void ResizeAllGridColumns(bool shrink)
		{
			foreach (BaseGrid grid in new[] { Grid, AggGrid })
			{
				foreach (Column col in grid.Cols)
				{
					int width = TextRenderer.MeasureText(col.Caption ?? "", grid.Font).Width;
					for (int r = grid.Rows.Fixed; r < grid.Rows.Count; r++)
						width = Math.Max(width, TextRenderer.MeasureText(Convert.ToString(col[r]), grid.Font).Width);
					width += 8;
					col.Width = shrink ? width : Math.Max(col.Width, width);
				}
			}
		}

		#endregion

		#region Level I

		/// <summary>
		/// Shows the symbol's Level I quote and the account's position in it.
		/// </summary>
		private void UpdateLevelI()
		{
			CultureInfo culture = MTSettings.AppCulture;
			SymbolData data = lastSymData;
			double position = MTTradeManager.Current.GetPositions(AccountKey)?.Items.Where(p => p.Symbol == StrSymbol).Sum(p => p.Quantity) ?? 0;
			labelValLast.Text = data == null ? "" : data.Last.ToString("0.00##", culture);
			labelValChange.Text = data == null ? "" : data.Change.ToString("+0.00##;-0.00##;0.00", culture);
			labelValVolume.Text = data == null ? "" : data.Volume.ToString("#,##0", culture);
			labelValBid.Text = data == null ? "" : string.Format(culture, "{0:0.00##} x {1:#,##0}", data.Bid, data.BidSize);
			labelValAsk.Text = data == null ? "" : string.Format(culture, "{0:0.00##} x {1:#,##0}", data.Ask, data.AskSize);
			labelValHighLow.Text = data == null ? "" : string.Format(culture, "{0:0.00##} / {1:0.00##}", data.High, data.Low);
			labelValVWAP.Text = data == null ? "" : data.VWAP.ToString("0.00##", culture);
			labelValExchange.Text = data?.Exchange ?? "";
			labelValPosQTY.Text = position.ToString("#,##0", culture);
			if (useNEWL1Panel && data != null) quotePanel.UpdateQuote(data);
			qtyPanel.Position = position;
			qtyPanel.UpdateTabs(false);
			UpdateLevelIColors(true);
		}

		#endregion
	}
}
