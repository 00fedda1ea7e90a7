namespace PRIRONOR.SettingsUI
{
    partial class HotkeyEditor
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel mainPan;
        private System.Windows.Forms.FlowLayoutPanel flowPanel;
        private System.Windows.Forms.Button butVariables;
        private HotkeySection sectionVars;
        private System.Windows.Forms.TreeView Tree;
        private System.Windows.Forms.Panel panBottom;
        private System.Windows.Forms.Label lbStatus;
        private System.Windows.Forms.Button btUp;
        private System.Windows.Forms.Button btDn;
        private System.Windows.Forms.Button btSave;
        private System.Windows.Forms.Button btCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.mainPan = new System.Windows.Forms.Panel();
            this.flowPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.butVariables = new System.Windows.Forms.Button();
            this.sectionVars = new PRIRONOR.SettingsUI.HotkeySection();
            this.Tree = new System.Windows.Forms.TreeView();
            this.panBottom = new System.Windows.Forms.Panel();
            this.lbStatus = new System.Windows.Forms.Label();
            this.btUp = new System.Windows.Forms.Button();
            this.btDn = new System.Windows.Forms.Button();
            this.btSave = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.mainPan.SuspendLayout();
            this.flowPanel.SuspendLayout();
            this.panBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainPan
            // 
            this.mainPan.Controls.Add(this.flowPanel);
            this.mainPan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPan.Name = "mainPan";
            this.mainPan.Resize += new System.EventHandler(this.mainPan_Resize);
            // 
            // flowPanel
            // 
            this.flowPanel.AutoScroll = true;
            this.flowPanel.Controls.Add(this.butVariables);
            this.flowPanel.Controls.Add(this.sectionVars);
            this.flowPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowPanel.Name = "flowPanel";
            this.flowPanel.WrapContents = false;
            // 
            // butVariables
            // 
            this.butVariables.Name = "butVariables";
            this.butVariables.Size = new System.Drawing.Size(120, 24);
            this.butVariables.Text = "Add Variables";
            this.butVariables.Visible = false;
            this.butVariables.Click += new System.EventHandler(this.butVariables_Click);
            // 
            // sectionVars
            // 
            this.sectionVars.CaptionOpened = "Variables";
            this.sectionVars.CaptionClosed = "Variables";
            this.sectionVars.Controls.Add(this.Tree);
            this.sectionVars.Name = "sectionVars";
            this.sectionVars.btRemoveVars.Click += new System.EventHandler(this.sectionVars_Remove);
            // 
            // Tree
            // 
            this.Tree.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Tree.LabelEdit = true;
            this.Tree.Location = new System.Drawing.Point(0, 22);
            this.Tree.Name = "Tree";
            this.Tree.ShowNodeToolTips = true;
            this.Tree.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.Tree_AfterLabelEdit);
            this.Tree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.Tree_AfterSelect);
            this.Tree.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.Tree_NodeMouseDoubleClick);
            // 
            // panBottom
            // 
            this.panBottom.Controls.Add(this.lbStatus);
            this.panBottom.Controls.Add(this.btUp);
            this.panBottom.Controls.Add(this.btDn);
            this.panBottom.Controls.Add(this.btSave);
            this.panBottom.Controls.Add(this.btCancel);
            this.panBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panBottom.Size = new System.Drawing.Size(524, 64);
            this.panBottom.Name = "panBottom";
            // 
            // lbStatus
            // 
            this.lbStatus.Location = new System.Drawing.Point(4, 4);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(512, 28);
            this.lbStatus.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            // 
            // btUp
            // 
            this.btUp.Location = new System.Drawing.Point(4, 36);
            this.btUp.Name = "btUp";
            this.btUp.Size = new System.Drawing.Size(60, 24);
            this.btUp.Text = "Up";
            this.btUp.Click += new System.EventHandler(this.btUpDn_Click);
            // 
            // btDn
            // 
            this.btDn.Location = new System.Drawing.Point(68, 36);
            this.btDn.Name = "btDn";
            this.btDn.Size = new System.Drawing.Size(60, 24);
            this.btDn.Text = "Down";
            this.btDn.Click += new System.EventHandler(this.btUpDn_Click);
            // 
            // btSave
            // 
            this.btSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btSave.Location = new System.Drawing.Point(376, 36);
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(70, 24);
            this.btSave.Text = "Save";
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // btCancel
            // 
            this.btCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btCancel.Location = new System.Drawing.Point(450, 36);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(70, 24);
            this.btCancel.Text = "Cancel";
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // HotkeyEditor
            // 
            this.ClientSize = new System.Drawing.Size(524, 520);
            this.Controls.Add(this.mainPan);
            this.Controls.Add(this.panBottom);
            this.Name = "HotkeyEditor";
            this.mainPan.ResumeLayout(false);
            this.flowPanel.ResumeLayout(false);
            this.panBottom.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
