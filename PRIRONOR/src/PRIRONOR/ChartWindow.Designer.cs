namespace PRIRONOR
{
    partial class ChartWindow
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStrip chartTabBar;
        private System.Windows.Forms.ToolStripButton tabChart;
        private System.Windows.Forms.Panel chartPanel;
        private Steema.TeeChart.TChart mainChart;
        private PRIRONOR.Charting.ChartScrollBar MainScrollBar;
        private C1.Win.C1SuperTooltip.C1SuperTooltip ChartToolTip;
        private System.Windows.Forms.ToolTip PriceToolTip;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.chartTabBar = new System.Windows.Forms.ToolStrip();
            this.tabChart = new System.Windows.Forms.ToolStripButton();
            this.chartPanel = new System.Windows.Forms.Panel();
            this.mainChart = new Steema.TeeChart.TChart();
            this.MainScrollBar = new PRIRONOR.Charting.ChartScrollBar();
            this.ChartToolTip = new C1.Win.C1SuperTooltip.C1SuperTooltip();
            this.PriceToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.components.Add(this.ChartToolTip);
            this.chartTabBar.SuspendLayout();
            this.chartPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // chartTabBar
            // 
            this.chartTabBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.chartTabBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.chartTabBar.Items.Add(this.tabChart);
            this.chartTabBar.Name = "chartTabBar";
            // 
            // tabChart
            // 
            this.tabChart.Checked = true;
            this.tabChart.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tabChart.Name = "tabChart";
            // 
            // chartPanel
            // 
            this.chartPanel.Controls.Add(this.mainChart);
            this.chartPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartPanel.Name = "chartPanel";
            // 
            // mainChart
            // 
            this.mainChart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainChart.Name = "mainChart";
            this.mainChart.Axes.Left.Visible = false;
            this.mainChart.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mainChart_MouseDown);
            this.mainChart.MouseMove += new System.Windows.Forms.MouseEventHandler(this.mainChart_MouseMove);
            this.mainChart.MouseUp += new System.Windows.Forms.MouseEventHandler(this.mainChart_MouseUp);
            this.mainChart.MouseLeave += new System.EventHandler(this.mainChart_MouseLeave);
            this.mainChart.Paint += new System.Windows.Forms.PaintEventHandler(this.Overlay_Paint);
            // 
            // MainScrollBar
            // 
            this.MainScrollBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.MainScrollBar.Name = "MainScrollBar";
            this.MainScrollBar.PositionChanged += new System.EventHandler(this.MainScrollBar_PositionChanged);
            // 
            // ChartToolTip
            // 
            this.ChartToolTip.IsBalloon = false;
            this.ChartToolTip.RoundedCorners = true;
            // 
            // ChartWindow
            // 
            this.ClientSize = new System.Drawing.Size(800, 500);
            this.Controls.Add(this.chartTabBar);
            this.Controls.Add(this.MainScrollBar);
            this.Controls.Add(this.chartPanel);
            this.Controls.SetChildIndex(this.chartPanel, 0);
            this.Controls.SetChildIndex(this.chartTabBar, 1);
            this.Name = "ChartWindow";
            this.Text = "Chart";
            this.chartTabBar.ResumeLayout(false);
            this.chartTabBar.PerformLayout();
            this.chartPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
