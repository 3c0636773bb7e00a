namespace com.zalrenex.welrilio.view.Forms {
	partial class VHelp {
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this._chkDontShow = new System.Windows.Forms.CheckBox();
			this._pnlAutoShow = new System.Windows.Forms.Panel();
			this._btnClose = new System.Windows.Forms.Button();
			this.localizer1 = new Localizer.Localizer(this.components);
			this.webBrowser1 = new System.Windows.Forms.WebBrowser();
			this._pnlAutoShow.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
			this.SuspendLayout();
			// 
			// _chkDontShow
			// 
			this._chkDontShow.AutoSize = true;
			this._chkDontShow.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._chkDontShow.Location = new System.Drawing.Point(3, 6);
			this._chkDontShow.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
			this._chkDontShow.Name = "_chkDontShow";
			this.localizer1.SetProperty(this._chkDontShow, null);
			this.localizer1.SetResourceID(this._chkDontShow, "VHelp_CheckBox_DontShow");
			this._chkDontShow.Size = new System.Drawing.Size(222, 20);
			this._chkDontShow.TabIndex = 0;
			this._chkDontShow.Text = "ne plus montrer cette fenêtre";
			this._chkDontShow.UseVisualStyleBackColor = true;
			// 
			// _pnlAutoShow
			// 
			this._pnlAutoShow.Controls.Add(this._btnClose);
			this._pnlAutoShow.Controls.Add(this._chkDontShow);
			this._pnlAutoShow.Dock = System.Windows.Forms.DockStyle.Top;
			this._pnlAutoShow.Location = new System.Drawing.Point(0, 0);
			this._pnlAutoShow.Name = "_pnlAutoShow";
			this.localizer1.SetProperty(this._pnlAutoShow, null);
			this.localizer1.SetResourceID(this._pnlAutoShow, null);
			this._pnlAutoShow.Size = new System.Drawing.Size(934, 28);
			this._pnlAutoShow.TabIndex = 1;
			this._pnlAutoShow.Visible = false;
			// 
			// _btnClose
			// 
			this._btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this._btnClose.AutoSize = true;
			this._btnClose.Location = new System.Drawing.Point(856, 3);
			this._btnClose.Name = "_btnClose";
			this.localizer1.SetProperty(this._btnClose, null);
			this.localizer1.SetResourceID(this._btnClose, "Base_Close");
			this._btnClose.Size = new System.Drawing.Size(75, 23);
			this._btnClose.TabIndex = 1;
			this._btnClose.Text = "Fermer";
			this._btnClose.UseVisualStyleBackColor = true;
			this._btnClose.Click += new System.EventHandler(this.button1_Click);
			// 
			// localizer1
			// 
			this.localizer1.SetProperty(this.localizer1, null);
			this.localizer1.SetResourceID(this.localizer1, null);
			this.localizer1.ResourceManager = null;
			this.localizer1.Tag = "1187";
			// 
			// webBrowser1
			// 
			this.webBrowser1.AllowWebBrowserDrop = false;
			this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser1.IsWebBrowserContextMenuEnabled = false;
			this.webBrowser1.Location = new System.Drawing.Point(0, 28);
			this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser1.Name = "webBrowser1";
			this.localizer1.SetProperty(this.webBrowser1, null);
			this.localizer1.SetResourceID(this.webBrowser1, null);
			this.webBrowser1.ScriptErrorsSuppressed = true;
			this.webBrowser1.Size = new System.Drawing.Size(934, 683);
			this.webBrowser1.TabIndex = 0;
			this.webBrowser1.Visible = false;
			this.webBrowser1.WebBrowserShortcutsEnabled = false;
			this.webBrowser1.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.webBrowser1_Navigating);
			// 
			// VHelp
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(934, 711);
			this.Controls.Add(this.webBrowser1);
			this.Controls.Add(this._pnlAutoShow);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VHelp";
			this.Opacity = 0.9D;
			this.localizer1.SetProperty(this, null);
			this.localizer1.SetResourceID(this, "VHelp_Title");
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Aide";
			this._pnlAutoShow.ResumeLayout(false);
			this._pnlAutoShow.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.CheckBox _chkDontShow;
		private System.Windows.Forms.Panel _pnlAutoShow;
		private System.Windows.Forms.Button _btnClose;
		private Localizer.Localizer localizer1;
		private System.Windows.Forms.WebBrowser webBrowser1;
	}
}
