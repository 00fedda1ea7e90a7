using System.Windows.Forms;
using C1.Win.C1FlexGrid;

namespace PRIRONOR
{
	/// <summary>
	/// The program's grid: a FlexGrid whose command keys its window may take.
	/// </summary>
	public class BaseGrid : C1FlexGrid
	{
		/// <summary>
		/// Handles a command key; gets whether the key is handled so far and returns whether it is
		/// handled now.
		/// </summary>
		public delegate bool CustProcessCmdKeyHandler(ref Message msg, Keys keyData, bool existingResult);

		/// <summary>
		/// Raised for each command key after the grid's own handling; each handler gets the result
		/// so far and the grid returns the last handler's result.
		/// </summary>
		public event CustProcessCmdKeyHandler CustProcessCmdKey;

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			bool result = base.ProcessCmdKey(ref msg, keyData);
			if (CustProcessCmdKey != null)
			{
				foreach (CustProcessCmdKeyHandler handler in CustProcessCmdKey.GetInvocationList())
					result = handler(ref msg, keyData, result);
			}
			return result;
		}
	}
}
