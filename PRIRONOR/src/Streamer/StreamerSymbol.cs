using PRIRONOR.Shared;

namespace PRIRONOR.Streamer
{
	/// <summary>
	/// A symbol's subscription of one kind for one subscriber (SubID).
	/// </summary>
	public class StreamerSymbol : MTSymbol
	{
		public StreamerSymbol(string symbol, StreamerSymbolSubType sub, int subID)
			: base(symbol)
		{
			Sub = sub;
			SubID = subID;
		}

		public StreamerSymbolSubType Sub { get; private set; }
		public int SubID { get; private set; }
		/// <summary>
		/// The snapshot kind that serves the subscription, or Unknown when it is streamed.
		/// </summary>
		public StreamerSymbolSubType SnapshotType { get; internal set; }
		/// <summary>
		/// Set once a streamed subscription has been sent to the server.
		/// </summary>
		internal bool Sent;
		/// <summary>
		/// When the next snapshot is due, in UTC ticks.
		/// </summary>
		internal long NextSnapshotTicks;
	}
}
