using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using PRIRONOR.StoredData;

namespace PRIRONOR
{
	/// <summary>
	/// A symbol's Level I quote on one line: last, change, bid and ask with their sizes, volume.
	/// </summary>
	public class LevelIQuotePanel : FlowLayoutPanel
	{
		private readonly Label lblLast = new Label { AutoSize = true };
		private readonly Label lblChange = new Label { AutoSize = true };
		private readonly Label lblBidAsk = new Label { AutoSize = true };
		private Color _positive = Color.Green, _negative = Color.Red;

		public LevelIQuotePanel()
		{
			Height = 20;
			WrapContents = false;
			Controls.AddRange(new Control[] { lblLast, lblChange, lblBidAsk });
		}

		public void SetColors(Color back, Color fore, Color positive, Color negative)
		{
			BackColor = lblLast.BackColor = lblChange.BackColor = lblBidAsk.BackColor = back;
			lblLast.ForeColor = lblBidAsk.ForeColor = fore;
			_positive = positive;
			_negative = negative;
			// Applies the same sign rule as UpdateQuote, so new colours take effect without
			// waiting for the next quote.
			lblChange.ForeColor = lblChange.Text.StartsWith("-") ? _negative : _positive;
		}

		public void UpdateQuote(SymbolData data)
		{
			CultureInfo culture = MTSettings.AppCulture;
			lblLast.Text = data.Last.ToString("0.00##", culture);
			// The format picks a section by sign: 1.5 shows "+1.50", -0.125 shows "-0.125", and
			// zero shows "0.00" with no sign and gets the positive colour.
			lblChange.Text = data.Change.ToString("+0.00##;-0.00##;0.00", culture);
			lblChange.ForeColor = data.Change < 0 ? _negative : _positive;
			lblBidAsk.Text = string.Format(culture, "{0:0.00##} x {1:#,##0}  {2:0.00##} x {3:#,##0}  Vol {4:#,##0}", data.Bid, data.BidSize, data.Ask, data.AskSize, data.Volume);
		}
	}
}
