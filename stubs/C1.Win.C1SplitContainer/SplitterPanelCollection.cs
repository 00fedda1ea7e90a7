// Stand-in for the ComponentOne SplitContainer library (C1.Win.C1SplitContainer), a paid WinForms
// library that no package registry serves: the panels of a split container.
using System.Collections.ObjectModel;

namespace C1.Win.C1SplitContainer
{
	/// <summary>
	/// The panels of a C1SplitContainer, in the order they are laid out; adding one, or a change of
	/// a panel's Dock, lays them out again.
	/// </summary>
	public class SplitterPanelCollection : Collection<C1SplitterPanel>
	{
		readonly C1SplitContainer _owner;

		internal SplitterPanelCollection(C1SplitContainer owner)
		{
			_owner = owner;
		}

		protected override void InsertItem(int index, C1SplitterPanel item)
		{
			base.InsertItem(index, item);
			item.DockChanged += (s, e) => _owner.Arrange();
			_owner.Arrange();
		}
	}
}
