namespace PRIRONOR
{
	/// <summary>
	/// How an alert handler is called for a quote change, and what it answers. A Full call may be
	/// answered QueueFullRecalcWAlerts: the manager then queues a FullRecalcWAlerts call, which
	/// does the recalc and checks the alert.
	/// </summary>
	public enum AlertUpdateResponse
	{
		Handled,
		Full,
		QueueFullRecalcWAlerts,
		FullRecalcWAlerts,
	}
}
