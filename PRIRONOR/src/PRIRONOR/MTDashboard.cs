using PRIRONOR.RegWin;

namespace PRIRONOR
{
	/// <summary>
	/// The program's main window, the dashboard.
	/// </summary>
	public partial class MTDashboard : MTManagedWindow
	{
		public MTDashboard()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Brings the page of the dashboard to the front.
		/// </summary>
		public void ShowTab(DashboardTab tab)
		{
			dashboardUC.SelectTab(tab);
		}
	}
}
