namespace com.zalrenex.welrilio.view.Forms
{
    partial class VBridgeBoxAddSensor
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this._btnAddSensors = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this._cbSensorName = new com.zalrenex.Windows.Forms.LookupComboBox();
            this._chkAddText = new System.Windows.Forms.RadioButton();
            this._chkAddFrom = new System.Windows.Forms.RadioButton();
            this._pnlFrom = new System.Windows.Forms.FlowLayoutPanel();
            this._chkBridgeBox = new System.Windows.Forms.CheckBox();
            this.localizer1 = new global::Localizer.Localizer(this.components);
            this.flowLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this._pnlFrom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this._btnAddSensors);
            this.flowLayoutPanel1.Controls.Add(this._btnCancel);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.localizer1.SetProperty(this.flowLayoutPanel1, null);
            this.localizer1.SetResourceID(this.flowLayoutPanel1, null);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 125);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(282, 29);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // _btnAddSensors
            // 
            this._btnAddSensors.AutoSize = true;
            this._btnAddSensors.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btnAddSensors.Image = global::com.zalrenex.welrilio.view.Properties.Resources.Ok_2;
            this.localizer1.SetProperty(this._btnAddSensors, null);
            this.localizer1.SetResourceID(this._btnAddSensors, "Base_Add");
            this._btnAddSensors.Location = new System.Drawing.Point(194, 3);
            this._btnAddSensors.Name = "_btnAddSensors";
            this._btnAddSensors.Size = new System.Drawing.Size(85, 23);
            this._btnAddSensors.TabIndex = 5;
            this._btnAddSensors.Text = "Ajouter";
            this._btnAddSensors.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnAddSensors.UseVisualStyleBackColor = true;
            // 
            // _btnCancel
            // 
            this._btnCancel.AutoSize = true;
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Image = global::com.zalrenex.welrilio.view.Properties.Resources.Remove_1;
            this.localizer1.SetProperty(this._btnCancel, null);
            this.localizer1.SetResourceID(this._btnCancel, "Base_Cancel");
            this._btnCancel.Location = new System.Drawing.Point(103, 3);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(85, 23);
            this._btnCancel.TabIndex = 5;
            this._btnCancel.Text = "Annuler";
            this._btnCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnCancel.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this._cbSensorName, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this._chkAddText, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this._chkAddFrom, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this._pnlFrom, 1, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.localizer1.SetProperty(this.tableLayoutPanel1, null);
            this.localizer1.SetResourceID(this.tableLayoutPanel1, null);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(282, 125);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // _cbSensorName
            // 
            this._cbSensorName.AllowTypeAllSymbols = true;
            this._cbSensorName.ChangedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this._cbSensorName.Enabled = false;
            this._cbSensorName.FocusBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(255)))));
            this._cbSensorName.FormattingEnabled = true;
            this.localizer1.SetProperty(this._cbSensorName, null);
            this.localizer1.SetResourceID(this._cbSensorName, null);
            this._cbSensorName.Location = new System.Drawing.Point(23, 3);
            this._cbSensorName.Name = "_cbSensorName";
            this._cbSensorName.Size = new System.Drawing.Size(176, 21);
            this._cbSensorName.Sorted = true;
            this._cbSensorName.TabIndex = 2;
            this._cbSensorName.Tag = "";
            this._cbSensorName.WriteValueOnItemChanged = true;
            // 
            // _chkAddText
            // 
            this._chkAddText.AutoSize = true;
            this.localizer1.SetProperty(this._chkAddText, null);
            this.localizer1.SetResourceID(this._chkAddText, null);
            this._chkAddText.Location = new System.Drawing.Point(3, 3);
            this._chkAddText.Name = "_chkAddText";
            this._chkAddText.Size = new System.Drawing.Size(14, 13);
            this._chkAddText.TabIndex = 0;
            this._chkAddText.UseVisualStyleBackColor = true;
            this._chkAddText.CheckedChanged += new System.EventHandler(this._chkAddText_CheckedChanged);
            // 
            // _chkAddFrom
            // 
            this._chkAddFrom.AutoSize = true;
            this._chkAddFrom.Checked = true;
            this.localizer1.SetProperty(this._chkAddFrom, null);
            this.localizer1.SetResourceID(this._chkAddFrom, null);
            this._chkAddFrom.Location = new System.Drawing.Point(3, 30);
            this._chkAddFrom.Name = "_chkAddFrom";
            this._chkAddFrom.Size = new System.Drawing.Size(14, 13);
            this._chkAddFrom.TabIndex = 0;
            this._chkAddFrom.TabStop = true;
            this._chkAddFrom.UseVisualStyleBackColor = true;
            this._chkAddFrom.CheckedChanged += new System.EventHandler(this._chkAddFrom_CheckedChanged);
            // 
            // _pnlFrom
            // 
            this._pnlFrom.AutoSize = true;
            this._pnlFrom.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._pnlFrom.Controls.Add(this._chkBridgeBox);
            this._pnlFrom.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlFrom.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.localizer1.SetProperty(this._pnlFrom, null);
            this.localizer1.SetResourceID(this._pnlFrom, null);
            this._pnlFrom.Location = new System.Drawing.Point(23, 30);
            this._pnlFrom.Name = "_pnlFrom";
            this._pnlFrom.Size = new System.Drawing.Size(256, 92);
            this._pnlFrom.TabIndex = 1;
            // 
            // _chkBridgeBox
            // 
            this._chkBridgeBox.AutoSize = true;
            this._chkBridgeBox.Checked = true;
            this._chkBridgeBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.localizer1.SetProperty(this._chkBridgeBox, null);
            this.localizer1.SetResourceID(this._chkBridgeBox, "VBridgeBoxAddSensor_Option_VisibleByGSMBox");
            this._chkBridgeBox.Location = new System.Drawing.Point(3, 3);
            this._chkBridgeBox.Name = "_chkBridgeBox";
            this._chkBridgeBox.Size = new System.Drawing.Size(147, 17);
            this._chkBridgeBox.TabIndex = 0;
            this._chkBridgeBox.Text = "Visibles depuis la centrale";
            this._chkBridgeBox.UseVisualStyleBackColor = true;
            // 
            // localizer1
            // 
            this.localizer1.SetProperty(this.localizer1, null);
            this.localizer1.SetResourceID(this.localizer1, null);
            this.localizer1.ResourceManager = null;
            this.localizer1.Tag = "316";
            // 
            // VBridgeBoxAddSensor
            // 
            this.AcceptButton = this._btnAddSensors;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(282, 154);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.localizer1.SetProperty(this, null);
            this.localizer1.SetResourceID(this, "VBridgeBoxAddSensor_Title");
            this.Name = "VBridgeBoxAddSensor";
            this.Text = "Ajouter des capteurs";
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this._pnlFrom.ResumeLayout(false);
            this._pnlFrom.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button _btnAddSensors;
        private System.Windows.Forms.Button _btnCancel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.RadioButton _chkAddText;
        private System.Windows.Forms.RadioButton _chkAddFrom;
        private System.Windows.Forms.FlowLayoutPanel _pnlFrom;
        private System.Windows.Forms.CheckBox _chkBridgeBox;
        private com.zalrenex.Windows.Forms.LookupComboBox _cbSensorName;
        private global::Localizer.Localizer localizer1;
    }
}
