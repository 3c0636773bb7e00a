namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    partial class VProgressionElement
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.migLayout1 = new Net.Miginfocom.Winforms.MigLayout();
            this._btnRetry = new System.Windows.Forms.Button();
            this._pgProgress = new System.Windows.Forms.ProgressBar();
            this._lblCountdownLabel = new System.Windows.Forms.Label();
            this._lblCurrent = new System.Windows.Forms.Label();
            this._lblCountdown = new System.Windows.Forms.Label();
            this._lblTitle = new System.Windows.Forms.Label();
            this._imgInfo = new System.Windows.Forms.PictureBox();
            this.migLayout1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._imgInfo)).BeginInit();
            this.SuspendLayout();
            // 
            // migLayout1
            // 
            this.migLayout1.AutoSize = true;
            this.migLayout1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.migLayout1.BorderColor = System.Drawing.Color.Black;
            this.migLayout1.BorderSize = 1;
            this.migLayout1.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
            this.migLayout1.ColumnConstraints = "0[al left, grow]0[al left,min!]0";
            this.migLayout1.Controls.Add(this._btnRetry);
            this.migLayout1.Controls.Add(this._pgProgress);
            this.migLayout1.Controls.Add(this._lblCountdownLabel);
            this.migLayout1.Controls.Add(this._lblCurrent);
            this.migLayout1.Controls.Add(this._lblCountdown);
            this.migLayout1.Controls.Add(this._lblTitle);
            this.migLayout1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.migLayout1.LayoutConstraints = "hidemode 1, gap 0,ins 0, nocache";
            this.migLayout1.Location = new System.Drawing.Point(41, 1);
            this.migLayout1.Margin = new System.Windows.Forms.Padding(0);
            this.migLayout1.MinimumSize = new System.Drawing.Size(217, 97);
            this.migLayout1.Name = "migLayout1";
            this.migLayout1.Padding = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.migLayout1.RowConstraints = "[al top, min!]";
            this.migLayout1.Size = new System.Drawing.Size(217, 97);
            this.migLayout1.TabIndex = 0;
            // 
            // _btnRetry
            // 
            this._btnRetry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._btnRetry.AutoSize = true;
            this._btnRetry.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.migLayout1.SetControlConstraints(this._btnRetry, "cell 1 3, shrink");
            this._btnRetry.Location = new System.Drawing.Point(156, 37);
            this._btnRetry.Margin = new System.Windows.Forms.Padding(1);
            this._btnRetry.MinimumSize = new System.Drawing.Size(60, 0);
            this._btnRetry.Name = "_btnRetry";
            this._btnRetry.Size = new System.Drawing.Size(60, 23);
            this._btnRetry.TabIndex = 15;
            this._btnRetry.Text = "relancer";
            this._btnRetry.UseVisualStyleBackColor = true;
            this._btnRetry.Visible = false;
            this._btnRetry.Click += new System.EventHandler(this._btnRetry_Click);
            // 
            // _pgProgress
            // 
            this.migLayout1.SetControlConstraints(this._pgProgress, "cell 0 3, growx,ay base");
            this._pgProgress.Location = new System.Drawing.Point(6, 43);
            this._pgProgress.MaximumSize = new System.Drawing.Size(0, 10);
            this._pgProgress.Name = "_pgProgress";
            this._pgProgress.Size = new System.Drawing.Size(146, 10);
            this._pgProgress.TabIndex = 2;
            // 
            // _lblCountdownLabel
            // 
            this._lblCountdownLabel.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblCountdownLabel, "cell 0 4, center");
            this._lblCountdownLabel.Location = new System.Drawing.Point(44, 61);
            this._lblCountdownLabel.Name = "_lblCountdownLabel";
            this._lblCountdownLabel.Size = new System.Drawing.Size(70, 13);
            this._lblCountdownLabel.TabIndex = 1;
            this._lblCountdownLabel.Text = "temps restant";
            // 
            // _lblCurrent
            // 
            this._lblCurrent.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblCurrent, "cell  0 1, center");
            this._lblCurrent.Location = new System.Drawing.Point(39, 23);
            this._lblCurrent.Name = "_lblCurrent";
            this._lblCurrent.Size = new System.Drawing.Size(80, 13);
            this._lblCurrent.TabIndex = 1;
            this._lblCurrent.Text = "action en cours";
            // 
            // _lblCountdown
            // 
            this._lblCountdown.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblCountdown, "cell 0 6, center");
            this._lblCountdown.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblCountdown.ForeColor = System.Drawing.SystemColors.ControlText;
            this._lblCountdown.Location = new System.Drawing.Point(52, 74);
            this._lblCountdown.Name = "_lblCountdown";
            this._lblCountdown.Size = new System.Drawing.Size(54, 20);
            this._lblCountdown.TabIndex = 0;
            this._lblCountdown.Text = "12:01";
            // 
            // _lblTitle
            // 
            this._lblTitle.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblTitle, "cell 0 0");
            this._lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblTitle.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this._lblTitle.Location = new System.Drawing.Point(6, 3);
            this._lblTitle.Name = "_lblTitle";
            this._lblTitle.Size = new System.Drawing.Size(139, 20);
            this._lblTitle.TabIndex = 0;
            this._lblTitle.Text = "Action à réaliser";
            // 
            // _imgInfo
            // 
            this._imgInfo.Dock = System.Windows.Forms.DockStyle.Left;
            this._imgInfo.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyn;
            this._imgInfo.Location = new System.Drawing.Point(1, 1);
            this._imgInfo.MaximumSize = new System.Drawing.Size(40, 40);
            this._imgInfo.Name = "_imgInfo";
            this._imgInfo.Size = new System.Drawing.Size(40, 40);
            this._imgInfo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this._imgInfo.TabIndex = 0;
            this._imgInfo.TabStop = false;
            // 
            // VProgressionElement
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.migLayout1);
            this.Controls.Add(this._imgInfo);
            this.MinimumSize = new System.Drawing.Size(200, 40);
            this.Name = "VProgressionElement";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.Size = new System.Drawing.Size(259, 99);
            this.migLayout1.ResumeLayout(false);
            this.migLayout1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._imgInfo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Net.Miginfocom.Winforms.MigLayout migLayout1;
        private System.Windows.Forms.PictureBox _imgInfo;
        private System.Windows.Forms.Label _lblTitle;
        private System.Windows.Forms.Label _lblCurrent;
        private System.Windows.Forms.ProgressBar _pgProgress;
        private System.Windows.Forms.Label _lblCountdownLabel;
        private System.Windows.Forms.Label _lblCountdown;
        private System.Windows.Forms.Button _btnRetry;
    }
}
