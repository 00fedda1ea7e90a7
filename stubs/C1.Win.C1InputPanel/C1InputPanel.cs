// Stand-in for the ComponentOne InputPanel library (C1.Win.C1InputPanel), a paid WinForms library
// that no package registry serves: a panel that stacks the items added to it and scrolls them.
using System.Windows.Forms;

namespace C1.Win.C1InputPanel
{
	/// <summary>
	/// A panel that lays its items out one under another and scrolls them (scroll bar or mouse
	/// wheel) when they do not fit.
	/// </summary>
	public class C1InputPanel : FlowLayoutPanel
	{
		public C1InputPanel()
		{
			FlowDirection = FlowDirection.TopDown;
			WrapContents = false;
			AutoScroll = true;
		}
	}
}
