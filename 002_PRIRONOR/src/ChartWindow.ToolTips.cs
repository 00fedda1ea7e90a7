using System.Drawing;
using System.Windows.Forms;
using PRIRONOR.Util;
using Steema.TeeChart;

namespace PRIRONOR
{
	// 6. ToolTip methods
	public partial class ChartWindow
	{
		/// <summary>
		/// Shows HintToShow for HintDuration on HintControl, above and right of HintRect (HintUpRight)
		/// or below it; the rectangle is the pointer's when empty.
		/// </summary>
		public void ChartTooltipShow()
		{
			if (string.IsNullOrEmpty(HintToShow) || HintControl == null || HintControl.IsDisposed || IsClosed) return;
			var rect = HintRect.Width == 0 ? new Rectangle(MouseXY, new Size(1, 1)) : HintRect;
			var location = HintUpRight ? new Point(rect.Right, rect.Top - ChartToolTip.Font.Height * 2) : new Point(rect.Left, rect.Bottom + 2);
			ChartToolTip.Show(HintToShow, HintControl, location, HintDuration);
			tipshown = HintToShow;
		}

		public void ChartTooltipHide()
		{
			ChartToolTip.Hide();
			tipshown = null;
		}

		/// <summary>
		/// Shows the price under the pointer beside it, on the pane it is over.
		/// </summary>
		public void PriceTooltipShow()
		{
			var chart = LastPriceTooltipSender as TChart;
			if (chart == null || !(chart.Tag is int) || Charts == null || (int)chart.Tag >= Charts.Count) return;
			var p = chart.PointToClient(Cursor.Position);
			if (!chart.Chart.AdjustedChartRect.Contains(p))
			{
				PriceTooltipHide();
				return;
			}
			PriceToolTip.Show(Charts[(int)chart.Tag].ValueAxis.CalcPosPoint(p.Y).NiceFormat(), chart, p.X + 12, p.Y - 18);
		}

		public void PriceTooltipHide()
		{
			if (LastPriceTooltipSender is Control chart && !chart.IsDisposed) PriceToolTip.Hide(chart);
			PriceToolTipShown = false;
		}
	}
}
