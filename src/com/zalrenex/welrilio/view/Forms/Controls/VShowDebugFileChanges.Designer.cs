namespace com.zalrenex.welrilio.view.Forms.Controls
{
    partial class VShowDebugFileChanges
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
            this.panel1 = new System.Windows.Forms.Panel();
            this._btnDir = new System.Windows.Forms.Button();
            this._lblInfo = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this._btnLaunch = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this.htmlPanel1 = new TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this._lblInfo);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(733, 58);
            this.panel1.TabIndex = 0;
            // 
            // _btnDir
            // 
            this._btnDir.AutoSize = true;
            this._btnDir.ForeColor = System.Drawing.Color.Black;
            this._btnDir.Location = new System.Drawing.Point(80, 32);
            this._btnDir.MaximumSize = new System.Drawing.Size(90, 20);
            this._btnDir.Name = "_btnDir";
            this._btnDir.Size = new System.Drawing.Size(82, 20);
            this._btnDir.TabIndex = 0;
            this._btnDir.Text = "View result dir";
            this._btnDir.UseVisualStyleBackColor = true;
            this._btnDir.Click += new System.EventHandler(this._btnDir_Click);
            // 
            // _lblInfo
            // 
            this._lblInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this._lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblInfo.Location = new System.Drawing.Point(0, 0);
            this._lblInfo.Name = "_lblInfo";
            this._lblInfo.Size = new System.Drawing.Size(568, 58);
            this._lblInfo.TabIndex = 2;
            // 
            // panel2
            // 
            this.panel2.AutoSize = true;
            this.panel2.Controls.Add(this._btnDir);
            this.panel2.Controls.Add(this._btnLaunch);
            this.panel2.Controls.Add(this._btnCancel);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(568, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(165, 58);
            this.panel2.TabIndex = 3;
            // 
            // _btnLaunch
            // 
            this._btnLaunch.ForeColor = System.Drawing.Color.Green;
            this._btnLaunch.Location = new System.Drawing.Point(6, 3);
            this._btnLaunch.Name = "_btnLaunch";
            this._btnLaunch.Size = new System.Drawing.Size(75, 23);
            this._btnLaunch.TabIndex = 0;
            this._btnLaunch.Text = "Launch";
            this._btnLaunch.UseVisualStyleBackColor = true;
            this._btnLaunch.Click += new System.EventHandler(this._btnLaunch_Click);
            // 
            // _btnCancel
            // 
            this._btnCancel.Enabled = false;
            this._btnCancel.ForeColor = System.Drawing.Color.Firebrick;
            this._btnCancel.Location = new System.Drawing.Point(87, 3);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(75, 23);
            this._btnCancel.TabIndex = 1;
            this._btnCancel.Text = "Cancel";
            this._btnCancel.UseVisualStyleBackColor = true;
            this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
            // 
            // htmlPanel1
            // 
            this.htmlPanel1.AutoScroll = true;
            this.htmlPanel1.AutoScrollMinSize = new System.Drawing.Size(733, 17);
            this.htmlPanel1.BackColor = System.Drawing.SystemColors.Window;
            this.htmlPanel1.BaseStylesheet = null;
            this.htmlPanel1.Cursor = System.Windows.Forms.Cursors.Default;
            this.htmlPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.htmlPanel1.Location = new System.Drawing.Point(0, 58);
            this.htmlPanel1.Name = "htmlPanel1";
            this.htmlPanel1.Size = new System.Drawing.Size(733, 274);
            this.htmlPanel1.TabIndex = 1;
            this.htmlPanel1.Text = "htmlPanel1";
            this.htmlPanel1.LinkClicked += new System.EventHandler<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlLinkClickedEventArgs>(this.htmlPanel1_LinkClicked);
            // 
            // VShowDebugFileChanges
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(733, 332);
            this.Controls.Add(this.htmlPanel1);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "VShowDebugFileChanges";
            this.Text = "VShowDebugFileChanges";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button _btnLaunch;
        private System.Windows.Forms.Button _btnCancel;
        private System.Windows.Forms.Label _lblInfo;
        private System.Windows.Forms.Panel panel2;
        private TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel htmlPanel1;
        private System.Windows.Forms.Button _btnDir;
    }
}
