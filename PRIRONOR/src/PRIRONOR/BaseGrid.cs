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

		private string _colorSchemeID;

		public BaseGrid()
		{
			styleNegativeValue = Styles.Add("NegativeValue");
			stylePositiveValue = Styles.Add("PositiveValue");
		}

		/// <summary>
		/// The colours of negative and positive values.
		/// </summary>
		public readonly CellStyle styleNegativeValue;
		public readonly CellStyle stylePositiveValue;

		/// <summary>
		/// The colour scheme (GridColorScheme) the grid is drawn in; none until one is set.
		/// </summary>
		public string ColorSchemeID
		{
			get { return _colorSchemeID; }
			set
			{
				_colorSchemeID = value;
				GridColorScheme scheme = GridColorScheme.Get(value);
				Styles.Normal.BackColor = Styles.EmptyArea.BackColor = scheme.Back;
				Styles.Normal.ForeColor = Styles.EmptyArea.ForeColor = scheme.Fore;
				Styles.Fixed.BackColor = scheme.FixedBack;
				Styles.Fixed.ForeColor = scheme.FixedFore;
				Styles.Highlight.BackColor = scheme.Highlight;
				Styles.Highlight.ForeColor = scheme.Fore;
				stylePositiveValue.ForeColor = scheme.Positive;
				styleNegativeValue.ForeColor = scheme.Negative;
				Invalidate();
			}
		}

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
