/*
 * A user control that edits a CalcFilterDefinition. The user picks an output data type and
 * channel, then either fills a two-column conversion table or, in the advanced panel, turns on a
 * formula written over $v. Each edit runs controlChanged, which copies the controls into the held
 * filter, refreshes enabled and visible states and raises Validated. Assigning Filter runs the
 * other way, loading the filter into the controls through fillFromFilter. The _updatingUi counter
 * links the two directions: while it is above zero, change events do not write back, so loading
 * controls cannot overwrite the filter halfway.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using com.zalrenex.parser;
using com.zalrenex.units;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    public partial class CalcFilterConfiguration : UserControl, IFilterConfigurationControl
    {
        /// <summary>
        /// Reentrancy guard. Every increment is paired with a decrement in a finally block, so an
        /// exception cannot leave writes to the filter blocked.
        /// </summary>
        protected int _updatingUi = 0;
        /// <summary>
        /// The filter under edit. updateFilter sets properties on this same object, so whatever the
        /// Filter getter returned sees each edit.
        /// </summary>
        protected CalcFilterDefinition _filter;
        /// <summary>
        /// Table headers as last read back from _txtTable. updateVisibility enables the formula
        /// toggle only when this is non-null and non-empty.
        /// </summary>
        protected string[] currentColumns;
        /// <summary>
        /// Stays null until setBaseProvider is called, and then the table has no headers.
        /// </summary>
        protected IOneDataProvider _currentBaseProvider;

        public CalcFilterConfiguration()
        {
            // Raised before InitializeComponent because setting DataSource and values fires change
            // events. Without the guard, controlChanged would reach updateVisibility while _filter
            // is still null and dereference it.
            _updatingUi++;
            InitializeComponent();
            try
            {
                _pnlAdvanced.AutoSize = true;
                _pnlAdvanced.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                if (!DesignMode)
                {
                    _lblOutputDataType.Text = TranslationManager.Default.t("CalcFilterConfiguration_OutputDataType");
                    _lblTable.Text = TranslationManager.Default.t("CalcFilterConfiguration_Table");
                    _lblFormula.Text = TranslationManager.Default.t("CalcFilterConfiguration_Formula");
                    _lblProbe.Text = TranslationManager.Default.t("CalcFilterConfiguration_Channel");
                    littleButton1.Text = TranslationManager.Default.t("VSensorParams_Advanced_Button");
                    _chkFormula.OnText = TranslationManager.Default.t("Base_yes");
                    _chkFormula.OffText = TranslationManager.Default.t("Base_no");

                    // Only types that can be expressed as a double are listed.
                    IEnumerable<DataTypeInfo> dataTypes = DataTypeManager.Instance.getAllDataTypes();
                    List<TranslatedValue<DataTypeInfo>> translatedValues = new List<TranslatedValue<DataTypeInfo>>();
                    List<TranslatedValue<DataTypeInfo>> sortedDataTypes = new List<TranslatedValue<DataTypeInfo>>();
                    foreach (DataTypeInfo dti in dataTypes)
                    {
                        if (dti.canBeExpressedAsDouble())
                        {
                            TranslatedValue<DataTypeInfo> tdti = new TranslatedValue<DataTypeInfo>(dti).translate(
                                DataTypeManager.Instance.getTranslation(dti, null));
                            // Base ids 34 and 39 go to their own list, which is sorted and placed
                            // first. For example, A(34), B, C(39), D gives [A, C] and then [B, D],
                            // each group sorted on its own.
                            if (dti.getBaseId() == 34 || dti.getBaseId() == 39)
                                sortedDataTypes.Add(tdti);
                            else
                                translatedValues.Add(tdti);
                        }
                    }
                    sortedDataTypes.Sort();
                    translatedValues.Sort();
                    sortedDataTypes.AddRange(translatedValues);
                    // Each item wraps a DataTypeInfo. The translation is displayed, and the
                    // wrapped value becomes SelectedValue, which getOutputDataTypeProbe reads.
                    _cmbType.DataSource = sortedDataTypes;
                    _cmbType.DisplayMember = "Translation";
                    _cmbType.ValueMember = "Value";

                    _txtMathEditor.Text = VAL_VARIABLE_NAME;
                    _txtMathEditor.Parser = MathParser.createDefaultInfixParser();
                    // The output type names the second table column, so headers are rebuilt before
                    // the filter is updated.
                    _cmbType.SelectedValueChanged += (sender, args) =>
                                                         {
                                                             updateTableColumns();
                                                             controlChanged();
                                                         };
                    _txtProbe.ValueChanged += (sender, args) => controlChanged();
                    _txtMathEditor.TextChanged += (sender, args) => controlChanged();
                    // The error banner is touched only while the formula panel is visible. A null
                    // Value means the text parsed, so the banner is hidden.
                    _txtMathEditor.ParsingError += (sender, args) =>
                                                       {
                                                           if (_pnlMathEditor.Visible)
                                                           {
                                                               if (args.Value != null)
                                                               {
                                                                   _lblParseError.Visible = true;
                                                                   _lblParseError.Text = args.Value.Message;
                                                               }
                                                               else
                                                               {
                                                                   _lblParseError.Visible = false;
                                                               }
                                                           }
                                                       };
                    // Starts as zero rows rather than null.
                    _txtTable.Value = new double[0][];
                    try
                    {
                        // The help link stays visible only when the template workbook exists under
                        // the application data templates folder. Any exception during the check
                        // also hides it.
                        if (!File.Exists(Path.Combine(Path.Combine(LocalDirectory.getApplicationDataPath(), "templates"), "venturi.xls")))
                        {
                            _lnkExcel.Visible = false;
                        }
                        else
                        {
                            _lnkExcel.Text = TranslationManager.Default.t("CalcFilterConfiguration_ViewExcelHelpFile");
                        }
                    }
                    catch(Exception ex)
                    {
                        _lnkExcel.Visible = false;
                    }
                }
            }
            finally
            {
                _updatingUi--;
            }
            // This runs after the guard drops, because the setter calls fillFromFilter, which
            // returns early while _updatingUi is above zero.
            if (!DesignMode)
                Filter = createFilter();
        }

        public IFilterDefinition createFilter()
        {
            // Default: TotalPressure on channel 0 with an empty table.
            return new CalcFilterDefinition(DataTypeProbe.get(DataTypeManager.getDTId(DataTypes.TotalPressure), 0), new double[0][]);
        }

        public string getDefaultName(string baseMeasureName)
        {
            // If no output type is selected, "???" takes the place of its user string in the
            // translated format.
            return string.Format(
                TranslationManager.Default.t("CalcFilterConfiguration_defaultName"),
                (getOutputDataTypeProbe() == null) ? "???" : getOutputDataTypeProbe().toUserString(),
                baseMeasureName);
        }

        #region Implementation of IFilterConfigurationControl

        public IFilterDefinition Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                // Null, the same instance or a non-calc filter is ignored, and the previous filter
                // stays in place.
                if (value!= _filter && canConfigureFilter(value))
                {
                    _filter = (CalcFilterDefinition)value;
                    fillFromFilter();
                }
            }
        }

        public bool canConfigureFilter(IFilterDefinition filter)
        {
            return filter != null && filter is CalcFilterDefinition;
        }

        protected void updateFilter()
        {
            if (_filter != null)
            {
                _filter.OutputDataType = getOutputDataTypeProbe();
                _filter.Table = _txtTable.Value;
                // Calc is null whenever the toggle is off, so a formula typed but disabled is not
                // stored.
                _filter.Calc = _chkFormula.Checked?_txtMathEditor.Text:null;
            }
        }

        protected IDataTypeProbe getOutputDataTypeProbe()
        {
            IDataTypeProbe res = null;
            // Returns null when nothing is selected. Otherwise it combines the selected type's
            // base id with the spinner's channel (0 to 254); for example, channel 3 gives
            // DataTypeProbe.get(id, 3).
            DataTypeInfo label = _cmbType.SelectedValue as DataTypeInfo;
            if (label != null)
            {
                res = DataTypeProbe.get(label.getBaseId(), (int)_txtProbe.Value);
            }
            return res;
        }

        protected void fillFromFilter()
        {
            // Prevents re-entry when a nested event leads back here during a load.
            if (_updatingUi > 0)
                return;
            try
            {
                _updatingUi++;
                // Mono refuses a null SelectedValue: no output type clears the selection.
                object type = _filter.OutputDataType == null ? null : _filter.OutputDataType.getDataTypeInfo();
                if (type == null) _cmbType.SelectedIndex = -1;
                else _cmbType.SelectedValue = type;
                // With no output type, the channel resets to 0.
                _txtProbe.Value = (decimal)(_filter.OutputDataType == null ? 0 : _filter.OutputDataType.getProbe());
                _txtTable.Value = _filter.Table == null ? new double[0][] : _filter.Table;
                updateTableColumns();
                // Any non-null Calc turns the toggle on, even an empty string. The CheckedChanged
                // it fires reaches controlChanged, which returns because of the guard.
                if (_filter.Calc != null)
                {
                    _chkFormula.Checked = true;
                    _txtMathEditor.Text = _filter.Calc;
                }
                else
                {
                    _chkFormula.Checked = false;
                    _txtMathEditor.Text = string.Empty;
                }
                updateVisibility(true);
            }
            finally
            {
                _updatingUi--;
            }
        }

        /// <summary>
        /// Variable name that formulas use for the input value. The editor is seeded with it.
        /// </summary>
        public const string VAL_VARIABLE_NAME = "$v";

        protected void updateTableColumns()
        {
            this.currentColumns = _txtTable.Columns;
            // update names
            IDataTypeProbe baseDt = _currentBaseProvider == null ? null : _currentBaseProvider.getDataTypeProbe();
            // The first header uses the provider's name for a filter provider and the base probe's
            // user string otherwise.
            string baseSt = baseDt == null ? "" : (baseDt.toUserString());
            if (_currentBaseProvider is IDataFilterProvider)
            {
                baseSt = ((IDataFilterProvider) _currentBaseProvider).getName();
            }

            IDataTypeProbe returned = getOutputDataTypeProbe();
            string[] tableColumns = null;
            // Headers read "name/type" for input and output. If either probe is missing, the
            // columns become null, which disables the formula toggle.
            if (baseDt != null && returned != null)
            {
                tableColumns = new string[]{
                                 baseSt + "/" + baseDt.getDataType(),
                                  returned.toUserString()+"/"+returned.getDataType(),
                              };
                // The columns are reassigned only when the pair actually differs from what the
                // table already holds.
                if (currentColumns == null || currentColumns.Length != 2 ||
                    currentColumns[0] != tableColumns[0] || currentColumns[1] != tableColumns[1])

                    _txtTable.Columns = tableColumns;
            }
            else
            {
                _txtTable.Columns = null;
            }

            // Re-read so currentColumns mirrors what the table control ended up holding.
            this.currentColumns = _txtTable.Columns;
        }

        protected void updateVisibility(bool withAdvancedPanel)
        {
            // Table and formula editor exclude each other. The editor also needs the toggle to be
            // enabled, which requires headers.
            _chkFormula.Enabled = currentColumns != null && currentColumns.Length > 0;

            _pnlMathEditor.Visible = _chkFormula.Checked;
            if (!_chkFormula.Checked)
                _lblParseError.Visible = false;
            _txtTable.Enabled = !_chkFormula.Checked;
            _txtMathEditor.Enabled = _chkFormula.Checked && _chkFormula.Enabled;
            // This only ever opens the advanced panel. A formula or a nonzero channel forces it
            // open so those settings are not hidden; otherwise the panel keeps the state set by
            // ShowDetails. _filter must be non-null here.
            if (_filter.Calc != null)
                _pnlAdvanced.Visible = true;
            else if (_filter.OutputDataType != null && _filter.OutputDataType.getProbe() != 0)
                _pnlAdvanced.Visible = true;

        }

        public void setBaseProvider(IOneDataProvider iOneDataProvider)
        {
            // Refreshes headers and states without writing to the filter.
            _currentBaseProvider = iOneDataProvider;
            updateTableColumns();
            updateVisibility(false);
        }

        #endregion

        private void ShowDetails(object sender, EventArgs e)
        {
            // A manual close can be undone by the next updateVisibility if the filter has a
            // formula or a nonzero channel.
            _pnlAdvanced.Visible = !_pnlAdvanced.Visible;
        }

        protected void controlChanged()
        {
            if (_updatingUi > 0)
                return;
            // Calls from other threads are re-posted to the UI thread and run asynchronously.
            if (InvokeRequired)
            {
                BeginInvoke(new com.zalrenex.Act(controlChanged));
                return;
            }
            updateFilter();
            updateVisibility(false);
            // Raising Validated signals the owner that the filter has changed.
            OnValidated(EventArgs.Empty);
        }

        private void _chkFormula_CheckedChanged(object sender, EventArgs e)
        {
            bool withAdvancedPanel = false;
            updateVisibility(withAdvancedPanel);
            // Switching modes clears any stale parse error. controlChanged then stores the formula
            // or null to match the toggle.
            this._lblParseError.Visible = false;
            controlChanged();
        }

        public override string ToString()
        {
            return TranslationManager.Default.t("CalcFilterConfiguration_Title");
        }

        private void _txtTable_ValueChanged(object sender, EventArgs e)
        {
            // Table edits follow the same update path as the other controls.
            controlChanged();
        }

        private void CalcFilterConfiguration_Paint(object sender, PaintEventArgs e)
        {

        }

        private void _lnkExcel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Existence is checked again at click time, so nothing opens if the file has gone
            // since the constructor checked.
            string path = Path.Combine(Path.Combine(LocalDirectory.getApplicationDataPath(), "templates"), "venturi.xls");
            if (File.Exists(path))
            {
                FormsUtilities.OpenWithShell(path);
            }
        }
    }
}
