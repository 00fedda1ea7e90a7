using System;
using System.Collections.Generic;
using System.Drawing;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// The alert log entries a chart pane shows (the news log), each with the two marks it drew,
	/// kept under a lock on DispList.
	/// </summary>
	public class AlertLogDisplay
	{
		public List<AlertLogDisplayItem> DispList { get; } = new List<AlertLogDisplayItem>();
		public int Count => DispList.Count;
	}
}
