using System;

namespace PRIRONOR.TaskbarNotifier
{
	/// <summary>
	/// What the user clicked on a taskbar notification.
	/// </summary>
	public class TBNotifyEventArgs : EventArgs
	{
		internal const string TitleClick = "TitleClick";
		internal const string ContentClick = "ContentClick";

		public TBNotifyEventArgs(string action, object actionPayload)
		{
			Action = action;
			ActionPayload = actionPayload;
		}

		/// <summary>
		/// "TitleClick" or "ContentClick".
		/// </summary>
		public string Action { get; }

		/// <summary>
		/// The notification's Payload for a content click; null for a title click.
		/// </summary>
		public object ActionPayload { get; }
	}
}
