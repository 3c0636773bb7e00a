using com.zalrenex.welrilio.view.Forms.Controls;
using com.zalrenex.welrilio.view.Forms.SpecificControls;

namespace com.zalrenex.welrilio.view.Forms
{
	partial class VSensorMeasures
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
			this._btnExport = new System.Windows.Forms.Button();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this._cmbFrames = new ComboAndButtons();
			this._lblExtraInfos = new System.Windows.Forms.Label();
			this._txtMode = new System.Windows.Forms.Label();
			this._cmbMode = new System.Windows.Forms.ComboBox();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this._btnConfig = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this._btnCopy = new System.Windows.Forms.Button();
			this._chkShowList = new System.Windows.Forms.CheckBox();
			this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
			this.periodControl1 = new PeriodControl();
			this._btnFromZoom = new System.Windows.Forms.Button();
			this.localizer1 = new Localizer.Localizer(this.components);
			this.vSensorEcho1 = new VSensorEcho();
			this.vMeasuresGraph1 = new VMeasuresGraph();
			this._splTableView = new System.Windows.Forms.Splitter();
			this._tableData = new BrightIdeasSoftware.VirtualObjectListView();
			this.tableLayoutPanel1.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.flowLayoutPanel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._tableData)).BeginInit();
			this.SuspendLayout();
			// 
			// _btnExport
			// 
			this._btnExport.AutoSize = true;
			this._btnExport.Image = global::com.zalrenex.welrilio.view.Properties.Resources.euw;
			this._btnExport.Location = new System.Drawing.Point(552, 0);
			this._btnExport.Margin = new System.Windows.Forms.Padding(0);
			this._btnExport.Name = "_btnExport";
			this._btnExport.Padding = new System.Windows.Forms.Padding(4);
			this.localizer1.SetProperty(this._btnExport, null);
			this.localizer1.SetResourceID(this._btnExport, "VSensorMeasures_Button_Export");
			this._btnExport.Size = new System.Drawing.Size(148, 31);
			this._btnExport.TabIndex = 0;
			this._btnExport.Text = "Export these measures";
			this._btnExport.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._btnExport.UseVisualStyleBackColor = true;
			this._btnExport.Click += new System.EventHandler(this._btnExport_Click);
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel1.BackColor = System.Drawing.Color.White;
			this.tableLayoutPanel1.ColumnCount = 6;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this._cmbFrames, 5, 1);
			this.tableLayoutPanel1.Controls.Add(this._lblExtraInfos, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this._txtMode, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this._cmbMode, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel2, 0, 2);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.localizer1.SetProperty(this.tableLayoutPanel1, null);
			this.localizer1.SetResourceID(this.tableLayoutPanel1, null);
			this.tableLayoutPanel1.RowCount = 4;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(700, 99);
			this.tableLayoutPanel1.TabIndex = 5;
			this.tableLayoutPanel1.TabStop = true;
			// 
			// _cmbFrames
			// 
			this._cmbFrames.AutoSize = true;
			this._cmbFrames.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this._cmbFrames.DataSource = null;
			this._cmbFrames.DisplayMember = "";
			this._cmbFrames.Location = new System.Drawing.Point(322, 31);
			this._cmbFrames.Margin = new System.Windows.Forms.Padding(0);
			this._cmbFrames.Name = "_cmbFrames";
			this.localizer1.SetProperty(this._cmbFrames, null);
			this.localizer1.SetResourceID(this._cmbFrames, null);
			this._cmbFrames.SelectedIndex = -1;
			this._cmbFrames.SelectedItem = null;
			this._cmbFrames.SelectedValue = null;
			this._cmbFrames.Size = new System.Drawing.Size(322, 22);
			this._cmbFrames.TabIndex = 5;
			this._cmbFrames.ValueMember = "";
			this._cmbFrames.SelectedIndexChanged += new System.EventHandler(this._cmbFrames_SelectedIndexChanged);
			// 
			// _lblExtraInfos
			// 
			this._lblExtraInfos.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this._lblExtraInfos, 6);
			this._lblExtraInfos.Location = new System.Drawing.Point(3, 86);
			this._lblExtraInfos.Name = "_lblExtraInfos";
			this.localizer1.SetProperty(this._lblExtraInfos, "Text");
			this.localizer1.SetResourceID(this._lblExtraInfos, null);
			this._lblExtraInfos.Size = new System.Drawing.Size(56, 13);
			this._lblExtraInfos.TabIndex = 4;
			this._lblExtraInfos.Text = "Extra infos";
			this._lblExtraInfos.Visible = false;
			// 
			// _txtMode
			// 
			this._txtMode.AutoSize = true;
			this._txtMode.Location = new System.Drawing.Point(3, 37);
			this._txtMode.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
			this._txtMode.Name = "_txtMode";
			this.localizer1.SetProperty(this._txtMode, "Text");
			this.localizer1.SetResourceID(this._txtMode, null);
			this._txtMode.Size = new System.Drawing.Size(34, 13);
			this._txtMode.TabIndex = 4;
			this._txtMode.Text = "Mode";
			// 
			// _cmbMode
			// 
			this.tableLayoutPanel1.SetColumnSpan(this._cmbMode, 4);
			this._cmbMode.Dock = System.Windows.Forms.DockStyle.Top;
			this._cmbMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cmbMode.DropDownWidth = 400;
			this._cmbMode.FormattingEnabled = true;
			this._cmbMode.Location = new System.Drawing.Point(40, 31);
			this._cmbMode.Margin = new System.Windows.Forms.Padding(0);
			this._cmbMode.Name = "_cmbMode";
			this.localizer1.SetProperty(this._cmbMode, null);
			this.localizer1.SetResourceID(this._cmbMode, null);
			this._cmbMode.Size = new System.Drawing.Size(282, 21);
			this._cmbMode.TabIndex = 2;
			this._cmbMode.SelectedIndexChanged += new System.EventHandler(this._cmbMode_SelectedIndexChanged);
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanel1, 6);
			this.flowLayoutPanel1.Controls.Add(this._btnExport);
			this.flowLayoutPanel1.Controls.Add(this._btnConfig);
			this.flowLayoutPanel1.Controls.Add(this.button1);
			this.flowLayoutPanel1.Controls.Add(this._btnCopy);
			this.flowLayoutPanel1.Controls.Add(this._chkShowList);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.localizer1.SetProperty(this.flowLayoutPanel1, null);
			this.localizer1.SetResourceID(this.flowLayoutPanel1, null);
			this.flowLayoutPanel1.Size = new System.Drawing.Size(700, 31);
			this.flowLayoutPanel1.TabIndex = 7;
			// 
			// _btnConfig
			// 
			this._btnConfig.AutoSize = true;
			this._btnConfig.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this._btnConfig.Image = global::com.zalrenex.welrilio.view.Properties.Resources.gbk;
			this._btnConfig.Location = new System.Drawing.Point(481, 0);
			this._btnConfig.Margin = new System.Windows.Forms.Padding(0);
			this._btnConfig.Name = "_btnConfig";
			this._btnConfig.Padding = new System.Windows.Forms.Padding(4);
			this.localizer1.SetProperty(this._btnConfig, null);
			this.localizer1.SetResourceID(this._btnConfig, "VSensorMeasures_Button_Config");
			this._btnConfig.Size = new System.Drawing.Size(71, 31);
			this._btnConfig.TabIndex = 8;
			this._btnConfig.Text = "Config";
			this._btnConfig.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._btnConfig.UseVisualStyleBackColor = true;
			this._btnConfig.Click += new System.EventHandler(this._btnConfig_Click);
			// 
			// button1
			// 
			this.button1.AutoSize = true;
			this.button1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.button1.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eni;
			this.button1.Location = new System.Drawing.Point(416, 0);
			this.button1.Margin = new System.Windows.Forms.Padding(0);
			this.button1.Name = "button1";
			this.button1.Padding = new System.Windows.Forms.Padding(4);
			this.localizer1.SetProperty(this.button1, "Text");
			this.localizer1.SetResourceID(this.button1, "VSensorMeasures_Button_Clear");
			this.button1.Size = new System.Drawing.Size(65, 31);
			this.button1.TabIndex = 8;
			this.button1.Text = "Clear";
			this.button1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this._btnClear_Click);
			// 
			// _btnCopy
			// 
			this._btnCopy.AutoSize = true;
			this._btnCopy.Image = global::com.zalrenex.welrilio.view.Properties.Resources.euu;
			this._btnCopy.Location = new System.Drawing.Point(293, 0);
			this._btnCopy.Margin = new System.Windows.Forms.Padding(0);
			this._btnCopy.Name = "_btnCopy";
			this._btnCopy.Padding = new System.Windows.Forms.Padding(4);
			this.localizer1.SetProperty(this._btnCopy, "Text");
			this.localizer1.SetResourceID(this._btnCopy, null);
			this._btnCopy.Size = new System.Drawing.Size(123, 31);
			this._btnCopy.TabIndex = 0;
			this._btnCopy.Text = "Copy to clipboard";
			this._btnCopy.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._btnCopy.UseVisualStyleBackColor = true;
			this._btnCopy.Click += new System.EventHandler(this._btnCopy_Click);
			// 
			// _chkShowList
			// 
			this._chkShowList.Appearance = System.Windows.Forms.Appearance.Button;
			this._chkShowList.AutoSize = true;
			this._chkShowList.CheckAlign = System.Drawing.ContentAlignment.BottomCenter;
			this._chkShowList.Image = global::com.zalrenex.welrilio.view.Properties.Resources.exy;
			this._chkShowList.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this._chkShowList.Location = new System.Drawing.Point(211, 0);
			this._chkShowList.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
			this._chkShowList.MinimumSize = new System.Drawing.Size(0, 31);
			this._chkShowList.Name = "_chkShowList";
			this._chkShowList.Padding = new System.Windows.Forms.Padding(0, 4, 0, 4);
			this.localizer1.SetProperty(this._chkShowList, null);
			this.localizer1.SetResourceID(this._chkShowList, "VSensorMeasures_Button_ShowList");
			this._chkShowList.Size = new System.Drawing.Size(79, 31);
			this._chkShowList.TabIndex = 1;
			this._chkShowList.Text = "Show List";
			this._chkShowList.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this._chkShowList.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._chkShowList.UseCompatibleTextRendering = true;
			this._chkShowList.UseVisualStyleBackColor = true;
			this._chkShowList.CheckedChanged += new System.EventHandler(this._chkShowList_CheckedChanged);
			// 
			// flowLayoutPanel2
			// 
			this.flowLayoutPanel2.AutoSize = true;
			this.flowLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel1.SetColumnSpan(this.flowLayoutPanel2, 6);
			this.flowLayoutPanel2.Controls.Add(this.periodControl1);
			this.flowLayoutPanel2.Controls.Add(this._btnFromZoom);
			this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.flowLayoutPanel2.Location = new System.Drawing.Point(3, 56);
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			this.localizer1.SetProperty(this.flowLayoutPanel2, null);
			this.localizer1.SetResourceID(this.flowLayoutPanel2, null);
			this.flowLayoutPanel2.Size = new System.Drawing.Size(694, 27);
			this.flowLayoutPanel2.TabIndex = 8;
			// 
			// periodControl1
			// 
			this.periodControl1.AutoSize = true;
			this.periodControl1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.periodControl1.BorderColor = System.Drawing.Color.Black;
			this.periodControl1.BorderSize = 1;
			this.periodControl1.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
			this.periodControl1.ColumnConstraints = "[min!]0";
			this.periodControl1.LayoutConstraints = "hidemode 1,gap 0,ins 0, nocache";
			this.periodControl1.Location = new System.Drawing.Point(0, 0);
			this.periodControl1.Margin = new System.Windows.Forms.Padding(0);
			this.periodControl1.MinimumSize = new System.Drawing.Size(106, 27);
			this.periodControl1.Name = "periodControl1";
			this.localizer1.SetProperty(this.periodControl1, null);
			this.localizer1.SetResourceID(this.periodControl1, null);
			this.periodControl1.RowConstraints = "[min!]0";
			this.periodControl1.Size = new System.Drawing.Size(106, 27);
			this.periodControl1.TabIndex = 8;
			this.periodControl1.ValueChanged += new System.EventHandler(this.periodControl1_ValueChanged);
			// 
			// _btnFromZoom
			// 
			this._btnFromZoom.AutoSize = true;
			this._btnFromZoom.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this._btnFromZoom.Dock = System.Windows.Forms.DockStyle.Top;
			this._btnFromZoom.Image = global::com.zalrenex.welrilio.view.Properties.Resources.gbn;
			this._btnFromZoom.Location = new System.Drawing.Point(106, 0);
			this._btnFromZoom.Margin = new System.Windows.Forms.Padding(0);
			this._btnFromZoom.Name = "_btnFromZoom";
			this.localizer1.SetProperty(this._btnFromZoom, null);
			this.localizer1.SetResourceID(this._btnFromZoom, "VSensorMeasures_Button_FromZoom");
			this._btnFromZoom.Size = new System.Drawing.Size(84, 23);
			this._btnFromZoom.TabIndex = 9;
			this._btnFromZoom.Text = "From zoom";
			this._btnFromZoom.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this._btnFromZoom.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this._btnFromZoom.UseVisualStyleBackColor = true;
			this._btnFromZoom.Click += new System.EventHandler(this._btnFromZoom_Click);
			// 
			// localizer1
			// 
			this.localizer1.SetProperty(this.localizer1, null);
			this.localizer1.SetResourceID(this.localizer1, null);
			this.localizer1.ResourceManager = null;
			this.localizer1.Tag = "723";
			// 
			// vSensorEcho1
			// 
			this.vSensorEcho1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vSensorEcho1.Location = new System.Drawing.Point(0, 99);
			this.vSensorEcho1.Name = "vSensorEcho1";
			this.localizer1.SetProperty(this.vSensorEcho1, null);
			this.localizer1.SetResourceID(this.vSensorEcho1, null);
			this.vSensorEcho1.Size = new System.Drawing.Size(700, 286);
			this.vSensorEcho1.TabIndex = 6;
			// 
			// vMeasuresGraph1
			// 
			this.vMeasuresGraph1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.vMeasuresGraph1.IsShowPointValues = true;
			this.vMeasuresGraph1.Location = new System.Drawing.Point(0, 99);
			this.vMeasuresGraph1.Name = "vMeasuresGraph1";
			this.vMeasuresGraph1.PointDateFormat = "G";
			this.localizer1.SetProperty(this.vMeasuresGraph1, null);
			this.localizer1.SetResourceID(this.vMeasuresGraph1, null);
			this.vMeasuresGraph1.ScrollGrace = 0D;
			this.vMeasuresGraph1.ScrollMaxX = 0D;
			this.vMeasuresGraph1.ScrollMaxY = 0D;
			this.vMeasuresGraph1.ScrollMaxY2 = 0D;
			this.vMeasuresGraph1.ScrollMinX = 0D;
			this.vMeasuresGraph1.ScrollMinY = 0D;
			this.vMeasuresGraph1.ScrollMinY2 = 0D;
			this.vMeasuresGraph1.Size = new System.Drawing.Size(700, 286);
			this.vMeasuresGraph1.TabIndex = 0;
			this.vMeasuresGraph1.UseExtendedPrintDialog = true;
			this.vMeasuresGraph1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.vMeasuresGraph1_MouseDoubleClick);
			// 
			// _splTableView
			// 
			this._splTableView.BackColor = System.Drawing.Color.Silver;
			this._splTableView.Cursor = System.Windows.Forms.Cursors.HSplit;
			this._splTableView.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._splTableView.Location = new System.Drawing.Point(0, 385);
			this._splTableView.Name = "_splTableView";
			this.localizer1.SetProperty(this._splTableView, null);
			this.localizer1.SetResourceID(this._splTableView, null);
			this._splTableView.Size = new System.Drawing.Size(700, 8);
			this._splTableView.TabIndex = 7;
			this._splTableView.TabStop = false;
			this._splTableView.Visible = false;
			// 
			// _tableData
			// 
			this._tableData.Cursor = System.Windows.Forms.Cursors.Default;
			this._tableData.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._tableData.Location = new System.Drawing.Point(0, 393);
			this._tableData.Name = "_tableData";
			this.localizer1.SetProperty(this._tableData, null);
			this.localizer1.SetResourceID(this._tableData, null);
			this._tableData.ShowGroups = false;
			this._tableData.Size = new System.Drawing.Size(700, 64);
			this._tableData.TabIndex = 8;
			this._tableData.UseCompatibleStateImageBehavior = false;
			this._tableData.View = System.Windows.Forms.View.Details;
			this._tableData.VirtualMode = true;
			this._tableData.Visible = false;
			// 
			// VSensorMeasures
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(700, 457);
			this.Controls.Add(this.vMeasuresGraph1);
			this.Controls.Add(this.vSensorEcho1);
			this.Controls.Add(this._splTableView);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this._tableData);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "VSensorMeasures";
			this.localizer1.SetProperty(this, null);
			this.localizer1.SetResourceID(this, null);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.flowLayoutPanel2.ResumeLayout(false);
			this.flowLayoutPanel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._tableData)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private VMeasuresGraph vMeasuresGraph1;
		private System.Windows.Forms.Button _btnExport;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private VSensorEcho vSensorEcho1;
		private ComboAndButtons _cmbFrames;
		private Localizer.Localizer localizer1;
		private System.Windows.Forms.Label _lblExtraInfos;
		private System.Windows.Forms.Label _txtMode;
		private System.Windows.Forms.ComboBox _cmbMode;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.CheckBox _chkShowList;
		private System.Windows.Forms.Splitter _splTableView;
		private BrightIdeasSoftware.VirtualObjectListView _tableData;
		private PeriodControl periodControl1;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
		private System.Windows.Forms.Button _btnConfig;
		private System.Windows.Forms.Button _btnFromZoom;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button _btnCopy;
	}
}
