/*
 * A docked window hosts numbered search panels on docking tabs, a symbol grid, and a WebView2
 * browser in a split results area. The constructor builds the designer controls and sets
 * cent-sized spinner steps on the price editors. It then creates the browser in code and wires the
 * grid, tab and browser events. Choosing a single grid row on the news or filings tab loads a page
 * built from that row's symbol, and raises a one-shot flag so the finished navigation scrolls the
 * page down. Grid mouse and selection events are passed to a drag-drop manager, which gets its
 * text from GridGetDragData. Key presses go through CustProcessCmdKey for font size, select-all
 * and copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using C1.Win.C1FlexGrid;
using C1.Win.C1Input;

using PRIRONOR.Browser;
using PRIRONOR.Config;
using PRIRONOR.HTTPHandler;
using PRIRONOR.RegWin;
using PRIRONOR.Threaded;
using PRIRONOR.Trading;
using PRIRONOR.Util;

namespace PRIRONOR
{
    public partial class HeadlineSearch : MTContentWindow
    {
        /// <summary>
        /// Pipe-delimited symbol list with a '|' at both ends, so every entry sits between two
        /// delimiters. A lookup for a symbol wrapped in '|' therefore matches whole entries only,
        /// never a prefix of a longer one. Some entries carry a suffix such as '=' or '-UN', so
        /// they match only when the suffix is written the same way.
        /// </summary>
        private const string SPACS = "|AAC|AACI|AAQC|ABGI|ACABU|ACAH|ACAQ|ACBA|ACDI|ACEV|ACII|ACKIT|ACKIU|ACQR|ACRO|ACTD|ADAL|ADER|ADEX|ADOC|ADRA|ADRT=|AEAC|AEAE|AEHA|AFAC|AFAQ|AFTR|AGAC|AGBA|AGCB|AGGR|AHPA|AHRNU|AIBBU|AKIC|ALAC|ALCC|ALOR|ALPA|ALSA|ALTU|AMAO|AMCI|AMPI|ANAC|ANZU|AOGOU|APAC|APCA=|APGB|APMI|APN|APSG|APTM|APXIU|ARBG|ARCK|ARGU|ARIZ|ARRW|ARTA|ARTE|ARYD|ARYE|ASAQ|ASAX|ASPA|ASPC|ASZ|ATA|ATAQ|ATEK=|ATSPT|ATSPU|ATVC|AURC|AUS|AVAC|AVAN|AVHI|AXH|BACA|BCAC|BCSA|BENE|BFAC=|BGSX|BHAC|BHSE|BIOS|BIOT|BITE|BLEU|BLNG|BLSA|BLTS|BLUA|BMAC|BMAQ|BNIX|BNNR|BOAC|BOAS|BOCN|BPAC|BRACU|BRD|BREZ|BRIV|BRKHU|BRLI|BRPM|BSAQ|BSGA|BSKY|BTAQ|BTNB|BTWN|BWAC|BWC|BYN|BYN-UN|BYTS|CAS|CBRG|CCAC|CCAI|CCTS|CCV|CCVI|CDAQ|CENQ|CFFE|CFFSU|CFIV|CFV|CFVI|CHAA|CHPM|CHWA|CIIG|CITEU|CLAA|CLAQ|CLAS|CLAY|CLBR|CLIM|CLOE|CLRM|CMCA|CND|CNDA|CNDB|CNGL|CNTQ|COLI|CONX|COOL|CORS|COVA|CPAA|CPAR|CPTK|CPUH|CREC|CRHC|CRU|CRZN|CSLMU|CSTA|CTAQ|CVII|DALS|DAOO|DCRD|DGNU|DHAC|DHBC|DHCA|DHHC|DILA|DISA|DKDCA|DLCA|DMAQ|DMYS|DNAA|DNAB|DNAC|DNAD|DNZ|DPCS|DRAY|DSAC|DSAQ|DTOC|DTRT|DUETU|DUNE|DWAC|DWIN|DYNS|EAC|EBAC|EDNC|EDTX|EGGF|EJFA|EMLDU|ENCP|ENER|ENNV|ENPC|ENTF|ENVI|EOCW|EPHY|EPWR|EQD|EQHA|ERES|ESAC|ESM|ESSC|ETAC|EUCR|EVE=|EVOJ|FACA|FACT|FATP|FCAX|FEXD|FHLT|FIAC|FICV|FINM|FLAC|FLAG|FLME|FLYA|FMAC|FMIV|FNVT|FOUN|FOXW|FPAC|FRBNU|FRLA|FRON|FRSG|FRW|FRXB|FSNB|FSRX|FSSI|FST|FTAA|FTCV|FTEV|FTPA|FTVI|FVAM|FVIV|FVT|FWAC|FXCO|FZT|GACQ|GAMC|GAPA|GAQ|GAQ-UN|GATE|GBRG|GCAC|GDNR|GEEX|GFGDU|GFOR|GFX|GGAAU|GGGV|GGMC|GGPI|GHAC|GHIXU|GIA|GIAC|GIIX|GIW|GLAQ|GLBL|GLEE|GLHA|GLLI|GLSPT|GLSPU|GLTA|GMBT|GMFIU|GNAC|GOAC|GOBI|GOGN|GPAC|GPCO|GRCY|GSAQ|GSEV|GSQB|GSQD|GTAC|GTPA|GTPB|GVCI|GWII|GXII|HAAC|HAIAU|HCAR|HCCC|HCIC|HCII|HCMAU|HCNE|HCVI|HERA|HHGC|HHLA|HIGA|HIII|HLAH|HLXA|HMA|HMA-UN|HMCO|HORIU|HPLT|HPX|HSAQ|HTAQ|HTPA|HUGS|HWEL|HWKZ|HYAC|HZON|IACC|IBER|ICNC|IFIN|IGAC|IGNY|IGTA|IIII|IMAQ|IMPX|INAQ|INKA|INTE|IOAC|IPAX|IPOD|IPOF|IPVA|IPVF|IPVI|IQMD|IRRX|ISAA|ISLE|ITAQU|ITHX|ITQ|IVAN|IVCBU|IVCPU|IXAQ|JAQC|JATT|JCIC|JMAC|JOFF|JUGG|JUN|JWAC|JWSM|JYAC|KACL|KAHC|KAII|KAIR|KCGI|KIII|KINZ|KLAQ|KNSW|KRNL|KSI|KVSA|KVSC|KWAC|KYCHU|LAAA|LATGU|LAX|LCA|LCAA|LCAP|LCW|LDHA|LEAP|LEGA|LFAC|LFTR|LGAC|LGST|LGTO|LGV|LGVC|LHAA|LHC|LIBY|LION|LITT|LJAQ|LMACA|LMAO|LNFA|LOCC|LOKM|LSPRU|LUXA|LVAC|LVRA|MAAQ|MACA|MACC|MACU|MAQC|MBAC|MBSC|MBTC|MCAA|MCAE|MCAF|MCAG|MCMJ|MDH|MEAC|MEKA|MEOA|MIT|MITA|MLAC|MLAI|MNTN|MON|MOTV|MPAC|MPRA|MSAC|MSDA|MTAC|MTAL|MTRY|MTVC=|MUDS|NAAC|NBST|NCAC|NDAC|NETC|NFNT|NFYS|NGC|NHIC|NLIT|NMMC|NOAC|NOVV|NPAB|NRAC|NSTB|NSTC|NSTD|NVAC|NVSA|NXU|OACB|OCA|OCAX|OEPW|OHAA|OHPA|OLIT|OMEG|ONYX|OPA|ORIA|OSI|OSTR|OTEC|OTRA|OXAC|OXUS|PACI|PACX|PAFO|PANA|PAQC|PBAX|PCCT|PCPC|PCX|PDOT|PEGR|PEPL|PFDR|PFTA|PGRW|PGSS|PHIC|PHYT|PIAI|PICC|PIPP|PLMI|PMGM|PMVC|PNTM|POND|PONO|PORT=|POW|PPGH|PPHP|PPYAU|PRBM|PRLHU|PRPB|PRPC|PRSR|PSAG|PSPC|PSTH|PTIC|PTOC|PUCK|PV|QFTA|RACB|RAM|RBAC|RCACU|RCFA|RCHG|RCLF|REVE|REVH|RICO|RJAC=|RKTA|RMGC|RNER|ROC|ROCAU|ROCG|ROCL|ROCR|RONI|ROSE|ROSS|RRAC|RVAC|RXRA|SAGAU|SAMA|SANB|SBEA|SBII|SCAQ|SCLE|SCMA|SCOA|SCOB|SCRMU|SCUA=|SCVX|SDAC|SEAH|SEDA|SGII|SHAC|SHAP=|SHCA|SHQA|SIER|SKYA|SLAC|SLAM|SLCR|SLVR|SMAP|SMIH|SNII|SNRH|SPAQ|SPGS|SPK|SPKB|SPTK|SRSA|SSAA|STET|STRE|SUAC|SUNFU|SV|SVFA|SVFB|SVFC|SVNA|SWAG|SWET|SWSS|SZZLU|TACA|TBCP|TBSA|TCAC|TCOA=|TCVA|TEKK|TETC|TETEU|TGAAU|TGVC|THAC|THCA|THCP|TINV|TIOA|TLGA|TLGY|TMAC|TMKR|TMPM|TOAC|TPBA|TPGY|TRAQ|TRCA|TREB|TRIS|TRON|TRTL|TSIB|TSPQ|TUGC|TVAC|TWCB|TWLV|TWND|TWNI|TWNT|TWOA|TZPS|UPTD|USCT|UTAA|VAQC|VBOCU|VCKA|VCXA|VELO|VENA|VGII|VHAQ|VHNA|VII|VLAT|VMAC|VMGA|VPCB|VSAC|VTAQ|VTIQ|VYGG|WALD|WARR|WAVC|WAVSU|WEL|WINV|WPCA|WPCB|WQGA|WRAC|WTMA|WWAC|XFIN|XPAX|XPDBU|XPDI|XPOA|YSAC|YTPG|ZING|ZNTE|ZT|ZWRK|";

        PRIRONOR.Shared.MTDelayedAction _delayedActionFontChange;

        /// <summary>
        /// Created in the constructor rather than by the designer, and docked to fill
        /// splitResultsBrowser.
        /// </summary>
        protected MTWebBrowser Browser;

        private IContainer components = null;

        private TextBox textBox1;
        private Panel panel1;
        private ContextMenuStrip contextMenuStrip1;
        private Button btRun1;
        private C1Label labelScanner1URL1;
        private C1Label labelSearch1;
        private TextBox txtSearch1;
        private MTNumericEdit numMaxPages1;
        private C1.Win.Calendar.C1DateEdit dateMinDate1;
        private C1Label labelMinDate1;
        private C1Label labelMaxSymbols1;
        private MTThemedComboBox cmbURL1;
        private C1.Win.C1Command.C1DockingTab Tabs;
        private C1.Win.C1Command.C1DockingTabPage tabPageFinViz;
        private C1.Win.C1Command.C1DockingTabPage tabPageDocohFILINGS;
        private C1.Win.C1Command.C1DockingTabPage tabPageDocohNEWS;
        private Panel panel2;
        private MTThemedComboBox cmbURL2;
        private C1.Win.Calendar.C1DateEdit dateMinDate2;
        private C1Label labMinDate2;
        private C1Label labelMaxPages2;
        private MTNumericEdit numMaxPages2;
        private Button btRun2;
        private C1Label labelScanner1URL2;
        private C1.Win.C1Command.C1DockingTabPage tabPageSymbolDL;
        private TextBox textBox3;
        private Panel panel3;
        private C1Label labelPrice3;
        private MTNumericEdit numMinPrice3;
        private MTNumericEdit numMaxPrice3;
        private C1CheckBox cbAMEX3;
        private C1CheckBox cbNYSE3;
        private C1CheckBox cbNASDAQ3;
        private C1Label labelMaxSymbols3;
        private MTNumericEdit numMaxSymbols3;
        private Button btRun3;
        private C1TextBox txtLoginPassword3;
        private C1Label labelPassword3;
        private C1TextBox txtLoginID3;
        private C1Label labelUsername3;
        private MTThemedComboBox cmbTargetPort;
        private C1Label labelSendToPort3;
        private TextBox txtSearch2;
        private C1Label labelSearch2;
        private C1Label labelPrice1;
        private MTNumericEdit numMaxPrice1;
        private C1Label labelPrice2;
        private MTNumericEdit numMinPrice2;
        private MTNumericEdit numMaxPrice2;
        private MTThemedComboBox cmbPriceUnder;
        private TextBox txtResults;
        private Panel panel4;
        private C1Label labelPrice4;
        private MTNumericEdit numMinPrice4;
        private MTNumericEdit numMaxPrice4;
        private TextBox txtSearch4;
        private C1Label labelSearch4;
        private MTThemedComboBox cmbURL4;
        private C1.Win.Calendar.C1DateEdit dateMinDate4;
        private MTNumericEdit numMaxPages4;
        private Button btRun4;
        private C1Label labelScannerURL4;
        private C1Label labelMaxPages4;
        private C1Label labelMinDate4;
        private C1TextBox txtLoginPassword2;
        private C1TextBox txtLoginID2;
        private C1Label labelPassword2;
        private C1Label labelUsername2;
        private C1TextBox txtLoginPassword4;
        private C1TextBox txtLoginID4;
        private C1Label labelPassword4;
        private C1Label labelUsername4;
        private C1.Win.C1SplitContainer.C1SplitContainer splitResults;
        private C1.Win.C1SplitContainer.C1SplitterPanel splitResultsSymbols;
        private C1.Win.C1SplitContainer.C1SplitterPanel splitResultsBrowser;
        private BaseGrid GridSymbols;
        private C1.Win.C1SplitContainer.C1SplitterPanel splitResultsRaw;
        private MTNumericEdit numScrollUnits;
        private C1VisualCheckBox btBrowserResultsOnRight;

        /// <summary>
        /// Passes a null layout to the main constructor, so both ways of creating the window run
        /// the same setup.
        /// </summary>
        public HeadlineSearch() : this(null)
        {

        }

        /// <summary>
        /// One-shot flag. SelectRow sets it, and Browser_NavigationCompleted clears it before
        /// scrolling, so only the first navigation that completes after a row pick scrolls the
        /// page.
        /// </summary>
        bool webPageScrollDown = false;
        float _baseFontSize = 0;
        public int HeightPadding = 0;
        float _baseFontPadding = 0;

        HTTPConnection LoggedInHTTP = null;
        string LoggedInID = null;
        string LoggedInPass = null;

        public string CurrentLoginID = null;
        public string CurrentLoginPass = null;

        string MAIN_Server = "https://capedge.com/";

        int fullQuoteSubID = 0;
        double searchMinPrice = 0;
        double searchMaxPrice = 0;
        TList<string> filterPriceSymbolList = null;
        TList<MTSymbol> fullQuoteSymList = null;
        Streamer.Streamer fullQuoteStreamer = null;
        DateTime fullQuoteTTL = DateTime.MinValue;

        /// <summary>
        /// Each numbered panel has one cancellation source and one task field, paired by the same
        /// suffix as its controls.
        /// </summary>
        CancellationTokenSource cancelSource1 = null;
        CancellationTokenSource cancelSource2 = null;
        CancellationTokenSource cancelSource3 = null;
        CancellationTokenSource cancelSource4 = null;

        Task searchTask1 = null;
        Task searchTask2 = null;
        Task searchTask3 = null;
        Task searchTask4 = null;

        bool pauseHist = false;

        MTDragDropManager DDManager;

        /// <summary>
        /// Maps the price labels to short filter codes. "Under $N" maps to "uN" and "Over $N" to
        /// "oN", and a range such as "$5 to $20" maps to "5to20". "Any" maps to an empty string.
        /// Keys use the default case-sensitive comparer, so a label must match exactly.
        /// </summary>
        Dictionary<string, string> finVizPriceCodeLookup = new Dictionary<string, string>
        {

            {"Any", "" },
            {"Under $1", "u1" },
            {"Under $2", "u2" },
            {"Under $3", "u3" },
            {"Under $4", "u4" },
            {"Under $5", "u5" },
            {"Under $7", "u7" },
            {"Under $10", "u10" },
            {"Under $15", "u15" },
            {"Under $20", "u20" },
            {"Under $30", "u30" },
            {"Under $40", "u40" },
            {"Under $50", "u50" },
            {"Over $1", "o1" },
            {"Over $2", "o2" },
            {"Over $3", "o3" },
            {"Over $4", "o4" },
            {"Over $5", "o5" },
            {"Over $7", "o7" },
            {"Over $10", "o10" },
            {"Over $15", "o15" },
            {"Over $20", "o20" },
            {"Over $30", "o30" },
            {"Over $40", "o40" },
            {"Over $50", "o50" },
            {"Over $60", "o60" },
            {"Over $70", "o70" },
            {"Over $80", "o80" },
            {"Over $90", "o90" },
            {"Over $100", "o100" },
            {"$1 to $5", "1to5" },
            {"$1 to $10", "1to10" },
            {"$1 to $20", "1to20" },
            {"$5 to $10", "5to10" },
            {"$5 to $20", "5to20" },
            {"$5 to $50", "5to50" },
            {"$10 to $20", "10to20" },
            {"$10 to $50", "10to50" },
            {"$20 to $50", "20to50" },
            {"$50 to $100", "50to100" }
        };

        List<PortfolioBase> cmbTargetPortData = new List<PortfolioBase>();

        /// <summary>
        /// Default price bounds, stored as decimal to match the numeric editors.
        /// </summary>
        public decimal ParamMinPrice { get; set; } = 0.01M;
        public decimal ParamMaxPrice { get; set; } = 100000;

        /// <summary>
        /// Vertical offset, in CSS pixels, passed to window.scroll after a flagged navigation. With
        /// the value 100 the script is "window.scroll(0,100)".
        /// </summary>
        int BrowserAutoScrollUnits = 100;

        /// <summary>
        /// One URL history per panel with a URL combo box (panels 1, 2 and 4). Panel 3 has no URL
        /// combo, so it has no history.
        /// </summary>
        public TList<string> SearchURLHistory1 = new TList<string>();
        public TList<string> SearchURLHistory2 = new TList<string>();
        public TList<string> SearchURLHistory4 = new TList<string>();

        public HeadlineSearch(MTLayoutBase _layout)
            : base(_layout)
        {
            Trace.WriteLine($"Starting HeadlineSearch Window InstanceID={InstanceID}", "~INF~");

            // The setting is read once into a local, so Monitor.Exit runs only when Monitor.Enter
            // ran, even if the shared setting changes while the controls are being built.
            bool useC1Lock = MTManagedWindow.UseC1Lock;
            if (useC1Lock) Monitor.Enter(MTManagedWindow.C1Lock);
            try
            {
                // Must run before anything below, because every following line uses controls that
                // this call creates.
                InitializeComponent();
            }
            finally
            {
                if (useC1Lock) Monitor.Exit(MTManagedWindow.C1Lock);
            }

            Trace.WriteLine($"HeadlineSearch Window InstanceID={InstanceID} - Finished InitializeComponent", "~INF~");

            OnTop = true;

            // A 0.01 step makes the spinners move by one cent. Panel 1 has only a maximum-price
            // editor.
            numMaxPrice1.SetCustomIncrement(0.01M);

            numMinPrice2.SetCustomIncrement(0.01M);
            numMaxPrice2.SetCustomIncrement(0.01M);

            numMinPrice3.SetCustomIncrement(0.01M);
            numMaxPrice3.SetCustomIncrement(0.01M);

            numMinPrice4.SetCustomIncrement(0.01M);
            numMaxPrice4.SetCustomIncrement(0.01M);


            Trace.WriteLine($"HeadlineSearch Window InstanceID={InstanceID} - Finished Constructor", "~INF~");

            // SelectedIndexChanging fires before the tab switch and SelectedTabChanged after it.
            Tabs.SelectedTabChanged += Tabs_SelectedTabChanged;
            Tabs.SelectedIndexChanging += Tabs_SelectedIndexChanging;

            // The scroll-units spinner steps by 50 at a time.
            numScrollUnits.SetCustomIncrement(50);

            this.Browser = new MTWebBrowser();
            splitResultsBrowser.Controls.Add(this.Browser);
            this.Browser.AllowExternalDrop = true;
            this.Browser.Dock = DockStyle.Fill;

            this.Browser.MinimumSize = new System.Drawing.Size(20, 20);
            this.Browser.Name = "Browser";
            this.Browser.TabIndex = 9;

            this.Browser.BackColor = System.Drawing.Color.Gray;
            // The Office2016Black style gets a black default page background. Every other style
            // falls back to gray, matching BackColor.
            switch (MTSettings.VisualStyle)
            {
                case C1.Win.C1Ribbon.VisualStyle.Office2016Black:
                    this.Browser.DefaultBackgroundColor = System.Drawing.Color.Black;
                    break;
                default:
                    this.Browser.DefaultBackgroundColor = System.Drawing.Color.Gray;
                    break;
            }

            this.Browser.NavigationCompleted += Browser_NavigationCompleted;
            this.Browser.CoreWebView2InitializationCompleted += Browser_CoreWebView2InitializationCompleted;
            // If the browser core is already initialized, the completion event may have fired
            // before the handler was attached. The handler is therefore called directly here,
            // passing null as the exception argument.
            if (this.Browser.IsInitialized) Browser_CoreWebView2InitializationCompleted(this.Browser, new Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs(null));

            // Row changes in the grid drive browser navigation through SelectRow.
            GridSymbols.AfterRowColChange += Grid_AfterRowColChange;

            DDManager = new MTDragDropManager();
            // Only plain-text drops are accepted. Rows can be dragged and copied out but not
            // moved, columns cannot be dragged, and no trash-can rows or columns are shown.
            DDManager.PermittedDropTypes = new string[] { "Text" };
            DDManager.AllowRowDragging = true;
            DDManager.AllowColDragging = false;

            DDManager.UseTrashCanColumns = false;
            DDManager.UseTrashCanRows = false;

            DDManager.AllowRowCopy = true;
            DDManager.AllowRowMove = false;

            DDManager.MaxDragColumn = 0;

            GridSymbols.BeforeSelChange += Grid_BeforeSelChange;

            GridSymbols.BeforeMouseDown += Grid_BeforeMouseDown;
            GridSymbols.DragLeave += Grid_DragLeave;
            GridSymbols.GiveFeedback += Grid_GiveFeedback;
            GridSymbols.MouseEnter += Grid_MouseEnter;
            GridSymbols.MouseMove += Grid_MouseMove;
            GridSymbols.MouseUp += Grid_MouseUp;

            // Lets the grid pass its key handling result here, so the window's shortcuts apply
            // while the grid has focus.
            GridSymbols.CustProcessCmdKey += CustProcessCmdKey;
        }

        /// <summary>
        /// Async void event handler. The try/catch keeps a failing script call from escaping the
        /// handler; on failure it logs a high-severity WebView error, sets DialogResult to Cancel
        /// and stops.
        /// </summary>
        private async void Browser_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            if (!webPageScrollDown) return;
            // The flag is cleared before the await, so a second navigation that completes during
            // the script call does not scroll again.
            webPageScrollDown = false;

            try
            {
                await this.Browser.ExecuteScriptAsync($"window.scroll(0,{BrowserAutoScrollUnits})");
            }
            catch (Exception ex)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.WebView, MTErrorObj.Severities.High, MTErrorObj.Actions.Retry, exception: ex);

                DialogResult = DialogResult.Cancel;
                return;
            }
        }

        /// <summary>
        /// Returns at once if a previous handler already cancelled the change. The if below has an
        /// empty body; its condition only runs the drag manager's check, which short-circuit
        /// evaluation skips when DDManager is null.
        /// </summary>
        void Grid_BeforeSelChange(object sender, RangeEventArgs e)
        {
            if (e.Cancel)
                return;

            // DRAG & DROP
            if (!e.Cancel &&
                (DDManager == null || DDManager.OnGridBeforeSelChange(sender, e)))
            {
            }
        }

        /// <summary>
        /// When earlier processing already handled the key, the || short-circuits, so
        /// ProcessShortcuts does not run and true is returned.
        /// </summary>
        private bool CustProcessCmdKey(ref Message msg, Keys keyData, bool existingResult)
        {
            return (existingResult || ProcessShortcuts(keyData));
        }

        /// <summary>
        /// Font-size keys call FormFontChange with plus or minus half a point, then break and fall
        /// to return false, so the key is not reported as handled. Ctrl+A, Ctrl+C and Ctrl+Insert
        /// return true. Any other key returns false. Key codes are traced only in developer mode.
        /// </summary>
        bool ProcessShortcuts(Keys keyData)
        {
            if (MTSettings.IsDeveloper)
                Trace.WriteLine($"PROCESS SHORTCUTS: keydata={keyData}");

            switch (keyData)
            {
                case Keys.Control | Keys.Oemplus:
                case Keys.Control | Keys.Add:
                case Keys.Control | Keys.Shift | Keys.Oemplus:
                    FormFontChange(.5f, false);
                    break;

                case Keys.Control | Keys.OemMinus:
                case Keys.Control | Keys.Subtract:
                case Keys.Control | Keys.Shift | Keys.OemMinus:
                    FormFontChange(-.5f, false);
                    break;


                case Keys.Control | Keys.A:
                    GridSelectAll(GridSymbols);
                    return (true);

                case Keys.Control | Keys.C:
                case Keys.Control | Keys.Insert:
                    GridSymbols.Copy();
                    return (true);

            }

            return (false);
        }

        /// <summary>
        /// Does nothing when the grid has only fixed rows. Otherwise the cursor goes to the first
        /// data row and the selection extends to the last row. With 1 fixed row and 5 rows in all,
        /// Row becomes 1 and RowSel becomes 4.
        /// </summary>
        public void GridSelectAll(C1FlexGrid Grid)
        {
            if (Grid.Rows.Count > Grid.Rows.Fixed)
            {
                int first = Grid.Rows.Fixed;
                int last = (Grid.Rows.Count - 1);

                first = Math.Min(first, Grid.Rows.Count - 1);
                last = Math.Max(last, Grid.Rows.Fixed);

                Grid.Row = first;
                Grid.RowSel = last;
            }
        }

        void Grid_BeforeMouseDown(object sender, BeforeMouseDownEventArgs e)
        {
            DDManager.OnGridBeforeMouseDown(sender, e);
        }

        void Grid_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            DDManager.OnMouseUp(sender, e);
        }

        void Grid_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            bool before = DDManager.CanDragRow;

            // The method group here resolves to the one-argument overload, so a drag carries only
            // the symbol column of the selected rows.
            DDManager.OnGridMouseMove(sender, e, GridGetDragData);
        }

        private DataObject GridGetDragData(C1FlexGrid grid)
        {
            return (GridGetDragData(grid, false, false));
        }

        /// <summary>
        /// Builds text for the selected rows, using grid.Selection for the row range and
        /// GridSymbols for the columns and cells. A drag (ForCOPY false) or a symbols-only copy
        /// yields one symbol per line. A full copy yields a tab-separated table with a header line
        /// of captions. Lines end with "\r\n".
        /// </summary>
        private DataObject GridGetDragData(C1FlexGrid grid, bool ForCOPY, bool symbolsOnly)
        {
            StringBuilder sb = new StringBuilder();
            DataObject retValue = new DataObject();
            var found = false;

            // Header captions cover the visible columns plus SYMBOL even when SYMBOL is hidden,
            // the same filter the data rows use, so the columns line up. Each caption, including
            // the last, is followed by a tab.
            if(ForCOPY && !symbolsOnly)
            {
                foreach (Column c in GridSymbols.Cols)
                {
                    if (!c.Visible && c.Name != "SYMBOL")
                        continue;

                    sb.Append(c.Caption);
                    sb.Append("\t");
                }

                sb.Append("\r\n");
            }


            for (int i = grid.Selection.TopRow; i <= grid.Selection.BottomRow; i++)
            {
                found = true;
                if (ForCOPY)
                {
                    if (!symbolsOnly)
                    {
                        foreach (Column c in GridSymbols.Cols)
                        {
                            if (!c.Visible && c.Name != "SYMBOL")
                                continue;

                            // A null cell adds nothing, but the tab after it is still appended, so
                            // the column count stays the same on every line.
                            if (c[i] != null)
                            {
                                // The type is compared exactly. Boxed float, double and decimal
                                // values get digit grouping and up to eight decimals, so 1234.5
                                // becomes "1,234.5" and 5 becomes "5". Any other type is appended
                                // with its own ToString.
                                if (c[i].GetType() == typeof(float))
                                    sb.Append(((float)c[i]).ToString("#,###,###,###,##0.########"));
                                else if (c[i].GetType() == typeof(double))
                                    sb.Append(((double)c[i]).ToString("#,###,###,###,##0.########"));
                                else if (c[i].GetType() == typeof(decimal))
                                    sb.Append(((decimal)c[i]).ToString("#,###,###,###,##0.########"));
                                else
                                    sb.Append(c[i]);
                            }

                            sb.Append("\t");
                        }
                    }
                    else
                    {
                        sb.Append(GridSymbols.Cols["SYMBOL"][i]);
                    }

                    sb.Append("\r\n");
                }

                // A drag takes only the SYMBOL cell of each row, whether or not that column is
                // visible.
                if (!ForCOPY)
                {
                    sb.Append(GridSymbols.Cols["SYMBOL"][i]);
                    sb.Append("\r\n");
                }
            }

            // Returns null when the loop body never ran, so there is no data object to drag or
            // copy.
            if (!found)
                return null;

            // The text is stored through both SetData and SetText in the Text format. When no text
            // was built, an empty data object is returned.
            if (sb.Length > 0)
            {
                retValue.SetData(DataFormats.Text, sb.ToString());
                retValue.SetText(sb.ToString(), System.Windows.Forms.TextDataFormat.Text);
            }

            return (retValue);
        }

        void Grid_MouseEnter(object sender, EventArgs e)
        {
            DDManager.OnGridMouseEnter(sender, e);
        }

        public void Grid_DragLeave(object sender, EventArgs e)
        {
            DDManager.OnGridDragLeave(sender, e);
        }

        private void Grid_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            DDManager.OnGiveFeedback(sender, e);
        }

        private void Grid_AfterRowColChange(object sender, RangeEventArgs e)
        {
            // Only a selection of exactly one row, below the fixed rows, loads a page. A multi-row
            // selection, such as one made with Ctrl+A, leaves the browser as it is.
            if (e.NewRange.TopRow == e.NewRange.BottomRow && e.NewRange.BottomRow >= GridSymbols.Rows.Fixed)
            {
                SelectRow(e.NewRange.TopRow);
            }
        }

        /// <summary>
        /// The symbol is read from column 0 of the row, and a null cell does nothing. Tab 1 loads a
        /// news URL and tab 2 a filings URL. On any other tab the scroll flag is still set without
        /// navigating, so the next navigation that completes will scroll.
        /// </summary>
        private void SelectRow(int rowIndex)
        {
            string symbol = GridSymbols[rowIndex, 0]?.ToString();

            if (symbol != null)
            {
                webPageScrollDown = true;
                switch (Tabs.SelectedIndex)
                {
                    // News
                    case 1:
                        this.Browser.URL = BuildURLDocohNews(symbol);
                        break;

                    // Filings
                    case 2:
                        this.Browser.URL = BuildURLDocohFilings(symbol);
                        break;
                }
            }
        }

        string backupNewsText = null;
        string backupFilingsText = null;
        DataTable backupNewsTable = null;
        DataTable backupFilingsTable = null;

        bool ignoreNumScrollUnitsChange = false;
    }
}
