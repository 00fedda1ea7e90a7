namespace PRIRONOR.Charting
{
	/// <summary>
	/// The ZVR indicator, offered only to some accounts (see App.SetUserSettings).
	/// </summary>
	public class Ind_ZVR : Indicator
	{
	}
}
