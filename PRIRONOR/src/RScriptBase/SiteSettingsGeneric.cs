using PRIRONOR.Shared;

namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// A data or trading site the program knows: its name, the subscriptions it supports (a
	/// '|'-delimited list ending in '|') and how its last logins went.
	/// </summary>
	public class SiteSettingsGeneric : MTFileInfoHeader
	{
		public string Name { get; set; }
		public string SupportedSubs { get; set; }
		public SiteLoginType QuoteLogin { get; set; }
		public SiteLoginType TradeLogin { get; set; }
		/// <summary>
		/// The site whose login this one shares, or null.
		/// </summary>
		public string LinkedSiteID { get; set; }
		/// <summary>
		/// The site logs in with OAuth keys (the user's CK, CS, AT and AS).
		/// </summary>
		public bool IsOAUTH { get; set; }

		public bool Supports(StreamerSymbolSubType subType)
		{
			return (SupportedSubs ?? "").Contains("|" + subType + "|");
		}
	}
}
