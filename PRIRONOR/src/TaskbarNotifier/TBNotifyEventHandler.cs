namespace PRIRONOR.TaskbarNotifier
{
	/// <summary>
	/// Handles a click on a taskbar notification.
	/// </summary>
	public delegate void TBNotifyEventHandler(object sender, TBNotifyEventArgs args);
}
