using System;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.Config;
using PRIRONOR.RScriptBase;
using PRIRONOR.Shared;
using PRIRONOR.StoredData;
using PRIRONOR.Trading;
using Steema.TeeChart;

namespace PRIRONOR
{
    // 2. Basic WinForm methods
    public partial class ChartWindow
    {
        private Streamer.Streamer _streamer;

        /// <summary>
        /// The chart window of a layout record: its symbol and its bars.
        /// </summary>
        public ChartWindow(MTLayoutBase layout) : base(layout)
        {
            InitializeComponent();
            _layout = layout as MTLayoutChart ?? new MTLayoutChart(layout);
            if (!string.IsNullOrEmpty(_layout.Symbol)) Symbol = new MTSymbol(_layout.Symbol.ToUpperInvariant());
            TraceShowAlways = _layout.TraceShowAlways;
            string bars = _layout.CandleTicks > 0 ? _layout.CandleTicks + "T" : _layout.CandleSize >= TimeSpan.TicksPerDay ? _layout.CandleSize / TimeSpan.TicksPerDay + "D" : _layout.CandleSize / TimeSpan.TicksPerMinute + "m";
            tabChart.Text = StrSymbol + " " + bars;
            Text = "Chart " + tabChart.Text;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadChart();
        }

        /// <summary>
        /// Builds the chart's data from the symbol's ticks in SData (adding the symbol there when
        /// it is new), its panes (the main pane and, when the layout has it, the volume pane) with
        /// the layout's drawings and paintbars, the price alerts, the orders and positions of the
        /// layout's account, and shows the latest bars; then the window takes the mouse and follows
        /// the symbol's new ticks, which the layout's streamer (when it names one) sends for the
        /// symbol, and the account's reports.
        /// </summary>
        private void LoadChart()
        {
            var symbolData = string.IsNullOrEmpty(StrSymbol) ? null : MTSettings.CurrentApp.SDATA.AddSymbolItem(StrSymbol);
            if (symbolData != null)
            {
                ChartData = new ChartDataObject("CHART", symbolData, false)
                {
                    TimeframeID = symbolData.TimeFrameID,
                    CandleSize = _layout.CandleSize,
                    CandleTicks = _layout.CandleTicks,
                    NumDays = _layout.NumDays,
                };
                ChartData.FullRecalc();
                Charts = new ChartPaneList { new ChartPane(0, mainChart, ChartData) };
                if (_layout.VolumePane) AddPane(new TChart { Name = "volumeChart", Dock = DockStyle.Bottom, Height = chartPanel.Height / 4 });
                foreach (var item in _layout.Drawings.Where(d => d.Pane < Charts.Count)) Charts[item.Pane].ChartDrawItems.Add(item);
                foreach (var script in _layout.Paintbars)
                {
                    var paintbar = new Ind_Paintbar(script);
                    Charts[0].Indicators.Add(new ChartIndicator(paintbar) { CompileErrors = paintbar.CompileErrors });
                }
                Charts[0].Indicators.Add(new ChartIndicator(new Ind_PriceAlerts(DisplayedAlerts)));
                MTTradeManager.Current.TransactionsChanged += TradeManager_TransactionsChanged;
                MTTradeManager.Current.PositionsChanged += TradeManager_PositionsChanged;
                UpdateCapsules();
                foreach (var pane in Charts) pane.RefreshChart(true);
                ShowLatestBars();
                ChartData.DataChanged += ChartData_DataChanged;
                if (!string.IsNullOrEmpty(_layout.StreamerID))
                {
                    _streamer = MTSettings.CurrentApp.StreamSys.GetStreamer(_layout.StreamerID, null, this, false, "Chart");
                    _streamer?.AddSymbol(StrSymbol, StreamerSymbolSubType.L1);
                    _streamer?.RequestBackfill(StrSymbol);
                }
            }
            IsLoaded = true;
        }

        /// <summary>
        /// Adds an indicator pane below the others, its chart wired as the main chart is.
        /// </summary>
        private void AddPane(TChart chart)
        {
            chart.Axes.Left.Visible = false;
            chart.MouseDown += mainChart_MouseDown;
            chart.MouseMove += mainChart_MouseMove;
            chart.MouseUp += mainChart_MouseUp;
            chart.MouseLeave += mainChart_MouseLeave;
            chart.Paint += Overlay_Paint;
            chartPanel.Controls.Add(chart);
            mainChart.BringToFront();
            Charts.Add(new ChartPane(Charts.Count, chart, ChartData));
        }

        /// <summary>
        /// New ticks of the symbol: they go into the chart on the window's thread (after a backfill
        /// the chart is built again).
        /// </summary>
        private void ChartData_DataChanged(object sender, SymbolDataEventArgs e)
        {
            if (IsClosed || IsDisposed) return;
            UIPost(state =>
            {
                if (IsClosed || ChartData == null || ChartData.Killed) return;
                bool backfill = e.ChangeType == SymbolDataChangeType.Backfill;
                bool hadBars = ChartData.ChartCandles.Count > 0;
                if (backfill) ChartData.FullRecalc();
                bool newBar = backfill || ChartData.Update();
                foreach (var pane in Charts) pane.RefreshChart(backfill);
                // A new bar scrolls the view on when the last bar was in view, or when there was none.
                if (newBar && (!hadBars || _shownFrom + VisibleBars * ChartData.XPerBar >= ChartData.IndexToX(ChartData.ChartCandles.Count - 2))) ShowLatestBars();
                else ShowRange(_shownFrom);
            }, "ChartWindow.DataChanged");
        }

        private void MainScrollBar_PositionChanged(object sender, EventArgs e)
        {
            ShowRange(MainScrollBar.Position);
        }

        /// <summary>
        /// The mouse left a pane (not for a hint over it): the hover ends, and the trace.
        /// </summary>
        private void mainChart_MouseLeave(object sender, EventArgs e)
        {
            var chart = (Control)sender;
            if (chart.ClientRectangle.Contains(chart.PointToClient(Cursor.Position))) return;
            MouseOnChart = false;
            ClearHover();
            if (!_tracing) return;
            _tracing = false;
            TraceIndex = -1;
            Charts?.RefreshOverlays();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _streamer?.RemoveSymbol(StrSymbol, StreamerSymbolSubType.L1);
            MTTradeManager.Current.TransactionsChanged -= TradeManager_TransactionsChanged;
            MTTradeManager.Current.PositionsChanged -= TradeManager_PositionsChanged;
            if (ChartData != null)
            {
                ChartData.DataChanged -= ChartData_DataChanged;
                ChartData.Kill();
                ChartData.Dispose();
            }
            base.OnFormClosed(e);
        }
    }
}
