using System;
using System.Collections.Generic;
using System.Threading;

namespace PRIRONOR.Charting
{
	/// <summary>
	/// The drawing items of a chart pane, read and changed under the list's lock.
	/// </summary>
	public class ChartDrawItemList : List<ChartDrawItem>
	{
		/// <summary>
		/// Runs the action holding the list's lock; with tryOnly it is skipped when another thread
		/// holds the lock.
		/// </summary>
		public void CallLocked(Action action, bool tryOnly)
		{
			if (tryOnly)
			{
				if (!Monitor.TryEnter(this)) return;
			}
			else Monitor.Enter(this);
			try
			{
				action();
			}
			finally
			{
				Monitor.Exit(this);
			}
		}
	}
}
