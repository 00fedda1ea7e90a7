// Stand-in for the ComponentOne C1Ribbon library (C1.Win.C1Ribbon), a paid WinForms library that
// no package registry serves. It holds only what the program uses.
using System.ComponentModel;
using System.Windows.Forms;

namespace C1.Win.C1Ribbon
{
	/// <summary>
	/// A button of the ribbon; its ShortcutKeys, pressed anywhere in the ribbon's window, click it.
	/// </summary>
	public class RibbonButton : RibbonItem
	{
		private Keys _shortcutKeys;

		/// <summary>
		/// The key that clicks the button. A key that is no valid shortcut (a plain letter, say)
		/// is refused with an InvalidEnumArgumentException.
		/// </summary>
		public Keys ShortcutKeys
		{
			get => _shortcutKeys;
			set
			{
				if (value != Keys.None && !ToolStripManager.IsValidShortcut(value))
					throw new InvalidEnumArgumentException(nameof(ShortcutKeys), (int)value, typeof(Keys));
				_shortcutKeys = value;
			}
		}

		/// <summary>
		/// The key's text, shown next to the button in menus.
		/// </summary>
		public string ShortcutKeyDisplayString { get; set; }
	}
}
