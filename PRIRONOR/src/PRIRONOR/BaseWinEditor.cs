using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// The base of the program's editor panels that a window hosts.
	/// </summary>
	public class BaseWinEditor : UserControl
	{
	}
}
