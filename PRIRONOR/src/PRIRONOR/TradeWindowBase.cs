using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PRIRONOR.Config;
using PRIRONOR.Trading;

namespace PRIRONOR
{
	/// <summary>
	/// The base of the windows that trade a symbol (the chart and Level II windows): whether the
	/// window has loaded, whether it is the active one, the modifier keys held, and the trading
	/// account it is linked to.
	/// </summary>
	public class TradeWindowBase : MTContentWindow
	{
		/// <summary>
		/// The colours that tell the accounts apart.
		/// </summary>
		private static readonly Color[] AccountColors = { Color.RoyalBlue, Color.DarkOrange, Color.SeaGreen, Color.MediumOrchid, Color.Goldenrod, Color.Crimson };
		private string _accountKey;
		private Color _borderColor = Color.Empty;
		protected bool _tradingEnabled;

		public TradeWindowBase()
		{
		}

		public TradeWindowBase(MTLayoutBase layout) : base(layout)
		{
			AccountKey = (layout as MTLayoutTradeBase)?.AccountKey;
		}

		/// <summary>
		/// True once the window has loaded its data; before that it ignores the mouse.
		/// </summary>
		public bool IsLoaded { get; protected set; }

		/// <summary>
		/// Whether the window is the active one; follows the window's activation.
		/// </summary>
		public virtual bool IsActive { get; set; }

		public bool AltPressed => (ModifierKeys & Keys.Alt) == Keys.Alt;

		public bool ShiftPressed => (ModifierKeys & Keys.Shift) == Keys.Shift;

		public bool ControlPressed => (ModifierKeys & Keys.Control) == Keys.Control;

		/// <summary>
		/// The window's symbol as text; empty for none.
		/// </summary>
		public string StrSymbol => Symbol?.Symbol ?? "";

		/// <summary>
		/// The key ("STREAMERID:ACCOUNTID") of the trading account the window trades in; the
		/// window trades when it has one.
		/// </summary>
		public string AccountKey
		{
			get { return _accountKey; }
			set
			{
				_accountKey = value;
				_tradingEnabled = !string.IsNullOrEmpty(value);
			}
		}

		public TradeAccount Account => new TradeAccount(AccountKey);

		public bool TradingEnabled => _tradingEnabled;

		/// <summary>
		/// The order the window's ticket last built.
		/// </summary>
		public Order CurrentOrder { get; set; }

		/// <summary>
		/// The colour of the frame around the window (its account's colour); Empty for none.
		/// </summary>
		public Color BorderColor
		{
			get { return _borderColor; }
			set
			{
				_borderColor = value;
				Padding = new Padding(value.IsEmpty ? 0 : 2);
				Invalidate();
			}
		}

		/// <summary>
		/// The colour of an account, the same on every run; Empty for none.
		/// </summary>
		protected Color GetAccountKeyColor(string accountKey)
		{
			if (string.IsNullOrEmpty(accountKey)) return Color.Empty;
			return AccountColors[accountKey.Sum(c => c) % AccountColors.Length];
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (_borderColor.IsEmpty) return;
			using (var pen = new Pen(_borderColor, 2))
				e.Graphics.DrawRectangle(pen, 1, 1, ClientSize.Width - 2, ClientSize.Height - 2);
		}

		protected override void OnActivated(EventArgs e)
		{
			IsActive = true;
			base.OnActivated(e);
		}

		protected override void OnDeactivate(EventArgs e)
		{
			IsActive = false;
			base.OnDeactivate(e);
		}
	}
}
