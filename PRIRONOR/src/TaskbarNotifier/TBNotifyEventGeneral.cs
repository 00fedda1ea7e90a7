namespace PRIRONOR.TaskbarNotifier
{
	/// <summary>
	/// A notification shown in a popup at the bottom right of the screen.
	/// </summary>
	public class TBNotifyEventGeneral
	{
		/// <summary>
		/// How long the popup stays when nothing else is set, in milliseconds.
		/// </summary>
		public const int DefaultDelayStaying = 5000;

		public string NotifyTitle { get; set; }
		public string NotifyContent { get; set; }

		/// <summary>
		/// How long the popup stays, in milliseconds.
		/// </summary>
		public int DelayStaying { get; set; } = DefaultDelayStaying;

		/// <summary>
		/// The caller's data, handed back as the action payload of a content click.
		/// </summary>
		public object Payload { get; set; }

		/// <summary>
		/// Raised when the user clicks the popup's title or content.
		/// </summary>
		public event TBNotifyEventHandler UserAction;

		/// <summary>
		/// Raises UserAction for a click; a title click carries no payload.
		/// </summary>
		internal void OnUserAction(string action)
		{
			object payload = action == TBNotifyEventArgs.ContentClick ? Payload : null;
			UserAction?.Invoke(this, new TBNotifyEventArgs(action, payload));
		}
	}
}
