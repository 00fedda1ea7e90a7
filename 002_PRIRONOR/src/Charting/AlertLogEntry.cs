using System;
using System.Collections.Generic;
using System.Drawing;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// A triggered alert in the log: when (UTC) and what.
	/// </summary>
	public class AlertLogEntry
	{
		public DateTime LogDT;
		public string Desc;
	}
}
