namespace PRIRONOR.APIServer
{
	/// <summary>
	/// A message from or to a client session of the API server.
	/// </summary>
	public class CommQueueItem
	{
		/// <summary>
		/// broadcast sends the message to every session (each in its own format) instead of the one
		/// named.
		/// </summary>
		public CommQueueItem(bool isXML, long sessionID, string message, bool broadcast)
		{
			IsXML = isXML;
			SessionID = sessionID;
			Message = message;
			Broadcast = broadcast;
		}

		public bool IsXML { get; }
		public long SessionID { get; }
		public string Message { get; }
		public bool Broadcast { get; }
	}
}
