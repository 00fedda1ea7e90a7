using PRIRONOR.Shared;

namespace PRIRONOR.SettingsUI
{
	/// <summary>
	/// Keeps a hotkey the editor saves and gives back its ID; RemoveForm tells that the editor closes.
	/// </summary>
	public delegate string SaveHotkeyMethod(MTHotkeyRec key, bool RemoveForm);
}
