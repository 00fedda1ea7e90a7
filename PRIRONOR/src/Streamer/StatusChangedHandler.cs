/*
 * Signature for handlers that receive a StatusChangedEventArgs along with the sender.
 */
namespace PRIRONOR.Streamer
{
	public delegate void StatusChangedHandler(object sender, StatusChangedEventArgs e);
}
