using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using C1.Win.C1List;
using PRIRONOR.Shared;

namespace PRIRONOR.Trading
{
	/// <summary>
	/// A trade ticket: the order type, quantity, limit price, display size and time in force of
	/// an order for its window's symbol and account, and the Buy and Sell buttons that send it.
	/// </summary>
	public class TradeTicketBaseUC : UserControl
	{
		/// <summary>
		/// The keys a trading window passes on to its ticket when TRADE_SepNumKeysForPriceQTY is set:
		/// the digits above the letters type the quantity, the keypad's the price.
		/// </summary>
		public static readonly HashSet<Keys> tradeForwardAllKeys = new HashSet<Keys>
		{
			Keys.D0, Keys.D1, Keys.D2, Keys.D3, Keys.D4, Keys.D5, Keys.D6, Keys.D7, Keys.D8, Keys.D9,
			Keys.NumPad0, Keys.NumPad1, Keys.NumPad2, Keys.NumPad3, Keys.NumPad4, Keys.NumPad5, Keys.NumPad6, Keys.NumPad7, Keys.NumPad8, Keys.NumPad9, Keys.Decimal,
		};

		protected readonly FlowLayoutPanel flow = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = true };
		protected readonly C1Combo cbOrderType = new C1Combo { Width = 70, DropDownStyle = ComboBoxStyle.DropDownList };
		protected readonly MTNumericEdit numQty = new MTNumericEdit { Width = 70, Maximum = 1000000, Value = 100, Name = "numQty" };
		protected readonly MTNumericEdit numPrice = new MTNumericEdit { Width = 80, Maximum = 1000000, DecimalPlaces = 2, Name = "numPrice" };
		protected readonly Label lblDisplay = new Label { Text = "Disp", AutoSize = true, Margin = new Padding(3, 6, 0, 0) };
		protected readonly MTNumericEdit numDisplay = new MTNumericEdit { Width = 60, Maximum = 1000000, Name = "numDisplay" };
		protected readonly C1Combo cbTIF = new C1Combo { Width = 55, DropDownStyle = ComboBoxStyle.DropDownList };
		protected readonly Button btBuy = new Button { Text = "Buy", Width = 50, FlatStyle = FlatStyle.Flat };
		protected readonly Button btSell = new Button { Text = "Sell", Width = 50, FlatStyle = FlatStyle.Flat };

		public TradeTicketBaseUC()
		{
			cbOrderType.Items.AddRange(new object[] { "Limit", "Market" });
			cbOrderType.SelectedIndex = 0;
			cbOrderType.SelectedIndexChanged += (s, e) => numPrice.Enabled = OrderType == TradeOrderType.LMT;
			numPrice.SetCustomIncrement(0.01m);
			cbTIF.Items.AddRange(Enum.GetNames(typeof(OrderTimeInForce)));
			cbTIF.SelectedIndex = 0;
			foreach (MTNumericEdit edit in new[] { numQty, numPrice, numDisplay })
			{
				edit.Enter += (s, e) => SetInNumTextEdit(true);
				edit.Leave += (s, e) => SetInNumTextEdit(false);
			}
			btBuy.Click += (s, e) => { Action = TradeAction.BUY; SendOrder(null); };
			btSell.Click += (s, e) => { Action = TradeAction.SELL; SendOrder(null); };
			flow.Controls.AddRange(new Control[] { cbOrderType, numQty, numPrice, lblDisplay, numDisplay, cbTIF, btBuy, btSell });
			Controls.Add(flow);
			SetColorTradeButtons();
		}

		/// <summary>
		/// The window the ticket trades for.
		/// </summary>
		public ITradeTicketParent TicketParent { get; set; }

		/// <summary>
		/// When the ticket last took a key.
		/// </summary>
		public DateTime LastKeyPress { get; private set; }

		/// <summary>
		/// The side of the order: the button last pressed, or the one a pasted order names.
		/// </summary>
		public TradeAction Action { get; set; }

		public decimal Quantity
		{
			get { return numQty.Value; }
			set { numQty.Value = Math.Max(numQty.Minimum, Math.Min(numQty.Maximum, value)); }
		}

		public TradeOrderType OrderType
		{
			get { return cbOrderType.SelectedIndex == 1 ? TradeOrderType.MKT : TradeOrderType.LMT; }
			set { cbOrderType.SelectedIndex = value == TradeOrderType.MKT ? 1 : 0; }
		}

