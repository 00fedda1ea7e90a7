using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// The price alerts drawn on a chart, each with the rectangle of its line's label.
	/// </summary>
	public class DisplayedAlertList : List<ChartPriceAlert>
	{
		/// <summary>
		/// The alert whose label is at (x, y), or null.
		/// </summary>
		public ChartPriceAlert Detect(int x, int y)
		{
			lock (this)
				return LastDetected = this.LastOrDefault(a => a.Rect.Contains(x, y));
		}

		/// <summary>
		/// What the last Detect found.
		/// </summary>
		public ChartPriceAlert LastDetected { get; private set; }
	}
}
