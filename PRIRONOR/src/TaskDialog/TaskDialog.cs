using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PRIRONOR.TaskDialog
{
	/// <summary>
	/// A message dialog with a main instruction, a content text, icons and a set of buttons.
	/// </summary>
	public partial class TaskDialog : Form
	{
		/// <summary>
		/// Seconds after which a shown dialog closes itself with its default button; 0 = never.
		/// </summary>
		public static int DefaultPromptTimeoutSeconds = 0;

		private static readonly object _openLock = new object();
		private static readonly List<string> _openEventIDs = new List<string>();

		/// <summary>
		/// Shows the dialog. A modal one returns the button pressed; a non-modal one, or one blocked
		/// because a dialog with the same EventID is open, returns DialogResult.None.
		/// </summary>
		public static DialogResult ShowTaskDialogBox(TaskDialogParams p)
		{
			bool hasID = !string.IsNullOrEmpty(p.EventID);
			lock (_openLock)
			{
				if (hasID && p.DuplicateEventHandling == DupEventAction.Block && _openEventIDs.Contains(p.EventID))
					return DialogResult.None;
				// Taken at once, so a second call cannot slip in before this dialog shows.
				if (hasID)
					_openEventIDs.Add(p.EventID);
			}
			var dlg = new TaskDialog(p);
			// Closing the dialog, modal or not, frees its EventID (OnFormClosed).
			if (p.IsModal)
			{
				using (dlg)
					return dlg.ShowDialog(p.Owner);
			}
			dlg.Show(p.Owner);
			return DialogResult.None;
		}

		/// <summary>
		/// Shows a modal dialog with the texts, buttons and icons given; defaultIndex is the button
		/// Enter presses. The expanded information, footer, verification, radio and command button
		/// texts are not shown by this dialog, so callers pass null for them.
		/// </summary>
		public static DialogResult ShowTaskDialogBox(IWin32Window owner, string title, string mainInstruction, string content, string expandedInfo, string footer, string verificationText, string radioButtons, string commandButtons, eTaskDialogButtons buttons, eSysIcons mainIcon, eSysIcons footerIcon, int defaultIndex)
		{
			return ShowTaskDialogBox(new TaskDialogParams { Owner = owner, Title = title, MainInstruction = mainInstruction, Content = content, Buttons = buttons, MainIcon = mainIcon, FooterIcon = footerIcon, DefaultIndex = defaultIndex });
		}

		private readonly string _eventID;
		private bool _registered;
		private readonly Button _defaultButton;

		private TaskDialog(TaskDialogParams p)
		{
			InitializeComponent();
			_eventID = p.EventID;
			_registered = !string.IsNullOrEmpty(p.EventID);
			Text = p.Title ?? "";
			picMainIcon.Image = GetIcon(p.MainIcon).ToBitmap();
			picFooterIcon.Image = GetIcon(p.FooterIcon).ToBitmap();
			lblMainInstruction.Text = p.MainInstruction ?? "";
			lblContent.Text = Regex.Replace(p.Content ?? "", @"<br\s*/?>", "\r\n", RegexOptions.IgnoreCase);

			List<Button> buttons = CreateButtons(p.Buttons);
			// The flow runs right to left, so the last button goes in first.
			for (int i = buttons.Count - 1; i >= 0; i--)
				flowButtons.Controls.Add(buttons[i]);
			_defaultButton = buttons[p.DefaultIndex >= 0 && p.DefaultIndex < buttons.Count ? p.DefaultIndex : 0];
			AcceptButton = _defaultButton;
			CancelButton = buttons.FirstOrDefault(b => b.DialogResult == DialogResult.Cancel);
			ActiveControl = _defaultButton;

			LayoutTexts();

			if (DefaultPromptTimeoutSeconds > 0)
				timeoutTimer.Interval = DefaultPromptTimeoutSeconds * 1000;
		}

		private static Icon GetIcon(eSysIcons icon)
		{
			switch (icon)
			{
				case eSysIcons.Question: return SystemIcons.Question;
				case eSysIcons.Shield: return SystemIcons.Shield;
				default: return SystemIcons.Information;
			}
		}

		private static List<Button> CreateButtons(eTaskDialogButtons buttons)
		{
			var list = new List<Button>();
			switch (buttons)
			{
				case eTaskDialogButtons.OKCancel:
					list.Add(new Button { Text = "OK", DialogResult = DialogResult.OK });
					list.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
					break;
			}
			return list;
		}

		/// <summary>
		/// Sizes the two texts to their lines and the window to the texts.
		/// </summary>
		private void LayoutTexts()
		{
			int width = lblMainInstruction.Width;
			lblMainInstruction.Height = MeasureHeight(lblMainInstruction, width);
			lblContent.Top = lblMainInstruction.Bottom + 8;
			lblContent.Height = MeasureHeight(lblContent, width);
			int textBottom = Math.Max(lblContent.Bottom, picMainIcon.Bottom);
			ClientSize = new Size(ClientSize.Width, textBottom + 16 + pnlBottom.Height);
		}

		private static int MeasureHeight(Label label, int width)
		{
			if (label.Text.Length == 0)
				return 0;
			return TextRenderer.MeasureText(label.Text, label.Font, new Size(width, int.MaxValue), TextFormatFlags.WordBreak).Height + 4;
		}

		private void Unregister()
		{
			lock (_openLock)
			{
				if (!_registered)
					return;
				_openEventIDs.Remove(_eventID);
				_registered = false;
			}
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			_defaultButton.Focus();
			if (DefaultPromptTimeoutSeconds > 0)
				timeoutTimer.Start();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			timeoutTimer.Stop();
			Unregister();
			base.OnFormClosed(e);
		}

		private void timeoutTimer_Tick(object sender, EventArgs e)
		{
			timeoutTimer.Stop();
			DialogResult = _defaultButton.DialogResult;
			if (!Modal)
				Close();
		}
	}
}
