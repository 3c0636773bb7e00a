using com.zalrenex.Windows.Forms;
namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    partial class VDiagModem
    {
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VDiagModem));
            this._btnValidate = new System.Windows.Forms.Button();
            this._btnAdvanced = new System.Windows.Forms.CheckBox();
            this._lblLastServiceValue = new System.Windows.Forms.Label();
            this._lblLastServiceLabel = new System.Windows.Forms.Label();
            this._pgAction = new System.Windows.Forms.ProgressBar();
            this._btnLaunchImmediate = new System.Windows.Forms.Button();
            this._lblLastSignalLabel = new System.Windows.Forms.Label();
            this._lblAverageSignalLabel = new System.Windows.Forms.Label();
            this._lblMinimumSignalLabel = new System.Windows.Forms.Label();
            this._lblLastSignalValue = new System.Windows.Forms.Label();
            this._imgLastSignalValue = new System.Windows.Forms.PictureBox();
            this._imgAverageSignalValue = new System.Windows.Forms.PictureBox();
            this._imgMinimumSignalValue = new System.Windows.Forms.PictureBox();
            this._lblLastOperatorLabel = new System.Windows.Forms.Label();
            this._imgLastOperatorValue = new System.Windows.Forms.PictureBox();
            this._lblLastOperatorValue = new System.Windows.Forms.Label();
            this._lblLastSimLabel = new System.Windows.Forms.Label();
            this._imgLastSimValue = new System.Windows.Forms.PictureBox();
            this._lblLastSimValue = new System.Windows.Forms.Label();
            this._pnlAdvancedLaunch = new System.Windows.Forms.Panel();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this._lblDuration = new System.Windows.Forms.Label();
            this._txtDuration = new com.zalrenex.Windows.Forms.SelectAllUpDown();
            this._lblMinute = new System.Windows.Forms.Label();
            this._btnAdvancedLaunch = new System.Windows.Forms.Button();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this._lblDelayedStart = new System.Windows.Forms.Label();
            this._lstDelayedStart = new com.zalrenex.Windows.Forms.LookupComboBox();
            this.flowLayoutPanel4 = new System.Windows.Forms.FlowLayoutPanel();
            this._btnResetModem = new System.Windows.Forms.Button();
            this._imgLastServiceValue = new System.Windows.Forms.PictureBox();
            this._lblAverageSignalValue = new System.Windows.Forms.Label();
            this._lblMinimumSignalValue = new System.Windows.Forms.Label();
            this._lblLastSimValue2 = new System.Windows.Forms.Label();
            this.pinChooseControl1 = new PinChooseControl();
            this._pgTotal = new System.Windows.Forms.ProgressBar();
            this._btnCancelAction = new LittleButton();
            this._lblCurrentActionState = new System.Windows.Forms.Label();
            this._cmbSave = new ComboAndButtons();
            this.localizer1 = new Localizer.Localizer(this.components);
            this.panel2 = new System.Windows.Forms.Panel();
            this._pnlAdvancedInfos = new System.Windows.Forms.Panel();
            this._lstResults = new BrightIdeasSoftware.FastObjectListView();
            this._colHour = new BrightIdeasSoftware.OLVColumn();
            this._colRssi = new BrightIdeasSoftware.OLVColumn();
            this._colAsu = new BrightIdeasSoftware.OLVColumn();
            this._colOperator = new BrightIdeasSoftware.OLVColumn();
            this._colService = new BrightIdeasSoftware.OLVColumn();
            this._colSim = new BrightIdeasSoftware.OLVColumn();
            this._colBand = new BrightIdeasSoftware.OLVColumn();
            this._colTechno = new BrightIdeasSoftware.OLVColumn();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this._lblImeiLabel = new System.Windows.Forms.Label();
            this._lblImeiValue = new System.Windows.Forms.Label();
            this._lblVbatLabel = new System.Windows.Forms.Label();
            this._lblVbatValue = new System.Windows.Forms.Label();
            this._btnResetValues = new LittleButton();
            this._btnCopy = new LittleButton();
            this.migLayout1 = new Net.Miginfocom.Winforms.MigLayout();
            this._lblTechnoLabel = new System.Windows.Forms.Label();
            this._lblTechno = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._imgLastSignalValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._imgAverageSignalValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._imgMinimumSignalValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._imgLastOperatorValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._imgLastSimValue)).BeginInit();
            this._pnlAdvancedLaunch.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._txtDuration)).BeginInit();
            this.flowLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._imgLastServiceValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
            this.panel2.SuspendLayout();
            this._pnlAdvancedInfos.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._lstResults)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.migLayout1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _btnValidate
            // 
            this._btnValidate.AutoSize = true;
            this._btnValidate.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnValidate.Dock = System.Windows.Forms.DockStyle.Right;
            this._btnValidate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._btnValidate.Location = new System.Drawing.Point(601, 3);
            this._btnValidate.Name = "_btnValidate";
            this.localizer1.SetProperty(this._btnValidate, "Text");
            this.localizer1.SetResourceID(this._btnValidate, null);
            this._btnValidate.Size = new System.Drawing.Size(48, 24);
            this._btnValidate.TabIndex = 0;
            this._btnValidate.Text = "Close";
            this._btnValidate.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnValidate.UseVisualStyleBackColor = true;
            this._btnValidate.Click += new System.EventHandler(this._btnValidate_Click);
            // 
            // _btnAdvanced
            // 
            this._btnAdvanced.Appearance = System.Windows.Forms.Appearance.Button;
            this._btnAdvanced.AutoSize = true;
            this._btnAdvanced.Dock = System.Windows.Forms.DockStyle.Left;
            this._btnAdvanced.Location = new System.Drawing.Point(10, 3);
            this._btnAdvanced.Name = "_btnAdvanced";
            this.localizer1.SetProperty(this._btnAdvanced, "Text");
            this.localizer1.SetResourceID(this._btnAdvanced, null);
            this._btnAdvanced.Size = new System.Drawing.Size(66, 24);
            this._btnAdvanced.TabIndex = 0;
            this._btnAdvanced.Text = "Advanced";
            this._btnAdvanced.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnAdvanced.UseVisualStyleBackColor = true;
            this._btnAdvanced.CheckedChanged += new System.EventHandler(this._btnAdvanced_CheckedChanged);
            // 
            // _lblLastServiceValue
            // 
            this._lblLastServiceValue.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblLastServiceValue, "cell 2 7");
            this._lblLastServiceValue.Location = new System.Drawing.Point(117, 188);
            this._lblLastServiceValue.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this._lblLastServiceValue.Name = "_lblLastServiceValue";
            this.localizer1.SetProperty(this._lblLastServiceValue, "Text");
            this.localizer1.SetResourceID(this._lblLastServiceValue, null);
            this._lblLastServiceValue.Size = new System.Drawing.Size(91, 19);
            this._lblLastServiceValue.TabIndex = 1;
            this._lblLastServiceValue.Text = "1 - home registred";
            // 
            // _lblLastServiceLabel
            // 
            this._lblLastServiceLabel.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblLastServiceLabel, "cell 0 7");
            this._lblLastServiceLabel.Location = new System.Drawing.Point(18, 188);
            this._lblLastServiceLabel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this._lblLastServiceLabel.Name = "_lblLastServiceLabel";
            this.localizer1.SetProperty(this._lblLastServiceLabel, "Text");
            this.localizer1.SetResourceID(this._lblLastServiceLabel, null);
            this._lblLastServiceLabel.Size = new System.Drawing.Size(43, 19);
            this._lblLastServiceLabel.TabIndex = 1;
            this._lblLastServiceLabel.Text = "Service";
            // 
            // _pgAction
            // 
            this.migLayout1.SetControlConstraints(this._pgAction, "cell 3 10, span, growx");
            this._pgAction.Location = new System.Drawing.Point(224, 296);
            this._pgAction.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
            this._pgAction.MaximumSize = new System.Drawing.Size(0, 8);
            this._pgAction.Name = "_pgAction";
            this.localizer1.SetProperty(this._pgAction, null);
            this.localizer1.SetResourceID(this._pgAction, null);
            this._pgAction.Size = new System.Drawing.Size(425, 8);
            this._pgAction.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this._pgAction.TabIndex = 7;
            this._pgAction.Value = 50;
            // 
            // _btnLaunchImmediate
            // 
            this._btnLaunchImmediate.AutoSize = true;
            this._btnLaunchImmediate.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.migLayout1.SetControlConstraints(this._btnLaunchImmediate, "cell 3 0, spanx 2, growx,align r,wmax 50%");
            this._btnLaunchImmediate.Location = new System.Drawing.Point(323, 18);
            this._btnLaunchImmediate.MinimumSize = new System.Drawing.Size(100, 23);
            this._btnLaunchImmediate.Name = "_btnLaunchImmediate";
            this.localizer1.SetProperty(this._btnLaunchImmediate, "Text");
            this.localizer1.SetResourceID(this._btnLaunchImmediate, null);
            this._btnLaunchImmediate.Size = new System.Drawing.Size(326, 23);
            this._btnLaunchImmediate.TabIndex = 1;
            this._btnLaunchImmediate.Text = "Launch an immediate diagnostic";
            this._btnLaunchImmediate.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnLaunchImmediate.UseVisualStyleBackColor = true;
            this._btnLaunchImmediate.Click += new System.EventHandler(this._btnLaunchImmediate_Click);
            // 
            // _lblLastSignalLabel
            // 
            this._lblLastSignalLabel.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblLastSignalLabel, "cell 0 0");
            this._lblLastSignalLabel.Location = new System.Drawing.Point(18, 18);
            this._lblLastSignalLabel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this._lblLastSignalLabel.Name = "_lblLastSignalLabel";
            this.localizer1.SetProperty(this._lblLastSignalLabel, "Text");
            this.localizer1.SetResourceID(this._lblLastSignalLabel, null);
            this._lblLastSignalLabel.Size = new System.Drawing.Size(77, 26);
            this._lblLastSignalLabel.TabIndex = 1;
            this._lblLastSignalLabel.Text = "Signal strength";
            // 
            // _lblAverageSignalLabel
            // 
            this._lblAverageSignalLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._lblAverageSignalLabel.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblAverageSignalLabel, "cell 0 1, al right");
            this._lblAverageSignalLabel.Location = new System.Drawing.Point(49, 47);
            this._lblAverageSignalLabel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this._lblAverageSignalLabel.Name = "_lblAverageSignalLabel";
            this.localizer1.SetProperty(this._lblAverageSignalLabel, "Text");
            this.localizer1.SetResourceID(this._lblAverageSignalLabel, null);
            this._lblAverageSignalLabel.Size = new System.Drawing.Size(46, 19);
            this._lblAverageSignalLabel.TabIndex = 1;
            this._lblAverageSignalLabel.Text = "average";
            // 
            // _lblMinimumSignalLabel
            // 
            this._lblMinimumSignalLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._lblMinimumSignalLabel.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblMinimumSignalLabel, "cell 0 2, al right");
            this._lblMinimumSignalLabel.Location = new System.Drawing.Point(48, 69);
            this._lblMinimumSignalLabel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this._lblMinimumSignalLabel.Name = "_lblMinimumSignalLabel";
            this.localizer1.SetProperty(this._lblMinimumSignalLabel, "Text");
            this.localizer1.SetResourceID(this._lblMinimumSignalLabel, null);
            this._lblMinimumSignalLabel.Size = new System.Drawing.Size(47, 19);
            this._lblMinimumSignalLabel.TabIndex = 1;
            this._lblMinimumSignalLabel.Text = "minimum";
            // 
            // _lblLastSignalValue
            // 
            this._lblLastSignalValue.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblLastSignalValue, "cell 2 0");
            this._lblLastSignalValue.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._lblLastSignalValue.Location = new System.Drawing.Point(117, 23);
            this._lblLastSignalValue.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this._lblLastSignalValue.Name = "_lblLastSignalValue";
            this.localizer1.SetProperty(this._lblLastSignalValue, "Text");
            this.localizer1.SetResourceID(this._lblLastSignalValue, null);
            this._lblLastSignalValue.Size = new System.Drawing.Size(16, 16);
            this._lblLastSignalValue.TabIndex = 2;
            this._lblLastSignalValue.Text = "...";
            // 
            // _imgLastSignalValue
            // 
            this.migLayout1.SetControlConstraints(this._imgLastSignalValue, "cell 1 0");
            this._imgLastSignalValue.Location = new System.Drawing.Point(98, 21);
            this._imgLastSignalValue.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this._imgLastSignalValue.MaximumSize = new System.Drawing.Size(16, 16);
            this._imgLastSignalValue.MinimumSize = new System.Drawing.Size(16, 16);
            this._imgLastSignalValue.Name = "_imgLastSignalValue";
            this.localizer1.SetProperty(this._imgLastSignalValue, null);
            this.localizer1.SetResourceID(this._imgLastSignalValue, null);
            this._imgLastSignalValue.Size = new System.Drawing.Size(16, 16);
            this._imgLastSignalValue.TabIndex = 7;
            this._imgLastSignalValue.TabStop = false;
            // 
            // _imgAverageSignalValue
            // 
            this.migLayout1.SetControlConstraints(this._imgAverageSignalValue, "cell 1 1");
            this._imgAverageSignalValue.Location = new System.Drawing.Point(98, 47);
            this._imgAverageSignalValue.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this._imgAverageSignalValue.MaximumSize = new System.Drawing.Size(16, 16);
            this._imgAverageSignalValue.MinimumSize = new System.Drawing.Size(16, 16);
            this._imgAverageSignalValue.Name = "_imgAverageSignalValue";
            this.localizer1.SetProperty(this._imgAverageSignalValue, null);
            this.localizer1.SetResourceID(this._imgAverageSignalValue, null);
            this._imgAverageSignalValue.Size = new System.Drawing.Size(16, 16);
            this._imgAverageSignalValue.TabIndex = 6;
            this._imgAverageSignalValue.TabStop = false;
            // 
            // _imgMinimumSignalValue
            // 
            this.migLayout1.SetControlConstraints(this._imgMinimumSignalValue, "cell 1 2");
            this._imgMinimumSignalValue.Location = new System.Drawing.Point(98, 69);
            this._imgMinimumSignalValue.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this._imgMinimumSignalValue.MaximumSize = new System.Drawing.Size(16, 16);
            this._imgMinimumSignalValue.MinimumSize = new System.Drawing.Size(16, 16);
            this._imgMinimumSignalValue.Name = "_imgMinimumSignalValue";
            this.localizer1.SetProperty(this._imgMinimumSignalValue, null);
            this.localizer1.SetResourceID(this._imgMinimumSignalValue, null);
            this._imgMinimumSignalValue.Size = new System.Drawing.Size(16, 16);
            this._imgMinimumSignalValue.TabIndex = 8;
            this._imgMinimumSignalValue.TabStop = false;
            // 
            // _lblLastOperatorLabel
            // 
            this._lblLastOperatorLabel.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblLastOperatorLabel, "cell 0 3");
            this._lblLastOperatorLabel.Location = new System.Drawing.Point(18, 91);
            this._lblLastOperatorLabel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this._lblLastOperatorLabel.Name = "_lblLastOperatorLabel";
            this.localizer1.SetProperty(this._lblLastOperatorLabel, "Text");
            this.localizer1.SetResourceID(this._lblLastOperatorLabel, null);
            this._lblLastOperatorLabel.Size = new System.Drawing.Size(48, 19);
            this._lblLastOperatorLabel.TabIndex = 10;
            this._lblLastOperatorLabel.Text = "Operator";
            // 
            // _imgLastOperatorValue
            // 
            this.migLayout1.SetControlConstraints(this._imgLastOperatorValue, "cell 1 3");
            this._imgLastOperatorValue.Location = new System.Drawing.Point(98, 91);
            this._imgLastOperatorValue.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this._imgLastOperatorValue.MaximumSize = new System.Drawing.Size(16, 16);
            this._imgLastOperatorValue.MinimumSize = new System.Drawing.Size(16, 16);
            this._imgLastOperatorValue.Name = "_imgLastOperatorValue";
            this.localizer1.SetProperty(this._imgLastOperatorValue, null);
            this.localizer1.SetResourceID(this._imgLastOperatorValue, null);
            this._imgLastOperatorValue.Size = new System.Drawing.Size(16, 16);
            this._imgLastOperatorValue.TabIndex = 8;
            this._imgLastOperatorValue.TabStop = false;
            // 
            // _lblLastOperatorValue
            // 
            this._lblLastOperatorValue.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblLastOperatorValue, "cell 2 3");
            this._lblLastOperatorValue.Location = new System.Drawing.Point(117, 93);
            this._lblLastOperatorValue.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this._lblLastOperatorValue.Name = "_lblLastOperatorValue";
            this.localizer1.SetProperty(this._lblLastOperatorValue, "Text");
            this.localizer1.SetResourceID(this._lblLastOperatorValue, null);
            this._lblLastOperatorValue.Size = new System.Drawing.Size(16, 16);
            this._lblLastOperatorValue.TabIndex = 9;
            this._lblLastOperatorValue.Text = "...";
            // 
            // _lblLastSimLabel
            // 
            this._lblLastSimLabel.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblLastSimLabel, "cell 0 4");
            this._lblLastSimLabel.Location = new System.Drawing.Point(18, 113);
            this._lblLastSimLabel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this._lblLastSimLabel.Name = "_lblLastSimLabel";
            this.localizer1.SetProperty(this._lblLastSimLabel, "Text");
            this.localizer1.SetResourceID(this._lblLastSimLabel, null);
            this._lblLastSimLabel.Size = new System.Drawing.Size(50, 19);
            this._lblLastSimLabel.TabIndex = 10;
            this._lblLastSimLabel.Text = "SIM card";
            // 
            // _imgLastSimValue
            // 
            this.migLayout1.SetControlConstraints(this._imgLastSimValue, "cell 1 4");
            this._imgLastSimValue.Location = new System.Drawing.Point(98, 113);
            this._imgLastSimValue.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this._imgLastSimValue.MaximumSize = new System.Drawing.Size(16, 16);
            this._imgLastSimValue.MinimumSize = new System.Drawing.Size(16, 16);
            this._imgLastSimValue.Name = "_imgLastSimValue";
            this.localizer1.SetProperty(this._imgLastSimValue, null);
            this.localizer1.SetResourceID(this._imgLastSimValue, null);
            this._imgLastSimValue.Size = new System.Drawing.Size(16, 16);
            this._imgLastSimValue.TabIndex = 8;
            this._imgLastSimValue.TabStop = false;
            // 
            // _lblLastSimValue
            // 
            this._lblLastSimValue.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblLastSimValue, "cell 2 4");
            this._lblLastSimValue.Location = new System.Drawing.Point(117, 115);
            this._lblLastSimValue.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this._lblLastSimValue.Name = "_lblLastSimValue";
            this.localizer1.SetProperty(this._lblLastSimValue, "Text");
            this.localizer1.SetResourceID(this._lblLastSimValue, null);
            this._lblLastSimValue.Size = new System.Drawing.Size(16, 16);
            this._lblLastSimValue.TabIndex = 9;
            this._lblLastSimValue.Text = "...";
            // 
            // _pnlAdvancedLaunch
            // 
            this._pnlAdvancedLaunch.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._pnlAdvancedLaunch.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.migLayout1.SetControlConstraints(this._pnlAdvancedLaunch, "cell 3 1, spanx 2, growx, spany7,align r,wmax 50%");
            this._pnlAdvancedLaunch.Controls.Add(this.flowLayoutPanel3);
            this._pnlAdvancedLaunch.Controls.Add(this.flowLayoutPanel2);
            this._pnlAdvancedLaunch.Controls.Add(this.flowLayoutPanel4);
            this._pnlAdvancedLaunch.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlAdvancedLaunch.Location = new System.Drawing.Point(323, 47);
            this._pnlAdvancedLaunch.Name = "_pnlAdvancedLaunch";
            this._pnlAdvancedLaunch.Padding = new System.Windows.Forms.Padding(6);
            this.localizer1.SetProperty(this._pnlAdvancedLaunch, null);
            this.localizer1.SetResourceID(this._pnlAdvancedLaunch, null);
            this._pnlAdvancedLaunch.Size = new System.Drawing.Size(326, 157);
            this._pnlAdvancedLaunch.TabIndex = 11;
            this._pnlAdvancedLaunch.Visible = false;
            // 
            // flowLayoutPanel3
            // 
            this.flowLayoutPanel3.AutoSize = true;
            this.flowLayoutPanel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel3.Controls.Add(this._lblDuration);
            this.flowLayoutPanel3.Controls.Add(this._txtDuration);
            this.flowLayoutPanel3.Controls.Add(this._lblMinute);
            this.flowLayoutPanel3.Controls.Add(this._btnAdvancedLaunch);
            this.flowLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel3.Location = new System.Drawing.Point(6, 33);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.localizer1.SetProperty(this.flowLayoutPanel3, null);
            this.localizer1.SetResourceID(this.flowLayoutPanel3, null);
            this.flowLayoutPanel3.Size = new System.Drawing.Size(312, 29);
            this.flowLayoutPanel3.TabIndex = 1;
            // 
            // _lblDuration
            // 
            this._lblDuration.AutoSize = true;
            this._lblDuration.Location = new System.Drawing.Point(3, 6);
            this._lblDuration.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblDuration.Name = "_lblDuration";
            this.localizer1.SetProperty(this._lblDuration, "Text");
            this.localizer1.SetResourceID(this._lblDuration, null);
            this._lblDuration.Size = new System.Drawing.Size(60, 13);
            this._lblDuration.TabIndex = 1;
            this._lblDuration.Text = "Test during";
            // 
            // _txtDuration
            // 
            this._txtDuration.InterceptArrowKeys = false;
            this._txtDuration.Location = new System.Drawing.Point(69, 3);
            this._txtDuration.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this._txtDuration.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this._txtDuration.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._txtDuration.Name = "_txtDuration";
            this.localizer1.SetProperty(this._txtDuration, "Text");
            this.localizer1.SetResourceID(this._txtDuration, null);
            this._txtDuration.SelectionLength = 0;
            this._txtDuration.SelectionStart = 0;
            this._txtDuration.Size = new System.Drawing.Size(49, 20);
            this._txtDuration.TabIndex = 13;
            this._txtDuration.ValidateOnTyping = false;
            this._txtDuration.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // _lblMinute
            // 
            this._lblMinute.AutoSize = true;
            this._lblMinute.Location = new System.Drawing.Point(118, 6);
            this._lblMinute.Margin = new System.Windows.Forms.Padding(0, 6, 3, 0);
            this._lblMinute.Name = "_lblMinute";
            this.localizer1.SetProperty(this._lblMinute, "Text");
            this.localizer1.SetResourceID(this._lblMinute, null);
            this._lblMinute.Size = new System.Drawing.Size(21, 13);
            this._lblMinute.TabIndex = 1;
            this._lblMinute.Text = "mn";
            // 
            // _btnAdvancedLaunch
            // 
            this._btnAdvancedLaunch.AutoSize = true;
            this._btnAdvancedLaunch.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnAdvancedLaunch.Location = new System.Drawing.Point(145, 3);
            this._btnAdvancedLaunch.MinimumSize = new System.Drawing.Size(0, 23);
            this._btnAdvancedLaunch.Name = "_btnAdvancedLaunch";
            this.localizer1.SetProperty(this._btnAdvancedLaunch, "Text");
            this.localizer1.SetResourceID(this._btnAdvancedLaunch, null);
            this._btnAdvancedLaunch.Size = new System.Drawing.Size(53, 23);
            this._btnAdvancedLaunch.TabIndex = 12;
            this._btnAdvancedLaunch.Text = "Launch";
            this._btnAdvancedLaunch.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnAdvancedLaunch.UseVisualStyleBackColor = true;
            this._btnAdvancedLaunch.Click += new System.EventHandler(this._btnAdvancedLaunch_Click);
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel2.Controls.Add(this._lblDelayedStart);
            this.flowLayoutPanel2.Controls.Add(this._lstDelayedStart);
            this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(6, 6);
            this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Padding = new System.Windows.Forms.Padding(0, 0, 6, 0);
            this.localizer1.SetProperty(this.flowLayoutPanel2, null);
            this.localizer1.SetResourceID(this.flowLayoutPanel2, null);
            this.flowLayoutPanel2.Size = new System.Drawing.Size(312, 27);
            this.flowLayoutPanel2.TabIndex = 0;
            this.flowLayoutPanel2.WrapContents = false;
            // 
            // _lblDelayedStart
            // 
            this._lblDelayedStart.AutoSize = true;
            this._lblDelayedStart.Location = new System.Drawing.Point(3, 6);
            this._lblDelayedStart.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblDelayedStart.Name = "_lblDelayedStart";
            this.localizer1.SetProperty(this._lblDelayedStart, "Text");
            this.localizer1.SetResourceID(this._lblDelayedStart, null);
            this._lblDelayedStart.Size = new System.Drawing.Size(98, 13);
            this._lblDelayedStart.TabIndex = 1;
            this._lblDelayedStart.Text = "Start the diagnostic";
            // 
            // _lstDelayedStart
            // 
            this._lstDelayedStart.AllowTypeAllSymbols = false;
            this._lstDelayedStart.AutoSize = true;
            this._lstDelayedStart.AutoSizeDropDown = true;
            this._lstDelayedStart.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._lstDelayedStart.ChangedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this._lstDelayedStart.DropDownWidth = 10;
            this._lstDelayedStart.Enabled = false;
            this._lstDelayedStart.FocusBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(255)))));
            this._lstDelayedStart.FormattingEnabled = true;
            this._lstDelayedStart.ImageList = null;
            this._lstDelayedStart.Location = new System.Drawing.Point(107, 3);
            this._lstDelayedStart.MinimumSize = new System.Drawing.Size(17, 0);
            this._lstDelayedStart.Name = "_lstDelayedStart";
            this.localizer1.SetProperty(this._lstDelayedStart, "Text");
            this.localizer1.SetResourceID(this._lstDelayedStart, null);
            this._lstDelayedStart.Size = new System.Drawing.Size(17, 21);
            this._lstDelayedStart.TabIndex = 11;
            this._lstDelayedStart.Text = "Immediately";
            this._lstDelayedStart.WriteValueOnItemChanged = true;
            // 
            // flowLayoutPanel4
            // 
            this.flowLayoutPanel4.AutoSize = true;
            this.flowLayoutPanel4.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel4.Controls.Add(this._btnResetModem);
            this.flowLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel4.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel4.Location = new System.Drawing.Point(6, 126);
            this.flowLayoutPanel4.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel4.Name = "flowLayoutPanel4";
            this.localizer1.SetProperty(this.flowLayoutPanel4, null);
            this.localizer1.SetResourceID(this.flowLayoutPanel4, null);
            this.flowLayoutPanel4.Size = new System.Drawing.Size(312, 23);
            this.flowLayoutPanel4.TabIndex = 2;
            // 
            // _btnResetModem
            // 
            this._btnResetModem.AutoSize = true;
            this._btnResetModem.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnResetModem.Location = new System.Drawing.Point(229, 0);
            this._btnResetModem.Margin = new System.Windows.Forms.Padding(0);
            this._btnResetModem.Name = "_btnResetModem";
            this.localizer1.SetProperty(this._btnResetModem, "Text");
            this.localizer1.SetResourceID(this._btnResetModem, null);
            this._btnResetModem.Size = new System.Drawing.Size(83, 23);
            this._btnResetModem.TabIndex = 1;
            this._btnResetModem.Text = "Reset Modem";
            this._btnResetModem.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnResetModem.UseVisualStyleBackColor = true;
            this._btnResetModem.Click += new System.EventHandler(this._btnResetModem_Click);
            // 
            // _imgLastServiceValue
            // 
            this.migLayout1.SetControlConstraints(this._imgLastServiceValue, "cell 1 7");
            this._imgLastServiceValue.Location = new System.Drawing.Point(98, 188);
            this._imgLastServiceValue.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this._imgLastServiceValue.MaximumSize = new System.Drawing.Size(16, 16);
            this._imgLastServiceValue.MinimumSize = new System.Drawing.Size(16, 16);
            this._imgLastServiceValue.Name = "_imgLastServiceValue";
            this.localizer1.SetProperty(this._imgLastServiceValue, null);
            this.localizer1.SetResourceID(this._imgLastServiceValue, null);
            this._imgLastServiceValue.Size = new System.Drawing.Size(16, 16);
            this._imgLastServiceValue.TabIndex = 8;
            this._imgLastServiceValue.TabStop = false;
            // 
            // _lblAverageSignalValue
            // 
            this._lblAverageSignalValue.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblAverageSignalValue, "cell 2 1");
            this._lblAverageSignalValue.Location = new System.Drawing.Point(117, 49);
            this._lblAverageSignalValue.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this._lblAverageSignalValue.Name = "_lblAverageSignalValue";
            this.localizer1.SetProperty(this._lblAverageSignalValue, "Text");
            this.localizer1.SetResourceID(this._lblAverageSignalValue, null);
            this._lblAverageSignalValue.Size = new System.Drawing.Size(16, 16);
            this._lblAverageSignalValue.TabIndex = 2;
            this._lblAverageSignalValue.Text = "...";
            // 
            // _lblMinimumSignalValue
            // 
            this._lblMinimumSignalValue.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblMinimumSignalValue, "cell 2 2");
            this._lblMinimumSignalValue.Location = new System.Drawing.Point(117, 71);
            this._lblMinimumSignalValue.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this._lblMinimumSignalValue.Name = "_lblMinimumSignalValue";
            this.localizer1.SetProperty(this._lblMinimumSignalValue, "Text");
            this.localizer1.SetResourceID(this._lblMinimumSignalValue, null);
            this._lblMinimumSignalValue.Size = new System.Drawing.Size(16, 16);
            this._lblMinimumSignalValue.TabIndex = 9;
            this._lblMinimumSignalValue.Text = "...";
            // 
            // _lblLastSimValue2
            // 
            this._lblLastSimValue2.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblLastSimValue2, "cell 0 5, span 3");
            this._lblLastSimValue2.Location = new System.Drawing.Point(25, 137);
            this._lblLastSimValue2.Margin = new System.Windows.Forms.Padding(10, 5, 3, 0);
            this._lblLastSimValue2.Name = "_lblLastSimValue2";
            this.localizer1.SetProperty(this._lblLastSimValue2, "Text");
            this.localizer1.SetResourceID(this._lblLastSimValue2, null);
            this._lblLastSimValue2.Size = new System.Drawing.Size(16, 13);
            this._lblLastSimValue2.TabIndex = 9;
            this._lblLastSimValue2.Text = "...";
            this._lblLastSimValue2.Visible = false;
            // 
            // pinChooseControl1
            // 
            this.pinChooseControl1.AutoSize = true;
            this.pinChooseControl1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pinChooseControl1.BorderColor = System.Drawing.Color.Black;
            this.pinChooseControl1.BorderSize = 1;
            this.pinChooseControl1.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
            this.pinChooseControl1.ColumnConstraints = "";
            this.migLayout1.SetControlConstraints(this.pinChooseControl1, "cell 0 6, span 3");
            this.pinChooseControl1.LayoutConstraints = "hidemode 1, flowx,gap 0,ins 0, nocache";
            this.pinChooseControl1.Location = new System.Drawing.Point(25, 153);
            this.pinChooseControl1.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.pinChooseControl1.MaximumSize = new System.Drawing.Size(0, 29);
            this.pinChooseControl1.MinimumSize = new System.Drawing.Size(171, 29);
            this.pinChooseControl1.Name = "pinChooseControl1";
            this.localizer1.SetProperty(this.pinChooseControl1, null);
            this.localizer1.SetResourceID(this.pinChooseControl1, null);
            this.pinChooseControl1.RowConstraints = "";
            this.pinChooseControl1.Size = new System.Drawing.Size(171, 29);
            this.pinChooseControl1.TabIndex = 14;
            this.pinChooseControl1.Visible = false;
            this.pinChooseControl1.Click += new System.EventHandler(this.pinChooseControl1_Click);
            // 
            // _pgTotal
            // 
            this.migLayout1.SetControlConstraints(this._pgTotal, "cell 0 9, span4,grow");
            this._pgTotal.Location = new System.Drawing.Point(18, 262);
            this._pgTotal.Margin = new System.Windows.Forms.Padding(3, 6, 3, 3);
            this._pgTotal.MaximumSize = new System.Drawing.Size(0, 8);
            this._pgTotal.Name = "_pgTotal";
            this.localizer1.SetProperty(this._pgTotal, null);
            this.localizer1.SetResourceID(this._pgTotal, null);
            this._pgTotal.Size = new System.Drawing.Size(581, 8);
            this._pgTotal.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this._pgTotal.TabIndex = 7;
            this._pgTotal.Value = 50;
            // 
            // _btnCancelAction
            // 
            this._btnCancelAction.AutoSize = true;
            this._btnCancelAction.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.migLayout1.SetControlConstraints(this._btnCancelAction, "cell 4 9");
            this._btnCancelAction.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._btnCancelAction.Location = new System.Drawing.Point(602, 255);
            this._btnCancelAction.Margin = new System.Windows.Forms.Padding(0);
            this._btnCancelAction.MaximumSize = new System.Drawing.Size(0, 20);
            this._btnCancelAction.MinimumSize = new System.Drawing.Size(0, 20);
            this._btnCancelAction.Name = "_btnCancelAction";
            this.localizer1.SetProperty(this._btnCancelAction, "Text");
            this.localizer1.SetResourceID(this._btnCancelAction, null);
            this._btnCancelAction.Size = new System.Drawing.Size(50, 20);
            this._btnCancelAction.TabIndex = 13;
            this._btnCancelAction.Text = "Cancel";
            this._btnCancelAction.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnCancelAction.UseVisualStyleBackColor = true;
            this._btnCancelAction.Click += new System.EventHandler(this._btnCancelAction_Click);
            // 
            // _lblCurrentActionState
            // 
            this._lblCurrentActionState.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblCurrentActionState, "cell 0 10,span 3");
            this._lblCurrentActionState.Location = new System.Drawing.Point(18, 290);
            this._lblCurrentActionState.Name = "_lblCurrentActionState";
            this.localizer1.SetProperty(this._lblCurrentActionState, "Text");
            this.localizer1.SetResourceID(this._lblCurrentActionState, null);
            this._lblCurrentActionState.Size = new System.Drawing.Size(16, 16);
            this._lblCurrentActionState.TabIndex = 9;
            this._lblCurrentActionState.Text = "...";
            // 
            // _cmbSave
            // 
            this._cmbSave.AutoSize = true;
            this._cmbSave.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._cmbSave.DataSource = null;
            this._cmbSave.DisplayMember = "";
            this._cmbSave.Dock = System.Windows.Forms.DockStyle.Top;
            this._cmbSave.Location = new System.Drawing.Point(0, 0);
            this._cmbSave.Name = "_cmbSave";
            this.localizer1.SetProperty(this._cmbSave, null);
            this.localizer1.SetResourceID(this._cmbSave, null);
            this._cmbSave.SelectedIndex = -1;
            this._cmbSave.SelectedItem = null;
            this._cmbSave.SelectedValue = null;
            this._cmbSave.Size = new System.Drawing.Size(652, 22);
            this._cmbSave.TabIndex = 15;
            this._cmbSave.ValueMember = "";
            this._cmbSave.Visible = false;
            this._cmbSave.SelectedIndexChanged += new System.EventHandler(this._cmbSave_SelectedIndexChanged);
            // 
            // localizer1
            // 
            this.localizer1.SetProperty(this.localizer1, null);
            this.localizer1.SetResourceID(this.localizer1, null);
            this.localizer1.ResourceManager = null;
            this.localizer1.Tag = "1231";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this._btnValidate);
            this.panel2.Controls.Add(this._btnAdvanced);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 357);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.localizer1.SetProperty(this.panel2, null);
            this.localizer1.SetResourceID(this.panel2, null);
            this.panel2.Size = new System.Drawing.Size(652, 30);
            this.panel2.TabIndex = 4;
            // 
            // _pnlAdvancedInfos
            // 
            this._pnlAdvancedInfos.Controls.Add(this._lstResults);
            this._pnlAdvancedInfos.Controls.Add(this.flowLayoutPanel1);
            this._pnlAdvancedInfos.Dock = System.Windows.Forms.DockStyle.Fill;
            this._pnlAdvancedInfos.Location = new System.Drawing.Point(0, 359);
            this._pnlAdvancedInfos.Name = "_pnlAdvancedInfos";
            this.localizer1.SetProperty(this._pnlAdvancedInfos, null);
            this.localizer1.SetResourceID(this._pnlAdvancedInfos, null);
            this._pnlAdvancedInfos.Size = new System.Drawing.Size(652, 0);
            this._pnlAdvancedInfos.TabIndex = 5;
            this._pnlAdvancedInfos.Visible = false;
            // 
            // _lstResults
            // 
            this._lstResults.AllColumns.Add(this._colHour);
            this._lstResults.AllColumns.Add(this._colRssi);
            this._lstResults.AllColumns.Add(this._colAsu);
            this._lstResults.AllColumns.Add(this._colOperator);
            this._lstResults.AllColumns.Add(this._colService);
            this._lstResults.AllColumns.Add(this._colSim);
            this._lstResults.AllColumns.Add(this._colBand);
            this._lstResults.AllColumns.Add(this._colTechno);
            this._lstResults.AllowColumnReorder = true;
            this._lstResults.AlternateRowBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this._lstResults.BackgroundImageTiled = true;
            this._lstResults.CellEditEnterChangesRows = true;
            this._lstResults.CellEditTabChangesRows = true;
            this._lstResults.CheckBoxes = true;
            this._lstResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._colHour,
            this._colRssi,
            this._colOperator,
            this._colService,
            this._colSim,
            this._colBand,
            this._colTechno});
            this._lstResults.Cursor = System.Windows.Forms.Cursors.Default;
            this._lstResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this._lstResults.EmptyListMsg = "This list is empty";
            this._lstResults.FullRowSelect = true;
            this._lstResults.GridLines = true;
            this._lstResults.HideSelection = false;
            this._lstResults.Location = new System.Drawing.Point(0, 23);
            this._lstResults.Name = "_lstResults";
            this._lstResults.OwnerDraw = true;
            this.localizer1.SetProperty(this._lstResults, null);
            this.localizer1.SetResourceID(this._lstResults, null);
            this._lstResults.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this._lstResults.SelectColumnsOnRightClickBehaviour = BrightIdeasSoftware.ObjectListView.ColumnSelectBehaviour.Submenu;
            this._lstResults.SelectedColumnTint = System.Drawing.Color.FromArgb(((int)(((byte)(20)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this._lstResults.ShowCommandMenuOnRightClick = true;
            this._lstResults.ShowGroups = false;
            this._lstResults.ShowImagesOnSubItems = true;
            this._lstResults.ShowItemToolTips = true;
            this._lstResults.Size = new System.Drawing.Size(652, 0);
            this._lstResults.SmallImageList = this.imageList1;
            this._lstResults.Sorting = System.Windows.Forms.SortOrder.Descending;
            this._lstResults.SpaceBetweenGroups = 20;
            this._lstResults.TabIndex = 3;
            this._lstResults.TintSortColumn = true;
            this._lstResults.TriStateCheckBoxes = true;
            this._lstResults.UseAlternatingBackColors = true;
            this._lstResults.UseCompatibleStateImageBehavior = false;
            this._lstResults.UseFilterIndicator = true;
            this._lstResults.UseFiltering = true;
            this._lstResults.UseHyperlinks = true;
            this._lstResults.View = System.Windows.Forms.View.Details;
            this._lstResults.VirtualMode = true;
            // 
            // _colHour
            // 
            this._colHour.AspectName = "Hour";
            this._colHour.Groupable = false;
            this._colHour.IsVisible = false;
            this.localizer1.SetProperty(this._colHour, null);
            this.localizer1.SetResourceID(this._colHour, null);
            this._colHour.Text = "Hour";
            this._colHour.Width = 80;
            // 
            // _colRssi
            // 
            this._colRssi.AspectName = "Rssi";
            this.localizer1.SetProperty(this._colRssi, null);
            this.localizer1.SetResourceID(this._colRssi, null);
            this._colRssi.Text = "Rssi";
            this._colRssi.Width = 100;
            // 
            // _colAsu
            // 
            this._colAsu.AspectName = "Asu";
            this._colAsu.DisplayIndex = 2;
            this._colAsu.IsVisible = false;
            this.localizer1.SetProperty(this._colAsu, null);
            this.localizer1.SetResourceID(this._colAsu, null);
            this._colAsu.Text = "Asu";
            this._colAsu.Width = 100;
            // 
            // _colOperator
            // 
            this._colOperator.AspectName = "Operator";
            this.localizer1.SetProperty(this._colOperator, null);
            this.localizer1.SetResourceID(this._colOperator, null);
            this._colOperator.Text = "Operator";
            // 
            // _colService
            // 
            this._colService.AspectName = "Service";
            this.localizer1.SetProperty(this._colService, null);
            this.localizer1.SetResourceID(this._colService, null);
            this._colService.Text = "Service";
            // 
            // _colSim
            // 
            this._colSim.AspectName = "Sim";
            this.localizer1.SetProperty(this._colSim, null);
            this.localizer1.SetResourceID(this._colSim, null);
            this._colSim.Text = "SIM card";
            // 
            // _colBand
            // 
            this._colBand.AspectName = "Band";
            this.localizer1.SetProperty(this._colBand, null);
            this.localizer1.SetResourceID(this._colBand, null);
            this._colBand.Text = "Band";
            // 
            // _colTechno
            // 
            this._colTechno.AspectName = "Techno";
            this.localizer1.SetProperty(this._colTechno, null);
            this.localizer1.SetResourceID(this._colTechno, null);
            this._colTechno.Text = "Techno";
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.localizer1.SetProperty(this.imageList1, null);
            this.localizer1.SetResourceID(this.imageList1, null);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this._lblImeiLabel);
            this.flowLayoutPanel1.Controls.Add(this._lblImeiValue);
            this.flowLayoutPanel1.Controls.Add(this._lblVbatLabel);
            this.flowLayoutPanel1.Controls.Add(this._lblVbatValue);
            this.flowLayoutPanel1.Controls.Add(this._btnResetValues);
            this.flowLayoutPanel1.Controls.Add(this._btnCopy);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.localizer1.SetProperty(this.flowLayoutPanel1, null);
            this.localizer1.SetResourceID(this.flowLayoutPanel1, null);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(652, 23);
            this.flowLayoutPanel1.TabIndex = 2;
            // 
            // _lblImeiLabel
            // 
            this._lblImeiLabel.AutoSize = true;
            this._lblImeiLabel.Location = new System.Drawing.Point(3, 3);
            this._lblImeiLabel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this._lblImeiLabel.Name = "_lblImeiLabel";
            this.localizer1.SetProperty(this._lblImeiLabel, "Text");
            this.localizer1.SetResourceID(this._lblImeiLabel, null);
            this._lblImeiLabel.Size = new System.Drawing.Size(29, 13);
            this._lblImeiLabel.TabIndex = 1;
            this._lblImeiLabel.Text = "IMEI";
            // 
            // _lblImeiValue
            // 
            this._lblImeiValue.AutoSize = true;
            this._lblImeiValue.Location = new System.Drawing.Point(38, 3);
            this._lblImeiValue.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this._lblImeiValue.Name = "_lblImeiValue";
            this.localizer1.SetProperty(this._lblImeiValue, "Text");
            this.localizer1.SetResourceID(this._lblImeiValue, null);
            this._lblImeiValue.Size = new System.Drawing.Size(97, 13);
            this._lblImeiValue.TabIndex = 1;
            this._lblImeiValue.Text = "123456789012345";
            // 
            // _lblVbatLabel
            // 
            this._lblVbatLabel.AutoSize = true;
            this._lblVbatLabel.Location = new System.Drawing.Point(141, 3);
            this._lblVbatLabel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this._lblVbatLabel.Name = "_lblVbatLabel";
            this.localizer1.SetProperty(this._lblVbatLabel, "Text");
            this.localizer1.SetResourceID(this._lblVbatLabel, null);
            this._lblVbatLabel.Size = new System.Drawing.Size(43, 13);
            this._lblVbatLabel.TabIndex = 1;
            this._lblVbatLabel.Text = "/ Vbat :";
            // 
            // _lblVbatValue
            // 
            this._lblVbatValue.AutoSize = true;
            this._lblVbatValue.Location = new System.Drawing.Point(190, 3);
            this._lblVbatValue.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this._lblVbatValue.Name = "_lblVbatValue";
            this.localizer1.SetProperty(this._lblVbatValue, "Text");
            this.localizer1.SetResourceID(this._lblVbatValue, null);
            this._lblVbatValue.Size = new System.Drawing.Size(32, 13);
            this._lblVbatValue.TabIndex = 1;
            this._lblVbatValue.Text = "3,2 V";
            // 
            // _btnResetValues
            // 
            this._btnResetValues.AutoSize = true;
            this._btnResetValues.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnResetValues.Image = ((System.Drawing.Image)(resources.GetObject("_btnResetValues.Image")));
            this._btnResetValues.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._btnResetValues.Location = new System.Drawing.Point(245, 0);
            this._btnResetValues.Margin = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this._btnResetValues.MaximumSize = new System.Drawing.Size(0, 20);
            this._btnResetValues.MinimumSize = new System.Drawing.Size(0, 23);
            this._btnResetValues.Name = "_btnResetValues";
            this.localizer1.SetProperty(this._btnResetValues, "Text");
            this.localizer1.SetResourceID(this._btnResetValues, null);
            this._btnResetValues.Size = new System.Drawing.Size(95, 23);
            this._btnResetValues.TabIndex = 13;
            this._btnResetValues.Text = "Reset values";
            this._btnResetValues.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnResetValues.UseVisualStyleBackColor = true;
            this._btnResetValues.Click += new System.EventHandler(this._btnResetValues_Click);
            // 
            // _btnCopy
            // 
            this._btnCopy.AutoSize = true;
            this._btnCopy.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("_btnCopy.Image")));
            this._btnCopy.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._btnCopy.Location = new System.Drawing.Point(360, 0);
            this._btnCopy.Margin = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this._btnCopy.MaximumSize = new System.Drawing.Size(0, 20);
            this._btnCopy.MinimumSize = new System.Drawing.Size(0, 23);
            this._btnCopy.Name = "_btnCopy";
            this.localizer1.SetProperty(this._btnCopy, "Text");
            this.localizer1.SetResourceID(this._btnCopy, null);
            this._btnCopy.Size = new System.Drawing.Size(114, 23);
            this._btnCopy.TabIndex = 13;
            this._btnCopy.Text = "copy to clipboard";
            this._btnCopy.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnCopy.UseVisualStyleBackColor = true;
            this._btnCopy.Click += new System.EventHandler(this._btnCopy_Click);
            // 
            // migLayout1
            // 
            this.migLayout1.AutoSize = true;
            this.migLayout1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.migLayout1.BorderColor = System.Drawing.Color.Black;
            this.migLayout1.BorderSize = 1;
            this.migLayout1.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
            this.migLayout1.ColumnConstraints = "15[min]0[min]0[]10[grow]0[min]";
            this.migLayout1.Controls.Add(this._pgAction);
            this.migLayout1.Controls.Add(this._lblLastServiceValue);
            this.migLayout1.Controls.Add(this._lblCurrentActionState);
            this.migLayout1.Controls.Add(this._btnCancelAction);
            this.migLayout1.Controls.Add(this._pgTotal);
            this.migLayout1.Controls.Add(this._pnlAdvancedLaunch);
            this.migLayout1.Controls.Add(this._btnLaunchImmediate);
            this.migLayout1.Controls.Add(this._lblLastSignalLabel);
            this.migLayout1.Controls.Add(this._lblTechnoLabel);
            this.migLayout1.Controls.Add(this._lblLastServiceLabel);
            this.migLayout1.Controls.Add(this._imgLastSignalValue);
            this.migLayout1.Controls.Add(this._lblLastSignalValue);
            this.migLayout1.Controls.Add(this._imgLastServiceValue);
            this.migLayout1.Controls.Add(this._lblAverageSignalLabel);
            this.migLayout1.Controls.Add(this._lblTechno);
            this.migLayout1.Controls.Add(this._lblLastSimValue);
            this.migLayout1.Controls.Add(this._imgLastSimValue);
            this.migLayout1.Controls.Add(this.pinChooseControl1);
            this.migLayout1.Controls.Add(this._lblLastSimValue2);
            this.migLayout1.Controls.Add(this._lblLastSimLabel);
            this.migLayout1.Controls.Add(this._lblLastOperatorValue);
            this.migLayout1.Controls.Add(this._imgLastOperatorValue);
            this.migLayout1.Controls.Add(this._lblLastOperatorLabel);
            this.migLayout1.Controls.Add(this._imgMinimumSignalValue);
            this.migLayout1.Controls.Add(this._lblMinimumSignalLabel);
            this.migLayout1.Controls.Add(this._imgAverageSignalValue);
            this.migLayout1.Controls.Add(this._lblAverageSignalValue);
            this.migLayout1.Controls.Add(this._lblMinimumSignalValue);
            this.migLayout1.Dock = System.Windows.Forms.DockStyle.Top;
            this.migLayout1.LayoutConstraints = "hidemode 1,gap 0,ins 0";
            this.migLayout1.Location = new System.Drawing.Point(0, 22);
            this.migLayout1.MinimumSize = new System.Drawing.Size(652, 337);
            this.migLayout1.Name = "migLayout1";
            this.localizer1.SetProperty(this.migLayout1, null);
            this.localizer1.SetResourceID(this.migLayout1, null);
            this.migLayout1.RowConstraints = "15[min!]0[min!]0[min!]0[min!]0[min!]0[min!]0[min!]0[min!]15";
            this.migLayout1.Size = new System.Drawing.Size(652, 337);
            this.migLayout1.TabIndex = 16;
            // 
            // _lblTechnoLabel
            // 
            this._lblTechnoLabel.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblTechnoLabel, "cell 0 8");
            this._lblTechnoLabel.Location = new System.Drawing.Point(18, 225);
            this._lblTechnoLabel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this._lblTechnoLabel.Name = "_lblTechnoLabel";
            this.localizer1.SetProperty(this._lblTechnoLabel, "Text");
            this.localizer1.SetResourceID(this._lblTechnoLabel, null);
            this._lblTechnoLabel.Size = new System.Drawing.Size(63, 15);
            this._lblTechnoLabel.TabIndex = 1;
            this._lblTechnoLabel.Text = "Technology";
            // 
            // _lblTechno
            // 
            this._lblTechno.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblTechno, "cell 1 8, span 2");
            this._lblTechno.Location = new System.Drawing.Point(101, 227);
            this._lblTechno.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
            this._lblTechno.Name = "_lblTechno";
            this.localizer1.SetProperty(this._lblTechno, "Text");
            this.localizer1.SetResourceID(this._lblTechno, null);
            this._lblTechno.Size = new System.Drawing.Size(16, 13);
            this._lblTechno.TabIndex = 9;
            this._lblTechno.Text = "...";
            // 
            // VDiagModem
            // 
            this.ClientSize = new System.Drawing.Size(652, 387);
            this.Controls.Add(this._pnlAdvancedInfos);
            this.Controls.Add(this.migLayout1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this._cmbSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(600, 390);
            this.Name = "VDiagModem";
            this.localizer1.SetProperty(this, "Text");
            this.localizer1.SetResourceID(this, null);
            this.Text = "Generic Calibration";
            ((System.ComponentModel.ISupportInitialize)(this._imgLastSignalValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._imgAverageSignalValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._imgMinimumSignalValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._imgLastOperatorValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._imgLastSimValue)).EndInit();
            this._pnlAdvancedLaunch.ResumeLayout(false);
            this._pnlAdvancedLaunch.PerformLayout();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._txtDuration)).EndInit();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.flowLayoutPanel4.ResumeLayout(false);
            this.flowLayoutPanel4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._imgLastServiceValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this._pnlAdvancedInfos.ResumeLayout(false);
            this._pnlAdvancedInfos.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._lstResults)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.migLayout1.ResumeLayout(false);
            this.migLayout1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button _btnValidate;
        private System.Windows.Forms.CheckBox _btnAdvanced;
        private System.Windows.Forms.Label _lblLastSignalLabel;
        private System.Windows.Forms.Label _lblLastSignalValue;
        private System.Windows.Forms.Label _lblAverageSignalValue;
        private Localizer.Localizer localizer1;
        private System.Windows.Forms.Label _lblAverageSignalLabel;
        private System.Windows.Forms.Label _lblMinimumSignalLabel;
        private System.Windows.Forms.PictureBox _imgLastSignalValue;
        private System.Windows.Forms.Label _lblMinimumSignalValue;
        private System.Windows.Forms.PictureBox _imgAverageSignalValue;
        private System.Windows.Forms.PictureBox _imgMinimumSignalValue;
        private System.Windows.Forms.Label _lblLastOperatorLabel;
        private System.Windows.Forms.PictureBox _imgLastOperatorValue;
        private System.Windows.Forms.Button _btnLaunchImmediate;
        private System.Windows.Forms.Label _lblCurrentActionState;
        private System.Windows.Forms.ProgressBar _pgAction;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label _lblLastOperatorValue;
        private System.Windows.Forms.Label _lblLastSimLabel;
        private System.Windows.Forms.PictureBox _imgLastSimValue;
        private System.Windows.Forms.Label _lblLastSimValue;
        private System.Windows.Forms.Panel _pnlAdvancedLaunch;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
        private System.Windows.Forms.Label _lblDuration;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Label _lblDelayedStart;
        private System.Windows.Forms.Panel _pnlAdvancedInfos;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label _lblLastServiceLabel;
        private System.Windows.Forms.Label _lblLastServiceValue;
        private System.Windows.Forms.Label _lblImeiLabel;
        private System.Windows.Forms.Label _lblImeiValue;
        private System.Windows.Forms.Button _btnAdvancedLaunch;
        private com.zalrenex.Windows.Forms.LookupComboBox _lstDelayedStart;
        private LittleButton _btnCancelAction;
        private BrightIdeasSoftware.FastObjectListView _lstResults;
        private BrightIdeasSoftware.OLVColumn _colHour;
        private BrightIdeasSoftware.OLVColumn _colRssi;
        private BrightIdeasSoftware.OLVColumn _colAsu;
        private BrightIdeasSoftware.OLVColumn _colOperator;
        private BrightIdeasSoftware.OLVColumn _colService;
        private BrightIdeasSoftware.OLVColumn _colSim;
        private BrightIdeasSoftware.OLVColumn _colBand;
        private System.Windows.Forms.PictureBox _imgLastServiceValue;
        private com.zalrenex.Windows.Forms.SelectAllUpDown _txtDuration;
        private System.Windows.Forms.Label _lblMinute;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Label _lblLastSimValue2;
        private PinChooseControl pinChooseControl1;
        private System.Windows.Forms.Label _lblVbatLabel;
        private System.Windows.Forms.Label _lblVbatValue;
        private LittleButton _btnResetValues;
        private System.Windows.Forms.ProgressBar _pgTotal;
        private ComboAndButtons _cmbSave;
        private LittleButton _btnCopy;
        private Net.Miginfocom.Winforms.MigLayout migLayout1;
        private System.Windows.Forms.Button _btnResetModem;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel4;
        private System.Windows.Forms.Label _lblTechnoLabel;
        private System.Windows.Forms.Label _lblTechno;
        private BrightIdeasSoftware.OLVColumn _colTechno;
    }
}
