namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// The user's login for trading at one site; IsTemp marks one made only for a login attempt.
	/// </summary>
	public class TradeSettingsUser
	{
		public string NodeID { get; set; }
		public string SiteID { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public bool IsTemp { get; set; }
	}
}
