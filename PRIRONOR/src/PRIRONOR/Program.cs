using System;
using System.Windows.Forms;

namespace PRIRONOR
{
	static class Program
	{
		/// <summary>
		/// Creates the one App, starts it (log, handlers, stores), asks for the account's login and,
		/// when it succeeds, runs the main window. Cancelling the login ends the program.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			var app = new App(args);
			MTSettings.CurrentApp = app;
			app.Start();
			if (!app.Login())
			{
				app.AppShutdown("Login cancelled", false, false);
				return;
			}
			app.Run();
		}
	}
}
