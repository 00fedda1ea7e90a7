using System;
using System.Diagnostics;
using System.Drawing;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
	// 3. Trading Capsule methods
	public partial class ChartWindow
	{
		/// <summary>
		/// The symbol's price step (0.01 before the chart has its data).
		/// </summary>
		public double MinTickSize => ChartData?.Symbol.MinTickSize ?? 0.01;

		/// <summary>
		/// The step of an order's price while it is placed on the chart.
		/// </summary>
		public double PlacingOrderTickSize => MinTickSize;

		/// <summary>
		/// The price on the tick grid: the nearest step (direction 0), the step above (1) or
		/// below (-1); tickSize 0 is the symbol's.
		/// </summary>
		public double GetAdjustedPrice(double price, int direction = 0, double tickSize = 0)
		{
			if (tickSize <= 0) tickSize = MinTickSize;
			if (tickSize <= 0) return price;
			double steps = price / tickSize;
			// A hair of tolerance keeps a price already on the grid where it is.
			steps = direction > 0 ? Math.Ceiling(steps - 1e-9) : direction < 0 ? Math.Floor(steps + 1e-9) : Math.Round(steps);
			return Math.Round(steps * tickSize, 10);
		}

		/// <summary>
		/// The user's step for moving an order's price at price: the symbol's price step.
		/// </summary>
		public decimal GetCustomPriceIncrement(double price)
		{
			return (decimal)MinTickSize;
		}

		/// <summary>
		/// The order capsule being placed or dragged, or null.
		/// </summary>
		public TradeCapsule GetPlacingOrderCapsule()
		{
			var list = VTR.TradeCapsuleList;
			return PlacingOrderDragIndex >= 0 && PlacingOrderDragIndex < list.Count ? list[PlacingOrderDragIndex] : null;
		}

		public bool CapIsBeingPlaced(TradeCapsule capsule)
		{
			return IsDraggingCapsulePlacement && capsule != null && capsule == GetPlacingOrderCapsule();
		}

		/// <summary>
		/// Widens the price range to take in the order capsules' prices (adjustTrans) and the
		/// position capsules' (adjustPos), with room for a capsule's height (8 pixels of rect).
		/// </summary>
		public void TradeCapAdjustScaleMinMax(bool adjustTrans, bool adjustPos, Rectangle rect, Rectangle clipRect, ref double yMin, ref double yMax)
		{
			double room = rect.Height > 0 ? (yMax - yMin) / rect.Height * 8 : 0;
			lock (VTR.TradeCapsuleList)
			{
				if (adjustTrans)
					foreach (var capsule in VTR.TradeCapsuleList)
						Widen(capsule.PositionPrice, room, ref yMin, ref yMax);
				if (adjustPos)
					foreach (var capsule in VTR.PosCapsuleList)
						Widen(capsule.Price, room, ref yMin, ref yMax);
			}
		}

		/// <summary>
		/// Widens the price range to take in the dragged capsule's price; true when it did.
		/// </summary>
		public bool DraggedTradeCapAdjustScaleMinMax(ref double yMin, ref double yMax)
		{
			var capsule = GetPlacingOrderCapsule();
			if (capsule == null) return false;
			double min = yMin, max = yMax;
			Widen(capsule.PositionPrice, 0, ref yMin, ref yMax);
			return min != yMin || max != yMax;
		}

		private static void Widen(double price, double room, ref double yMin, ref double yMax)
		{
			if (price <= 0) return;
			yMin = Math.Min(yMin, price - room);
			yMax = Math.Max(yMax, price + room);
		}

		/// <summary>
		/// Logs a mouse position the chart sets.
		/// </summary>
		public void LogSettingMousePosition(string reason, Point screenPoint)
		{
			if (MTLogging.Level(10)) Trace.WriteLine($"CHART SET MOUSE {reason}: {screenPoint}", "~INF~");
		}

		/// <summary>
		/// The position capsule's hint: its quantity and price, ending in a line break.
		/// </summary>
		public string TRADE_GetPosFilledString(PosCapsule capsule)
		{
			return $"Position {capsule.Qty.ToString(MTSettings.QuantityFormat, MTSettings.AppCulture)} @ {capsule.Price.ToString(MTSettings.PriceFormat, MTSettings.AppCulture)}\r\n";
		}
	}
}
