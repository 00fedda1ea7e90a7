namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// The identity of a definition file (a site, a script).
	/// </summary>
	public class MTFileInfoHeader
	{
		public string ID { get; set; }
	}
}
