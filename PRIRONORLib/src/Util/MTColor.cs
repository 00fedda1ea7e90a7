namespace PRIRONOR.Util
{
	/// <summary>
	/// A chart colour as a paintbar alert hands it on (PBAlertTriggerDelegate); null means none.
	/// </summary>
	public class MTColor
	{
	}
}
