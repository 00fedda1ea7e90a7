using System;
using System.Windows.Forms;

namespace PRIRONOR.HelpProvider
{
	/// <summary>
	/// Opens the program's help pages on the vendor's site.
	/// </summary>
	public class HelpSystem
	{
		/// <summary>
		/// The one help system of the program.
		/// </summary>
		public static HelpSystem Current { get; } = new HelpSystem();

		/// <summary>
		/// Opens the help page for the ID (AppURL + "help/" + ID) in the browser. The requesting form
		/// may be null (a link whose control has no form).
		/// </summary>
		/// <returns>true when the page was handed to the browser.</returns>
		public bool ProcessRequestClient(Form form, string helpID)
		{
			string url = MTSettings.AppURL + "help/" + Uri.EscapeDataString(helpID ?? "");
			return MTSettings.CurrentApp != null && MTSettings.CurrentApp.LaunchLink(url);
		}
	}
}
