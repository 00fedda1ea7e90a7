namespace PRIRONOR.Streamer
{
	/// <summary>
	/// A streamer that logs in through the vendor's sign-in service with a username and password.
	/// </summary>
	public interface IWebLoginStreamer
	{
		string Username { get; set; }
		string Password { get; set; }
		string ExtraField { get; set; }
		void ForceRelogin();
	}
}
