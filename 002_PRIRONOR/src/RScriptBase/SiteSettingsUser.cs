namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// The user's login for one site.
	/// </summary>
	public class SiteSettingsUser
	{
		public string NodeID { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public string ExtraField { get; set; }
	}
}
