namespace PRIRONOR.Util
{
	/// <summary>
	/// The categories written with Trace lines, so the log can be filtered by kind.
	/// </summary>
	public static class LOGTags
	{
		public const string INFO = "~INF~";
		public const string WARNING = "~WRN~";
	}
}
