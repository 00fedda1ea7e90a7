using System;
using System.Windows.Forms;

namespace PRIRONOR.TaskbarNotifier
{
	/// <summary>
	/// The popup of one notification: its title and content, each clickable. It closes itself
	/// after the notification's DelayStaying, or after a click.
	/// </summary>
	public partial class TaskbarNotifierWindow : Form
	{
		private readonly TBNotifyEventGeneral _event;

		public TaskbarNotifierWindow(TBNotifyEventGeneral ev)
		{
			InitializeComponent();
			_event = ev;
			lblTitle.Text = ev.NotifyTitle;
			lblContent.Text = ev.NotifyContent;
			closeTimer.Interval = ev.DelayStaying > 0 ? ev.DelayStaying : TBNotifyEventGeneral.DefaultDelayStaying;
		}

		/// <summary>
		/// The popup does not take the focus from the window the user works in.
		/// </summary>
		protected override bool ShowWithoutActivation => true;

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			closeTimer.Start();
		}

		private void closeTimer_Tick(object sender, EventArgs e)
		{
			closeTimer.Stop();
			Close();
		}

		private void lblTitle_Click(object sender, EventArgs e)
		{
			Close();
			_event.OnUserAction(TBNotifyEventArgs.TitleClick);
		}

		private void lblContent_Click(object sender, EventArgs e)
		{
			Close();
			_event.OnUserAction(TBNotifyEventArgs.ContentClick);
		}
	}
}
