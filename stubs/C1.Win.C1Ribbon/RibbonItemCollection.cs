// Stand-in for the ComponentOne C1Ribbon library (C1.Win.C1Ribbon), a paid WinForms library that
// no package registry serves. It holds only what the program uses.
using System.Collections.ObjectModel;

namespace C1.Win.C1Ribbon
{
	/// <summary>
	/// The items of a toolbar or a menu; adding one, or clearing them, lays the ribbon out again.
	/// </summary>
	public class RibbonItemCollection : Collection<RibbonItem>
	{
		private readonly object _owner;

		internal RibbonItemCollection(object owner)
		{
			_owner = owner;
		}

		internal C1Ribbon Ribbon => (_owner as RibbonToolBar)?.Ribbon ?? (_owner as RibbonItem)?.Ribbon;

		protected override void InsertItem(int index, RibbonItem item)
		{
			item.Parent = this;
			base.InsertItem(index, item);
			Ribbon?.Relayout();
		}

		protected override void ClearItems()
		{
			foreach (RibbonItem item in this) item.Parent = null;
			base.ClearItems();
			Ribbon?.Relayout();
		}
	}
}
