namespace PRIRONOR.Charting
{
	/// <summary>
	/// The values a hotkey passes on when a paintbar runs it (PBExecuteHotkeyDelegate).
	/// </summary>
	public class HotkeyPassedVars
	{
	}
}
