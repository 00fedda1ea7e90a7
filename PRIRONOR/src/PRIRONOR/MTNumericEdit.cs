using System;
using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// The program's number box.
	/// </summary>
	public class MTNumericEdit : NumericUpDown
	{
		/// <summary>
		/// Makes the arrows and the wheel step the value by increment; the box shows at least as
		/// many decimals as the increment has.
		/// </summary>
		public void SetCustomIncrement(decimal increment)
		{
			Increment = increment;
			DecimalPlaces = Math.Max(DecimalPlaces, (decimal.GetBits(increment)[3] >> 16) & 0xFF);
		}
	}
}
