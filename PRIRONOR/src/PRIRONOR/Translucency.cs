using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// The window that sets how see-through a content window is.
	/// </summary>
	public class Translucency : Form
	{
	}
}
