namespace PRIRONOR.Streamer
{
	/// <summary>
	/// A streamer's state, in the order a login goes through them. The second names are those the
	/// account's login uses for the same states; the last ones end a login that did not
	/// connect, or one that streams delayed data.
	/// </summary>
	public enum StreamerStates
	{
		NotStarted,
		IDLE = NotStarted,
		StartingLogin,
		Connecting = StartingLogin,
		LoggingIn,
		LoggedIn,
		Connected = LoggedIn,
		ConnectionSetup,
		Running,
		Streaming = Running,
		Streaming_Delayed,
		Suspended,
		/// <summary>The site could not be reached or gave no usable answer: the streamer is
		/// suspended, and retried every 30 minutes once it has connected.</summary>
		ErrorState = Suspended,
		/// <summary>The site refused the login; the streamer waits for new credentials.</summary>
		INITIALIZED,
	}
}
