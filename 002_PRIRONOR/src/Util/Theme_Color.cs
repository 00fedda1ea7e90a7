namespace PRIRONOR.Util
{
	/// <summary>
	/// The colours a theme sets.
	/// </summary>
	public enum Theme_Color
	{
		/// <summary>
		/// The background of a window's error toast.
		/// </summary>
		Window_ErrorTooltipBG,
		/// <summary>
		/// The background of a window's good-news toast.
		/// </summary>
		Window_ErrorTooltipBG_Good
	}
}
