using System.Windows.Forms;

namespace PRIRONOR.TaskDialog
{
	/// <summary>
	/// What a task dialog shows and how.
	/// </summary>
	public class TaskDialogParams
	{
		/// <summary>
		/// Identifies the dialog for DuplicateEventHandling; null for none.
		/// </summary>
		public string EventID { get; set; }
		public DupEventAction DuplicateEventHandling { get; set; } = DupEventAction.Block;
		public IWin32Window Owner { get; set; }
		public string Title { get; set; }
		/// <summary>
		/// The large text at the top; lines break at CRLF.
		/// </summary>
		public string MainInstruction { get; set; }
		/// <summary>
		/// The text under the main instruction; lines break at &lt;BR&gt;.
		/// </summary>
		public string Content { get; set; }
		public eTaskDialogButtons Buttons { get; set; } = eTaskDialogButtons.OKCancel;
		public eSysIcons MainIcon { get; set; } = eSysIcons.Information;
		public eSysIcons FooterIcon { get; set; } = eSysIcons.Information;
		/// <summary>
		/// The index of the default button: focused, pressed by Enter and on timeout.
		/// </summary>
		public int DefaultIndex { get; set; }
		/// <summary>
		/// A modal dialog returns the button pressed; a non-modal one returns DialogResult.None at once.
		/// </summary>
		public bool IsModal { get; set; } = true;
	}
}
