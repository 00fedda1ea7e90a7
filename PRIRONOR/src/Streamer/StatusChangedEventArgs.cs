/*
 * Carries one StreamerStatus as event data, set only at construction.
 */
using System;

namespace PRIRONOR.Streamer
{
	public class StatusChangedEventArgs : EventArgs
	{
		public StatusChangedEventArgs(StreamerStatus status)
		{
			Status = status;
		}

		public StreamerStatus Status { get; private set; }
	}
}
