namespace JalnoTro.LocalSign.WinApp
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.PluginControl = new JalnoTro.LocalSign.WinApp.Controls.ComponentStartupControl();
            this.ServiceControl = new JalnoTro.LocalSign.WinApp.Controls.ComponentStartupControl();
            this.SuspendLayout();
            // 
            // PluginControl
            // 
            this.PluginControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.PluginControl.Name = "PluginControl";
            this.PluginControl.TabIndex = 1;
            this.PluginControl.HeaderButtonClick += new System.EventHandler<System.EventArgs>(this.Control_HeaderButtonClick);
            // 
            // ServiceControl
            // 
            this.ServiceControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.ServiceControl.Name = "ServiceControl";
            this.ServiceControl.TabIndex = 0;
            this.ServiceControl.HeaderButtonClick += new System.EventHandler<System.EventArgs>(this.Control_HeaderButtonClick);
            this.ServiceControl.HeaderLinkClick += new System.EventHandler<System.EventArgs>(this.ServiceControl_HeaderLinkClick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(630, 140);
            this.Controls.Add(this.PluginControl);
            this.Controls.Add(this.ServiceControl);
            this.Padding = new System.Windows.Forms.Padding(12);
            this.Name = "MainForm";
            this.Text = "LocalSign";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.ResumeLayout(false);
        }

        private JalnoTro.LocalSign.WinApp.Controls.ComponentStartupControl ServiceControl;
        private JalnoTro.LocalSign.WinApp.Controls.ComponentStartupControl PluginControl;
    }
}
