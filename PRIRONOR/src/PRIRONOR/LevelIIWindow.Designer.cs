namespace PRIRONOR
{
	partial class LevelIIWindow
	{
		private System.Windows.Forms.Panel panelMain;
		private PRIRONOR.BaseGrid Grid;
		private System.Windows.Forms.Panel panAgg;
		private PRIRONOR.BaseGrid AggGrid;
		private System.Windows.Forms.Panel panGraph;
		private System.Windows.Forms.Panel AggGraph;
		private System.Windows.Forms.Label labelTradeNotice;
		private System.Windows.Forms.Panel panTradeTicketUC;
		private PRIRONOR.Trading.TradeTicketBaseUC TradeUC;
		private PRIRONOR.Trading.TradeQTYTabs qtyPanel;
		private PRIRONOR.Trading.TradeBalancesPanel balancesPanel;
		private System.Windows.Forms.SplitContainer splitLevel1;
		private System.Windows.Forms.Label labelLast;
		private System.Windows.Forms.Label labelValLast;
		private System.Windows.Forms.Label labelChange;
		private System.Windows.Forms.Label labelValChange;
		private System.Windows.Forms.Label labelVolume;
		private System.Windows.Forms.Label labelValVolume;
		private System.Windows.Forms.Label labelVWAP;
		private System.Windows.Forms.Label labelValVWAP;
		private System.Windows.Forms.Label labelPosQTY;
		private System.Windows.Forms.Label labelValPosQTY;
		private System.Windows.Forms.Label labelBid;
		private System.Windows.Forms.Label labelValBid;
		private System.Windows.Forms.Label labelAsk;
		private System.Windows.Forms.Label labelValAsk;
		private System.Windows.Forms.Label labelHighLow;
		private System.Windows.Forms.Label labelValHighLow;
		private System.Windows.Forms.Label labelExchange;
		private System.Windows.Forms.Label labelValExchange;
		private System.Windows.Forms.Panel panSource;
		private System.Windows.Forms.Label lblSource;
		private PRIRONOR.MTThemedComboBox cbSource;
		private PRIRONOR.LevelIQuotePanel quotePanel;
		private System.Windows.Forms.TextBox typedSymbolBox;
		private C1.Win.C1Ribbon.RibbonMenu ribMenuPanels;
		private C1.Win.C1Ribbon.RibbonMenu ribMenuOptions;
		private C1.Win.C1Ribbon.RibbonMenu ribMenuColumns;
		private C1.Win.C1Ribbon.RibbonNumericBox ribNumAggregates;
		private C1.Win.C1Ribbon.RibbonCheckBox ribCBShowOpenOrders;
		private C1.Win.C1Ribbon.RibbonButton ribBtFontShrink;
		private C1.Win.C1Ribbon.RibbonButton ribBtFontGrow;
		private C1.Win.C1Ribbon.RibbonButton ribBtSavedOrders;
		private C1.Win.C1Ribbon.RibbonButton ribBtHotkeys;
		private C1.Win.C1Ribbon.RibbonButton ribBtAddOption;
		private C1.Win.C1Ribbon.RibbonButton ribBTTradeReverse;
		private C1.Win.C1Ribbon.RibbonButton ribBtTEST;

		private void InitializeComponent()
		{
			this.panelMain = new System.Windows.Forms.Panel();
			this.Grid = new PRIRONOR.BaseGrid();
			this.panAgg = new System.Windows.Forms.Panel();
			this.AggGrid = new PRIRONOR.BaseGrid();
			this.panGraph = new System.Windows.Forms.Panel();
			this.AggGraph = new System.Windows.Forms.Panel();
			this.labelTradeNotice = new System.Windows.Forms.Label();
			this.panTradeTicketUC = new System.Windows.Forms.Panel();
			this.TradeUC = new PRIRONOR.Trading.TradeTicketCompactUC();
			this.qtyPanel = new PRIRONOR.Trading.TradeQTYTabs();
			this.balancesPanel = new PRIRONOR.Trading.TradeBalancesPanel();
			this.splitLevel1 = new System.Windows.Forms.SplitContainer();
			this.labelLast = new System.Windows.Forms.Label();
			this.labelValLast = new System.Windows.Forms.Label();
			this.labelChange = new System.Windows.Forms.Label();
			this.labelValChange = new System.Windows.Forms.Label();
			this.labelVolume = new System.Windows.Forms.Label();
			this.labelValVolume = new System.Windows.Forms.Label();
			this.labelVWAP = new System.Windows.Forms.Label();
			this.labelValVWAP = new System.Windows.Forms.Label();
			this.labelPosQTY = new System.Windows.Forms.Label();
			this.labelValPosQTY = new System.Windows.Forms.Label();
			this.labelBid = new System.Windows.Forms.Label();
			this.labelValBid = new System.Windows.Forms.Label();
			this.labelAsk = new System.Windows.Forms.Label();
			this.labelValAsk = new System.Windows.Forms.Label();
			this.labelHighLow = new System.Windows.Forms.Label();
			this.labelValHighLow = new System.Windows.Forms.Label();
			this.labelExchange = new System.Windows.Forms.Label();
			this.labelValExchange = new System.Windows.Forms.Label();
			this.panSource = new System.Windows.Forms.Panel();
			this.lblSource = new System.Windows.Forms.Label();
			this.cbSource = new PRIRONOR.MTThemedComboBox();
			this.typedSymbolBox = new System.Windows.Forms.TextBox();
			this.ribMenuPanels = new C1.Win.C1Ribbon.RibbonMenu();
			this.ribMenuOptions = new C1.Win.C1Ribbon.RibbonMenu();
			this.ribMenuColumns = new C1.Win.C1Ribbon.RibbonMenu();
			this.ribNumAggregates = new C1.Win.C1Ribbon.RibbonNumericBox();
			this.ribCBShowOpenOrders = new C1.Win.C1Ribbon.RibbonCheckBox();
			this.ribBtFontShrink = new C1.Win.C1Ribbon.RibbonButton();
			this.ribBtFontGrow = new C1.Win.C1Ribbon.RibbonButton();
			this.ribBtSavedOrders = new C1.Win.C1Ribbon.RibbonButton();
			this.ribBtHotkeys = new C1.Win.C1Ribbon.RibbonButton();
			this.ribBtAddOption = new C1.Win.C1Ribbon.RibbonButton();
			this.ribBTTradeReverse = new C1.Win.C1Ribbon.RibbonButton();
			this.ribBtTEST = new C1.Win.C1Ribbon.RibbonButton();
			this.panelMain.SuspendLayout();
			this.splitLevel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelMain: the grid fills what the panels docked above it leave
			// 
			this.panelMain.Controls.Add(this.Grid);
			this.panelMain.Controls.Add(this.panAgg);
			this.panelMain.Controls.Add(this.panGraph);
			this.panelMain.Controls.Add(this.labelTradeNotice);
			this.panelMain.Controls.Add(this.panTradeTicketUC);
			this.panelMain.Controls.Add(this.qtyPanel);
			this.panelMain.Controls.Add(this.balancesPanel);
			this.panelMain.Controls.Add(this.splitLevel1);
			this.panelMain.Controls.Add(this.panSource);
			this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelMain.Name = "panelMain";
			// 
			// Grid
			// 
			this.Grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Grid.Name = "Grid";
			this.Grid.CustProcessCmdKey += new PRIRONOR.BaseGrid.CustProcessCmdKeyHandler(this.CustProcessCmdKey);
			// 
			// panAgg
			// 
			this.panAgg.Controls.Add(this.AggGrid);
			this.panAgg.Dock = System.Windows.Forms.DockStyle.Top;
			this.panAgg.Height = 96;
			this.panAgg.Name = "panAgg";
			this.panAgg.Visible = false;
			this.AggGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.AggGrid.Name = "AggGrid";
			this.AggGrid.CustProcessCmdKey += new PRIRONOR.BaseGrid.CustProcessCmdKeyHandler(this.CustProcessCmdKey);
			// 
			// panGraph
			// 
			this.panGraph.Controls.Add(this.AggGraph);
			this.panGraph.Dock = System.Windows.Forms.DockStyle.Top;
			this.panGraph.Height = 60;
			this.panGraph.Name = "panGraph";
			this.panGraph.Visible = false;
			this.AggGraph.Dock = System.Windows.Forms.DockStyle.Fill;
			this.AggGraph.Name = "AggGraph";
			this.AggGraph.Paint += new System.Windows.Forms.PaintEventHandler(this.AggGraph_Paint);
			// 
			// labelTradeNotice
			// 
			this.labelTradeNotice.Dock = System.Windows.Forms.DockStyle.Top;
			this.labelTradeNotice.Height = 18;
			this.labelTradeNotice.Name = "labelTradeNotice";
			this.labelTradeNotice.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.labelTradeNotice.Visible = false;
			// 
			// panTradeTicketUC
			// 
			this.panTradeTicketUC.Controls.Add(this.TradeUC);
			this.panTradeTicketUC.Dock = System.Windows.Forms.DockStyle.Top;
			this.panTradeTicketUC.Height = 60;
			this.panTradeTicketUC.Name = "panTradeTicketUC";
			this.panTradeTicketUC.Visible = false;
			this.TradeUC.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TradeUC.Name = "TradeUC";
			// 
			// qtyPanel
			// 
			this.qtyPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.qtyPanel.Name = "qtyPanel";
			this.qtyPanel.Visible = false;
			// 
			// balancesPanel
			// 
			this.balancesPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.balancesPanel.Name = "balancesPanel";
			this.balancesPanel.Visible = false;
			// 
			// splitLevel1: the Level I quote, in two columns
			// 
			this.splitLevel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitLevel1.Height = 56;
			this.splitLevel1.IsSplitterFixed = true;
			this.splitLevel1.Name = "splitLevel1";
			this.splitLevel1.Panel1.Controls.AddRange(new System.Windows.Forms.Control[] { this.labelLast, this.labelValLast, this.labelChange, this.labelValChange, this.labelVolume, this.labelValVolume, this.labelVWAP, this.labelValVWAP, this.labelPosQTY, this.labelValPosQTY });
			this.splitLevel1.Panel2.Controls.AddRange(new System.Windows.Forms.Control[] { this.labelBid, this.labelValBid, this.labelAsk, this.labelValAsk, this.labelHighLow, this.labelValHighLow, this.labelExchange, this.labelValExchange });
			this.labelLast.Text = "Last";
			this.labelChange.Text = "Chg";
			this.labelVolume.Text = "Vol";
			this.labelVWAP.Text = "VWAP";
			this.labelPosQTY.Text = "Pos";
			this.labelBid.Text = "Bid";
			this.labelAsk.Text = "Ask";
			this.labelHighLow.Text = "H/L";
			this.labelExchange.Text = "Exch";
			this.labelValPosQTY.Name = "labelValPosQTY";
			this.labelValChange.Name = "labelValChange";
			// 
			// panSource
			// 
			this.panSource.Controls.Add(this.cbSource);
			this.panSource.Controls.Add(this.lblSource);
			this.panSource.Dock = System.Windows.Forms.DockStyle.Top;
			this.panSource.Height = 24;
			this.panSource.Name = "panSource";
			this.lblSource.AutoSize = true;
			this.lblSource.Dock = System.Windows.Forms.DockStyle.Left;
			this.lblSource.Padding = new System.Windows.Forms.Padding(2, 4, 2, 0);
			this.lblSource.Text = "Source";
			this.cbSource.Dock = System.Windows.Forms.DockStyle.Fill;
			this.cbSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbSource.Name = "cbSource";
			this.cbSource.SelectedIndexChanged += new System.EventHandler(this.cbSource_SelectedIndexChanged);
			// 
			// typedSymbolBox: where a symbol typed in the window is entered
			// 
			this.typedSymbolBox.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.typedSymbolBox.Name = "typedSymbolBox";
			this.typedSymbolBox.Visible = false;
			this.typedSymbolBox.Width = 90;
			this.typedSymbolBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.typedSymbolBox_KeyDown);
			this.typedSymbolBox.Leave += new System.EventHandler(this.typedSymbolBox_Leave);
			// 
			// ribbon: the menus on the top row, the rest below it
			// 
			this.ribbonQat.Items.Add(this.ribMenuPanels);
			this.ribbonQat.Items.Add(this.ribMenuOptions);
			this.ribbonQat.Items.Add(this.ribMenuColumns);
			this.mainRibbon.BottomToolBarHolder.Items.Add(this.ribNumAggregates);
			this.mainRibbon.BottomToolBarHolder.Items.Add(this.ribCBShowOpenOrders);
			this.mainRibbon.BottomToolBarHolder.Items.Add(this.ribBtFontShrink);
			this.mainRibbon.BottomToolBarHolder.Items.Add(this.ribBtFontGrow);
			this.mainRibbon.BottomToolBarHolder.Items.Add(this.ribBtSavedOrders);
			this.mainRibbon.BottomToolBarHolder.Items.Add(this.ribBtHotkeys);
			this.mainRibbon.BottomToolBarHolder.Items.Add(this.ribBtAddOption);
			this.mainRibbon.BottomToolBarHolder.Items.Add(this.ribBTTradeReverse);
			this.mainRibbon.BottomToolBarHolder.Items.Add(this.ribBtTEST);
			this.ribMenuPanels.Name = "ribMenuPanels";
			this.ribMenuPanels.Text = "Panels";
			this.ribMenuPanels.DropDown += new System.EventHandler(this.ribMenuPanels_DropDown);
			this.ribMenuOptions.Name = "ribMenuOptions";
			this.ribMenuOptions.Text = "Options";
			this.ribMenuOptions.DropDown += new System.EventHandler(this.ribMenuOptions_DropDown);
			this.ribMenuColumns.Name = "ribMenuColumns";
			this.ribMenuColumns.Text = "Columns";
			this.ribMenuColumns.DropDown += new System.EventHandler(this.ribMenuColumns_DropDown);
			this.ribNumAggregates.Name = "ribNumAggregates";
			this.ribNumAggregates.Text = "Levels";
			this.ribNumAggregates.Minimum = 1;
			this.ribNumAggregates.Maximum = 20;
			this.ribNumAggregates.Value = 5;
			this.ribNumAggregates.Enabled = false;
			this.ribNumAggregates.ToolTip = "Price levels of the aggregate view";
			this.ribNumAggregates.ValueChanged += new System.EventHandler(this.ribNumAggregates_ValueChanged);
			this.ribCBShowOpenOrders.Name = "ribCBShowOpenOrders";
			this.ribCBShowOpenOrders.Text = "Orders";
			this.ribCBShowOpenOrders.ToolTip = "Show the account's open orders";
			this.ribCBShowOpenOrders.CheckedChanged += new System.EventHandler(this.ribCBShowOpenOrders_CheckedChanged);
			this.ribBtFontShrink.Name = "ribBtFontShrink";
			this.ribBtFontShrink.Text = "A-";
			this.ribBtFontShrink.Click += new System.EventHandler(this.ribBtFontShrink_Click);
			this.ribBtFontGrow.Name = "ribBtFontGrow";
			this.ribBtFontGrow.Text = "A+";
			this.ribBtFontGrow.Click += new System.EventHandler(this.ribBtFontGrow_Click);
			this.ribBtSavedOrders.Name = "ribBtSavedOrders";
			this.ribBtSavedOrders.Text = "Hot Buttons";
			this.ribBtSavedOrders.Click += new System.EventHandler(this.ribBtSavedOrders_Click);
			this.ribBtHotkeys.Name = "ribBtHotkeys";
			this.ribBtHotkeys.Text = "Hotkeys";
			this.ribBtHotkeys.Click += new System.EventHandler(this.ribBtHotkeys_Click);
			this.ribBtAddOption.Name = "ribBtAddOption";
			this.ribBtAddOption.Text = "Option";
			this.ribBtAddOption.Visible = false;
			this.ribBTTradeReverse.Name = "ribBTTradeReverse";
			this.ribBTTradeReverse.Text = "Reverse";
			this.ribBTTradeReverse.Visible = false;
			this.ribBtTEST.Name = "ribBtTEST";
			this.ribBtTEST.Text = "TEST";
			this.ribBtTEST.Visible = MTSettings.IsDevEnvironment;
			this.ribBtTEST.Click += new System.EventHandler(this.ribBtTEST_Click);
			// 
			// LevelIIWindow
			// 
			this.ClientSize = new System.Drawing.Size(500, 600);
			this.Controls.Add(this.panelMain);
			this.Controls.Add(this.typedSymbolBox);
			this.panelMain.BringToFront();
			this.Name = "LevelIIWindow";
			this.Text = "Level II";
			this.splitLevel1.ResumeLayout(false);
			this.panelMain.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
