namespace PRIRONOR
{
    partial class MTContentWindow
    {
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
            this.mainRibbon = new PRIRONOR.RegWin.MTRibbon();
            this.ribbonAppMenu = new C1.Win.C1Ribbon.RibbonApplicationMenu();
            this.ribBtOptions = new C1.Win.C1Ribbon.RibbonButton();
            this.ribBtHelp = new C1.Win.C1Ribbon.RibbonButton();
            this.ribbonQat = new C1.Win.C1Ribbon.RibbonQat();
            this.ribSplitBtMenu = new C1.Win.C1Ribbon.RibbonSplitButton();
            this.ribbonTopToolBar1 = new C1.Win.C1Ribbon.RibbonTopToolBar();
            this.ribNotifyBackfill = new C1.Win.C1Ribbon.RibbonButton();
            this.ribBtShowDashboard = new C1.Win.C1Ribbon.RibbonButton();
            this.ribBtMinAll = new C1.Win.C1Ribbon.RibbonButton();
            this.ribbonConfigToolBar = new C1.Win.C1Ribbon.RibbonConfigToolBar();
            this.ribBtShowHideRibbon = new C1.Win.C1Ribbon.RibbonToggleButton();
            this.ribbonBottomToolBar1 = new C1.Win.C1Ribbon.RibbonBottomToolBar();
            this.LockTip = new C1.Win.C1SuperTooltip.C1SuperTooltip();
            this.components.Add(this.LockTip);
            this.SuspendLayout();
            // 
            // mainRibbon
            // 
            this.mainRibbon.Name = "mainRibbon";
            this.mainRibbon.ApplicationMenuHolder = this.ribbonAppMenu;
            this.mainRibbon.QatHolder = this.ribbonQat;
            this.mainRibbon.TopToolBarHolder = this.ribbonTopToolBar1;
            this.mainRibbon.ConfigToolBarHolder = this.ribbonConfigToolBar;
            this.mainRibbon.BottomToolBarHolder = this.ribbonBottomToolBar1;
            // 
            // ribbonAppMenu
            // 
            this.ribbonAppMenu.Items.Add(this.ribBtOptions);
            this.ribbonAppMenu.Items.Add(this.ribBtHelp);
            this.ribBtOptions.Name = "ribBtOptions";
            this.ribBtOptions.Text = "Options";
            this.ribBtOptions.Click += new System.EventHandler(this.ribBtOptions_Click);
            this.ribBtHelp.Name = "ribBtHelp";
            this.ribBtHelp.Text = "Help";
            this.ribBtHelp.Click += new System.EventHandler(this.ribBtHelp_Click);
            // 
            // ribbonQat
            // 
            this.ribbonQat.Items.Add(this.ribSplitBtMenu);
            this.ribSplitBtMenu.Name = "ribSplitBtMenu";
            this.ribSplitBtMenu.Text = "Window";
            this.ribSplitBtMenu.Visible = false;
            // 
            // ribbonTopToolBar1
            // 
            this.ribbonTopToolBar1.Items.Add(this.ribNotifyBackfill);
            this.ribbonTopToolBar1.Items.Add(this.ribBtMinAll);
            this.ribbonTopToolBar1.Items.Add(this.ribBtShowDashboard);
            this.ribNotifyBackfill.Name = "ribNotifyBackfill";
            this.ribNotifyBackfill.Text = "Backfilling";
            this.ribBtMinAll.Name = "ribBtMinAll";
            this.ribBtMinAll.Text = "Minimize All";
            this.ribBtShowDashboard.Name = "ribBtShowDashboard";
            this.ribBtShowDashboard.Text = "Dashboard";
            this.ribBtShowDashboard.Click += new System.EventHandler(this.ribBtShowDashboard_Click);
            // 
            // ribbonConfigToolBar
            // 
            this.ribbonConfigToolBar.Items.Add(this.ribBtShowHideRibbon);
            this.ribBtShowHideRibbon.Name = "ribBtShowHideRibbon";
            this.ribBtShowHideRibbon.Text = "Ribbon";
            this.ribBtShowHideRibbon.Click += new System.EventHandler(this.ribBtShowHideRibbon_Click);
            // 
            // MTContentWindow
            // 
            this.ClientSize = new System.Drawing.Size(600, 400);
            this.Controls.Add(this.mainRibbon);
            this.Name = "MTContentWindow";
            this.Text = "MTContentWindow";
            this.ResumeLayout(false);
        }
    }
}
