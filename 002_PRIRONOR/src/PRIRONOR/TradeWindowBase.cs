using System;
using System.Windows.Forms;
using PRIRONOR.Config;

namespace PRIRONOR
{
	/// <summary>
	/// The base of the windows that trade a symbol (the chart and Level II windows): whether the
	/// window has loaded, whether it is the active one, and the modifier keys held.
	/// </summary>
	public class TradeWindowBase : MTContentWindow
	{
		public TradeWindowBase()
		{
		}

		public TradeWindowBase(MTLayoutBase layout) : base(layout)
		{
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
