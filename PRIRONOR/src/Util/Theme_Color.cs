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
		Window_ErrorTooltipBG_Good,
		/// <summary>
		/// The background of a window's areas.
		/// </summary>
		BACKGROUND,
		/// <summary>
		/// The text on BACKGROUND.
		/// </summary>
		TEXT,
		/// <summary>
		/// A negative value (a loss, a fall).
		/// </summary>
		VALUE_NEGATIVE,
		/// <summary>
		/// A positive value where the normal one would not stand out.
		/// </summary>
		VALUE_POSITIVE_ALT
	}
}
