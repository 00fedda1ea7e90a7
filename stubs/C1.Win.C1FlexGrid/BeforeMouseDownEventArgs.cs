// Stand-in for the ComponentOne FlexGrid library (C1.Win.C1FlexGrid), a paid WinForms library that
// no package registry serves: the data of a mouse press before the grid acts on it.
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
	/// <summary>
	/// A mouse press the grid is about to handle. Setting Cancel stops the grid from selecting.
	/// </summary>
	public class BeforeMouseDownEventArgs : MouseEventArgs
	{
		public BeforeMouseDownEventArgs(MouseButtons button, int clicks, int x, int y, int delta)
			: base(button, clicks, x, y, delta)
		{
		}

		public bool Cancel { get; set; }
	}
}
