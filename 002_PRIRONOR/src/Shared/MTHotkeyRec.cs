namespace PRIRONOR.Shared
{
	/// <summary>
	/// One of the user's hotkeys.
	/// </summary>
	public class MTHotkeyRec
	{
		public string UniqueID { get; set; }
	}
}
