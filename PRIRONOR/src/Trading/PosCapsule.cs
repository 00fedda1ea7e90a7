using System.Drawing;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// A position drawn on a chart as a capsule at its price (0: not drawn), with its close
	/// button and filled area.
	/// </summary>
	public class PosCapsule
	{
		public string ID;
		public long XPos;
		public int XPixPos;
		public double Price;
		public double Qty;
		public Rectangle RPill, RClose, RFilled;
		public bool HoverClose;
	}
}
