namespace PRIRONOR.Shared
{
	/// <summary>
	/// Looking up symbols.
	/// </summary>
	public static class LookupSymbols
	{
		/// <summary>
		/// Where a window looks its symbols up.
		/// </summary>
		public enum Source
		{
			L2
		}
	}
}
