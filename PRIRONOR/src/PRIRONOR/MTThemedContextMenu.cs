using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// A context menu drawn in the program's theme.
	/// </summary>
	public class MTThemedContextMenu : ContextMenuStrip
	{
	}
}
