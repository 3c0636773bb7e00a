namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    partial class VGenericCalibrate
    {
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this._btnValidate = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this._btnLaunchMeasurement = new System.Windows.Forms.Button();
            this._imgInfo = new System.Windows.Forms.PictureBox();
            this._txtH = new com.zalrenex.Windows.Forms.SelectAllUpDown();
            this._lblMeasure = new System.Windows.Forms.Label();
            this._lblWantedValue = new System.Windows.Forms.Label();
            this._txtMeasurementValue = new System.Windows.Forms.Label();
            this._lblMeasurementUnit = new System.Windows.Forms.Label();
            this._lblValueUnit = new System.Windows.Forms.Label();
            this._lblInfo = new System.Windows.Forms.Label();
            this._lblCurrentActionState = new System.Windows.Forms.Label();
            this._pgAction = new System.Windows.Forms.ProgressBar();
            this.localizer1 = new Localizer.Localizer(this.components);
            this.flowLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._imgInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._txtH)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this._btnValidate);
            this.flowLayoutPanel1.Controls.Add(this._btnCancel);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 197);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.localizer1.SetProperty(this.flowLayoutPanel1, null);
            this.localizer1.SetResourceID(this.flowLayoutPanel1, null);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(459, 29);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // _btnValidate
            // 
            this._btnValidate.AutoSize = true;
            this._btnValidate.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnValidate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._btnValidate.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dxp;
            this._btnValidate.Location = new System.Drawing.Point(392, 3);
            this._btnValidate.Name = "_btnValidate";
            this.localizer1.SetProperty(this._btnValidate, "Text");
            this.localizer1.SetResourceID(this._btnValidate, "Base_Apply");
            this._btnValidate.Size = new System.Drawing.Size(64, 23);
            this._btnValidate.TabIndex = 0;
            this._btnValidate.Text = TranslationManager.Default.t("Base_Apply");
            this._btnValidate.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnValidate.UseVisualStyleBackColor = true;
            this._btnValidate.Click += new System.EventHandler(this._btnValidate_Click);
            // 
            // _btnCancel
            // 
            this._btnCancel.AutoSize = true;
            this._btnCancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnCancel.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eni;
            this._btnCancel.Location = new System.Drawing.Point(320, 3);
            this._btnCancel.Name = "_btnCancel";
            this.localizer1.SetProperty(this._btnCancel, "Text");
            this.localizer1.SetResourceID(this._btnCancel, "Base_Cancel");
            this._btnCancel.Size = new System.Drawing.Size(66, 23);
            this._btnCancel.TabIndex = 0;
            this._btnCancel.Text = TranslationManager.Default.t("Base_Cancel");
            this._btnCancel.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnCancel.UseVisualStyleBackColor = true;
            this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 5;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this._btnLaunchMeasurement, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this._imgInfo, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this._txtH, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this._lblMeasure, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this._lblWantedValue, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this._txtMeasurementValue, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this._lblMeasurementUnit, 3, 1);
            this.tableLayoutPanel1.Controls.Add(this._lblValueUnit, 3, 2);
            this.tableLayoutPanel1.Controls.Add(this._lblInfo, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this._lblCurrentActionState, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this._pgAction, 0, 6);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.localizer1.SetProperty(this.tableLayoutPanel1, null);
            this.localizer1.SetResourceID(this.tableLayoutPanel1, null);
            this.tableLayoutPanel1.RowCount = 7;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 52.32558F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 47.67442F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(459, 197);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // _btnLaunchMeasurement
            // 
            this._btnLaunchMeasurement.AutoSize = true;
            this._btnLaunchMeasurement.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.SetColumnSpan(this._btnLaunchMeasurement, 5);
            this._btnLaunchMeasurement.Dock = System.Windows.Forms.DockStyle.Fill;
            this._btnLaunchMeasurement.Image = global::com.zalrenex.welrilio.view.Properties.Resources.ets;
            this._btnLaunchMeasurement.Location = new System.Drawing.Point(3, 137);
            this._btnLaunchMeasurement.Name = "_btnLaunchMeasurement";
            this.localizer1.SetProperty(this._btnLaunchMeasurement, "Text");
            this.localizer1.SetResourceID(this._btnLaunchMeasurement, "VCalibrate_LaunchMeasure");
            this._btnLaunchMeasurement.Size = new System.Drawing.Size(453, 26);
            this._btnLaunchMeasurement.TabIndex = 0;
            this._btnLaunchMeasurement.Text = TranslationManager.Default.t("VCalibrate_LaunchMeasure");
            this._btnLaunchMeasurement.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnLaunchMeasurement.UseVisualStyleBackColor = true;
            this._btnLaunchMeasurement.Click += new System.EventHandler(this._btnLaunchMeasurement_Click);
            // 
            // _imgInfo
            // 
            this._imgInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this._imgInfo.Location = new System.Drawing.Point(3, 3);
            this._imgInfo.Name = "_imgInfo";
            this.localizer1.SetProperty(this._imgInfo, null);
            this.localizer1.SetResourceID(this._imgInfo, null);
            this.tableLayoutPanel1.SetRowSpan(this._imgInfo, 4);
            this._imgInfo.Size = new System.Drawing.Size(74, 128);
            this._imgInfo.TabIndex = 0;
            this._imgInfo.TabStop = false;
            this._imgInfo.Visible = false;
            // 
            // _txtH
            // 
            this._txtH.InterceptArrowKeys = false;
            this._txtH.Location = new System.Drawing.Point(261, 68);
            this._txtH.Maximum = new decimal(new int[] {
            -469762049,
            -590869294,
            5421010,
            0});
            this._txtH.Minimum = new decimal(new int[] {
            -402653185,
            -1613725636,
            54210108,
            -2147483648});
            this._txtH.Name = "_txtH";
            this.localizer1.SetProperty(this._txtH, "Text");
            this.localizer1.SetResourceID(this._txtH, null);
            this._txtH.SelectionLength = 0;
            this._txtH.SelectionStart = 0;
            this._txtH.Size = new System.Drawing.Size(64, 22);
            this._txtH.TabIndex = 3;
            this._txtH.ValidateOnTyping = false;
            this._txtH.ValueChanged += new System.EventHandler(this._txtH_ValueChanged);
            // 
            // _lblMeasure
            // 
            this._lblMeasure.AutoSize = true;
            this._lblMeasure.Location = new System.Drawing.Point(83, 23);
            this._lblMeasure.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this._lblMeasure.Name = "_lblMeasure";
            this.localizer1.SetProperty(this._lblMeasure, "Text");
            this.localizer1.SetResourceID(this._lblMeasure, "VGenericCalibrate_Label_Measure");
            this._lblMeasure.Size = new System.Drawing.Size(172, 16);
            this._lblMeasure.TabIndex = 1;
            this._lblMeasure.Text = TranslationManager.Default.t("VGenericCalibrate_Label_Measure");
            // 
            // _lblWantedValue
            // 
            this._lblWantedValue.AutoSize = true;
            this._lblWantedValue.Dock = System.Windows.Forms.DockStyle.Right;
            this._lblWantedValue.Location = new System.Drawing.Point(162, 70);
            this._lblWantedValue.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this._lblWantedValue.Name = "_lblWantedValue";
            this.localizer1.SetProperty(this._lblWantedValue, "Text");
            this.localizer1.SetResourceID(this._lblWantedValue, "VGeneric_Calibrate_Label_WantedValue");
            this._lblWantedValue.Size = new System.Drawing.Size(93, 23);
            this._lblWantedValue.TabIndex = 1;
            this._lblWantedValue.Text = TranslationManager.Default.t("VGeneric_Calibrate_Label_WantedValue");
            // 
            // _txtMeasurementValue
            // 
            this._txtMeasurementValue.AutoSize = true;
            this._txtMeasurementValue.Dock = System.Windows.Forms.DockStyle.Right;
            this._txtMeasurementValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._txtMeasurementValue.Location = new System.Drawing.Point(306, 20);
            this._txtMeasurementValue.Name = "_txtMeasurementValue";
            this.localizer1.SetProperty(this._txtMeasurementValue, "Text");
            this.localizer1.SetResourceID(this._txtMeasurementValue, null);
            this._txtMeasurementValue.Size = new System.Drawing.Size(19, 45);
            this._txtMeasurementValue.TabIndex = 2;
            this._txtMeasurementValue.Text = "0";
            // 
            // _lblMeasurementUnit
            // 
            this._lblMeasurementUnit.AutoSize = true;
            this._lblMeasurementUnit.Location = new System.Drawing.Point(331, 23);
            this._lblMeasurementUnit.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this._lblMeasurementUnit.Name = "_lblMeasurementUnit";
            this.localizer1.SetProperty(this._lblMeasurementUnit, "Text");
            this.localizer1.SetResourceID(this._lblMeasurementUnit, null);
            this._lblMeasurementUnit.Size = new System.Drawing.Size(30, 16);
            this._lblMeasurementUnit.TabIndex = 2;
            this._lblMeasurementUnit.Text = "mm";
            // 
            // _lblValueUnit
            // 
            this._lblValueUnit.AutoSize = true;
            this._lblValueUnit.Location = new System.Drawing.Point(331, 70);
            this._lblValueUnit.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this._lblValueUnit.Name = "_lblValueUnit";
            this.localizer1.SetProperty(this._lblValueUnit, "Text");
            this.localizer1.SetResourceID(this._lblValueUnit, null);
            this._lblValueUnit.Size = new System.Drawing.Size(30, 16);
            this._lblValueUnit.TabIndex = 2;
            this._lblValueUnit.Text = "mm";
            // 
            // _lblInfo
            // 
            this._lblInfo.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this._lblInfo, 3);
            this._lblInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this._lblInfo.Location = new System.Drawing.Point(83, 93);
            this._lblInfo.Name = "_lblInfo";
            this.localizer1.SetProperty(this._lblInfo, "Text");
            this.localizer1.SetResourceID(this._lblInfo, null);
            this._lblInfo.Size = new System.Drawing.Size(353, 41);
            this._lblInfo.TabIndex = 4;
            this._lblInfo.Text = "info";
            // 
            // _lblCurrentActionState
            // 
            this._lblCurrentActionState.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this._lblCurrentActionState, 5);
            this._lblCurrentActionState.Location = new System.Drawing.Point(3, 166);
            this._lblCurrentActionState.Name = "_lblCurrentActionState";
            this.localizer1.SetProperty(this._lblCurrentActionState, null);
            this.localizer1.SetResourceID(this._lblCurrentActionState, null);
            this._lblCurrentActionState.Size = new System.Drawing.Size(0, 16);
            this._lblCurrentActionState.TabIndex = 5;
            // 
            // _pgAction
            // 
            this.tableLayoutPanel1.SetColumnSpan(this._pgAction, 5);
            this._pgAction.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pgAction.Location = new System.Drawing.Point(3, 185);
            this._pgAction.MaximumSize = new System.Drawing.Size(0, 8);
            this._pgAction.Name = "_pgAction";
            this.localizer1.SetProperty(this._pgAction, null);
            this.localizer1.SetResourceID(this._pgAction, null);
            this._pgAction.Size = new System.Drawing.Size(453, 8);
            this._pgAction.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this._pgAction.TabIndex = 6;
            this._pgAction.Value = 50;
            // 
            // localizer1
            // 
            this.localizer1.SetProperty(this.localizer1, null);
            this.localizer1.SetResourceID(this.localizer1, null);
            this.localizer1.ResourceManager = null;
            this.localizer1.Tag = "199";
            // 
            // VGenericCalibrate
            // 
            this.ClientSize = new System.Drawing.Size(459, 226);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VGenericCalibrate";
            this.localizer1.SetProperty(this, "Text");
            this.localizer1.SetResourceID(this, null);
            this.Text = TranslationManager.Default.t("VGenericCalibrate_Title");
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._imgInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._txtH)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button _btnLaunchMeasurement;
        private System.Windows.Forms.Button _btnValidate;
        private System.Windows.Forms.Button _btnCancel;
        private System.Windows.Forms.PictureBox _imgInfo;
        private System.Windows.Forms.Label _lblMeasure;
        private System.Windows.Forms.Label _lblWantedValue;
        private System.Windows.Forms.Label _txtMeasurementValue;
        private System.Windows.Forms.Label _lblMeasurementUnit;
        private System.Windows.Forms.Label _lblValueUnit;
        private com.zalrenex.Windows.Forms.SelectAllUpDown _txtH;
        private System.Windows.Forms.Label _lblInfo;
        private System.Windows.Forms.Label _lblCurrentActionState;
        private System.Windows.Forms.ProgressBar _pgAction;
        private Localizer.Localizer localizer1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    }
}
