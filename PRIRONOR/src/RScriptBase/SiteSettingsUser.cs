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
		/// <summary>
		/// The OAuth keys of a site that logs in with them: consumer key and secret, access token
		/// and secret.
		/// </summary>
		public string CK { get; set; }
		public string CS { get; set; }
		public string AT { get; set; }
		public string AS { get; set; }
	}
}
