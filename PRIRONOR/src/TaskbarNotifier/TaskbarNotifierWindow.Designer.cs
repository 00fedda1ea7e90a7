namespace PRIRONOR.TaskbarNotifier
{
	partial class TaskbarNotifierWindow
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblTitle = new System.Windows.Forms.Label();
			this.lblContent = new System.Windows.Forms.Label();
			this.closeTimer = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			this.lblTitle.BackColor = System.Drawing.Color.SteelBlue;
			this.lblTitle.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblTitle.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.lblTitle.ForeColor = System.Drawing.Color.White;
			this.lblTitle.Location = new System.Drawing.Point(0, 0);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblTitle.Size = new System.Drawing.Size(298, 24);
			this.lblTitle.TabIndex = 0;
			this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblTitle.Click += new System.EventHandler(this.lblTitle_Click);
			// 
			// lblContent
			// 
			this.lblContent.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblContent.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblContent.Location = new System.Drawing.Point(0, 24);
			this.lblContent.Name = "lblContent";
			this.lblContent.Padding = new System.Windows.Forms.Padding(4);
			this.lblContent.Size = new System.Drawing.Size(298, 74);
			this.lblContent.TabIndex = 1;
			this.lblContent.Click += new System.EventHandler(this.lblContent_Click);
			// 
			// closeTimer
			// 
			this.closeTimer.Tick += new System.EventHandler(this.closeTimer_Tick);
			// 
			// TaskbarNotifierWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.AliceBlue;
			this.ClientSize = new System.Drawing.Size(298, 98);
			this.Controls.Add(this.lblContent);
			this.Controls.Add(this.lblTitle);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.ControlBox = false;
			this.Name = "TaskbarNotifierWindow";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TopMost = true;
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Label lblContent;
		private System.Windows.Forms.Timer closeTimer;
	}
}
