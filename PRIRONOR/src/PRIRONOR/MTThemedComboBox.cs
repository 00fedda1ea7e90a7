using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// The program's combo box.
	/// </summary>
	public class MTThemedComboBox : ComboBox
	{
	}
}
