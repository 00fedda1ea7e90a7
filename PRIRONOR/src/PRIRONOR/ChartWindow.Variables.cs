using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Charting;
using PRIRONOR.Shared;
using PRIRONOR.Trading;
using Steema.TeeChart;

namespace PRIRONOR
{
    // 1. ChartWindow class and instance variable definitions
    public partial class ChartWindow
    {
        #region Data and panes
        private readonly MTLayoutChart _layout;
        /// <summary>
        /// The chart's data; null until the window has loaded.
        /// </summary>
        private ChartDataObject ChartData { get; set; }
        /// <summary>
        /// The panes: the main price pane first, then the indicator panes.
        /// </summary>
        private ChartPaneList Charts { get; set; }
        public TChart TheBaseChart => Charts?[0].TheChart ?? mainChart;
        /// <summary>
        /// The chart a drawing or zoom started on.
        /// </summary>
        public TChart MouseActionChart { get; set; }
        public TChart DragScrollChart { get; set; }
        public MTChartType ChartType => ChartData?.ChartType ?? MTChartType.Candle;
        /// <summary>
        /// Bars shorter than a day (or of ticks); else the chart is of daily bars (Historical).
        /// </summary>
        public bool Intraday => ChartData == null || ChartData.CandleTicks > 0 || ChartData.CandleSize < TimeSpan.TicksPerDay;
        public bool Historical => !Intraday;
        public bool IsLineChart { get; set; }
        /// <summary>
        /// Whether the price axis is drawn upside down.
        /// </summary>
        public bool IsInverted { get; set; }
        public bool IsCryptoCurrency => MTSymbolContract.GetSymbolType(StrSymbol) == SymbolType.Crypto;
        public bool IsOptionable
        {
            get
            {
                var type = MTSymbolContract.GetSymbolType(StrSymbol);
                return type == SymbolType.Equity || type == SymbolType.ETF || type == SymbolType.Index;
            }
        }
        public int ScrollBarCounter { get; set; }
        public ChartAxisParams AxisParams { get; } = new ChartAxisParams();
        /// <summary>
        /// How many bars the window shows at a time.
        /// </summary>
        private int VisibleBars { get; set; } = 60;
        #endregion

        #region Trace
        private bool _tracing;
        private int _overlayPane = -1;
        /// <summary>
        /// Whether the trace is on. While a pane's overlay is painted it is true only for the pane
        /// being traced, so the other panes paint no trace box.
        /// </summary>
        public bool Tracing => _tracing && (_overlayPane < 0 || _overlayPane == TraceChartIndex);
        /// <summary>
        /// The trace follows the pointer's pixel instead of the bars while Alt is held.
        /// </summary>
        public bool TraceFreestyle => AltPressed;
        /// <summary>
        /// A point of the drawing being edited is moved, so its ends get their time boxes.
        /// </summary>
        public bool NeedDrawFreeStyle => IsDrawingItem && DrawingItem != null && DrawingItemPoint >= 0 && DrawingItemPoint < DrawingItem.RelevantCoords;
        public bool IsTraceFrozen { get; set; }
        /// <summary>
        /// The trace shows whenever the mouse is on the chart (else only while Shift is held).
        /// </summary>
        public bool TraceShowAlways { get; set; }
        public bool TraceShowManual { get; set; }
        public int TraceX { get; set; }
        public int TraceY { get; set; }
        /// <summary>
        /// The bar under the trace; -1 for none.
        /// </summary>
        private int TraceIndex { get; set; } = -1;
        /// <summary>
        /// The last tick of the bar under the trace.
        /// </summary>
        public int TracePointIndex
        {
            get
            {
                if (ChartData == null || TraceIndex < 0 || TraceIndex >= ChartData.ChartCandles.Count) return -1;
                int ticks = 0;
                for (int i = 0; i <= TraceIndex; i++) ticks += ChartData.ChartCandles[i].NumTicks;
                return ticks - 1;
            }
        }
        /// <summary>
        /// The pane the trace is on.
        /// </summary>
        private int TraceChartIndex { get; set; }
        private ChartBoxBase TraceDragBox { get; } = new ChartBoxBase(ChartDragItemType.TraceBox);
        public IEnumerable<ChartBoxBase> DragBoxes => new[] { TraceDragBox };
        public int MinBoxWidth = 110;
        public int MinBoxHeight = 40;
        /// <summary>
        /// The trace link group's colour; 0 for none.
        /// </summary>
        public int TraceLinkColor { get; set; }
        private bool WindowIsTraceActivated { get; set; }
        /// <summary>
        /// Where the trace lines are painted; -1 for none.
        /// </summary>
        private int OverlayVertLineX = -1;
        private int OverlayHorizLineY = -1;
        /// <summary>
        /// The time conversion caches (see TimeConvert.UTCToLocal).
        /// </summary>
        public int OverlayTimeIndex;
        public int DataUpdateConvertIndex;
        private Font OverFontBold = new Font("Arial", 8f, FontStyle.Bold);
        private Font OverFontNormal = new Font("Arial", 8f);
        private Brush OverFontBrush = Brushes.Black;
        private Brush OverBackBrush = new SolidBrush(Color.FromArgb(255, 255, 225));
        private Pen OverBackPen = Pens.DimGray;
        #endregion

