using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;

namespace PRIRONOR.APIServer
{
	public partial class APIServer
	{
		/// <summary>
		/// The running API server; null when none runs.
		/// </summary>
		public static APIServer CurrentServer { get; private set; }

		/// <summary>
		/// The windows' reports waiting for the server to send them to its clients.
		/// </summary>
		internal readonly ConcurrentQueue<JObject> InfoToSend = new ConcurrentQueue<JObject>();

		/// <summary>
		/// Queues a window's report (MTContentWindow.SendInfoToAPI) for the server's clients.
		/// </summary>
		public void SendInfoToAPI(JObject json)
		{
			InfoToSend.Enqueue(json);
		}
	}
}
