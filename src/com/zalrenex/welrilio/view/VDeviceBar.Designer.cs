namespace com.zalrenex.welrilio.view {
    partial class VDeviceBar {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VDeviceBar));
            this._lbSensor = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this._btnConnected = new System.Windows.Forms.Button();
            this._btnConnect = new System.Windows.Forms.Button();
            this._btnRefresh = new System.Windows.Forms.Button();
            this._pglMemory = new ProgressLabel();
            this._pglBattery = new ProgressLabel();
            this._lbTemp = new System.Windows.Forms.Label();
            this._cmbMeasures = new com.zalrenex.welrilio.view.Forms.ComboAndButtons();
            this._lblEnreg1 = new System.Windows.Forms.Label();
            this._lblEnreg2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._imgOverflow = new System.Windows.Forms.PictureBox();
            this._imgSms = new System.Windows.Forms.PictureBox();
            this._btnStartStop = new System.Windows.Forms.Button();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._imgOverflow)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._imgSms)).BeginInit();
            this.SuspendLayout();
            // 
            // _lbSensor
            // 
            this._lbSensor.AutoSize = true;
            this._lbSensor.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lbSensor.Location = new System.Drawing.Point(19, 0);
            this._lbSensor.Name = "_lbSensor";
            this._lbSensor.Size = new System.Drawing.Size(0, 20);
            this._lbSensor.TabIndex = 1;
            this._lbSensor.Tag = "FullName";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this._btnConnected);
            this.flowLayoutPanel1.Controls.Add(this._lbSensor);
            this.flowLayoutPanel1.Controls.Add(this._btnConnect);
            this.flowLayoutPanel1.Controls.Add(this._btnRefresh);
            this.flowLayoutPanel1.Controls.Add(this._pglMemory);
            this.flowLayoutPanel1.Controls.Add(this._pglBattery);
            this.flowLayoutPanel1.Controls.Add(this._lbTemp);
            this.flowLayoutPanel1.Controls.Add(this._cmbMeasures);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(977, 31);
            this.flowLayoutPanel1.TabIndex = 2;
            // 
            // _btnConnected
            // 
            this._btnConnected.AutoSize = true;
            this._btnConnected.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnConnected.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._btnConnected.Location = new System.Drawing.Point(0, 3);
            this._btnConnected.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this._btnConnected.MaximumSize = new System.Drawing.Size(16, 0);
            this._btnConnected.Name = "_btnConnected";
            this._btnConnected.Size = new System.Drawing.Size(16, 25);
            this._btnConnected.TabIndex = 5;
            this._btnConnected.Text = "C";
            this._btnConnected.UseVisualStyleBackColor = true;
            this._btnConnected.Visible = false;
            this._btnConnected.Click += new System.EventHandler(this._btnConnected_Click);
            // 
            // _btnConnect
            // 
            this._btnConnect.AutoSize = true;
            this._btnConnect.Location = new System.Drawing.Point(25, 3);
            this._btnConnect.Name = "_btnConnect";
            this._btnConnect.Size = new System.Drawing.Size(144, 23);
            this._btnConnect.TabIndex = 5;
            this._btnConnect.Text = "Se connecter à un capteur";
            this._btnConnect.UseVisualStyleBackColor = true;
            this._btnConnect.Visible = false;
            this._btnConnect.Click += new System.EventHandler(this._btnConnect_Click);
            // 
            // _btnRefresh
            // 
            this._btnRefresh.FlatAppearance.BorderSize = 0;
            this._btnRefresh.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(128, 255, 128);
            this._btnRefresh.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(255, 255, 192);
            this._btnRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._btnRefresh.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyt;
            this._btnRefresh.Location = new System.Drawing.Point(187, 3);
            this._btnRefresh.Margin = new System.Windows.Forms.Padding(15, 3, 0, 3);
            this._btnRefresh.MaximumSize = new System.Drawing.Size(20, 22);
            this._btnRefresh.MinimumSize = new System.Drawing.Size(20, 22);
            this._btnRefresh.Name = "_btnRefresh";
            this._btnRefresh.Size = new System.Drawing.Size(20, 22);
            this._btnRefresh.TabIndex = 4;
            this._btnRefresh.UseVisualStyleBackColor = true;
            this._btnRefresh.Click += new System.EventHandler(this._btnRefresh_Click);
            // 
            // _pglMemory
            // 
            this._pglMemory.AutoSize = true;
            this._pglMemory.BackColor = System.Drawing.Color.White;
            this._pglMemory.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._pglMemory.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._pglMemory.Location = new System.Drawing.Point(210, 0);
            this._pglMemory.MinimumSize = new System.Drawing.Size(120, 25);
            this._pglMemory.Name = "_pglMemory";
            this._pglMemory.PercentColor = System.Drawing.Color.FromArgb(180, 233, 180);
            this._pglMemory.Size = new System.Drawing.Size(120, 25);
            this._pglMemory.TabIndex = 0;
            this._pglMemory.Tag = "FreeMemory";
            this._pglMemory.Text = "50%";
            this._pglMemory.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._pglMemory.Value = 50F;
            this._pglMemory.ValueChanged += new System.EventHandler(this._pglMemory_ValueChanged);
            // 
            // _pglBattery
            // 
            this._pglBattery.AutoSize = true;
            this._pglBattery.BackColor = System.Drawing.Color.White;
            this._pglBattery.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._pglBattery.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._pglBattery.Location = new System.Drawing.Point(336, 0);
            this._pglBattery.MinimumSize = new System.Drawing.Size(120, 25);
            this._pglBattery.Name = "_pglBattery";
            this._pglBattery.PercentColor = System.Drawing.Color.FromArgb(180, 233, 180);
            this._pglBattery.Size = new System.Drawing.Size(120, 25);
            this._pglBattery.TabIndex = 0;
            this._pglBattery.Tag = "VBat";
            this._pglBattery.Text = "80%";
            this._pglBattery.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._pglBattery.Value = 80F;
            this._pglBattery.ValueChanged += new System.EventHandler(this._pglBattery_ValueChanged);
            // 
            // _lbTemp
            // 
            this._lbTemp.AutoSize = true;
            this._lbTemp.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lbTemp.Location = new System.Drawing.Point(462, 0);
            this._lbTemp.Name = "_lbTemp";
            this._lbTemp.Size = new System.Drawing.Size(0, 20);
            this._lbTemp.TabIndex = 2;
            this._lbTemp.Tag = "TempText";
            // 
            // _cmbMeasures
            // 
            this._cmbMeasures.AutoSize = true;
            this._cmbMeasures.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._cmbMeasures.DataSource = null;
            this._cmbMeasures.DisplayMember = "";
            this._cmbMeasures.Location = new System.Drawing.Point(465, 3);
            this._cmbMeasures.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this._cmbMeasures.Name = "_cmbMeasures";
            this._cmbMeasures.SelectedIndex = -1;
            this._cmbMeasures.SelectedItem = null;
            this._cmbMeasures.SelectedValue = null;
            this._cmbMeasures.Size = new System.Drawing.Size(322, 22);
            this._cmbMeasures.TabIndex = 3;
            this._cmbMeasures.ValueMember = "";
            this._cmbMeasures.Visible = false;
            // 
            // _lblEnreg1
            // 
            this._lblEnreg1.AutoSize = true;
            this._lblEnreg1.Dock = System.Windows.Forms.DockStyle.Right;
            this._lblEnreg1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblEnreg1.Location = new System.Drawing.Point(839, 0);
            this._lblEnreg1.Margin = new System.Windows.Forms.Padding(3, 3, 0, 0);
            this._lblEnreg1.Name = "_lblEnreg1";
            this._lblEnreg1.Size = new System.Drawing.Size(104, 16);
            this._lblEnreg1.TabIndex = 3;
            this._lblEnreg1.Text = "Enregistrement :\r\n";
            this._lblEnreg1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._lblEnreg1.Visible = false;
            // 
            // _lblEnreg2
            // 
            this._lblEnreg2.AutoSize = true;
            this._lblEnreg2.Dock = System.Windows.Forms.DockStyle.Right;
            this._lblEnreg2.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblEnreg2.Location = new System.Drawing.Point(977, 0);
            this._lblEnreg2.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this._lblEnreg2.Name = "_lblEnreg2";
            this._lblEnreg2.Size = new System.Drawing.Size(109, 25);
            this._lblEnreg2.TabIndex = 4;
            this._lblEnreg2.Text = "En Cours";
            this._lblEnreg2.Visible = false;
            this._lblEnreg2.Click += new System.EventHandler(this._lblEnreg2_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(406, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 0);
            this.label1.TabIndex = 5;
            this.label1.Tag = "InfoBatteryText";
            this.label1.Visible = false;
            // 
            // _imgOverflow
            // 
            this._imgOverflow.Dock = System.Windows.Forms.DockStyle.Right;
            this._imgOverflow.ErrorImage = ((System.Drawing.Image)(resources.GetObject("_imgOverflow.ErrorImage")));
            this._imgOverflow.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eur;
            this._imgOverflow.InitialImage = global::com.zalrenex.welrilio.view.Properties.Resources.eur;
            this._imgOverflow.Location = new System.Drawing.Point(1086, 0);
            this._imgOverflow.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this._imgOverflow.MaximumSize = new System.Drawing.Size(15, 25);
            this._imgOverflow.MinimumSize = new System.Drawing.Size(15, 25);
            this._imgOverflow.Name = "_imgOverflow";
            this._imgOverflow.Size = new System.Drawing.Size(15, 25);
            this._imgOverflow.TabIndex = 6;
            this._imgOverflow.TabStop = false;
            this._imgOverflow.Visible = false;
            // 
            // _imgSms
            // 
            this._imgSms.Dock = System.Windows.Forms.DockStyle.Right;
            this._imgSms.ErrorImage = global::com.zalrenex.welrilio.view.Properties.Resources.exs;
            this._imgSms.Image = global::com.zalrenex.welrilio.view.Properties.Resources.ext;
            this._imgSms.InitialImage = global::com.zalrenex.welrilio.view.Properties.Resources.ext;
            this._imgSms.Location = new System.Drawing.Point(1101, 0);
            this._imgSms.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this._imgSms.MaximumSize = new System.Drawing.Size(15, 25);
            this._imgSms.MinimumSize = new System.Drawing.Size(15, 31);
            this._imgSms.Name = "_imgSms";
            this._imgSms.Size = new System.Drawing.Size(15, 31);
            this._imgSms.TabIndex = 7;
            this._imgSms.TabStop = false;
            this._imgSms.Visible = false;
            // 
            // _btnStartStop
            // 
            this._btnStartStop.BackColor = System.Drawing.Color.White;
            this._btnStartStop.Dock = System.Windows.Forms.DockStyle.Right;
            this._btnStartStop.Image = global::com.zalrenex.welrilio.view.Properties.Resources.exv;
            this._btnStartStop.Location = new System.Drawing.Point(943, 0);
            this._btnStartStop.Margin = new System.Windows.Forms.Padding(0);
            this._btnStartStop.Name = "_btnStartStop";
            this._btnStartStop.Size = new System.Drawing.Size(34, 31);
            this._btnStartStop.TabIndex = 8;
            this._btnStartStop.UseVisualStyleBackColor = false;
            this._btnStartStop.Visible = false;
            this._btnStartStop.Click += new System.EventHandler(this._btnStartStop_Click);
            // 
            // VDeviceBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this._lblEnreg1);
            this.Controls.Add(this._btnStartStop);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this._lblEnreg2);
            this.Controls.Add(this._imgOverflow);
            this.Controls.Add(this._imgSms);
            this.MinimumSize = new System.Drawing.Size(0, 31);
            this.Name = "VDeviceBar";
            this.Size = new System.Drawing.Size(1116, 31);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._imgOverflow)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._imgSms)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private ProgressLabel _pglBattery;
        private ProgressLabel _pglMemory;
        private System.Windows.Forms.Label _lbSensor;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label _lbTemp;
        private System.Windows.Forms.Label _lblEnreg1;
        private System.Windows.Forms.Label _lblEnreg2;
        private System.Windows.Forms.Label label1;
        private com.zalrenex.welrilio.view.Forms.ComboAndButtons _cmbMeasures;
        private System.Windows.Forms.Button _btnRefresh;
        private System.Windows.Forms.Button _btnConnect;
        private System.Windows.Forms.ToolTip _toolTip;
        private System.Windows.Forms.PictureBox _imgOverflow;
        private System.Windows.Forms.Button _btnConnected;
        private System.Windows.Forms.PictureBox _imgSms;
        private System.Windows.Forms.Button _btnStartStop;
    }
}