        #region Mouse
        private Point MouseXY { get; set; }
        public bool MouseOnChart { get; set; }
        public int MouseTraceIndex { get; set; } = -1;
        /// <summary>
        /// The pane whose chart shows the chart cursor.
        /// </summary>
        public int CursorChart { get; set; }
        public int prevmousemovex = -1;
        public int prevmousemovey = -1;
        public bool prevAltPressed;
        /// <summary>
        /// Where the mouse went down last.
        /// </summary>
        public int[] LastMouseDown = new int[2];
        private bool DragScrolling { get; set; }
        public int DragScrollStartPixX;
        public double DragScrollStartPos;
        public double DragScrollSpan;
        private bool IsAxisDragging { get; set; }
        public bool PendingAxisDragging { get; set; }
        public Point AxisDraggingPoint { get; set; }
        public Rectangle AxisDraggerRect;
        public bool MouseOverAxisDragger { get; set; }
        public bool MouseOverAxis { get; set; }
        public Rectangle MouseOverAxisRect { get; set; }
        private bool DragZooming { get; set; }
        private ChartXY ZoomStart;
        private ChartXY ZoomEnd;
        /// <summary>
        /// The box around the mouse-down point that the mouse must leave before a drag starts.
        /// </summary>
        public Rectangle DragRect;
        /// <summary>
        /// The anchor column's pixel; int.MinValue for none.
        /// </summary>
        public int AnchorXPos = int.MinValue;
        public int AnchorShowingX { get; set; } = int.MinValue;
        public int AnchorShowingY { get; set; }
        #endregion

        #region Drawing items
        /// <summary>
        /// The drawing being made or edited (a copy of its pane's item); null for none.
        /// </summary>
        private ChartDrawItem DrawingItem { get; set; }
        private bool IsDrawingItem { get; set; }
        public bool PendingDrawingItem { get; set; }
        /// <summary>
        /// The point of the drawing being moved: 5 moves the whole item, 10 rotates it.
        /// </summary>
        private int DrawingItemPoint;
        /// <summary>
        /// The drawing's index in its pane; -1 while it is being made.
        /// </summary>
        public int DrawingItemNum = -1;
        public int DrawingItemSelectedChartNum { get; set; }
        public Point DrawingItemStartPoint;
        public float DrawingItemStartAngle;
        public DrawItemFlags DrawingItemOrigFlags;
        public int DrawingItemStartIndex;
        public int DrawingItemEndIndex;
        public bool DrawSnapToCandles;
        public bool DraggingHorizontalLine => IsDrawingItem && DrawingItem is ChartDrawItem_Line && DrawingItem.PixelCoord[0].Y == DrawingItem.PixelCoord[1].Y;
        public bool DraggingNonHorizontalLine => IsDrawingItem && DrawingItem is ChartDrawItem_Line && DrawingItemPoint == 5 && !DraggingHorizontalLine;
        /// <summary>
        /// The drawing is a strike line with alerts on it.
        /// </summary>
        public bool SelectedDrawAlert { get; set; }
        public bool HasRiskRewardHover { get; set; }
        #endregion

        #region Alerts, beads, interest tree
        private DisplayedAlertList DisplayedAlerts { get; } = new DisplayedAlertList();
        public ChartPriceAlert DraggingAlert { get; set; }
        public double DraggingAlertStartPrice;
        public int DraggingAlertStartY;
        public bool ShowAnnotations = true;
        public bool ShowTradeBeads;
        public List<TradeBead> TradeBeads { get; } = new List<TradeBead>();
        /// <summary>
        /// The bead being dragged; -1 for none.
        /// </summary>
        public int DraggingBead = -1;
        public int BeadStartDragY;
        public double CurrentTradeBeadDragPrice { get; set; }
        public int CurrentTradeBead = -1;
        public int BeadAreaUnderMouse = -1;
        public bool BeadArrowUnderMouse;
        public int CurrentTradeBeadLineClick;
        public bool ShowInterestTree;
        public int InterestTreeNumRect;
        public InterestTreeRect[] InterestTreeTouch = new InterestTreeRect[0];
        public Tuple<double, bool> InterestTreeHighlighted { get; set; } = new Tuple<double, bool>(0, false);
        #endregion

