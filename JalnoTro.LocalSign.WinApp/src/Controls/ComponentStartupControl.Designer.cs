namespace JalnoTro.LocalSign.WinApp.Controls {
    partial class ComponentStartupControl {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ComponentStartupControl));
            this.MessagePanel = new System.Windows.Forms.Panel();
            this.MessageLabel = new System.Windows.Forms.Label();
            this.BorderPanel = new System.Windows.Forms.Panel();
            this.HeaderPanel = new System.Windows.Forms.Panel();
            this.HeaderLink = new System.Windows.Forms.LinkLabel();
            this.ImageList = new System.Windows.Forms.ImageList(this.components);
            this.HeaderButton = new System.Windows.Forms.Button();
            this.HeaderImageLabel = new System.Windows.Forms.Label();
            this.HeaderTextLabel = new System.Windows.Forms.Label();
            this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.MessagePanel.SuspendLayout();
            this.HeaderPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // MessagePanel
            // 
            this.MessagePanel.Controls.Add(this.MessageLabel);
            this.MessagePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.MessagePanel.Location = new System.Drawing.Point(0, 30);
            this.MessagePanel.Name = "MessagePanel";
            this.MessagePanel.Padding = new System.Windows.Forms.Padding(5);
            this.MessagePanel.Size = new System.Drawing.Size(604, 22);
            this.MessagePanel.TabIndex = 7;
            this.MessagePanel.Visible = false;
            // 
            // MessageLabel
            // 
            this.MessageLabel.AutoEllipsis = true;
            this.MessageLabel.Location = new System.Drawing.Point(0, 3);
            this.MessageLabel.Name = "MessageLabel";
            this.MessageLabel.Size = new System.Drawing.Size(598, 16);
            this.MessageLabel.TabIndex = 0;
            this.MessageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // BorderPanel
            // 
            this.BorderPanel.BackColor = System.Drawing.Color.Black;
            this.BorderPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.BorderPanel.Location = new System.Drawing.Point(0, 29);
            this.BorderPanel.Name = "BorderPanel";
            this.BorderPanel.Size = new System.Drawing.Size(604, 1);
            this.BorderPanel.TabIndex = 8;
            this.BorderPanel.Visible = false;
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.BackColor = System.Drawing.Color.LightSteelBlue;
            this.HeaderPanel.Controls.Add(this.HeaderLink);
            this.HeaderPanel.Controls.Add(this.HeaderButton);
            this.HeaderPanel.Controls.Add(this.HeaderImageLabel);
            this.HeaderPanel.Controls.Add(this.HeaderTextLabel);
            this.HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.HeaderPanel.Location = new System.Drawing.Point(0, 0);
            this.HeaderPanel.Name = "HeaderPanel";
            this.HeaderPanel.Padding = new System.Windows.Forms.Padding(3);
            this.HeaderPanel.Size = new System.Drawing.Size(604, 29);
            this.HeaderPanel.TabIndex = 6;
            // 
            // HeaderLink
            // 
            this.HeaderLink.Dock = System.Windows.Forms.DockStyle.Right;
            this.HeaderLink.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.HeaderLink.ImageIndex = 4;
            this.HeaderLink.ImageList = this.ImageList;
            this.HeaderLink.Location = new System.Drawing.Point(509, 3);
            this.HeaderLink.Name = "HeaderLink";
            this.HeaderLink.Size = new System.Drawing.Size(21, 23);
            this.HeaderLink.TabIndex = 7;
            this.HeaderLink.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.HeaderLink.Visible = false;
            // 
            // ImageList
            // 
            this.ImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ImageList.ImageStream")));
            this.ImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.ImageList.Images.SetKeyName(0, "Processing");
            this.ImageList.Images.SetKeyName(1, "Success");
            this.ImageList.Images.SetKeyName(2, "Warning");
            this.ImageList.Images.SetKeyName(3, "Failure");
            this.ImageList.Images.SetKeyName(4, "Question");
            // 
            // HeaderButton
            // 
            this.HeaderButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.HeaderButton.ImageIndex = 5;
            this.HeaderButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.HeaderButton.Location = new System.Drawing.Point(530, 3);
            this.HeaderButton.Name = "HeaderButton";
            this.HeaderButton.Size = new System.Drawing.Size(71, 23);
            this.HeaderButton.TabIndex = 5;
            this.HeaderButton.Text = "Initialize";
            this.HeaderButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.HeaderButton.UseVisualStyleBackColor = true;
            // 
            // HeaderImageLabel
            // 
            this.HeaderImageLabel.ImageIndex = 4;
            this.HeaderImageLabel.ImageList = this.ImageList;
            this.HeaderImageLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.HeaderImageLabel.Location = new System.Drawing.Point(3, 3);
            this.HeaderImageLabel.Name = "HeaderImageLabel";
            this.HeaderImageLabel.Size = new System.Drawing.Size(23, 23);
            this.HeaderImageLabel.TabIndex = 6;
            // 
            // HeaderTextLabel
            // 
            this.HeaderTextLabel.AutoSize = true;
            this.HeaderTextLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.HeaderTextLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.HeaderTextLabel.Location = new System.Drawing.Point(32, 6);
            this.HeaderTextLabel.Name = "HeaderTextLabel";
            this.HeaderTextLabel.Size = new System.Drawing.Size(54, 15);
            this.HeaderTextLabel.TabIndex = 4;
            this.HeaderTextLabel.Text = "Header";
            // 
            // ToolTip
            // 
            this.ToolTip.AutoPopDelay = 5000;
            this.ToolTip.InitialDelay = 100;
            this.ToolTip.IsBalloon = true;
            this.ToolTip.ReshowDelay = 100;
            // 
            // ComponentStartupControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.MessagePanel);
            this.Controls.Add(this.BorderPanel);
            this.Controls.Add(this.HeaderPanel);
            this.DoubleBuffered = true;
            this.MinimumSize = new System.Drawing.Size(606, 0);
            this.Name = "ComponentStartupControl";
            this.Size = new System.Drawing.Size(604, 52);
            this.MessagePanel.ResumeLayout(false);
            this.HeaderPanel.ResumeLayout(false);
            this.HeaderPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel MessagePanel;
        private System.Windows.Forms.Panel BorderPanel;
        private System.Windows.Forms.Panel HeaderPanel;
        private System.Windows.Forms.Button HeaderButton;
        private System.Windows.Forms.Label HeaderImageLabel;
        private System.Windows.Forms.Label HeaderTextLabel;
        private System.Windows.Forms.ImageList ImageList;
        private System.Windows.Forms.Label MessageLabel;
        private System.Windows.Forms.LinkLabel HeaderLink;
        private System.Windows.Forms.ToolTip ToolTip;
    }
}
