using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// The user's site logins by site ID; asking for a site not yet held creates its entry.
	/// </summary>
	public class SiteSettingsUserList
	{
		private readonly ConcurrentDictionary<string, SiteSettingsUser> _sites = new ConcurrentDictionary<string, SiteSettingsUser>(StringComparer.OrdinalIgnoreCase);

		public SiteSettingsUser this[string siteID] => _sites.GetOrAdd(siteID, id => new SiteSettingsUser { NodeID = id });

		public ICollection<SiteSettingsUser> Values => _sites.Values;

		/// <summary>
		/// Whether the user has settings for the site.
		/// </summary>
		public bool ContainsKey(string siteID) => _sites.ContainsKey(siteID);
	}
}
