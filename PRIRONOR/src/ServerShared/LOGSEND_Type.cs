namespace PRIRONOR.Util.ServerShared
{
	/// <summary>
	/// What a log send holds, as the server names it (in SENDLOGS commands and in the COLLECT_LOGS
	/// login flag), and the automatic log backup mode.
	/// </summary>
	public enum LOGSEND_Type
	{
		NO,
		NONE = NO,
		ONCE,
		ROLLOVER,
		LOGS,
		ERROR,
		AL,
		PRIORITY_AL,
		USER,
		TAIL20_AUTLOAD,
		TRAILING,
	}
}