        #region Trading capsules
        /// <summary>
        /// The chart's order and position capsules.
        /// </summary>
        private ChartTradeCapsules Capsules { get; } = new ChartTradeCapsules();
        private ChartDragItemType Dragging { get; set; }
        public Rectangle DraggingRectangle { get; set; }
        public Point DraggingStart { get; set; }
        public bool IsDraggingCapsulePlacement;
        public bool PlacingOrderDraggingCapsule;
        public bool PlacingOrderDraggingStopLimitPrice;
        public int PlacingOrderDragIndex { get; set; } = -1;
        public string PlacingOrderDragID;
        public double PlacingOrderDraggingMaxPrice { get; set; }
        public double PlacingOrderDraggingMinPrice { get; set; }
        public TradeTicketSettings CurrentTradeTicketSettings { get; } = new TradeTicketSettings();
        /// <summary>
        /// Whether the price axis takes in the order capsules' and the position capsules' prices.
        /// </summary>
        public bool TradeAdjustScaleTrans = true;
        public bool TradeAdjustScalePos = true;
        /// <summary>
        /// The moves since an order capsule was placed (5 and more: none was just placed).
        /// </summary>
        public int TradeJustPlaced { get; set; } = 5;
        /// <summary>
        /// A price that the next mouse move takes instead of the pointer's; 0 for none.
        /// </summary>
        public double ForceMouseMovePrice { get; set; }
        public Point OldMouseXY;
        public long _lastPosCapsuleXPos;
        public int PositionXPixPos { get; set; }
        public bool PositionWasSet { get; set; }
        public TradeCapsule CapUnderMouse { get; set; }
        /// <summary>
        /// Which price line of the capsule under the mouse: 0 the first, 1 the second.
        /// </summary>
        public int CapPriceUnderMouse { get; set; }
        public int PriceUnderMouseY { get; set; }
        public bool TradeShowPos = true;
        public bool TradeShowFilledTrans = true;
        private List<FillMarker> ShowFills { get; } = new List<FillMarker>();
        public BorrowInfo Borrow { get; } = new BorrowInfo();
        #endregion

        #region Cursors
        public Cursor SetToCursor;
        /// <summary>
        /// A cursor shown while Shift is held; Cursors.No for none.
        /// </summary>
        public Cursor OverrideCursor { get; set; } = Cursors.No;
        public Cursor GeneralChartCursor = Cursors.Cross;
        public Cursor HandGrabCursor = Cursors.SizeAll;
        public Cursor CopyCursor = Cursors.UpArrow;
        public Cursor DrawCursor = Cursors.Cross;
        public Cursor BuyCursor = Cursors.PanNorth;
        public Cursor SellCursor = Cursors.PanSouth;
        /// <summary>
        /// An invisible cursor: a cursor file of one 32x32 image (its header, then 1 bit a pixel)
        /// whose mask is all transparent.
        /// </summary>
        public Cursor EmptyCursor = new Cursor(new System.IO.MemoryStream(new byte[] { 0, 0, 2, 0, 1, 0, 32, 32, 0, 0, 0, 0, 0, 0, 48, 1, 0, 0, 22, 0, 0, 0, 40, 0, 0, 0, 32, 0, 0, 0, 64, 0, 0, 0, 1, 0, 1, 0 }
            .Concat(new byte[24 + 8 + 128]).Concat(Enumerable.Repeat((byte)255, 128)).ToArray()));
        private Cursor _chartCursor = Cursors.Default;
        /// <summary>
        /// The cursor of the chart of pane CursorChart.
        /// </summary>
        public Cursor ChartCursor
        {
            get { return _chartCursor; }
            set
            {
                _chartCursor = value;
                if (Charts != null && CursorChart >= 0 && CursorChart < Charts.Count) Charts[CursorChart].TheChart.Cursor = value;
            }
        }
        #endregion

        #region Tooltips
        /// <summary>
        /// The hint showing; null or empty for none.
        /// </summary>
        private string tipshown;
        public string HintToShow { get; set; }
        public Rectangle HintRect { get; set; }
        public Control HintControl { get; set; }
        public int HintDelay = 500;
        public int HintDuration = 3000;
        /// <summary>
        /// The hint goes above and right of its rectangle, else below it.
        /// </summary>
        public bool HintUpRight;
        public List<Image> HintImages;
        public List<string> HintCandlePatterns;
        public bool HatchHintShown;
        public bool InfoDataShown;
        public bool LastInInfo { get; set; }
        public Rectangle MoreOnTopRect, MoreOnBotRect;
        public string MoreOnTopHint, MoreOnBotHint;
        /// <summary>
        /// The legend under the mouse: an indicator's index, -1 none, -99 the news box, -98 the
        /// borrow or halt box; on pane MouseOverLegendChartNum (-100 none).
        /// </summary>
        private int MouseOverLegend = -1;
        public int MouseOverLegendChartNum = -100;
        public bool MouseInLegend { get; set; }
        public bool PriceToolTipShown { get; set; }
        public object LastPriceTooltipSender { get; set; }
        #endregion
    }
}
