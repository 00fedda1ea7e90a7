/*
 * Signature for handlers that receive a StateChangedEventArgs along with the sender.
 */
namespace PRIRONOR.Streamer
{
	public delegate void StateChangedHandler(object sender, StateChangedEventArgs e);
}
