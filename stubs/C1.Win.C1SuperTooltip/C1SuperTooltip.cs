// Stand-in for the ComponentOne C1SuperTooltip library (C1.Win.C1SuperTooltip), a paid WinForms
// library that no package registry serves. It holds only what the program uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Win.C1SuperTooltip
{
	/// <summary>
	/// How the tooltip's background is shaded.
	/// </summary>
	public enum BackgroundGradient
	{
		None,
		Vertical
	}

	/// <summary>
	/// A tooltip that shows a small markup text (table rows, &lt;BR&gt;, links and images by key) in
	/// a popup next to a control, for a given time.
	/// </summary>
	public class C1SuperTooltip : Component
	{
		private SuperTooltipPopup _popup;
		private readonly Timer _hideTimer = new Timer();

		public C1SuperTooltip()
		{
			_hideTimer.Tick += (s, e) => Hide();
		}

		public int InitialDelay { get; set; } = 500;
		public int ReshowDelay { get; set; } = 100;
		public int AutomaticDelay { get; set; } = 500;
		public int AutoPopDelay { get; set; } = 5000;
		public bool UseFading { get; set; } = true;
		/// <summary>
		/// When false the popup ignores the mouse, so its links cannot be clicked.
		/// </summary>
		public bool HitTestVisible { get; set; } = true;
		/// <summary>
		/// Draws the popup as a balloon, with a heavier frame.
		/// </summary>
		public bool IsBalloon { get; set; }
		public bool RoundedCorners { get; set; }
		/// <summary>
		/// The widest the popup gets; longer text wraps at word ends.
		/// </summary>
		public int MaximumWidth { get; set; } = 400;
		public Font Font { get; set; } = Control.DefaultFont;
		public Color BackColor { get; set; } = SystemColors.Info;
		public Color ForeColor { get; set; } = SystemColors.InfoText;
		public BackgroundGradient BackgroundGradient { get; set; } = BackgroundGradient.Vertical;

		/// <summary>
		/// The images the markup names in its &lt;img src="key"&gt; tags.
		/// </summary>
		public Dictionary<string, Image> Images { get; } = new Dictionary<string, Image>();

		/// <summary>
		/// Raised when a link (&lt;a href="..."&gt;) of the shown text is clicked.
		/// </summary>
		public event EventHandler<C1SuperLabelLinkClickedEventArgs> LinkClicked;

		/// <summary>
		/// Shows the markup at location (in the control's client coordinates); after duration ms it
		/// hides again, a duration of zero or less keeps it shown until Hide.
		/// </summary>
		public void Show(string text, Control control, Point location, int duration)
		{
			_hideTimer.Stop();
			if (_popup == null || _popup.IsDisposed)
				_popup = new SuperTooltipPopup(this);
			_popup.SetMarkup(text ?? "");
			_popup.Location = control.PointToScreen(location);
			if (!_popup.Visible)
				_popup.Show();
			_popup.Invalidate();
			if (duration > 0)
			{
				_hideTimer.Interval = duration;
				_hideTimer.Start();
			}
		}

		public void Hide()
		{
			_hideTimer.Stop();
			if (_popup != null && !_popup.IsDisposed)
				_popup.Hide();
		}

		internal void OnLinkClicked(string href)
		{
			LinkClicked?.Invoke(this, new C1SuperLabelLinkClickedEventArgs(href));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_hideTimer.Dispose();
				_popup?.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
