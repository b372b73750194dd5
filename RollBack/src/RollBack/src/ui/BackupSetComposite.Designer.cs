namespace RollBack.src.ui
{
    partial class BackupSetComposite
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public System.Windows.Forms.TabControl m_backupSetTabs;
        private System.Windows.Forms.Panel PanelWithToolbar;
        private System.Windows.Forms.Panel panel1;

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
            this.m_backupSetTabs = new System.Windows.Forms.TabControl();
            this.PanelWithToolbar = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.PanelWithToolbar.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_backupSetTabs
            // 
            this.m_backupSetTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_backupSetTabs.ItemSize = new System.Drawing.Size(80, 27);
            this.m_backupSetTabs.Location = new System.Drawing.Point(0, 0);
            this.m_backupSetTabs.Margin = new System.Windows.Forms.Padding(4);
            this.m_backupSetTabs.Name = "m_backupSetTabs";
            this.m_backupSetTabs.SelectedIndex = 0;
            this.m_backupSetTabs.ShowToolTips = true;
            this.m_backupSetTabs.Size = new System.Drawing.Size(1079, 224);
            this.m_backupSetTabs.TabIndex = 0;            
            // 
            // PanelWithToolbar
            // 
            this.PanelWithToolbar.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.PanelWithToolbar.Controls.Add(this.panel1);
            this.PanelWithToolbar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelWithToolbar.Location = new System.Drawing.Point(0, 0);
            this.PanelWithToolbar.Margin = new System.Windows.Forms.Padding(4);
            this.PanelWithToolbar.Name = "PanelWithToolbar";
            this.PanelWithToolbar.Size = new System.Drawing.Size(1081, 226);
            this.PanelWithToolbar.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_backupSetTabs);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1079, 224);
            this.panel1.TabIndex = 2;
            // 
            // BackupSetComposite
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.PanelWithToolbar);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "BackupSetComposite";
            this.Size = new System.Drawing.Size(1081, 226);
            this.PanelWithToolbar.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion


    }
}
