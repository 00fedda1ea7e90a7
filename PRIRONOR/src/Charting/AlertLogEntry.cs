using System;
using System.Collections.Generic;
using System.Drawing;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// A triggered alert in the log: when (UTC), on which symbol and what.
	/// </summary>
	public class AlertLogEntry
	{
		public DateTime LogDT;
		public string Symbol;
		public string Desc;
	}
}
