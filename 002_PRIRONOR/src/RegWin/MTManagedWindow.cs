using System.Windows.Forms;

namespace PRIRONOR.RegWin
{
	/// <summary>
	/// The base of the program's windows. It holds the copies of the developer flags that the
	/// app pushes to the windows, and the lock that start-up work holds while a window is built.
	/// </summary>
	public class MTManagedWindow : Form
	{
		/// <summary>
		/// Copy of MTSettings.IsCoreDeveloper, set by the app whenever that flag changes.
		/// </summary>
		public static bool IsCoreDeveloper { get; set; }

		/// <summary>
		/// Copy of MTSettings.IsDevEnvironment, set by the app.
		/// </summary>
		public static bool IsDevEnvironment { get; set; }

		/// <summary>
		/// Taken while the program is starting up windows (e.g. during the login prompt).
		/// </summary>
		public static readonly object WinStartupLock = new object();

		public MTManagedWindow()
		{
			RegWinManager.RegisterWindow(this);
		}
	}
}
