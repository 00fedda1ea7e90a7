namespace PRIRONOR
{
    partial class DashboardUC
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabHome = new System.Windows.Forms.TabPage();
            this.btnHtbLocateTest = new System.Windows.Forms.Button();
            this.tabSources = new System.Windows.Forms.TabPage();
            this.lstSources = new System.Windows.Forms.ListBox();
            this.tabControl.SuspendLayout();
            this.tabHome.SuspendLayout();
            this.tabSources.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabHome);
            this.tabControl.Controls.Add(this.tabSources);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(600, 400);
            this.tabControl.TabIndex = 0;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // tabHome
            // 
            this.tabHome.Controls.Add(this.btnHtbLocateTest);
            this.tabHome.Location = new System.Drawing.Point(4, 22);
            this.tabHome.Name = "tabHome";
            this.tabHome.Padding = new System.Windows.Forms.Padding(3);
            this.tabHome.Size = new System.Drawing.Size(592, 374);
            this.tabHome.TabIndex = 0;
            this.tabHome.Text = "Home";
            this.tabHome.UseVisualStyleBackColor = true;
            // 
            // btnHtbLocateTest
            // 
            this.btnHtbLocateTest.Location = new System.Drawing.Point(12, 12);
            this.btnHtbLocateTest.Name = "btnHtbLocateTest";
            this.btnHtbLocateTest.Size = new System.Drawing.Size(120, 23);
            this.btnHtbLocateTest.TabIndex = 0;
            this.btnHtbLocateTest.Text = "HTB Locate Test";
            this.btnHtbLocateTest.UseVisualStyleBackColor = true;
            this.btnHtbLocateTest.Click += new System.EventHandler(this.btnHtbLocateTest_Click);
            // 
            // tabSources
            // 
            this.tabSources.Controls.Add(this.lstSources);
            this.tabSources.Location = new System.Drawing.Point(4, 22);
            this.tabSources.Name = "tabSources";
            this.tabSources.Padding = new System.Windows.Forms.Padding(3);
            this.tabSources.Size = new System.Drawing.Size(592, 374);
            this.tabSources.TabIndex = 1;
            this.tabSources.Text = "Sources";
            this.tabSources.UseVisualStyleBackColor = true;
            // 
            // lstSources
            // 
            this.lstSources.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstSources.FormattingEnabled = true;
            this.lstSources.Location = new System.Drawing.Point(3, 3);
            this.lstSources.Name = "lstSources";
            this.lstSources.Size = new System.Drawing.Size(586, 368);
            this.lstSources.TabIndex = 0;
            // 
            // DashboardUC
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.Name = "DashboardUC";
            this.Size = new System.Drawing.Size(600, 400);
            this.tabControl.ResumeLayout(false);
            this.tabHome.ResumeLayout(false);
            this.tabSources.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabHome;
        private System.Windows.Forms.Button btnHtbLocateTest;
        private System.Windows.Forms.TabPage tabSources;
        private System.Windows.Forms.ListBox lstSources;
    }
}
