// Stand-in for the ComponentOne SplitContainer library (C1.Win.C1SplitContainer), a paid WinForms
// library that no package registry serves: a container of docked panels with a splitter after each.
using System.Collections.Generic;
using System.Windows.Forms;

namespace C1.Win.C1SplitContainer
{
	/// <summary>
	/// Lays its Panels out in order, each docked to the side its Dock names with a splitter after
	/// it to resize it; the panel docked Fill takes what is left.
	/// </summary>
	public class C1SplitContainer : Panel
	{
		bool _arranging;

		public C1SplitContainer()
		{
			Panels = new SplitterPanelCollection(this);
		}

		public SplitterPanelCollection Panels { get; }

		/// <summary>
		/// Rebuilds the children: the side panels in order, each followed by its splitter, and the
		/// Fill panels last. WinForms docks the last child first, so they are added in reverse.
		/// </summary>
		internal void Arrange()
		{
			if (_arranging)
				return;
			_arranging = true;
			SuspendLayout();

			List<Control> order = new List<Control>();
			foreach (C1SplitterPanel panel in Panels)
			{
				if (panel.Dock == DockStyle.Fill || panel.Dock == DockStyle.None)
					continue;
				order.Add(panel);
				order.Add(new Splitter { Dock = panel.Dock });
			}
			foreach (C1SplitterPanel panel in Panels)
			{
				if (panel.Dock == DockStyle.Fill || panel.Dock == DockStyle.None)
					order.Add(panel);
			}

			Control[] children = new Control[Controls.Count];
			Controls.CopyTo(children, 0);
			foreach (Control old in children)
			{
				Controls.Remove(old);
				if (old is Splitter)
					old.Dispose();
			}
			for (int i = order.Count - 1; i >= 0; i--)
				Controls.Add(order[i]);

			ResumeLayout(true);
			_arranging = false;
		}
	}
}
