using System;
using System.Windows.Forms;
using PRIRONOR.Shared;

namespace PRIRONOR
{
	/// <summary>
	/// The auction imbalance of a symbol: its side and size, the reference price and how far that
	/// is from the last price and the previous close (GetLastPrice and GetPrevClose give 0 while
	/// they are not known, and their part is then left out).
	/// </summary>
	public class ImbalancesPanel : UserControl
	{
		private readonly Label lblImbalance = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
		private string _symbol;

		public ImbalancesPanel()
		{
			Height = 20;
			Controls.Add(lblImbalance);
			Imbalances.Changed += Imbalances_Changed;
			Disposed += (s, e) => Imbalances.Changed -= Imbalances_Changed;
		}

		public Func<double> GetPrevClose { get; set; }
		public Func<double> GetLastPrice { get; set; }

		public string Symbol
		{
			get { return _symbol; }
			set
			{
				_symbol = value;
				UpdateImbalance();
			}
		}

		private void Imbalances_Changed(object source, ImbalanceReserveEventArgs e)
		{
			if (e.IsRelevant(_symbol) && IsHandleCreated) BeginInvoke((MethodInvoker)UpdateImbalance);
		}

		/// <summary>
		/// Shows the symbol's last imbalance ("No imbalance" for none).
		/// </summary>
		public void UpdateImbalance()
		{
			Imbalances.Imbalance imbalance = Imbalances.Get(_symbol);
			if (imbalance == null || imbalance.Size == 0)
			{
				lblImbalance.Text = "No imbalance";
				return;
			}
			var culture = MTSettings.AppCulture;
			string text = string.Format(culture, "Imb {0} {1:#,##0} @ {2:0.00##} {3}", imbalance.Size > 0 ? "Buy" : "Sell", Math.Abs(imbalance.Size), imbalance.RefPrice, imbalance.Exchange);
			double last = GetLastPrice?.Invoke() ?? 0, prevClose = GetPrevClose?.Invoke() ?? 0;
			if (last > 0) text += string.Format(culture, "   Last {0:+0.00##;-0.00##;0}", imbalance.RefPrice - last);
			if (prevClose > 0) text += string.Format(culture, "   Close {0:+0.00%;-0.00%;0%}", imbalance.RefPrice / prevClose - 1);
			lblImbalance.Text = text;
		}
	}
}
