namespace PRIRONOR.RScriptBase
{
	/// <summary>
	/// Switches shared with the ALARIC trading scripts.
	/// </summary>
	public static class ALARIC_SharedData
	{
		public static bool DEBUG_GetTradeQualifier;
		public static bool AllowConnectionLimitBypass;
	}
}
