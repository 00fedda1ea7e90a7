namespace PRIRONOR
{
	/// <summary>
	/// A status sink that shows nothing, for work that runs unattended (such as automatic log
	/// uploads).
	/// </summary>
	public class StatusUpdateDummy : IStatusUpdate
	{
		public void HideDisplay()
		{
		}

		public void ShowDisplay()
		{
		}
	}
}
