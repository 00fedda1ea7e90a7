/*
 * Runs the dashboard's tabs. The sources list is rebuilt each time its tab is shown, whether by
 * SelectTab or by the user. The locate test button is visible only to core developers.
 */
using System;

namespace PRIRONOR
{
    public partial class DashboardUC
    {
        public DashboardUC()
        {
            InitializeComponent();
            btnHtbLocateTest.Visible = MTSettings.IsCoreDeveloper;
        }

        /// <summary>
        /// Brings the page to the front; the sources page is filled anew.
        /// </summary>
        public void SelectTab(DashboardTab tab)
        {
            // The enum value is used as the tab index, so DashboardTab values must follow the
            // order of the tabs.
            tabControl.SelectedIndex = (int)tab;
            // If the Sources tab is already selected, the index does not change and no event
            // fires, so the list is refreshed here.
            if (tab == DashboardTab.Sources)
                RefreshSources();
        }

        /// <summary>
        /// Fills the sources page with the names of the app's sites.
        /// </summary>
        public void RefreshSources()
        {
            lstSources.BeginUpdate();
            try
            {
                lstSources.Items.Clear();
                // With no current app, the list is left empty.
                if (MTSettings.CurrentApp != null)
                {
                    foreach (var site in MTSettings.CurrentApp.GetSiteList(PRIRONOR.Shared.StreamerSymbolSubType.None))
                        lstSources.Items.Add(site.Name);
                }
            }
            finally
            {
                lstSources.EndUpdate();
            }
        }

        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl.SelectedTab == tabSources)
                RefreshSources();
        }

        private void btnHtbLocateTest_Click(object sender, EventArgs e)
        {
            // The owner is passed as null when the parent form is not an MTDashboard.
            ShowHtbLocateTestDialog(ParentForm as MTDashboard, null);
        }
    }
}
