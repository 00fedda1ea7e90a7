namespace PRIRONOR.Config
{
	/// <summary>
	/// One user's cached login data, so the login can work without the server.
	/// </summary>
	public class UserSettingsLocal
	{
		public string Username { get; set; }
		/// <summary>
		/// The user's earlier e-mail addresses, ';'-joined.
		/// </summary>
		public string OldEmails { get; set; }
		/// <summary>
		/// The account encryption key, encrypted with the user's password.
		/// </summary>
		public string AEKCrypt { get; set; }
		/// <summary>
		/// When the AEK was cached (UTC ticks).
		/// </summary>
		public long AEKDate { get; set; }
		/// <summary>
		/// The login flags, encrypted with the user's password.
		/// </summary>
		public string FlagsCrypt { get; set; }
	}
}
