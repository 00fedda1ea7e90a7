// Stand-in for the ComponentOne Command library's docking tab (C1.Win.C1Command), a paid WinForms
// library that no package registry serves: the plain WinForms tab control with its change events.
using System;
using System.Windows.Forms;

namespace C1.Win.C1Command
{
	/// <summary>
	/// A tab control whose pages are C1DockingTabPages.
	/// </summary>
	public class C1DockingTab : TabControl
	{
		/// <summary>Raised before another tab is selected.</summary>
		public event EventHandler<SelectedIndexChangingEventArgs> SelectedIndexChanging;
		/// <summary>Raised after another tab was selected.</summary>
		public event EventHandler SelectedTabChanged;

		protected override void OnSelecting(TabControlCancelEventArgs e)
		{
			if (e.Action == TabControlAction.Selecting)
				SelectedIndexChanging?.Invoke(this, new SelectedIndexChangingEventArgs());
			base.OnSelecting(e);
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			SelectedTabChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
