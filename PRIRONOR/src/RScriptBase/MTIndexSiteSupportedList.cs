using System.Collections.Generic;

namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// The index symbols a site quotes.
	/// </summary>
	public class MTIndexSiteSupportedList : List<string>
	{
	}
}
