using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// A small window that tells how far a long piece of work (a print rendering) has come.
	/// </summary>
	public class ProgressWindow : Form
	{
		private readonly Label lblStatus = new Label { Dock = DockStyle.Top, Height = 24 };
		private readonly ProgressBar progress = new ProgressBar { Dock = DockStyle.Top };

		public ProgressWindow(string title)
		{
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ClientSize = new System.Drawing.Size(320, 60);
			Controls.Add(progress);
			Controls.Add(lblStatus);
		}

		/// <summary>
		/// Shows what is being done and how far it has come (0 to 100).
		/// </summary>
		public void SetStatus(string text, int percent)
		{
			lblStatus.Text = text;
			progress.Value = System.Math.Max(0, System.Math.Min(100, percent));
		}
	}
}
