namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// The kind of data a site streams; None asks for every site.
	/// </summary>
	public enum StreamerSymbolSubType
	{
		None,
		/// <summary>Sites that stream quotes (L1 or L2).</summary>
		DataStreamer,
	}
}
