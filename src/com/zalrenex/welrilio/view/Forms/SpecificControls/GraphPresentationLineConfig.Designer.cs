using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls {
    /// <summary>
    /// View - logic is done in GraphPresentationLineConfig.
    /// </summary>
    public partial class GraphPresentationLineConfig {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public GraphPresentationLineConfig() {
            _updatingUi++;
            try {
                InitializeComponent();

                _lblFill.Text = TranslationManager.Default.t("GraphPresentationLineConfig_Label_Fill");
                _lblFillTo.Text = TranslationManager.Default.t("GraphPresentationLineConfig_Label_FromThisLineTo");
                _lblLineType.Text = TranslationManager.Default.t("GraphPresentationLineConfig_Label_LineType");
                _lblLineWidth.Text = TranslationManager.Default.t("GraphPresentationLineConfig_Label_LineWidth");
                _lblSymbol.Text = TranslationManager.Default.t("GraphPresentationLineConfig_Label_Symbol");

                _chkFill.OffText = TranslationManager.Default.t("Base_no");
                _chkFill.OnText = TranslationManager.Default.t("Base_yes");

                _cmbLineType.DataSource = TranslationManager.Default.getEnumTranslatedValues(typeof(DataProviderGraphLine.GraphLineType));
                _cmbLineType.ValueMember = "Value";
                _cmbLineType.DisplayMember = "Translation";

                _cmbSymbols.DataSource = TranslationManager.Default.getEnumTranslatedValues(typeof(DataProviderGraphLine.GraphSymbolType));
                _cmbSymbols.ValueMember = "Value";
                _cmbSymbols.DisplayMember = "Translation";

                Model = createModel();
            } catch (Exception) {
            } finally {
                _updatingUi--;
            }
        }


        /// <summary>
        /// The Model (DataProviderGraphLine) that is being configured.
        /// </summary>
        public IDataProviderGraph Model {
            get { return _model; }
            set {
                if (canConfigureModel(value)) {
                    _model = (DataProviderGraphLine)value;
                    fillUi();
                }
            }
        }


        /// <summary>
        /// Overrides IGraphConfigurationTypeConfig.
        /// Method must return true if instances of this class can configure Model, otherwise false.
        /// </summary>
        /// <param name="model">The Model</param>
        /// <returns>True if this instance can configure Model, otherwise false</returns>
        public bool canConfigureModel(IDataProviderGraph model) {
            return model is DataProviderGraphLine;
        }


        /// <summary>
        /// Method must return a Model that can be configured by instances of this class.
        /// </summary>
        /// <returns>A model that can be configured by this instance</returns>
        public IDataProviderGraph createModel() {
            return new DataProviderGraphLine();
        }


        /// <summary>
        /// Sets up the Model according to the current user configuration
        /// </summary>
        protected void fillModel() {
            _model.LineType = (DataProviderGraphLine.GraphLineType)_cmbLineType.SelectedValue;
            _model.Width = (double)_txtLineWidth.Value;
            _model.SymbolType = (DataProviderGraphLine.GraphSymbolType)_cmbSymbols.SelectedValue;
            _model.FillColor = _chkFill.Checked ? (Color?)_txtFillColor.SelectedItem : null;
        }


        /// <summary>
        /// Sets up the UI according to the current Model
        /// </summary>
        protected void fillUi() {
            if (_updatingUi > 0)
                return;
            if (InvokeRequired) {
                Invoke((Act)fillUi);
                return;
            }

            try {
                _updatingUi++;
                _cmbLineType.SelectedValue = _model.LineType;
                _txtLineWidth.Value = (decimal)_model.Width;
                _cmbSymbols.SelectedValue = _model.SymbolType;
                _chkFill.Checked = _model.FillColor != null;
                if (_model.FillColor != null)
                    _txtFillColor.SelectedItem = _model.FillColor.Value;
            } finally {
                _updatingUi--;
            }
        }


        /// <summary>
        /// Checks to see if `control` is enabled before firing.
        /// </summary>
        /// <param name="sender">The object sending the event</param>
        /// <param name="e">The event</param>
        private void anyControlValueChanged(object sender, EventArgs e) {
            var c = sender as Control;
            if (c != null && !c.Enabled)
                return;
            if (_updatingUi > 0)
                return;

            this.fillModel();
            this.OnValidated(EventArgs.Empty);
        }


        /// <summary>
        /// Fires whenever value changes
        /// </summary>
        /// <param name="sender">The object sending the event</param>
        /// <param name="e">The event</param>
        private void chkFill_CheckedChanged(object sender, EventArgs e) {
            _lblFillTo.Enabled = _cmbFillTo.Enabled = _txtFillColor.Enabled = _chkFill.Checked;
            anyControlValueChanged(sender, e);
        }

        /// <summary>
        /// String representation of this instance
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return TranslationManager.Default.t("GraphPresentation_Type_Line");
        }


        #region Component Designer generated code
        protected override void Dispose(bool disposing) {
            if (disposing)
                if (components != null)
                    components.Dispose();
            base.Dispose(disposing);
        }


        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.migLayout1 = new Net.Miginfocom.Winforms.MigLayout();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this._chkFill = new com.zalrenex.welrilio.view.Forms.CheckBoxToggle();
            this._txtFillColor = new ColorPicker.ColorPickerCombobox();
            this._lblFillTo = new System.Windows.Forms.Label();
            this._cmbFillTo = new com.zalrenex.Windows.Forms.LookupComboBox();
            this._cmbSymbols = new com.zalrenex.Windows.Forms.LookupComboBox();
            this._cmbLineType = new com.zalrenex.Windows.Forms.LookupComboBox();
            this._txtLineWidth = new com.zalrenex.Windows.Forms.SelectAllUpDown();
            this._lblLineType = new System.Windows.Forms.Label();
            this._lblFill = new System.Windows.Forms.Label();
            this._lblSymbol = new System.Windows.Forms.Label();
            this._lblLineWidth = new System.Windows.Forms.Label();
            this.migLayout1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._txtLineWidth)).BeginInit();
            this.SuspendLayout();

            // migLayout1
            this.migLayout1.AutoSize = true;
            this.migLayout1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.migLayout1.BorderColor = Color.Black;
            this.migLayout1.BorderSize = 1;
            this.migLayout1.BorderStyle = ButtonBorderStyle.None;
            this.migLayout1.ColumnConstraints = "[para]0[para]0[para]0[para]0[ grow, fill]";
            this.migLayout1.Controls.Add(this.flowLayoutPanel1);
            this.migLayout1.Controls.Add(this._cmbSymbols);
            this.migLayout1.Controls.Add(this._cmbLineType);
            this.migLayout1.Controls.Add(this._txtLineWidth);
            this.migLayout1.Controls.Add(this._lblLineType);
            this.migLayout1.Controls.Add(this._lblFill);
            this.migLayout1.Controls.Add(this._lblSymbol);
            this.migLayout1.Controls.Add(this._lblLineWidth);
            this.migLayout1.Dock = DockStyle.Fill;
            this.migLayout1.LayoutConstraints = "hidemode 1,gap 0,ins 0";
            this.migLayout1.Location = new Point(0, 0);
            this.migLayout1.MinimumSize = new Size(373, 81);
            this.migLayout1.Name = "migLayout1";
            this.migLayout1.RowConstraints = "[al top,min!]0";
            this.migLayout1.Size = new Size(373, 81);
            this.migLayout1.TabIndex = 0;

            // flowLayoutPanel1
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.migLayout1.SetControlConstraints(this.flowLayoutPanel1, "cell 1 1, span, growx");
            this.flowLayoutPanel1.Controls.Add(this._chkFill);
            this.flowLayoutPanel1.Controls.Add(this._txtFillColor);
            this.flowLayoutPanel1.Controls.Add(this._lblFillTo);
            this.flowLayoutPanel1.Controls.Add(this._cmbFillTo);
            this.flowLayoutPanel1.Location = new Point(64, 30);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new Size(306, 21);
            this.flowLayoutPanel1.TabIndex = 16;
            this.flowLayoutPanel1.WrapContents = false;

            // _chkFill
            this._chkFill.AutoSize = true;
            this._chkFill.BorderColor = SystemColors.ControlText;
            this._chkFill.BorderColorDisabled = SystemColors.InactiveCaption;
            this._chkFill.BorderColorHover = SystemColors.Highlight;
            this._chkFill.ForeColorOff = SystemColors.ControlText;
            this._chkFill.Location = new Point(3, 3);
            this._chkFill.Name = "_chkFill";
            this._chkFill.OffColor = Color.Silver;
            this._chkFill.OnColor = Color.LimeGreen;
            this._chkFill.Size = new Size(33, 18);
            this._chkFill.TabIndex = 14;
            this._chkFill.Text = "Off";
            this._chkFill.UseSelectable = true;
            this._chkFill.UseVisualStyleBackColor = true;
            this._chkFill.CheckedChanged += new System.EventHandler(this.chkFill_CheckedChanged);

            // _txtFillColor
            this._txtFillColor.Enabled = false;
            this._txtFillColor.Location = new Point(42, 3);
            this._txtFillColor.MaximumSize = new Size(30, 18);
            this._txtFillColor.Name = "_txtFillColor";
            this._txtFillColor.SelectedItem = Color.Wheat;
            this._txtFillColor.Size = new Size(30, 18);
            this._txtFillColor.TabIndex = 15;
            this._txtFillColor.Text = "colorPickerCombobox1";
            this._txtFillColor.SelectedItemChanged += new System.EventHandler(this.anyControlValueChanged);

            // _lblFillTo
            this._lblFillTo.AutoSize = true;
            this._lblFillTo.Enabled = false;
            this._lblFillTo.Location = new Point(78, 6);
            this._lblFillTo.Margin = new Padding(3, 6, 3, 0);
            this._lblFillTo.Name = "_lblFillTo";
            this._lblFillTo.Size = new Size(122, 13);
            this._lblFillTo.TabIndex = 11;
            this._lblFillTo.Text = "Fill between this line and";
            this._lblFillTo.Visible = false;

            // _cmbFillTo
            this._cmbFillTo.AllowTypeAllSymbols = false;
            this._cmbFillTo.AutoSizeDropDown = true;
            this._cmbFillTo.AutoSizeMode = AutoSizeMode.GrowOnly;
            this._cmbFillTo.ChangedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this._cmbFillTo.DropDownWidth = 56;
            this._cmbFillTo.Enabled = false;
            this._cmbFillTo.FocusBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(255)))));
            this._cmbFillTo.FormattingEnabled = true;
            this._cmbFillTo.ImageList = null;
            this._cmbFillTo.Location = new Point(206, 0);
            this._cmbFillTo.Margin = new Padding(3, 0, 3, 3);
            this._cmbFillTo.MinimumSize = new Size(73, 0);
            this._cmbFillTo.Name = "_cmbFillTo";
            this._cmbFillTo.Size = new Size(100, 21);
            this._cmbFillTo.TabIndex = 13;
            this._cmbFillTo.Visible = false;
            this._cmbFillTo.WriteValueOnItemChanged = true;
            this._cmbFillTo.SelectedIndexChanged += new System.EventHandler(this.anyControlValueChanged);

            // _cmbSymbols
            this._cmbSymbols.AllowTypeAllSymbols = false;
            this._cmbSymbols.AutoSizeDropDown = true;
            this._cmbSymbols.AutoSizeMode = AutoSizeMode.GrowOnly;
            this._cmbSymbols.ChangedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.migLayout1.SetControlConstraints(this._cmbSymbols, "cell 1 2, span");
            this._cmbSymbols.DropDownWidth = 56;
            this._cmbSymbols.FocusBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(255)))));
            this._cmbSymbols.FormattingEnabled = true;
            this._cmbSymbols.ImageList = null;
            this._cmbSymbols.Location = new Point(64, 57);
            this._cmbSymbols.MinimumSize = new Size(73, 0);
            this._cmbSymbols.Name = "_cmbSymbols";
            this._cmbSymbols.Size = new Size(100, 21);
            this._cmbSymbols.TabIndex = 13;
            this._cmbSymbols.WriteValueOnItemChanged = true;
            this._cmbSymbols.SelectedIndexChanged += new System.EventHandler(this.anyControlValueChanged);

            // _cmbLineType
            this._cmbLineType.AllowTypeAllSymbols = false;
            this._cmbLineType.AutoSizeDropDown = true;
            this._cmbLineType.AutoSizeMode = AutoSizeMode.GrowOnly;
            this._cmbLineType.ChangedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
            this.migLayout1.SetControlConstraints(this._cmbLineType, "cell 3 0");
            this._cmbLineType.DropDownWidth = 56;
            this._cmbLineType.FocusBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(255)))));
            this._cmbLineType.FormattingEnabled = true;
            this._cmbLineType.ImageList = null;
            this._cmbLineType.Location = new Point(166, 3);
            this._cmbLineType.MinimumSize = new Size(73, 0);
            this._cmbLineType.Name = "_cmbLineType";
            this._cmbLineType.Size = new Size(100, 21);
            this._cmbLineType.TabIndex = 13;
            this._cmbLineType.WriteValueOnItemChanged = true;
            this._cmbLineType.SelectedIndexChanged += new System.EventHandler(this.anyControlValueChanged);

            // _txtLineWidth
            this.migLayout1.SetControlConstraints(this._txtLineWidth, "cell 1 0");
            this._txtLineWidth.DecimalPlaces = 1;
            this._txtLineWidth.Increment = new decimal(new int[] {
            2,
            0,
            0,
            65536});
            this._txtLineWidth.InterceptArrowKeys = false;
            this._txtLineWidth.Location = new Point(64, 3);
            this._txtLineWidth.Maximum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this._txtLineWidth.MaximumSize = new Size(40, 0);
            this._txtLineWidth.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this._txtLineWidth.Name = "_txtLineWidth";
            this._txtLineWidth.SelectionLength = 0;
            this._txtLineWidth.SelectionStart = 0;
            this._txtLineWidth.Size = new Size(40, 20);
            this._txtLineWidth.TabIndex = 12;
            this._txtLineWidth.ValidateOnTyping = false;
            this._txtLineWidth.Value = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            this._txtLineWidth.ValueChanged += new System.EventHandler(this.anyControlValueChanged);

            // _lblLineType
            this._lblLineType.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblLineType, "cell 2 0, gaptop 6");
            this._lblLineType.Location = new Point(110, 6);
            this._lblLineType.Margin = new Padding(3, 6, 3, 0);
            this._lblLineType.Name = "_lblLineType";
            this._lblLineType.Size = new Size(50, 21);
            this._lblLineType.TabIndex = 11;
            this._lblLineType.Text = "Line type";

            // _lblFill
            this._lblFill.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblFill, "cell 0 1, gaptop 6");
            this._lblFill.Location = new Point(3, 33);
            this._lblFill.Margin = new Padding(3, 6, 3, 0);
            this._lblFill.Name = "_lblFill";
            this._lblFill.Size = new Size(19, 19);
            this._lblFill.TabIndex = 11;
            this._lblFill.Text = "Fill";

            // _lblSymbol
            this._lblSymbol.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblSymbol, "cell 0 2, gaptop 6");
            this._lblSymbol.Location = new Point(3, 60);
            this._lblSymbol.Margin = new Padding(3, 6, 3, 0);
            this._lblSymbol.Name = "_lblSymbol";
            this._lblSymbol.Size = new Size(46, 21);
            this._lblSymbol.TabIndex = 11;
            this._lblSymbol.Text = "Symbols";

            // _lblLineWidth
            this._lblLineWidth.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblLineWidth, "cell 0 0, gaptop 6");
            this._lblLineWidth.Location = new Point(3, 6);
            this._lblLineWidth.Margin = new Padding(3, 6, 3, 0);
            this._lblLineWidth.Name = "_lblLineWidth";
            this._lblLineWidth.Size = new Size(55, 21);
            this._lblLineWidth.TabIndex = 11;
            this._lblLineWidth.Text = "Line width";

            // GraphPresentationLineConfig
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.migLayout1);
            this.Name = "GraphPresentationLineConfig";
            this.Size = new Size(373, 81);
            this.migLayout1.ResumeLayout(false);
            this.migLayout1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._txtLineWidth)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private Net.Miginfocom.Winforms.MigLayout migLayout1;
        private System.Windows.Forms.Label _lblLineWidth;
        private com.zalrenex.Windows.Forms.SelectAllUpDown _txtLineWidth;
        private System.Windows.Forms.Label _lblSymbol;
        private com.zalrenex.Windows.Forms.LookupComboBox _cmbLineType;
        private System.Windows.Forms.Label _lblLineType;
        private Windows.Forms.LookupComboBox _cmbSymbols;
        private System.Windows.Forms.Label _lblFill;
        private CheckBoxToggle _chkFill;
        private ColorPicker.ColorPickerCombobox _txtFillColor;
        private com.zalrenex.Windows.Forms.LookupComboBox _cmbFillTo;
        private System.Windows.Forms.Label _lblFillTo;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;

    }
}
