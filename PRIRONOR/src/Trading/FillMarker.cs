using System;
using System.Drawing;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// A fill drawn on a chart: its marks above and below the bar, side, open/close ('O' opens),
	/// quantity, price and time (UTC).
	/// </summary>
	public class FillMarker
	{
		public RectangleF Top, Bot;
		public bool Buy;
		public char OpenClose;
		public double Qty, Price;
		public DateTime Time;
	}
}
