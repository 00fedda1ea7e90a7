using System;
using System.Collections.Generic;
using System.Drawing;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// An order drawn on a chart as a capsule at its price, with its buttons (info, peg, cancel,
	/// quantity, move, transmit). XPos is the original data index it sits at, XPixPos its pixel.
	/// Price is the order's price, for TStop a percent from the last price and for TStopLimit a
	/// number of ticks from it; PositionPrice is where the capsule is drawn.
	/// </summary>
	public class TradeCapsule
	{
		public long XPos;
		public int XPixPos;
		public OrderType OrderType;
		public OrderAction Action;
		public double Price;
		public double PositionPrice;
		public TradeTransaction TheTransaction;
		public PricePegMode Peg;
		public PricePegMode OffsetPeg;
		public double PegOffsetAmount;
		public bool IsFakeTransaction => TheTransaction == null || TheTransaction is MTFakeTradeTransaction;
		public bool IsOldCopy, IsFilled, IsModify, CanTransmit, DragWasSnapped, ButtonShowing;
		public bool HoverInfo, HoverPeg, HoverCancel, HoverEnter, HoverMove, HoverTransmit;
		public Rectangle RPillInflated, RInfo, RPeg, RLine, RLine2, RCancel, REnter, RMove, RTransmit, RFilled;

		private bool IsTrailing => OrderType == OrderType.TStop || OrderType == OrderType.TStopLimit;

		/// <summary>
		/// The price a trailing order's distance is measured from: the last price.
		/// </summary>
		public double GetReferencePriceForTSTOP(double last, List<TradeCapsule> capsules)
		{
			return last;
		}

		/// <summary>
		/// Moves the capsule to a new price; a sent order becomes a modification.
		/// </summary>
		public void ModifyToNewPositionPrice(List<TradeCapsule> capsules, double newPrice, double adjustedLast, bool stopLimitDrag, bool capsuleDrag, double minTick)
		{
			PositionPrice = newPrice;
			if (!IsFakeTransaction) IsModify = true;
		}

		/// <summary>
		/// Puts the capsule's price on the tick grid.
		/// </summary>
		public void CalcPositionPrice(List<TradeCapsule> capsules, double last, double adjustedLast, double minTick, bool beingPlaced)
		{
			if (minTick > 0 && !IsTrailing) PositionPrice = Math.Round(PositionPrice / minTick) * minTick;
		}

		/// <summary>
		/// The order's price from where the capsule is: a percent from the last price (TStop), a
		/// number of ticks from it (TStopLimit), else the capsule's price.
		/// </summary>
		public void CalcPriceFromPosition(double last, double minTick, List<TradeCapsule> capsules)
		{
			if (OrderType == OrderType.TStop && last != 0) Price = Math.Abs(PositionPrice - last) * 100 / last;
			else if (OrderType == OrderType.TStopLimit && minTick > 0) Price = Math.Round(Math.Abs(PositionPrice - last) / minTick);
			else Price = PositionPrice;
		}
	}
}
