/*
 * Edits one DataProviderGraphAxis through a small form: the axis side, an optional minimum and
 * maximum, and whether a grid is shown. Data moves in two directions. fillUi copies the model into
 * the controls, and control change events go through somethingChanged to fillModel, which writes
 * the controls back into the model and then raises Validated. The shared _updatingUi counter keeps
 * the two directions apart. Assigning Model or calling setCurrentMinMax redraws the controls, and
 * _currentMin and _currentMax only supply the numbers shown for a bound the model leaves open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using com.zalrenex.Windows.Forms;


namespace com.zalrenex.welrilio.view.Forms.SpecificControls {
    public class GraphPresentationAxisConfig : UserControl {

        /// <summary>
        /// Counts nested programmatic updates. While above zero, fillUi returns early and control
        /// events do not write to the model.
        /// </summary>
        protected int _updatingUi = 0;
        /// <summary>
        /// The axis being edited. fillUi and fillModel use it without a null check, so it must be
        /// set before either of them runs.
        /// </summary>
        protected DataProviderGraphAxis _model;

        private System.ComponentModel.IContainer components;
        private Net.Miginfocom.Winforms.MigLayout migLayout1;
        private System.Windows.Forms.Label _lblAxisShared;
        private com.zalrenex.Windows.Forms.SelectAllUpDown _txtMin;
        private com.zalrenex.Windows.Forms.LookupComboBox _cmbVisibility;
        private System.Windows.Forms.Label _lblVisibility;
        private System.Windows.Forms.Label _lblMin;
        private CheckBoxToggle _chkMin;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private CheckBoxToggle _chkShared;
        private CheckBoxToggle _chkShowGrid;
        private System.Windows.Forms.Label _lblShowGrid;
        private System.Windows.Forms.Label _lblMaximum;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private CheckBoxToggle _chkMax;
        private com.zalrenex.Windows.Forms.SelectAllUpDown _txtMax;

        /// <summary>
        /// Holds the last data bounds passed to setCurrentMinMax, and NaN until then. These are
        /// shown only when the model leaves that bound null and are never written into the model.
        /// </summary>
        protected double _currentMin = Double.NaN;
        protected double _currentMax = Double.NaN;


        public GraphPresentationAxisConfig() {
            // The counter is decremented after the catch, so it drops back to zero even if setup
            // throws.
            _updatingUi++;
            try {
                InitializeComponent();

                _lblMin.Text = TranslationManager.Default.t("VSensorMeasures_Label_MinValue");
                _lblMaximum.Text = TranslationManager.Default.t("VSensorMeasures_Label_MaxValue");
                _lblVisibility.Text = TranslationManager.Default.t("GraphPresentationAxisConfig_Label_Visibility");
                _chkMin.OffText = TranslationManager.Default.t("Base_no");
                _chkMin.OnText = TranslationManager.Default.t("Base_yes");
                _chkMax.OffText = TranslationManager.Default.t("Base_no");
                _chkMax.OnText = TranslationManager.Default.t("Base_yes");
                _cmbVisibility.DataSource = TranslationManager.Default.getEnumTranslatedValues(typeof(DataProviderGraphAxis.AxisSide));
                _cmbVisibility.ValueMember = "Value";
                _cmbVisibility.DisplayMember = "Translation";
                Model = createModel();
            } catch (Exception) {
            }
            _updatingUi--;
        }

        public DataProviderGraphAxis Model {
            get { return _model; }
            // Any assignment redraws the controls through fillUi, unless a programmatic update is
            // already running.
            set { _model = value; fillUi(); }
        }


        /// <summary>
        /// NaN for either bound means unknown. The fallbacks in fillUi are then 0 and 100.
        /// </summary>
        public void setCurrentMinMax(double min, double max) {
            _currentMin = min;
            _currentMax = max;
            fillUi();
        }


        /// <summary>
        /// Factory method to create a model to edit.
        /// </summary>
        public DataProviderGraphAxis createModel() {
            return new DataProviderGraphAxis();
        }


        protected void fillModel() {
            // The cast unboxes SelectedValue, so when no item is selected the null value makes it
            // throw.
            _model.Side = (DataProviderGraphAxis.AxisSide)_cmbVisibility.SelectedValue;
            // An unticked toggle stores null. The number stays in the box so it comes back when
            // the toggle is ticked again.
            _model.Min = _chkMin.Checked ? (double?)_txtMin.Value : null;
            _model.Max = _chkMax.Checked ? (double?)_txtMax.Value : null;
            _model.ShowGrid = _chkShowGrid.Checked;
        }

        protected void fillUi() {
            // Checked before marshalling, so the constructor's own Model assignment leaves the
            // designer values in place.
            if (_updatingUi>0)
                return;

            if (InvokeRequired) {
                // Controls may only be touched on the UI thread, so calls from other threads are
                // re-run there synchronously.
                this.Invoke(new Act(() => { fillUi(); }));
                return;
            }

            try {
                _updatingUi++;
                // This raises the combo's SelectedIndexChanged event. somethingChanged then
                // returns at its guard, so the model is not overwritten with a half-filled form.
                _cmbVisibility.SelectedValue = _model.Side;
                // With no fixed minimum, this shows the current data minimum, or 0 while that is
                // NaN (unknown); e.g. Min null and _currentMin 12.5 shows 12.5.
                setBoxValue(_txtMin, (decimal) (_model.Min ?? (double.IsNaN(_currentMin) ? 0 : _currentMin)));
                // For example, Max null with _currentMax NaN shows 100. The double-to-decimal cast
                // throws OverflowException for infinities or values beyond the decimal range.
                setBoxValue(_txtMax, (decimal) (_model.Max ?? (double.IsNaN(_currentMax) ? 100 : _currentMax)));
                // The values are set before the toggles. Each toggle's handler enables or disables
                // its box, and the guard above keeps those handlers from writing back into the
                // model.
                _chkMin.Checked = _model.Min.HasValue;
                _chkMax.Checked = _model.Max.HasValue;
                _chkShowGrid.Checked = _model.ShowGrid;
            } finally {
                _updatingUi--;
            }           
        }

        /// <summary>
        /// The range only ever grows. Showing 250 in a box whose Maximum is lower raises Maximum to
        /// 250, and it stays there when a smaller value comes later. Minimum and Maximum are
        /// adjusted before Value is set, because NumericUpDown rejects a Value outside its range.
        /// </summary>
        private static void setBoxValue(com.zalrenex.Windows.Forms.SelectAllUpDown box, decimal value) {
            // The box range is widened when needed so the value can be shown.
            if (value < box.Minimum)
                box.Minimum = value;
            if (value > box.Maximum)
                box.Maximum = value;
            box.Value = value;
        }

        /// <summary>
        /// This is the shared change handler for all edit controls, either wired directly or
        /// reached through the min and max toggle handlers.
        /// </summary>
        private void somethingChanged(object sender, EventArgs e) {
            Control me = sender as System.Windows.Forms.Control;
            // Events from disabled controls are ignored. A non-control or null sender still goes
            // through.
            if (me == null || me.Enabled) {
                if (_updatingUi > 0)
                    return;
                fillModel();
                // The Validated event is raised after every user edit as the change notice to
                // listeners.
                OnValidated(EventArgs.Empty);
            }
        }

        private void onMaxChecked(object sender, EventArgs e) {
            // The box is enabled or disabled before the guard in somethingChanged, so this also
            // happens during fillUi. Here the sender is the toggle, so the Enabled check looks at
            // the toggle and not at the box.
            _txtMax.Enabled = _chkMax.Checked;
            somethingChanged(sender, e);
        }

        private void onMinChecked(object sender, EventArgs e) {
            _txtMin.Enabled = _chkMin.Checked;
            somethingChanged(sender, e);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            // The base class disposes the child controls created in InitializeComponent.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the controls in MigLayout cells. Row 0 holds the shared, visibility and grid
        /// controls. Row 1 holds the minimum and maximum, each as a toggle and number box inside a
        /// flow panel. The min and max toggles go to their own handlers, and the other editable
        /// controls go to somethingChanged. The constructor then replaces the min, max and
        /// visibility label texts, while the shared and grid labels keep the text set here.
        /// </summary>
        private void InitializeComponent() {
            migLayout1 = new Net.Miginfocom.Winforms.MigLayout();
            _chkShowGrid = new CheckBoxToggle();
            _chkShared = new CheckBoxToggle();
            flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            _chkMax = new CheckBoxToggle();
            _txtMax = new com.zalrenex.Windows.Forms.SelectAllUpDown();
            flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            _chkMin = new CheckBoxToggle();
            _txtMin = new com.zalrenex.Windows.Forms.SelectAllUpDown();
            _cmbVisibility = new com.zalrenex.Windows.Forms.LookupComboBox();
            _lblVisibility = new System.Windows.Forms.Label();
            _lblShowGrid = new System.Windows.Forms.Label();
            _lblMaximum = new System.Windows.Forms.Label();
            _lblMin = new System.Windows.Forms.Label();
            _lblAxisShared = new System.Windows.Forms.Label();
            this.migLayout1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._txtMax)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._txtMin)).BeginInit();
            this.SuspendLayout();

            this.migLayout1.AutoSize = true;
            this.migLayout1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.migLayout1.BorderColor = Color.Black;
            this.migLayout1.BorderSize = 1;
            this.migLayout1.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
            this.migLayout1.ColumnConstraints = "[para]0[para]0[para]0[para]0[ grow, fill]";
            this.migLayout1.Controls.Add(this._chkShowGrid);
            this.migLayout1.Controls.Add(this._chkShared);
            this.migLayout1.Controls.Add(this.flowLayoutPanel2);
            this.migLayout1.Controls.Add(this.flowLayoutPanel1);
            this.migLayout1.Controls.Add(this._cmbVisibility);
            this.migLayout1.Controls.Add(this._lblVisibility);
            this.migLayout1.Controls.Add(this._lblShowGrid);
            this.migLayout1.Controls.Add(this._lblMaximum);
            this.migLayout1.Controls.Add(this._lblMin);
            this.migLayout1.Controls.Add(this._lblAxisShared);
            this.migLayout1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.migLayout1.LayoutConstraints = "hidemode 1,gap 0,ins 0";
            this.migLayout1.Location = new System.Drawing.Point(0, 0);
            this.migLayout1.MinimumSize = new System.Drawing.Size(406, 56);
            this.migLayout1.Name = "migLayout1";
            this.migLayout1.RowConstraints = "[al top,min!]0";
            this.migLayout1.Size = new System.Drawing.Size(406, 56);
            this.migLayout1.TabIndex = 0;

            this._chkShowGrid.AutoSize = true;
            this._chkShowGrid.BorderColor = System.Drawing.SystemColors.ControlText;
            this._chkShowGrid.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
            this._chkShowGrid.BorderColorHover = System.Drawing.SystemColors.Highlight;
            this.migLayout1.SetControlConstraints(this._chkShowGrid, "cell 5 0");
            this._chkShowGrid.ForeColorOff = System.Drawing.SystemColors.ControlText;
            this._chkShowGrid.Location = new Point(370, 3);
            this._chkShowGrid.Name = "_chkShowGrid";
            this._chkShowGrid.OffColor = System.Drawing.Color.Silver;
            this._chkShowGrid.OnColor = System.Drawing.Color.LimeGreen;
            this._chkShowGrid.Size = new System.Drawing.Size(33, 21);
            this._chkShowGrid.TabIndex = 14;
            this._chkShowGrid.Text = "Off";
            this._chkShowGrid.UseSelectable = true;
            this._chkShowGrid.UseVisualStyleBackColor = true;
            this._chkShowGrid.CheckedChanged += new System.EventHandler(this.somethingChanged);

            this._chkShared.AutoSize = true;
            this._chkShared.BorderColor = System.Drawing.SystemColors.ControlText;
            this._chkShared.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
            this._chkShared.BorderColorHover = System.Drawing.SystemColors.Highlight;
            this.migLayout1.SetControlConstraints(this._chkShared, "cell 1 0");
            this._chkShared.ForeColorOff = System.Drawing.SystemColors.ControlText;
            this._chkShared.Location = new Point(57, 3);
            this._chkShared.Name = "_chkShared";
            this._chkShared.OffColor = System.Drawing.Color.Silver;
            this._chkShared.OnColor = System.Drawing.Color.LimeGreen;
            this._chkShared.Size = new System.Drawing.Size(33, 21);
            this._chkShared.TabIndex = 14;
            this._chkShared.Text = "Off";
            this._chkShared.UseSelectable = true;
            this._chkShared.UseVisualStyleBackColor = true;
            this._chkShared.CheckedChanged += new System.EventHandler(this.somethingChanged);

            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.migLayout1.SetControlConstraints(this.flowLayoutPanel2, "cell 3 1");
            this.flowLayoutPanel2.Controls.Add(this._chkMax);
            this.flowLayoutPanel2.Controls.Add(this._txtMax);
            this.flowLayoutPanel2.Location = new System.Drawing.Point(202, 30);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(82, 23);
            this.flowLayoutPanel2.TabIndex = 16;
            this.flowLayoutPanel2.WrapContents = false;

            this._chkMax.AutoSize = true;
            this._chkMax.BorderColor = System.Drawing.SystemColors.ControlText;
            this._chkMax.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
            this._chkMax.BorderColorHover = System.Drawing.SystemColors.Highlight;
            this._chkMax.ForeColorOff = System.Drawing.SystemColors.ControlText;
            this._chkMax.Location = new Point(3, 3);
            this._chkMax.Name = "_chkMax";
            this._chkMax.OffColor = System.Drawing.Color.Silver;
            this._chkMax.OnColor = System.Drawing.Color.LimeGreen;
            this._chkMax.Size = new System.Drawing.Size(33, 18);
            this._chkMax.TabIndex = 14;
            this._chkMax.Text = "Off";
            this._chkMax.UseSelectable = true;
            this._chkMax.UseVisualStyleBackColor = true;
            this._chkMax.CheckedChanged += new System.EventHandler(this.onMaxChecked);

            this._txtMax.DecimalPlaces = 1;
            this._txtMax.Increment = new decimal(new int[] {
            2,
            0,
            0,
            65536});
            this._txtMax.InterceptArrowKeys = false;
            this._txtMax.Location = new System.Drawing.Point(42, 3);
            this._txtMax.Maximum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this._txtMax.MaximumSize = new System.Drawing.Size(40, 0);
            this._txtMax.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this._txtMax.Name = "_txtMax";
            this._txtMax.SelectionLength = 0;
            this._txtMax.SelectionStart = 0;
            this._txtMax.Size = new System.Drawing.Size(40, 20);
            this._txtMax.TabIndex = 12;
            this._txtMax.ValidateOnTyping = false;
            this._txtMax.Value = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            this._txtMax.ValueChanged += new System.EventHandler(this.somethingChanged);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.migLayout1.SetControlConstraints(this.flowLayoutPanel1, "cell 1 1");
            this.flowLayoutPanel1.Controls.Add(this._chkMin);
            this.flowLayoutPanel1.Controls.Add(this._txtMin);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(57, 30);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(82, 23);
            this.flowLayoutPanel1.TabIndex = 16;
            this.flowLayoutPanel1.WrapContents = false;
            // 
            // _chkMin
            // 
            this._chkMin.AutoSize = true;
            this._chkMin.BorderColor = System.Drawing.SystemColors.ControlText;
            this._chkMin.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
            this._chkMin.BorderColorHover = System.Drawing.SystemColors.Highlight;
            this._chkMin.ForeColorOff = System.Drawing.SystemColors.ControlText;
            this._chkMin.Location = new Point(3, 3);
            this._chkMin.Name = "_chkMin";
            this._chkMin.OffColor = System.Drawing.Color.Silver;
            this._chkMin.OnColor = System.Drawing.Color.LimeGreen;
            this._chkMin.Size = new System.Drawing.Size(33, 18);
            this._chkMin.TabIndex = 14;
            this._chkMin.Text = "Off";
            this._chkMin.UseSelectable = true;
            this._chkMin.UseVisualStyleBackColor = true;
            this._chkMin.CheckedChanged += new System.EventHandler(this.onMinChecked);
            // 
            // _txtMin
            // 
            this._txtMin.DecimalPlaces = 1;
            this._txtMin.Increment = new decimal(new int[] {
            2,
            0,
            0,
            65536});
            this._txtMin.InterceptArrowKeys = false;
            this._txtMin.Location = new System.Drawing.Point(42, 3);
            this._txtMin.Maximum = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this._txtMin.MaximumSize = new System.Drawing.Size(40, 0);
            this._txtMin.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this._txtMin.Name = "_txtMin";
            this._txtMin.SelectionLength = 0;
            this._txtMin.SelectionStart = 0;
            this._txtMin.Size = new System.Drawing.Size(40, 20);
            this._txtMin.TabIndex = 12;
            this._txtMin.ValidateOnTyping = false;
            this._txtMin.Value = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            this._txtMin.ValueChanged += new System.EventHandler(this.somethingChanged);
            // 
            // _cmbVisibility
            // 
            this._cmbVisibility.AllowTypeAllSymbols = false;
            this._cmbVisibility.AutoSizeDropDown = true;
            this._cmbVisibility.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            this._cmbVisibility.ChangedBackColor = Color.FromArgb(255, 224, 192);
            this.migLayout1.SetControlConstraints(this._cmbVisibility, "cell 3 0");
            this._cmbVisibility.DropDownWidth = 56;
            this._cmbVisibility.FocusBackColor = Color.FromArgb(230, 230, 255);
            this._cmbVisibility.FormattingEnabled = true;
            this._cmbVisibility.ImageList = null;
            this._cmbVisibility.Location = new System.Drawing.Point(202, 3);
            this._cmbVisibility.MinimumSize = new System.Drawing.Size(73, 0);
            this._cmbVisibility.Name = "_cmbVisibility";
            this._cmbVisibility.Size = new System.Drawing.Size(100, 21);
            this._cmbVisibility.TabIndex = 13;
            this._cmbVisibility.WriteValueOnItemChanged = true;
            this._cmbVisibility.SelectedIndexChanged += new System.EventHandler(this.somethingChanged);
            // 
            // _lblVisibility
            // 
            this._lblVisibility.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblVisibility, "cell 2 0");
            this._lblVisibility.Location = new System.Drawing.Point(145, 6);
            this._lblVisibility.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblVisibility.Name = "_lblVisibility";
            this._lblVisibility.Size = new System.Drawing.Size(43, 21);
            this._lblVisibility.TabIndex = 11;
            this._lblVisibility.Text = "Visibility";
            // 
            // _lblShowGrid
            // 
            this._lblShowGrid.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblShowGrid, "cell 4 0");
            this._lblShowGrid.Location = new System.Drawing.Point(308, 6);
            this._lblShowGrid.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblShowGrid.Name = "_lblShowGrid";
            this._lblShowGrid.Size = new System.Drawing.Size(56, 21);
            this._lblShowGrid.TabIndex = 11;
            this._lblShowGrid.Text = "Show Grid";
            // 
            // _lblMaximum
            // 
            this._lblMaximum.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblMaximum, "cell 2 1");
            this._lblMaximum.Location = new System.Drawing.Point(145, 33);
            this._lblMaximum.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblMaximum.Name = "_lblMaximum";
            this._lblMaximum.Size = new System.Drawing.Size(51, 23);
            this._lblMaximum.TabIndex = 11;
            this._lblMaximum.Text = "Maximum";
            // 
            // _lblMin
            // 
            this._lblMin.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblMin, "cell 0 1");
            this._lblMin.Location = new System.Drawing.Point(3, 33);
            this._lblMin.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblMin.Name = "_lblMin";
            this._lblMin.Size = new System.Drawing.Size(48, 23);
            this._lblMin.TabIndex = 11;
            this._lblMin.Text = "Minimum";
            // 
            // _lblAxisShared
            // 
            this._lblAxisShared.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblAxisShared, "cell 0 0");
            this._lblAxisShared.Location = new System.Drawing.Point(3, 6);
            this._lblAxisShared.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblAxisShared.Name = "_lblAxisShared";
            this._lblAxisShared.Size = new System.Drawing.Size(41, 21);
            this._lblAxisShared.TabIndex = 11;
            this._lblAxisShared.Text = "Shared";

            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.migLayout1);
            this.Name = "GraphPresentationAxisConfig";
            this.Size = new System.Drawing.Size(406, 56);
            this.migLayout1.ResumeLayout(false);
            this.migLayout1.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._txtMax)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._txtMin)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
