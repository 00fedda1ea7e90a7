using System;
using System.Collections.Generic;
using System.Drawing;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// An alert log entry drawn on a chart: its marks on the bar and on the axis.
	/// </summary>
	public class AlertLogDisplayItem
	{
		public RectangleF BarMark, AxisMark;
		public AlertLogEntry Alert;
	}
}
