namespace DesktopPlugin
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.SigningBox = new System.Windows.Forms.Panel();
            this.InformationMsg = new System.Windows.Forms.Label();
            this.btnClearSignature = new System.Windows.Forms.Button();
            this.btnToggleConnected = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // SigningBox
            // 
            this.SigningBox.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.SigningBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.SigningBox.Location = new System.Drawing.Point(16, 12);
            this.SigningBox.Name = "SigningBox";
            this.SigningBox.Size = new System.Drawing.Size(667, 333);
            this.SigningBox.TabIndex = 0;
            this.SigningBox.Paint += new System.Windows.Forms.PaintEventHandler(this.SigningBox_Paint);
            this.SigningBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SigningBox_MouseDown);
            this.SigningBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SigningBox_MouseMove);
            // 
            // InformationMsg
            // 
            this.InformationMsg.AutoSize = true;
            this.InformationMsg.Location = new System.Drawing.Point(13, 361);
            this.InformationMsg.Name = "InformationMsg";
            this.InformationMsg.Size = new System.Drawing.Size(21, 13);
            this.InformationMsg.TabIndex = 1;
            this.InformationMsg.Text = "yar";
            // 
            // btnClearSignature
            // 
            this.btnClearSignature.Location = new System.Drawing.Point(495, 351);
            this.btnClearSignature.Name = "btnClearSignature";
            this.btnClearSignature.Size = new System.Drawing.Size(188, 23);
            this.btnClearSignature.TabIndex = 2;
            this.btnClearSignature.Text = "Clear Signature On Device Only";
            this.btnClearSignature.UseVisualStyleBackColor = true;
            this.btnClearSignature.Click += new System.EventHandler(this.btnClearSignature_Click);
            // 
            // btnToggleConnected
            // 
            this.btnToggleConnected.Location = new System.Drawing.Point(301, 351);
            this.btnToggleConnected.Name = "btnToggleConnected";
            this.btnToggleConnected.Size = new System.Drawing.Size(188, 23);
            this.btnToggleConnected.TabIndex = 3;
            this.btnToggleConnected.Text = "Toggle Connected";
            this.btnToggleConnected.UseVisualStyleBackColor = true;
            this.btnToggleConnected.Click += new System.EventHandler(this.btnToggleConnected_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(698, 387);
            this.Controls.Add(this.btnToggleConnected);
            this.Controls.Add(this.btnClearSignature);
            this.Controls.Add(this.InformationMsg);
            this.Controls.Add(this.SigningBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Panel SigningBox;
        private System.Windows.Forms.Label InformationMsg;
        private System.Windows.Forms.Button btnClearSignature;
        private System.Windows.Forms.Button btnToggleConnected;
    }
}
