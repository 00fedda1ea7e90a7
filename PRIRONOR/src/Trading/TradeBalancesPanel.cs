using System.Globalization;
using System.Windows.Forms;
using PRIRONOR.Util;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// The balances of the window's account as its broker last reported them: cash, market
	/// value, equity and realized P/L (in the positive or negative colour).
	/// </summary>
	public class TradeBalancesPanel : UserControl
	{
		private readonly Label lblBalances = new Label { AutoSize = true, Location = new System.Drawing.Point(3, 4) };
		private readonly Label lblPL = new Label { AutoSize = true };

		public TradeBalancesPanel()
		{
			Height = 22;
			Controls.Add(lblBalances);
			Controls.Add(lblPL);
			MTTradeManager.Current.BalancesChanged += Current_BalancesChanged;
			Disposed += (s, e) => MTTradeManager.Current.BalancesChanged -= Current_BalancesChanged;
		}

		public string AccountKey { get; set; }

		private void Current_BalancesChanged(MTTradeBalances balances)
		{
			if (balances.AccountKey == AccountKey && IsHandleCreated) BeginInvoke((MethodInvoker)UpdateData);
		}

		/// <summary>
		/// Shows the account's last balances ("no balances" before the broker reports any).
		/// </summary>
		public void UpdateData()
		{
			MTTradeBalances balances = MTTradeManager.Current.GetBalances(AccountKey);
			CultureInfo culture = MTSettings.AppCulture;
			lblBalances.Text = balances == null ? "No balances" : string.Format(culture, "Cash {0:N2}   Value {1:N2}   Equity {2:N2}   P/L", balances.Cash, balances.MarketValue, balances.Equity);
			lblPL.Text = balances == null ? "" : balances.RealizedPL.ToString("N2", culture);
			lblPL.Location = new System.Drawing.Point(lblBalances.Right + 2, lblBalances.Top);
			RecolorPanel();
		}

		/// <summary>
		/// The P/L in the positive or negative colour of the theme.
		/// </summary>
		public void RecolorPanel()
		{
			bool negative = lblPL.Text.StartsWith("-");
			lblPL.ForeColor = negative ? MTThemes.GetColor(Theme_Color.VALUE_NEGATIVE) : MTThemes.GetColor(Theme_Color.VALUE_POSITIVE_ALT);
		}
	}
}
