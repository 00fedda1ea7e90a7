namespace PRIRONOR.SettingsUI
{
	/// <summary>
	/// What the hotkey editor keeps on each tree node: its kind (VAR, COND, THEN, LEG0 ...) and
	/// the problems the last check found.
	/// </summary>
	public class HotkeyNodeTag
	{
		public HotkeyNodeTag(string tag)
		{
			Tag = tag;
		}

		public string Tag { get; }

		/// <summary>
		/// Whether a branch can be added here (an ELSE after a THEN), with Hint telling it.
		/// </summary>
		public bool AddPlus { get; set; }

		public string Hint { get; set; }

		/// <summary>
		/// A problem with the name; one starting with "!" is only a note.
		/// </summary>
		public string NameError { get; set; }

		/// <summary>
		/// A problem with the value.
		/// </summary>
		public string ValueError { get; set; }
	}
}
