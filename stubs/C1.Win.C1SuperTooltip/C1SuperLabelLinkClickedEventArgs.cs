// Stand-in for the ComponentOne C1SuperTooltip library (C1.Win.C1SuperTooltip), a paid WinForms
// library that no package registry serves. It holds only what the program uses.
using System;

namespace C1.Win.C1SuperTooltip
{
	/// <summary>
	/// The data of a click on a link in a C1 super label or tooltip: the link's target.
	/// </summary>
	public class C1SuperLabelLinkClickedEventArgs : EventArgs
	{
		public C1SuperLabelLinkClickedEventArgs(string href)
		{
			HRef = href;
		}

		/// <summary>
		/// The href of the clicked link.
		/// </summary>
		public string HRef { get; }
	}
}