		public decimal LimitPrice
		{
			get { return numPrice.Value; }
			set { numPrice.Value = Math.Max(numPrice.Minimum, Math.Min(numPrice.Maximum, value)); }
		}

		public decimal DisplaySize
		{
			get { return numDisplay.Value; }
			set { numDisplay.Value = Math.Max(numDisplay.Minimum, Math.Min(numDisplay.Maximum, value)); }
		}

		public string TIF
		{
			get { return cbTIF.Text; }
			set { cbTIF.SelectedIndex = Math.Max(0, cbTIF.FindStringExact(value)); }
		}

		/// <summary>
		/// While a number of the ticket is being edited, its window leaves typed keys to it.
		/// </summary>
		private void SetInNumTextEdit(bool editing)
		{
			if (FindForm() is MTContentWindow window) window.InNumTextEdit = editing;
		}

		/// <summary>
		/// Buy in green, Sell in red.
		/// </summary>
		public void SetColorTradeButtons()
		{
			btBuy.BackColor = Color.SeaGreen;
			btSell.BackColor = Color.Firebrick;
			btBuy.ForeColor = btSell.ForeColor = Color.White;
		}

		/// <summary>
		/// Shows the display size when the window asks for it.
		/// </summary>
		public void UpdateDisplaySize()
		{
			lblDisplay.Visible = numDisplay.Visible = TicketParent?.ShowDisplaySize == true;
		}

		/// <summary>
		/// A key the window passes on: a digit above the letters starts a new quantity, a keypad
		/// digit or point a new limit price.
		/// </summary>
		public bool PublicProcessCmdKey(ref Message msg, Keys keyData)
		{
			return ProcessCmdKey(ref msg, keyData);
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			LastKeyPress = DateTime.Now;
			if (tradeForwardAllKeys.Contains(keyData) && !(ActiveControl is MTNumericEdit))
			{
				MTNumericEdit edit = keyData >= Keys.D0 && keyData <= Keys.D9 ? numQty : numPrice;
				edit.Focus();
				edit.Text = keyData == Keys.Decimal ? "0." : PRIRONOR.Util.WinAPI.VirtualKeyToChar(keyData);
				edit.Select(edit.Text.Length, 0);
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Builds the ticket's order into the window's CurrentOrder: for a saved order (a Hot
		/// Button) without the symbol and account, which the window gives it when it runs.
		/// </summary>
		public void BuildOrder(bool forSavedOrder)
		{
			var order = new Order { CommandType = TradeCommandType.New };
			if (!forSavedOrder)
			{
				order.SetSymbol(TicketParent.StrSymbol);
				order.TargetAccountID = MTTradeManager.GetAccountIDFromKey(TicketParent.AccountKey);
			}
			order.Legs.Add(new TradeLeg
			{
				Symbol = order.Symbol,
				Action = Action,
				Quantity = Quantity,
				OrderType = OrderType,
				LimitPrice = OrderType == TradeOrderType.LMT ? LimitPrice : 0,
				DisplaySize = numDisplay.Visible ? DisplaySize : 0,
				TIF = TIF,
			});
			TicketParent.CurrentOrder = order;
		}

		/// <summary>
		/// Names a Hot Button made from the ticket after its order ("Buy 100 LMT").
		/// </summary>
		public void UpdateSavedOrder(MTHotkeyRec key)
		{
			key.ShortDesc = $"{(Action == TradeAction.BUY ? "Buy" : "Sell")} {Quantity} {OrderType}";
		}

		/// <summary>
		/// Sends the ticket's order through the account's trading streamer; reqID, when given,
		/// goes with it. False (and a message) when the account has no streamer.
		/// </summary>
		public bool SendOrder(string reqID)
		{
			BuildOrder(false);
			Streamer.Streamer streamer = MTTradeManager.Current.GetTradeStreamer(TicketParent.AccountKey, false, false);
			if (streamer == null)
			{
				(FindForm() as MTContentWindow)?.ErrorTooltipShow($"The account {TicketParent.AccountKey} is not connected", 0);
				return false;
			}
			TicketParent.CurrentOrder.APIReqID = reqID;
			streamer.TradeSendCommand(TicketParent.CurrentOrder);
			return true;
		}
	}
}
