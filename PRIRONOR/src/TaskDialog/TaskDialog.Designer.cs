namespace PRIRONOR.TaskDialog
{
	partial class TaskDialog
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
			this.picMainIcon = new System.Windows.Forms.PictureBox();
			this.lblMainInstruction = new System.Windows.Forms.Label();
			this.lblContent = new System.Windows.Forms.Label();
			this.pnlBottom = new System.Windows.Forms.Panel();
			this.flowButtons = new System.Windows.Forms.FlowLayoutPanel();
			this.picFooterIcon = new System.Windows.Forms.PictureBox();
			this.timeoutTimer = new System.Windows.Forms.Timer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.picMainIcon)).BeginInit();
			this.pnlBottom.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picFooterIcon)).BeginInit();
			this.SuspendLayout();
			// 
			// picMainIcon
			// 
			this.picMainIcon.Location = new System.Drawing.Point(12, 12);
			this.picMainIcon.Name = "picMainIcon";
			this.picMainIcon.Size = new System.Drawing.Size(32, 32);
			this.picMainIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.picMainIcon.TabIndex = 0;
			this.picMainIcon.TabStop = false;
			// 
			// lblMainInstruction
			// 
			this.lblMainInstruction.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F);
			this.lblMainInstruction.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
			this.lblMainInstruction.Location = new System.Drawing.Point(56, 12);
			this.lblMainInstruction.Name = "lblMainInstruction";
			this.lblMainInstruction.Size = new System.Drawing.Size(392, 32);
			this.lblMainInstruction.TabIndex = 1;
			// 
			// lblContent
			// 
			this.lblContent.Location = new System.Drawing.Point(56, 52);
			this.lblContent.Name = "lblContent";
			this.lblContent.Size = new System.Drawing.Size(392, 32);
			this.lblContent.TabIndex = 2;
			// 
			// pnlBottom
			// 
			this.pnlBottom.BackColor = System.Drawing.SystemColors.ControlLight;
			this.pnlBottom.Controls.Add(this.flowButtons);
			this.pnlBottom.Controls.Add(this.picFooterIcon);
			this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlBottom.Location = new System.Drawing.Point(0, 100);
			this.pnlBottom.Name = "pnlBottom";
			this.pnlBottom.Size = new System.Drawing.Size(460, 44);
			this.pnlBottom.TabIndex = 3;
			// 
			// flowButtons
			// 
			this.flowButtons.Dock = System.Windows.Forms.DockStyle.Right;
			this.flowButtons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			this.flowButtons.Location = new System.Drawing.Point(200, 0);
			this.flowButtons.Name = "flowButtons";
			this.flowButtons.Padding = new System.Windows.Forms.Padding(0, 8, 6, 0);
			this.flowButtons.Size = new System.Drawing.Size(260, 44);
			this.flowButtons.TabIndex = 0;
			// 
			// picFooterIcon
			// 
			this.picFooterIcon.Location = new System.Drawing.Point(12, 14);
			this.picFooterIcon.Name = "picFooterIcon";
			this.picFooterIcon.Size = new System.Drawing.Size(16, 16);
			this.picFooterIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.picFooterIcon.TabIndex = 1;
			this.picFooterIcon.TabStop = false;
			// 
			// timeoutTimer
			// 
			this.timeoutTimer.Tick += new System.EventHandler(this.timeoutTimer_Tick);
			// 
			// TaskDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(460, 144);
			this.Controls.Add(this.pnlBottom);
			this.Controls.Add(this.lblContent);
			this.Controls.Add(this.lblMainInstruction);
			this.Controls.Add(this.picMainIcon);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TaskDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			((System.ComponentModel.ISupportInitialize)(this.picMainIcon)).EndInit();
			this.pnlBottom.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.picFooterIcon)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.PictureBox picMainIcon;
		private System.Windows.Forms.Label lblMainInstruction;
		private System.Windows.Forms.Label lblContent;
		private System.Windows.Forms.Panel pnlBottom;
		private System.Windows.Forms.FlowLayoutPanel flowButtons;
		private System.Windows.Forms.PictureBox picFooterIcon;
		private System.Windows.Forms.Timer timeoutTimer;
	}
}
