using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// A price alert as a chart shows it: the user's alert, its price, the price's text and the
	/// label's rectangle.
	/// </summary>
	public class ChartPriceAlert
	{
		public MTAlertBase Alert;
		public double Price;
		public string sPrice;
		public RectangleF Rect;
	}
}
