namespace com.zalrenex.welrilio.view.Forms
{
    partial class VChangeDateForm
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Method required for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this._pnlElements = new System.Windows.Forms.FlowLayoutPanel();
            this.localizer1 = new Localizer.Localizer(this.components);
            this._lblMessage = new TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.button1);
            this.flowLayoutPanel1.Controls.Add(this.button2);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 355);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.localizer1.SetProperty(this.flowLayoutPanel1, null);
            this.localizer1.SetResourceID(this.flowLayoutPanel1, null);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(384, 29);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.AutoSize = true;
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(306, 3);
            this.button1.Name = "button1";
            this.localizer1.SetProperty(this.button1, "Text");
            this.localizer1.SetResourceID(this.button1, "Base_OkButtonText");
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "Appliquer";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.AutoSize = true;
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(237, 3);
            this.button2.Name = "button2";
            this.localizer1.SetProperty(this.button2, "Text");
            this.localizer1.SetResourceID(this.button2, null);
            this.button2.Size = new System.Drawing.Size(63, 23);
            this.button2.TabIndex = 1;
            this.button2.Tag = "Base_CancelButtonText";
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // _pnlElements
            // 
            this._pnlElements.AutoScroll = true;
            this._pnlElements.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._pnlElements.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlElements.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this._pnlElements.Location = new System.Drawing.Point(0, 20);
            this._pnlElements.Name = "_pnlElements";
            this.localizer1.SetProperty(this._pnlElements, null);
            this.localizer1.SetResourceID(this._pnlElements, null);
            this._pnlElements.Size = new System.Drawing.Size(384, 335);
            this._pnlElements.TabIndex = 1;
            this._pnlElements.WrapContents = false;
            // 
            // localizer1
            // 
            this.localizer1.SetProperty(this.localizer1, null);
            this.localizer1.SetResourceID(this.localizer1, null);
            this.localizer1.ResourceManager = null;
            this.localizer1.Tag = "339";
            // 
            // _lblMessage
            // 
            this._lblMessage.AutoScroll = true;
            this._lblMessage.AutoScrollMinSize = new System.Drawing.Size(384, 0);
            this._lblMessage.BackColor = System.Drawing.SystemColors.Control;
            this._lblMessage.Dock = System.Windows.Forms.DockStyle.Top;
            this._lblMessage.Location = new System.Drawing.Point(0, 0);
            this._lblMessage.Name = "_lblMessage";
            this.localizer1.SetProperty(this._lblMessage, null);
            this.localizer1.SetResourceID(this._lblMessage, null);
            this._lblMessage.Size = new System.Drawing.Size(384, 20);
            this._lblMessage.TabIndex = 5;
            // 
            // VChangeDateForm
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.ClientSize = new System.Drawing.Size(384, 384);
            this.ControlBox = false;
            this.Controls.Add(this._pnlElements);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this._lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MinimumSize = new System.Drawing.Size(400, 400);
            this.Name = "VChangeDateForm";
            this.localizer1.SetProperty(this, "Text");
            this.localizer1.SetResourceID(this, null);
            this.Text = "Modification des dates des fichiers";
            this.VisibleChanged += new System.EventHandler(this.VisibleChange);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


    }
}
