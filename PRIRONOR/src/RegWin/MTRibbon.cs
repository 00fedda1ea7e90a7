using System;
using System.Windows.Forms;
using C1.Win.C1Ribbon;

namespace PRIRONOR.RegWin
{
	/// <summary>
	/// The ribbon of the program's windows.
	/// </summary>
	public class MTRibbon : C1Ribbon
	{
		private bool _hideAppMenuWithTHR;
		private bool _paintPaused;

		/// <summary>
		/// Hides the application menu together with the ribbon's tab rows, i.e. while it is minimized.
		/// </summary>
		public bool HideAppMenuWithTHR
		{
			get => _hideAppMenuWithTHR;
			set
			{
				_hideAppMenuWithTHR = value;
				UpdateAppMenu();
			}
		}

		/// <summary>
		/// With true the ribbon stops painting until it is next shown, so a window built hidden
		/// does not paint its ribbon before it appears.
		/// </summary>
		public void SetPaintPauseLazy(bool pause)
		{
			_paintPaused = pause;
			if (!pause) Invalidate();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (Visible && _paintPaused) SetPaintPauseLazy(false);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (!_paintPaused) base.OnPaint(e);
		}

		protected override void OnMinimizedChanged(EventArgs e)
		{
			UpdateAppMenu();
			base.OnMinimizedChanged(e);
		}

		private void UpdateAppMenu()
		{
			if (ApplicationMenuHolder != null)
				ApplicationMenuHolder.Visible = !(_hideAppMenuWithTHR && Minimized);
		}
	}
}
