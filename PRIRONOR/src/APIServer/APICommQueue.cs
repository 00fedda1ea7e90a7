using System.Collections.Concurrent;

namespace PRIRONOR.APIServer
{
	/// <summary>
	/// The API server's queues: the clients' messages in, the replies out.
	/// </summary>
	public static class APICommQueue
	{
		public static readonly BlockingCollection<CommQueueItem> InMessage = new BlockingCollection<CommQueueItem>();
		public static readonly BlockingCollection<CommQueueItem> OutMessage = new BlockingCollection<CommQueueItem>();
	}
}
