namespace PRIRONOR
{
	/// <summary>
	/// The browser login of OAuth sites; LogBrowserPages writes the pages it sees to the log.
	/// </summary>
	public class SiteOathLogin
	{
		public static bool LogBrowserPages;
	}
}
