using System.Collections.Generic;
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
        /// or below it, followed by its images (the tooltip's images "pat0", "pat1" ...) and its
        /// candle patterns; the rectangle is the pointer's when empty. Called off the window's
        /// thread (a delayed hint), it shows there, unless the pointer has left the rectangle.
        /// </summary>
        public void ChartTooltipShow()
        {
            if (InvokeRequired)
            {
                UIPost(state => ChartTooltipShow(), "ChartTooltipShow");
                return;
            }
            if (string.IsNullOrEmpty(HintToShow) || HintControl == null || HintControl.IsDisposed || IsClosed) return;
            if (HintRect.Width != 0 && !HintRect.Contains(HintControl.PointToClient(Cursor.Position))) return;
            var rect = HintRect.Width == 0 ? new Rectangle(MouseXY, new Size(1, 1)) : HintRect;
            var location = HintUpRight ? new Point(rect.Right, rect.Top - ChartToolTip.Font.Height * 2) : new Point(rect.Left, rect.Bottom + 2);
            var text = HintToShow;
            for (int i = 0; i < (HintImages?.Count ?? 0); i++) text += $"<BR><img src='pat{i}'>";
            foreach (var pattern in HintCandlePatterns ?? new List<string>()) text += "<BR>" + pattern;
            ChartToolTip.Show(text, HintControl, location, HintDuration);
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
