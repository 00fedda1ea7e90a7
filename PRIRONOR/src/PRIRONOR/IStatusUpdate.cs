namespace PRIRONOR
{
	/// <summary>
	/// A status display (such as the start-up status window) that is hidden while a dialog is
	/// shown and shown again afterwards.
	/// </summary>
	public interface IStatusUpdate
	{
		void HideDisplay();
		void ShowDisplay();
	}
}
