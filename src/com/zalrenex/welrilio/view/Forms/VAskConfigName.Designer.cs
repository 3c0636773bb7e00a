namespace com.zalrenex.welrilio.view.Forms
{
	partial class VAskConfigName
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
			this.components = new System.ComponentModel.Container();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.label1 = new System.Windows.Forms.Label();
			this._btnOk = new System.Windows.Forms.Button();
			this._btnCancel = new System.Windows.Forms.Button();
			this._chkAsDefault = new System.Windows.Forms.CheckBox();
			this._txtName = new com.zalrenex.Windows.Forms.SelectAllTextBox();
			this._btnSaveAndGo = new System.Windows.Forms.Button();
			this.localizer1 = new global::Localizer.Localizer(this.components);
			this.tableLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this._btnOk, 1, 4);
			this.tableLayoutPanel1.Controls.Add(this._btnCancel, 2, 4);
			this.tableLayoutPanel1.Controls.Add(this._chkAsDefault, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this._txtName, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this._btnSaveAndGo, 0, 4);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.localizer1.SetProperty(this.tableLayoutPanel1, null);
			this.localizer1.SetResourceID(this.tableLayoutPanel1, null);
			this.tableLayoutPanel1.RowCount = 6;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.Size = new System.Drawing.Size(405, 110);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.label1, 3);
			this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label1.Location = new System.Drawing.Point(3, 0);
			this.label1.Name = "label1";
			this.localizer1.SetProperty(this.label1, null);
			this.localizer1.SetResourceID(this.label1, "VAskConfigName_Text");
			this.label1.Size = new System.Drawing.Size(399, 26);
			this.label1.TabIndex = 0;
			this.label1.Text = "Give a name to your config\r\n If you cancel, the config will have no name";
			// 
			// _btnOk
			// 
			this._btnOk.AutoSize = true;
			this._btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btnOk.Enabled = false;
			this._btnOk.Location = new System.Drawing.Point(246, 79);
			this._btnOk.Name = "_btnOk";
			this.localizer1.SetProperty(this._btnOk, null);
			this.localizer1.SetResourceID(this._btnOk, "Base_Ok");
			this._btnOk.Size = new System.Drawing.Size(75, 23);
			this._btnOk.TabIndex = 1;
			this._btnOk.Text = "Ok";
			this._btnOk.UseVisualStyleBackColor = true;
			// 
			// _btnCancel
			// 
			this._btnCancel.AutoSize = true;
			this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._btnCancel.Location = new System.Drawing.Point(327, 79);
			this._btnCancel.Name = "_btnCancel";
			this.localizer1.SetProperty(this._btnCancel, null);
			this.localizer1.SetResourceID(this._btnCancel, "Base_Cancel");
			this._btnCancel.Size = new System.Drawing.Size(75, 23);
			this._btnCancel.TabIndex = 1;
			this._btnCancel.Text = "Annuler";
			this._btnCancel.UseVisualStyleBackColor = true;
			// 
			// _chkAsDefault
			// 
			this._chkAsDefault.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this._chkAsDefault, 3);
			this._chkAsDefault.Location = new System.Drawing.Point(3, 29);
			this._chkAsDefault.Name = "_chkAsDefault";
			this.localizer1.SetProperty(this._chkAsDefault, null);
			this.localizer1.SetResourceID(this._chkAsDefault, "VAskConfigName_CheckDefault");
			this._chkAsDefault.Size = new System.Drawing.Size(136, 17);
			this._chkAsDefault.TabIndex = 3;
			this._chkAsDefault.Text = "Configuration is generic";
			this._chkAsDefault.UseVisualStyleBackColor = true;
			this._chkAsDefault.Visible = false;
			// 
			// _txtName
			// 
			this._txtName.AllowEmpty = true;
			this.tableLayoutPanel1.SetColumnSpan(this._txtName, 3);
			this._txtName.Dock = System.Windows.Forms.DockStyle.Top;
			this._txtName.Location = new System.Drawing.Point(3, 53);
			this._txtName.Margin = new System.Windows.Forms.Padding(3, 4, 3, 3);
			this._txtName.MinimumSize = new System.Drawing.Size(150, 4);
			this._txtName.Name = "_txtName";
			this.localizer1.SetProperty(this._txtName, null);
			this.localizer1.SetResourceID(this._txtName, null);
			this._txtName.Size = new System.Drawing.Size(399, 20);
			this._txtName.TabIndex = 2;
			this._txtName.TextChanged += new System.EventHandler(this._txtName_TextChanged);
			// 
			// _btnSaveAndGo
			// 
			this._btnSaveAndGo.AutoSize = true;
			this._btnSaveAndGo.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._btnSaveAndGo.Enabled = false;
			this._btnSaveAndGo.Image = global::com.zalrenex.welrilio.view.Properties.Resources.erl;
			this._btnSaveAndGo.Location = new System.Drawing.Point(3, 79);
			this._btnSaveAndGo.Name = "_btnSaveAndGo";
			this.localizer1.SetProperty(this._btnSaveAndGo, null);
			this.localizer1.SetResourceID(this._btnSaveAndGo, "VAskConfigName_Button_SaveAndSendRemote");
			this._btnSaveAndGo.Size = new System.Drawing.Size(140, 23);
			this._btnSaveAndGo.TabIndex = 1;
			this._btnSaveAndGo.Text = "Save and send remote";
			this._btnSaveAndGo.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._btnSaveAndGo.UseVisualStyleBackColor = true;
			this._btnSaveAndGo.Click += new System.EventHandler(this._btnSaveAndGo_Click);
			// 
			// localizer1
			// 
			this.localizer1.SetProperty(this.localizer1, null);
			this.localizer1.SetResourceID(this.localizer1, null);
			this.localizer1.ResourceManager = null;
			this.localizer1.Tag = "211";
			// 
			// VAskConfigName
			// 
			this.AcceptButton = this._btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.CancelButton = this._btnCancel;
			this.ClientSize = new System.Drawing.Size(405, 110);
			this.Controls.Add(this.tableLayoutPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(421, 149);
			this.Name = "VAskConfigName";
			this.localizer1.SetProperty(this, null);
			this.localizer1.SetResourceID(this, "VAskConfigName_Title");
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Config name";
			this.Load += new System.EventHandler(this.VAskConfigName_Load);
			this.Shown += new System.EventHandler(this.VAskConfigName_Shown);
			this.VisibleChanged += new System.EventHandler(this._txtName_SelectAll);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button _btnOk;
		private System.Windows.Forms.Button _btnCancel;
		private com.zalrenex.Windows.Forms.SelectAllTextBox _txtName;
		private global::Localizer.Localizer localizer1;
		private System.Windows.Forms.CheckBox _chkAsDefault;
		private System.Windows.Forms.Button _btnSaveAndGo;
	}
}
