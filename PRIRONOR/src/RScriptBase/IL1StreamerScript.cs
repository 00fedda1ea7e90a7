namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// A script that streams Level I quotes.
	/// </summary>
	public interface IL1StreamerScript
	{
		/// <summary>
		/// The index symbols the site quotes; null when it names none.
		/// </summary>
		MTIndexSiteSupportedList IndexSiteSupportedList { get; }
	}
}
