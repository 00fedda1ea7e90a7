namespace PRIRONOR.Charting
{
	/// <summary>
	/// A paintbar: a user script that colours bars; its compile errors show on its legend.
	/// </summary>
	public class Ind_Paintbar : Indicator
	{
	}
}
