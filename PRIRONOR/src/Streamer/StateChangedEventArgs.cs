/*
 * Carries one streamer state change, with the old and the new state, as event data fixed at
 * construction.
 */
using System;

namespace PRIRONOR.Streamer
{
	public class StateChangedEventArgs : EventArgs
	{
		public StateChangedEventArgs(StreamerStates oldState, StreamerStates newState)
		{
			OldState = oldState;
			NewState = newState;
		}

		public StreamerStates OldState { get; private set; }
		public StreamerStates NewState { get; private set; }
	}
}
