// Stand-in for the ComponentOne C1Ribbon library (C1.Win.C1Ribbon), a paid WinForms library that
// no package registry serves. It holds only what the program uses.
using System.ComponentModel;

namespace C1.Win.C1Ribbon
{
	/// <summary>
	/// A row of items on the ribbon; the ribbon's holders (the quick access toolbar, the top,
	/// bottom and configuration toolbars, the application menu) are toolbars.
	/// </summary>
	public class RibbonToolBar : Component
	{
		private bool _visible = true;

		public RibbonToolBar()
		{
			Items = new RibbonItemCollection(this);
		}

		public RibbonItemCollection Items { get; }

		public bool Visible { get => _visible; set { _visible = value; Ribbon?.Relayout(); } }

		internal C1Ribbon Ribbon { get; set; }
	}
}
