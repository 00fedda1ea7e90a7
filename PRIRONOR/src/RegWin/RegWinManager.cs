using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace PRIRONOR.RegWin
{
	/// <summary>
	/// Keeps track of the program's windows as they register on creation.
	/// </summary>
	public static class RegWinManager
	{
		/// <summary>
		/// When set, each window registering writes the stack that created it to the log, to find
		/// where a window was opened from.
		/// </summary>
		public static bool ShowStackTraceOnRegisterWindow { get; set; }

		/// <summary>
		/// Called by each MTManagedWindow when it is created.
		/// </summary>
		internal static void RegisterWindow(Form window)
		{
			if (ShowStackTraceOnRegisterWindow)
				Trace.WriteLine($"REGWIN: {window.GetType().Name} registered{Environment.NewLine}{Environment.StackTrace}");
		}
	}
}
