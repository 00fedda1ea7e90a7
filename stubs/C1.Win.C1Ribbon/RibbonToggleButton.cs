// Stand-in for the ComponentOne C1Ribbon library (C1.Win.C1Ribbon), a paid WinForms library that
// no package registry serves. It holds only what the program uses.
using System;

namespace C1.Win.C1Ribbon
{
	/// <summary>
	/// A button that stays pressed: a click toggles Pressed (when CanDepress) and raises Click.
	/// </summary>
	public class RibbonToggleButton : RibbonButton
	{
		private bool _pressed;

		public bool Pressed { get => _pressed; set { _pressed = value; Changed(); } }
		public bool CanDepress { get; set; } = true;
		public bool SelectableInListItem { get; set; }
		public bool CanBeAddedToQat { get; set; } = true;

		protected internal override void OnClick(EventArgs e)
		{
			if (CanDepress) Pressed = !Pressed;
			base.OnClick(e);
		}
	}
}
