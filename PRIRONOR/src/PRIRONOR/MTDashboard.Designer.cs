namespace PRIRONOR
{
	partial class MTDashboard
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
			this.dashboardUC = new PRIRONOR.DashboardUC();
			this.SuspendLayout();
			// 
			// dashboardUC
			// 
			this.dashboardUC.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dashboardUC.Location = new System.Drawing.Point(0, 0);
			this.dashboardUC.Name = "dashboardUC";
			this.dashboardUC.Size = new System.Drawing.Size(600, 400);
			this.dashboardUC.TabIndex = 0;
			// 
			// MTDashboard
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(600, 400);
			this.Controls.Add(this.dashboardUC);
			this.Name = "MTDashboard";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "CYVAVEX";
			this.ResumeLayout(false);

		}

		#endregion

		private PRIRONOR.DashboardUC dashboardUC;
	}
}
