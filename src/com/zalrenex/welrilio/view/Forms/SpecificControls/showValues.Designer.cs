namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Resources;
    
    public partial class showValues
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;
        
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
        
        #region Component Designer generated code
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(showValues));
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this._lblSearch = new System.Windows.Forms.Label();
            this.textBoxFilterFast = new System.Windows.Forms.TextBox();
            this.comboBox16 = new System.Windows.Forms.ComboBox();
            this._btnRefresh = new System.Windows.Forms.Button();
            this._btnDiff = new System.Windows.Forms.Button();
            this._btnWinMerge = new System.Windows.Forms.Button();
            this._btnTest = new System.Windows.Forms.Button();
            this.describedTaskRenderer1 = new BrightIdeasSoftware.DescribedTaskRenderer();
            this.olvFast = new BrightIdeasSoftware.FastObjectListView();
            this.olvColumn18 = new BrightIdeasSoftware.OLVColumn();
            this.olvColumn19 = new BrightIdeasSoftware.OLVColumn();
            this.olvColumn2 = new BrightIdeasSoftware.OLVColumn();
            this.tabWebSocket = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this._splTableView = new System.Windows.Forms.Splitter();
            this.htmlPanel1 = new TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this._txtExpression = new FastColoredTextBoxNS.FastColoredTextBox();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this._btnExpressionExecute = new System.Windows.Forms.Button();
            this._btnContextRefresh = new System.Windows.Forms.Button();
            this._cmbExpressionContext = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tabControl2 = new System.Windows.Forms.TabControl();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this._txtExpressionResult = new FastColoredTextBoxNS.FastColoredTextBox();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this._txtExpressionResultHtml = new TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel();
            this.collapsibleSplitter1 = new global::NJFLib.Controls.CollapsibleSplitter();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this._lstTemplateProblems = new BrightIdeasSoftware.TreeListView();
            this.olvColumn1 = new BrightIdeasSoftware.OLVColumn();
            this.olvColumn3 = new BrightIdeasSoftware.OLVColumn();
            this.olvColumn4 = new BrightIdeasSoftware.OLVColumn();
            this.olvColumn5 = new BrightIdeasSoftware.OLVColumn();
            this.olvColumn6 = new BrightIdeasSoftware.OLVColumn();
            this.olvColumn7 = new BrightIdeasSoftware.OLVColumn();
            this.olvColumn8 = new BrightIdeasSoftware.OLVColumn();
            this.olvColumn9 = new BrightIdeasSoftware.OLVColumn();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this._btnTemplatesReload = new System.Windows.Forms.Button();
            this._btnTemplateClearErrors = new System.Windows.Forms.Button();
            this._btnRefreshList = new System.Windows.Forms.Button();
            this._btnEdit = new System.Windows.Forms.Button();
            this.tabWs = new System.Windows.Forms.TabPage();
            this._txtWs = new FastColoredTextBoxNS.FastColoredTextBox();
            this._pnlWs = new System.Windows.Forms.FlowLayoutPanel();
            this._cmbWs = new ComboAndButtons();
            this._chkWsBlock = new System.Windows.Forms.CheckBox();
            this._btnWsClear = new System.Windows.Forms.Button();
            this._btnWsResend = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.olvFast)).BeginInit();
            this.tabWebSocket.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._txtExpression)).BeginInit();
            this.flowLayoutPanel2.SuspendLayout();
            this.tabControl2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._txtExpressionResult)).BeginInit();
            this.tabPage4.SuspendLayout();
            this.tabPage5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._lstTemplateProblems)).BeginInit();
            this.flowLayoutPanel3.SuspendLayout();
            this.tabWs.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._txtWs)).BeginInit();
            this._pnlWs.SuspendLayout();
            this.SuspendLayout();
            //
            // flowLayoutPanel1
            //
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this._lblSearch);
            this.flowLayoutPanel1.Controls.Add(this.textBoxFilterFast);
            this.flowLayoutPanel1.Controls.Add(this.comboBox16);
            this.flowLayoutPanel1.Controls.Add(this._btnRefresh);
            this.flowLayoutPanel1.Controls.Add(this._btnDiff);
            this.flowLayoutPanel1.Controls.Add(this._btnWinMerge);
            this.flowLayoutPanel1.Controls.Add(this._btnTest);
            this.flowLayoutPanel1.Controls.Add(this.button1);
            this.flowLayoutPanel1.Controls.Add(this.checkBox1);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(763, 29);
            this.flowLayoutPanel1.TabIndex = 0;
            //
            // _lblSearch
            //
            this._lblSearch.AutoSize = true;
            this._lblSearch.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblSearch.Location = new System.Drawing.Point(3, 6);
            this._lblSearch.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblSearch.Name = "_lblSearch";
            this._lblSearch.Size = new System.Drawing.Size(51, 16);
            this._lblSearch.TabIndex = 0;
            this._lblSearch.Text = "Search";
            //
            // textBoxFilterFast
            //
            this.textBoxFilterFast.Location = new System.Drawing.Point(60, 3);
            this.textBoxFilterFast.Name = "textBoxFilterFast";
            this.textBoxFilterFast.Size = new System.Drawing.Size(100, 20);
            this.textBoxFilterFast.TabIndex = 1;
            this.textBoxFilterFast.TextChanged += new System.EventHandler(this.textBoxFilterFast_TextChanged);
            //
            // comboBox16
            //
            this.comboBox16.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox16.FormattingEnabled = true;
            this.comboBox16.Items.AddRange(new object[] {
				"Any text",
				"Prefix",
				"Regex"});
            this.comboBox16.Location = new System.Drawing.Point(166, 3);
            this.comboBox16.Name = "comboBox16";
            this.comboBox16.Size = new System.Drawing.Size(94, 21);
            this.comboBox16.TabIndex = 2;
            this.comboBox16.SelectedIndexChanged += new System.EventHandler(this.comboBox16_SelectedIndexChanged);
            //
            // _btnRefresh
            //
            this._btnRefresh.FlatAppearance.BorderSize = 0;
            this._btnRefresh.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(128, 255, 128);
            this._btnRefresh.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(255, 255, 192);
            this._btnRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._btnRefresh.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyt;
            this._btnRefresh.Location = new System.Drawing.Point(278, 3);
            this._btnRefresh.Margin = new System.Windows.Forms.Padding(15, 3, 0, 3);
            this._btnRefresh.MaximumSize = new System.Drawing.Size(20, 22);
            this._btnRefresh.MinimumSize = new System.Drawing.Size(20, 22);
            this._btnRefresh.Name = "_btnRefresh";
            this._btnRefresh.Size = new System.Drawing.Size(20, 22);
            this._btnRefresh.TabIndex = 5;
            this._btnRefresh.UseVisualStyleBackColor = true;
            this._btnRefresh.Click += new System.EventHandler(this.refreshBtn_Click);
            //
            // _btnDiff
            //
            this._btnDiff.AutoSize = true;
            this._btnDiff.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnDiff.Location = new System.Drawing.Point(301, 3);
            this._btnDiff.Name = "_btnDiff";
            this._btnDiff.Size = new System.Drawing.Size(33, 23);
            this._btnDiff.TabIndex = 6;
            this._btnDiff.Text = "Diff";
            this._btnDiff.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnDiff.UseVisualStyleBackColor = true;
            this._btnDiff.Click += new System.EventHandler(this._btnDiff_Click);
            //
            // _btnWinMerge
            //
            this._btnWinMerge.AutoSize = true;
            this._btnWinMerge.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnWinMerge.Image = ((System.Drawing.Image)(resources.GetObject("_btnWinMerge.Image")));
            this._btnWinMerge.Location = new System.Drawing.Point(340, 3);
            this._btnWinMerge.Name = "_btnWinMerge";
            this._btnWinMerge.Size = new System.Drawing.Size(75, 23);
            this._btnWinMerge.TabIndex = 6;
            this._btnWinMerge.Text = "Compare";
            this._btnWinMerge.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnWinMerge.UseVisualStyleBackColor = true;
            this._btnWinMerge.Visible = false;
            this._btnWinMerge.Click += new System.EventHandler(this._btnWinMerge_Click);
            //
            // _btnTest
            //
            this._btnTest.AutoSize = true;
            this._btnTest.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnTest.Image = global::com.zalrenex.welrilio.view.Properties.Resources.ero;
            this._btnTest.Location = new System.Drawing.Point(421, 3);
            this._btnTest.Name = "_btnTest";
            this._btnTest.Size = new System.Drawing.Size(54, 23);
            this._btnTest.TabIndex = 6;
            this._btnTest.Text = "Test";
            this._btnTest.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnTest.UseVisualStyleBackColor = true;
            this._btnTest.Click += new System.EventHandler(this._btnTest_Click);
            //
            // olvFast
            //
            this.olvFast.AllColumns.Add(this.olvColumn18);
            this.olvFast.AllColumns.Add(this.olvColumn19);
            this.olvFast.AllColumns.Add(this.olvColumn2);
            this.olvFast.AllowColumnReorder = true;
            this.olvFast.AllowDrop = true;
            this.olvFast.AlternateRowBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.olvFast.BackgroundImageTiled = true;
            this.olvFast.CellEditEnterChangesRows = true;
            this.olvFast.CellEditTabChangesRows = true;
            this.olvFast.CheckBoxes = true;
            this.olvFast.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.olvColumn18,
            this.olvColumn19,
            this.olvColumn2});
            this.olvFast.Cursor = System.Windows.Forms.Cursors.Default;
            this.olvFast.Dock = System.Windows.Forms.DockStyle.Fill;
            this.olvFast.EmptyListMsg = "This list is empty";
            this.olvFast.FullRowSelect = true;
            this.olvFast.GridLines = true;
            this.olvFast.HideSelection = false;
            this.olvFast.Location = new System.Drawing.Point(3, 32);
            this.olvFast.Name = "olvFast";
            this.olvFast.OwnerDraw = true;
            this.olvFast.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.olvFast.SelectColumnsOnRightClickBehaviour = BrightIdeasSoftware.ObjectListView.ColumnSelectBehaviour.Submenu;
            this.olvFast.SelectedColumnTint = System.Drawing.Color.FromArgb(((int)(((byte)(20)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this.olvFast.ShowCommandMenuOnRightClick = true;
            this.olvFast.ShowGroups = false;
            this.olvFast.ShowImagesOnSubItems = true;
            this.olvFast.ShowItemToolTips = true;
            this.olvFast.Size = new System.Drawing.Size(763, 377);
            this.olvFast.SpaceBetweenGroups = 20;
            this.olvFast.TabIndex = 1;
            this.olvFast.TintSortColumn = true;
            this.olvFast.TriStateCheckBoxes = true;
            this.olvFast.UseAlternatingBackColors = true;
            this.olvFast.UseCompatibleStateImageBehavior = false;
            this.olvFast.UseFilterIndicator = true;
            this.olvFast.UseFiltering = true;
            this.olvFast.UseHyperlinks = true;
            this.olvFast.View = System.Windows.Forms.View.Details;
            this.olvFast.VirtualMode = true;
            //
            // olvColumn18
            //
            this.olvColumn18.AspectName = "Key";
            this.olvColumn18.Text = "Property";
            this.olvColumn18.Width = 200;
            //
            // olvColumn19
            //
            this.olvColumn19.AspectName = "Value1";
            this.olvColumn19.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.olvColumn19.Sortable = false;
            this.olvColumn19.Text = "Value";
            this.olvColumn19.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.olvColumn19.Width = 200;
            //
            // olvColumn2
            //
            this.olvColumn2.AspectName = "Value2";
            this.olvColumn2.HeaderTextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.olvColumn2.Sortable = false;
            this.olvColumn2.Text = "Loaded Value";
            this.olvColumn2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.olvColumn2.Width = 200;
            //
            // tabWebSocket
            //
            this.tabWebSocket.Controls.Add(this.tabPage1);
            this.tabWebSocket.Controls.Add(this.tabPage2);
            this.tabWebSocket.Controls.Add(this.tabPage5);
            this.tabWebSocket.Controls.Add(this.tabWs);
            this.tabWebSocket.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabWebSocket.Location = new System.Drawing.Point(0, 0);
            this.tabWebSocket.Name = "tabWebSocket";
            this.tabWebSocket.SelectedIndex = 0;
            this.tabWebSocket.Size = new System.Drawing.Size(777, 492);
            this.tabWebSocket.TabIndex = 2;
            //
            // tabPage1
            //
            this.tabPage1.Controls.Add(this.olvFast);
            this.tabPage1.Controls.Add(this._splTableView);
            this.tabPage1.Controls.Add(this.htmlPanel1);
            this.tabPage1.Controls.Add(this.flowLayoutPanel1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(769, 466);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Properties";
            this.tabPage1.UseVisualStyleBackColor = true;
            //
            // _splTableView
            //
            this._splTableView.BackColor = System.Drawing.Color.Silver;
            this._splTableView.Cursor = System.Windows.Forms.Cursors.HSplit;
            this._splTableView.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._splTableView.Location = new System.Drawing.Point(3, 409);
            this._splTableView.Name = "_splTableView";
            this._splTableView.Size = new System.Drawing.Size(763, 8);
            this._splTableView.TabIndex = 8;
            this._splTableView.TabStop = false;
            //
            // htmlPanel1
            //
            this.htmlPanel1.AutoScroll = true;
            this.htmlPanel1.BackColor = System.Drawing.SystemColors.Window;
            this.htmlPanel1.BaseStylesheet = null;
            this.htmlPanel1.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.htmlPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.htmlPanel1.Location = new System.Drawing.Point(3, 417);
            this.htmlPanel1.Name = "htmlPanel1";
            this.htmlPanel1.Size = new System.Drawing.Size(763, 46);
            this.htmlPanel1.TabIndex = 2;
            this.htmlPanel1.Text = null;
            this.htmlPanel1.DoubleClick += new System.EventHandler(this.htmlPanel1_DoubleClick);
            //
            // tabPage2
            //
            this.tabPage2.Controls.Add(this.panel1);
            this.tabPage2.Controls.Add(this.tabControl2);
            this.tabPage2.Controls.Add(this.collapsibleSplitter1);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(769, 466);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Expression";
            this.tabPage2.UseVisualStyleBackColor = true;
            //
            // panel1
            //
            this.panel1.Controls.Add(this._txtExpression);
            this.panel1.Controls.Add(this.flowLayoutPanel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(763, 352);
            this.panel1.TabIndex = 2;
            //
            // _txtExpression
            //
            this._txtExpression.AutoCompleteBracketsList = new char[] {
        '(',
        ')',
        '{',
        '}',
        '[',
        ']',
        '\"',
        '\"',
        '\'',
        '\''};
            this._txtExpression.AutoScrollMinSize = new System.Drawing.Size(27, 14);
            this._txtExpression.BackBrush = null;
            this._txtExpression.CharHeight = 14;
            this._txtExpression.CharWidth = 8;
            this._txtExpression.Cursor = System.Windows.Forms.Cursors.IBeam;
            this._txtExpression.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(180)))), ((int)(((byte)(180)))), ((int)(((byte)(180)))));
            this._txtExpression.Dock = System.Windows.Forms.DockStyle.Fill;
            this._txtExpression.IsReplaceMode = false;
            this._txtExpression.Location = new System.Drawing.Point(0, 0);
            this._txtExpression.Name = "_txtExpression";
            this._txtExpression.Paddings = new System.Windows.Forms.Padding(0);
            this._txtExpression.SelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(255)))));
            this._txtExpression.ServiceColors = ((FastColoredTextBoxNS.ServiceColors)(resources.GetObject("_txtExpression.ServiceColors")));
            this._txtExpression.Size = new System.Drawing.Size(763, 323);
            this._txtExpression.TabIndex = 0;
            this._txtExpression.Zoom = 100;
            this._txtExpression.TextChanged += new System.EventHandler<FastColoredTextBoxNS.TextChangedEventArgs>(this.txtExpression_TextChanged);
            this._txtExpression.KeyDown += new System.Windows.Forms.KeyEventHandler(this._txtExpression_KeyDown);
            //
            // flowLayoutPanel2
            //
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.Controls.Add(this._btnExpressionExecute);
            this.flowLayoutPanel2.Controls.Add(this._btnContextRefresh);
            this.flowLayoutPanel2.Controls.Add(this._cmbExpressionContext);
            this.flowLayoutPanel2.Controls.Add(this.label1);
            this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel2.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(0, 323);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(763, 29);
            this.flowLayoutPanel2.TabIndex = 1;
            //
            // _btnExpressionExecute
            //
            this._btnExpressionExecute.Location = new System.Drawing.Point(685, 3);
            this._btnExpressionExecute.Name = "_btnExpressionExecute";
            this._btnExpressionExecute.Size = new System.Drawing.Size(75, 23);
            this._btnExpressionExecute.TabIndex = 0;
            this._btnExpressionExecute.Text = "Execute";
            this._btnExpressionExecute.UseVisualStyleBackColor = true;
            this._btnExpressionExecute.Click += new System.EventHandler(this._btnExpressionExecute_Click);
            //
            // _btnContextRefresh
            //
            this._btnContextRefresh.FlatAppearance.BorderSize = 0;
            this._btnContextRefresh.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(128, 255, 128);
            this._btnContextRefresh.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(255, 255, 192);
            this._btnContextRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._btnContextRefresh.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyt;
            this._btnContextRefresh.Location = new System.Drawing.Point(642, 3);
            this._btnContextRefresh.Margin = new System.Windows.Forms.Padding(0, 3, 20, 3);
            this._btnContextRefresh.MaximumSize = new System.Drawing.Size(20, 22);
            this._btnContextRefresh.MinimumSize = new System.Drawing.Size(20, 22);
            this._btnContextRefresh.Name = "_btnContextRefresh";
            this._btnContextRefresh.Size = new System.Drawing.Size(20, 22);
            this._btnContextRefresh.TabIndex = 6;
            this._btnContextRefresh.UseVisualStyleBackColor = true;
            this._btnContextRefresh.Click += new System.EventHandler(this._btnContextRefresh_Click);
            //
            // _cmbExpressionContext
            //
            this._cmbExpressionContext.FormattingEnabled = true;
            this._cmbExpressionContext.Location = new System.Drawing.Point(518, 3);
            this._cmbExpressionContext.Name = "_cmbExpressionContext";
            this._cmbExpressionContext.Size = new System.Drawing.Size(121, 21);
            this._cmbExpressionContext.TabIndex = 2;
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(460, 6);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(52, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "Context";
            //
            // tabControl2
            //
            this.tabControl2.Controls.Add(this.tabPage3);
            this.tabControl2.Controls.Add(this.tabPage4);
            this.tabControl2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.tabControl2.Location = new System.Drawing.Point(3, 355);
            this.tabControl2.Name = "tabControl2";
            this.tabControl2.SelectedIndex = 0;
            this.tabControl2.Size = new System.Drawing.Size(763, 100);
            this.tabControl2.TabIndex = 3;
            //
            // tabPage3
            //
            this.tabPage3.Controls.Add(this._txtExpressionResult);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(755, 74);
            this.tabPage3.TabIndex = 0;
            this.tabPage3.Text = "Result";
            this.tabPage3.UseVisualStyleBackColor = true;
            //
            // _txtExpressionResult
            //
            this._txtExpressionResult.AutoCompleteBracketsList = new char[] {
        '(',
        ')',
        '{',
        '}',
        '[',
        ']',
        '\"',
        '\"',
        '\'',
        '\''};
            this._txtExpressionResult.AutoScrollMinSize = new System.Drawing.Size(27, 14);
            this._txtExpressionResult.BackBrush = null;
            this._txtExpressionResult.CharHeight = 14;
            this._txtExpressionResult.CharWidth = 8;
            this._txtExpressionResult.Cursor = System.Windows.Forms.Cursors.IBeam;
            this._txtExpressionResult.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(180)))), ((int)(((byte)(180)))), ((int)(((byte)(180)))));
            this._txtExpressionResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this._txtExpressionResult.IsReplaceMode = false;
            this._txtExpressionResult.Location = new System.Drawing.Point(3, 3);
            this._txtExpressionResult.Name = "_txtExpressionResult";
            this._txtExpressionResult.Paddings = new System.Windows.Forms.Padding(0);
            this._txtExpressionResult.SelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(255)))));
            this._txtExpressionResult.ServiceColors = ((FastColoredTextBoxNS.ServiceColors)(resources.GetObject("_txtExpressionResult.ServiceColors")));
            this._txtExpressionResult.Size = new System.Drawing.Size(749, 68);
            this._txtExpressionResult.TabIndex = 0;
            this._txtExpressionResult.Zoom = 100;
            //
            // tabPage4
            //
            this.tabPage4.Controls.Add(this._txtExpressionResultHtml);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(178, 74);
            this.tabPage4.TabIndex = 1;
            this.tabPage4.Text = "HTML result";
            this.tabPage4.UseVisualStyleBackColor = true;
            //
            // _txtExpressionResultHtml
            //
            this._txtExpressionResultHtml.AutoScroll = true;
            this._txtExpressionResultHtml.BackColor = System.Drawing.SystemColors.Window;
            this._txtExpressionResultHtml.BaseStylesheet = null;
            this._txtExpressionResultHtml.Cursor = System.Windows.Forms.Cursors.IBeam;
            this._txtExpressionResultHtml.Dock = System.Windows.Forms.DockStyle.Fill;
            this._txtExpressionResultHtml.Location = new System.Drawing.Point(3, 3);
            this._txtExpressionResultHtml.Name = "_txtExpressionResultHtml";
            this._txtExpressionResultHtml.Size = new System.Drawing.Size(172, 68);
            this._txtExpressionResultHtml.TabIndex = 0;
            this._txtExpressionResultHtml.Text = null;
            //
            // collapsibleSplitter1
            //
            this.collapsibleSplitter1.AnimationDelay = 20;
            this.collapsibleSplitter1.AnimationStep = 20;
            this.collapsibleSplitter1.BorderStyle3D = System.Windows.Forms.Border3DStyle.Flat;
            this.collapsibleSplitter1.ControlToHide = this._txtExpressionResult;
            this.collapsibleSplitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.collapsibleSplitter1.ExpandParentForm = false;
            this.collapsibleSplitter1.Location = new System.Drawing.Point(3, 455);
            this.collapsibleSplitter1.Name = "collapsibleSplitter1";
            this.collapsibleSplitter1.Size = new System.Drawing.Size(763, 8);
            this.collapsibleSplitter1.TabIndex = 1;
            this.collapsibleSplitter1.TabStop = false;
            this.collapsibleSplitter1.UseAnimations = false;
            this.collapsibleSplitter1.VisualStyle = NJFLib.Controls.VisualStyles.Mozilla;
            //
            // tabPage5
            //
            this.tabPage5.Controls.Add(this._lstTemplateProblems);
            this.tabPage5.Controls.Add(this.flowLayoutPanel3);
            this.tabPage5.Location = new System.Drawing.Point(4, 22);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage5.Size = new System.Drawing.Size(769, 466);
            this.tabPage5.TabIndex = 2;
            this.tabPage5.Text = "Template Problems";
            this.tabPage5.UseVisualStyleBackColor = true;
            //
            // _lstTemplateProblems
            //
            this._lstTemplateProblems.AllColumns.Add(this.olvColumn1);
            this._lstTemplateProblems.AllColumns.Add(this.olvColumn3);
            this._lstTemplateProblems.AllColumns.Add(this.olvColumn4);
            this._lstTemplateProblems.AllColumns.Add(this.olvColumn5);
            this._lstTemplateProblems.AllColumns.Add(this.olvColumn6);
            this._lstTemplateProblems.AllColumns.Add(this.olvColumn7);
            this._lstTemplateProblems.AllColumns.Add(this.olvColumn8);
            this._lstTemplateProblems.AllColumns.Add(this.olvColumn9);
            this._lstTemplateProblems.AllowColumnReorder = true;
            this._lstTemplateProblems.AllowDrop = true;
            this._lstTemplateProblems.AlternateRowBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this._lstTemplateProblems.BackgroundImageTiled = true;
            this._lstTemplateProblems.CellEditEnterChangesRows = true;
            this._lstTemplateProblems.CellEditTabChangesRows = true;
            this._lstTemplateProblems.CheckBoxes = true;
            this._lstTemplateProblems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.olvColumn1,
            this.olvColumn3,
            this.olvColumn4,
            this.olvColumn5,
            this.olvColumn6,
            this.olvColumn7,
            this.olvColumn8,
            this.olvColumn9});
            this._lstTemplateProblems.Cursor = System.Windows.Forms.Cursors.Default;
            this._lstTemplateProblems.Dock = System.Windows.Forms.DockStyle.Fill;
            this._lstTemplateProblems.EmptyListMsg = "This list is empty";
            this._lstTemplateProblems.FullRowSelect = true;
            this._lstTemplateProblems.GridLines = true;
            this._lstTemplateProblems.HideSelection = false;
            this._lstTemplateProblems.Location = new System.Drawing.Point(3, 3);
            this._lstTemplateProblems.Name = "_lstTemplateProblems";
            this._lstTemplateProblems.OwnerDraw = true;
            this._lstTemplateProblems.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this._lstTemplateProblems.SelectColumnsOnRightClickBehaviour = BrightIdeasSoftware.ObjectListView.ColumnSelectBehaviour.Submenu;
            this._lstTemplateProblems.SelectedColumnTint = System.Drawing.Color.FromArgb(((int)(((byte)(20)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))), ((int)(((byte)(200)))));
            this._lstTemplateProblems.ShowCommandMenuOnRightClick = true;
            this._lstTemplateProblems.ShowGroups = false;
            this._lstTemplateProblems.ShowImagesOnSubItems = true;
            this._lstTemplateProblems.ShowItemToolTips = true;
            this._lstTemplateProblems.Size = new System.Drawing.Size(763, 431);
            this._lstTemplateProblems.SpaceBetweenGroups = 20;
            this._lstTemplateProblems.TabIndex = 2;
            this._lstTemplateProblems.TintSortColumn = true;
            this._lstTemplateProblems.TriStateCheckBoxes = true;
            this._lstTemplateProblems.UseAlternatingBackColors = true;
            this._lstTemplateProblems.UseCompatibleStateImageBehavior = false;
            this._lstTemplateProblems.UseFilterIndicator = true;
            this._lstTemplateProblems.UseFiltering = true;
            this._lstTemplateProblems.UseHyperlinks = true;
            this._lstTemplateProblems.View = System.Windows.Forms.View.Details;
            this._lstTemplateProblems.VirtualMode = true;
            //
            // olvColumn1
            //
            this.olvColumn1.AspectName = "Time";
            this.olvColumn1.IsEditable = false;
            this.olvColumn1.Text = "Time";
            this.olvColumn1.Width = 100;
            //
            // olvColumn3
            //
            this.olvColumn3.AspectName = "Level";
            this.olvColumn3.Text = "Level";
            //
            // olvColumn4
            //
            this.olvColumn4.AspectName = "ErrorType";
            this.olvColumn4.Text = "Error Type";
            //
            // olvColumn5
            //
            this.olvColumn5.AspectName = "Description";
            this.olvColumn5.Text = "Description";
            //
            // olvColumn6
            //
            this.olvColumn6.AspectName = "Line";
            this.olvColumn6.Text = "Line";
            //
            // olvColumn7
            //
            this.olvColumn7.AspectName = "Char";
            this.olvColumn7.Text = "Position in line";
            //
            // olvColumn8
            //
            this.olvColumn8.AspectName = "Source";
            this.olvColumn8.Text = "Source file";
            //
            // olvColumn9
            //
            this.olvColumn9.AspectName = "Exception";
            this.olvColumn9.Text = "Exception";
            //
            // flowLayoutPanel3
            //
            this.flowLayoutPanel3.AutoSize = true;
            this.flowLayoutPanel3.Controls.Add(this._btnTemplatesReload);
            this.flowLayoutPanel3.Controls.Add(this._btnTemplateClearErrors);
            this.flowLayoutPanel3.Controls.Add(this._btnRefreshList);
            this.flowLayoutPanel3.Controls.Add(this._btnEdit);
            this.flowLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel3.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel3.Location = new System.Drawing.Point(3, 434);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.flowLayoutPanel3.Size = new System.Drawing.Size(763, 29);
            this.flowLayoutPanel3.TabIndex = 0;
            //
            // _btnTemplatesReload
            //
            this._btnTemplatesReload.AutoSize = true;
            this._btnTemplatesReload.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnTemplatesReload.Image = global::com.zalrenex.welrilio.view.Properties.Resources.dyt;
            this._btnTemplatesReload.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._btnTemplatesReload.Location = new System.Drawing.Point(660, 3);
            this._btnTemplatesReload.Name = "_btnTemplatesReload";
            this._btnTemplatesReload.Size = new System.Drawing.Size(100, 23);
            this._btnTemplatesReload.TabIndex = 0;
            this._btnTemplatesReload.Text = "Reload Config";
            this._btnTemplatesReload.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnTemplatesReload.UseVisualStyleBackColor = true;
            this._btnTemplatesReload.Click += new System.EventHandler(this._btnTemplatesReload_Click);
            //
            // _btnTemplateClearErrors
            //
            this._btnTemplateClearErrors.Location = new System.Drawing.Point(579, 3);
            this._btnTemplateClearErrors.Name = "_btnTemplateClearErrors";
            this._btnTemplateClearErrors.Size = new System.Drawing.Size(75, 23);
            this._btnTemplateClearErrors.TabIndex = 1;
            this._btnTemplateClearErrors.Text = "Clear Errors";
            this._btnTemplateClearErrors.UseVisualStyleBackColor = true;
            this._btnTemplateClearErrors.Click += new System.EventHandler(this._btnClearErrors_Click);
            //
            // _btnRefreshList
            //
            this._btnRefreshList.Location = new System.Drawing.Point(481, 3);
            this._btnRefreshList.Margin = new System.Windows.Forms.Padding(3, 3, 20, 3);
            this._btnRefreshList.Name = "_btnRefreshList";
            this._btnRefreshList.Size = new System.Drawing.Size(75, 23);
            this._btnRefreshList.TabIndex = 2;
            this._btnRefreshList.Text = "Refresh list";
            this._btnRefreshList.UseVisualStyleBackColor = true;
            this._btnRefreshList.Click += new System.EventHandler(this._btnRefreshList_Click);
            //
            // _btnEdit
            //
            this._btnEdit.Location = new System.Drawing.Point(401, 3);
            this._btnEdit.Margin = new System.Windows.Forms.Padding(3, 3, 20, 3);
            this._btnEdit.Name = "_btnEdit";
            this._btnEdit.Size = new System.Drawing.Size(57, 23);
            this._btnEdit.TabIndex = 2;
            this._btnEdit.Text = "Edit";
            this._btnEdit.UseVisualStyleBackColor = true;
            this._btnEdit.Click += new System.EventHandler(this._btnEdit_Click);
            //
            // tabWs
            //
            this.tabWs.Controls.Add(this._txtWs);
            this.tabWs.Controls.Add(this._pnlWs);
            this.tabWs.Location = new System.Drawing.Point(4, 22);
            this.tabWs.Name = "tabWs";
            this.tabWs.Padding = new System.Windows.Forms.Padding(3);
            this.tabWs.Size = new System.Drawing.Size(769, 466);
            this.tabWs.TabIndex = 3;
            this.tabWs.Text = "WS";
            this.tabWs.UseVisualStyleBackColor = true;
            //
            // _txtWs
            //
            this._txtWs.AutoCompleteBracketsList = new char[] {
        '(',
        ')',
        '{',
        '}',
        '[',
        ']',
        '\"',
        '\"',
        '\'',
        '\''};
            this._txtWs.AutoIndent = false;
            this._txtWs.AutoIndentCharsPatterns = "\r\n^\\s*[\\w\\.]+(\\s\\w+)?\\s*(?<range>=)\\s*(?<range>[^;]+);\r\n";
            this._txtWs.AutoScrollMinSize = new System.Drawing.Size(2, 14);
            this._txtWs.BackBrush = null;
            this._txtWs.BracketsHighlightStrategy = FastColoredTextBoxNS.BracketsHighlightStrategy.Strategy2;
            this._txtWs.CharHeight = 14;
            this._txtWs.CharWidth = 8;
            this._txtWs.Cursor = System.Windows.Forms.Cursors.IBeam;
            this._txtWs.DisabledColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(180)))), ((int)(((byte)(180)))), ((int)(((byte)(180)))));
            this._txtWs.Dock = System.Windows.Forms.DockStyle.Fill;
            this._txtWs.IsReplaceMode = false;
            this._txtWs.LeftBracket = '(';
            this._txtWs.LeftBracket2 = '{';
            this._txtWs.Location = new System.Drawing.Point(3, 32);
            this._txtWs.Name = "_txtWs";
            this._txtWs.Paddings = new System.Windows.Forms.Padding(0);
            this._txtWs.RightBracket = ')';
            this._txtWs.RightBracket2 = '}';
            this._txtWs.SelectionColor = System.Drawing.Color.FromArgb(((int)(((byte)(60)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(255)))));
            this._txtWs.ServiceColors = ((FastColoredTextBoxNS.ServiceColors)(resources.GetObject("_txtWs.ServiceColors")));
            this._txtWs.Size = new System.Drawing.Size(763, 431);
            this._txtWs.TabIndex = 1;
            this._txtWs.Zoom = 100;
            //
            // _pnlWs
            //
            this._pnlWs.AutoSize = true;
            this._pnlWs.Controls.Add(this._cmbWs);
            this._pnlWs.Controls.Add(this._chkWsBlock);
            this._pnlWs.Controls.Add(this._btnWsClear);
            this._pnlWs.Controls.Add(this._btnWsResend);
            this._pnlWs.Dock = System.Windows.Forms.DockStyle.Top;
            this._pnlWs.Location = new System.Drawing.Point(3, 3);
            this._pnlWs.Name = "_pnlWs";
            this._pnlWs.Size = new System.Drawing.Size(763, 29);
            this._pnlWs.TabIndex = 0;
            //
            // _cmbWs
            //
            this._cmbWs.AutoSize = true;
            this._cmbWs.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._cmbWs.DataSource = null;
            this._cmbWs.DisplayMember = "";
            this._cmbWs.Location = new System.Drawing.Point(3, 3);
            this._cmbWs.Name = "_cmbWs";
            this._cmbWs.SelectedIndex = -1;
            this._cmbWs.SelectedItem = null;
            this._cmbWs.SelectedValue = null;
            this._cmbWs.Size = new System.Drawing.Size(322, 22);
            this._cmbWs.TabIndex = 0;
            this._cmbWs.ValueMember = "";
            //
            // _chkWsBlock
            //
            this._chkWsBlock.AutoSize = true;
            this._chkWsBlock.Location = new System.Drawing.Point(331, 3);
            this._chkWsBlock.Name = "_chkWsBlock";
            this._chkWsBlock.Size = new System.Drawing.Size(53, 17);
            this._chkWsBlock.TabIndex = 1;
            this._chkWsBlock.Text = "Block";
            this._chkWsBlock.UseVisualStyleBackColor = true;
            //
            // _btnWsClear
            //
            this._btnWsClear.Image = global::com.zalrenex.welrilio.view.Properties.Resources.eni;
            this._btnWsClear.Location = new System.Drawing.Point(390, 3);
            this._btnWsClear.Name = "_btnWsClear";
            this._btnWsClear.Size = new System.Drawing.Size(31, 23);
            this._btnWsClear.TabIndex = 2;
            this._btnWsClear.UseVisualStyleBackColor = true;
            this._btnWsClear.Click += new System.EventHandler(this._btnWsClear_Click);
            //
            // _btnWsResend
            //
            this._btnWsResend.Image = global::com.zalrenex.welrilio.view.Properties.Resources.erl;
            this._btnWsResend.Location = new System.Drawing.Point(427, 3);
            this._btnWsResend.Name = "_btnWsResend";
            this._btnWsResend.Size = new System.Drawing.Size(41, 23);
            this._btnWsResend.TabIndex = 2;
            this._btnWsResend.UseVisualStyleBackColor = true;
            this._btnWsResend.Click += new System.EventHandler(this._btnWsResend_Click);
            //
            // button1
            //
            this.button1.AutoSize = true;
            this.button1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.button1.Image = global::com.zalrenex.welrilio.view.Properties.Resources.euz;
            this.button1.Location = new System.Drawing.Point(481, 3);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 6;
            this.button1.Text = "Edit Files";
            this.button1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this._btnTest_Click);
            //
            // checkBox1
            //
            this.checkBox1.AutoSize = true;
            this.checkBox1.Image = global::com.zalrenex.welrilio.view.Properties.Resources.euz;
            this.checkBox1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.checkBox1.Location = new System.Drawing.Point(562, 3);
            this.checkBox1.MinimumSize = new System.Drawing.Size(0, 22);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(84, 22);
            this.checkBox1.TabIndex = 7;
            this.checkBox1.Text = "Edit Files";
            this.checkBox1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.CheckedChanged += new System.EventHandler(this._btnEditFile_Changed);
            //
            // showValues
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(777, 492);
            this.Controls.Add(this.tabWebSocket);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.HideOnClose = true;
            this.Name = "showValues";
            this.Text = "showValues";
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.olvFast)).EndInit();
            this.tabWebSocket.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._txtExpression)).EndInit();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.tabControl2.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._txtExpressionResult)).EndInit();
            this.tabPage4.ResumeLayout(false);
            this.tabPage5.ResumeLayout(false);
            this.tabPage5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._lstTemplateProblems)).EndInit();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel3.PerformLayout();
            this.tabWs.ResumeLayout(false);
            this.tabWs.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._txtWs)).EndInit();
            this._pnlWs.ResumeLayout(false);
            this._pnlWs.PerformLayout();
            this.ResumeLayout(false);
        }
        
        #endregion
        
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label _lblSearch;
        private System.Windows.Forms.TextBox textBoxFilterFast;
        private System.Windows.Forms.ComboBox comboBox16;
        private BrightIdeasSoftware.DescribedTaskRenderer describedTaskRenderer1;
        private BrightIdeasSoftware.FastObjectListView olvFast;
        private BrightIdeasSoftware.OLVColumn olvColumn18;
        private BrightIdeasSoftware.OLVColumn olvColumn19;
        private System.Windows.Forms.Button _btnRefresh;
        private System.Windows.Forms.TabControl tabWebSocket;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private global::NJFLib.Controls.CollapsibleSplitter collapsibleSplitter1;
        private FastColoredTextBoxNS.FastColoredTextBox _txtExpression;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Button _btnExpressionExecute;
        private FastColoredTextBoxNS.FastColoredTextBox _txtExpressionResult;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox _cmbExpressionContext;
        private System.Windows.Forms.Button _btnContextRefresh;
        private System.Windows.Forms.TabControl tabControl2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TabPage tabPage4;
        private TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel _txtExpressionResultHtml;
        private System.Windows.Forms.TabPage tabPage5;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
        private System.Windows.Forms.Button _btnTemplatesReload;
        private BrightIdeasSoftware.TreeListView _lstTemplateProblems;
        private BrightIdeasSoftware.OLVColumn olvColumn1;
        private BrightIdeasSoftware.OLVColumn olvColumn3;
        private BrightIdeasSoftware.OLVColumn olvColumn4;
        private BrightIdeasSoftware.OLVColumn olvColumn5;
        private BrightIdeasSoftware.OLVColumn olvColumn6;
        private BrightIdeasSoftware.OLVColumn olvColumn7;
        private BrightIdeasSoftware.OLVColumn olvColumn8;
        private BrightIdeasSoftware.OLVColumn olvColumn9;
        private System.Windows.Forms.Button _btnTemplateClearErrors;
        private System.Windows.Forms.Button _btnRefreshList;
        private BrightIdeasSoftware.OLVColumn olvColumn2;
        private System.Windows.Forms.Button _btnWinMerge;
        private TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel htmlPanel1;
        private System.Windows.Forms.Splitter _splTableView;
        private System.Windows.Forms.Button _btnTest;
        private System.Windows.Forms.Button _btnEdit;
        private System.Windows.Forms.TabPage tabWs;
        private FastColoredTextBoxNS.FastColoredTextBox _txtWs;
        private System.Windows.Forms.FlowLayoutPanel _pnlWs;
        private ComboAndButtons _cmbWs;
        private System.Windows.Forms.CheckBox _chkWsBlock;
        private System.Windows.Forms.Button _btnWsClear;
        private System.Windows.Forms.Button _btnWsResend;
        private System.Windows.Forms.Button _btnDiff;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.CheckBox checkBox1;
    }
}
