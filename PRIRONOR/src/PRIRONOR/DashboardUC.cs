/*
 * Builds a sample locate-offer prompt from fixed text and shows it as a non-modal OK/Cancel task
 * dialog owned by the dashboard window.
 */
using PRIRONOR.Config;
using System.Windows.Forms;

namespace PRIRONOR
{
    public partial class DashboardUC : BaseWinEditor, PRIRONOR.Config.IContentWin
    {
        private void ShowHtbLocateTestDialog(MTDashboard MainWin, object state)
        {

            DialogResult dr;
            TaskDialog.TaskDialogParams tdp = new TaskDialog.TaskDialogParams();

            // EventID names this dialog for the Block duplicate-handling setting on the next line.
            tdp.EventID = "DASHBOARDTEST";
            tdp.DuplicateEventHandling = TaskDialog.DupEventAction.Block;
            tdp.Owner = MainWin;
            tdp.Title = string.Format("{0} HTB Locate Result", "HAMMER Lite");
            // The \r\n sequences break the instruction into separate lines, while Content below
            // uses a <BR> tag instead.
            tdp.MainInstruction = "For the request for locating 100 shares of TSLA to short for account 1111111 the offer is:\r\n 0.1 USD per share (total 1 USD). \r\nThe borrow rate for this would be $2. \r\nYou have 5 minutes to accept or decline the offer.";
            tdp.Content = "What would you <BR>like to do?";
            tdp.Buttons = TaskDialog.eTaskDialogButtons.OKCancel ;
            tdp.MainIcon = TaskDialog.eSysIcons.Question;
            tdp.FooterIcon = TaskDialog.eSysIcons.Information;
            tdp.DefaultIndex = 0;
            tdp.IsModal = false;

            dr = TaskDialog.TaskDialog.ShowTaskDialogBox(tdp);
        }
    }
}
