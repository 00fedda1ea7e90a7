// Stand-in for the ComponentOne C1Ribbon library (C1.Win.C1Ribbon), a paid WinForms library that
// no package registry serves. It holds only what the program uses.
using System;

namespace C1.Win.C1Ribbon
{
	/// <summary>
	/// A button that drops down its Items; DropDown is raised first, so they can be filled then.
	/// </summary>
	public class RibbonMenu : RibbonItem
	{
		public RibbonMenu()
		{
			Items = new RibbonItemCollection(this);
		}

		public RibbonItemCollection Items { get; }

		public event EventHandler DropDown;

		internal void OnDropDown()
		{
			DropDown?.Invoke(this, EventArgs.Empty);
		}
	}
}
