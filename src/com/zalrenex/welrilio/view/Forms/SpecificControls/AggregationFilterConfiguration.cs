/*
 * Edits an AggregationFilterDefinition through bound controls for the aggregation function, period
 * count and type, date position, an optional time offset and partial-period permission. The Filter
 * setter pushes a definition's values into the controls through fillFromFilter. Each user edit
 * runs through onControlChanged and controlChanged, which copy every control value back into that
 * same object and raise Validated. The shared _updatingUi counter breaks the loop between the two
 * directions: while it is above zero, control events do not write back and fillFromFilter does
 * nothing.
 */
using System;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    /// <summary>
    /// User Control to set Aggregation filter.
    /// </summary>
    public partial class AggregationFilterConfiguration : UserControl, IFilterConfigurationControl
    {
        /// <summary>
        /// Above zero while code, not the user, is setting control values; controlChanged and
        /// fillFromFilter both return early then.
        /// </summary>
        protected int _updatingUi = 0;
        protected IOneDataProvider _currentBaseProvider;
        /// <summary>
        /// The definition being edited; updateFilter mutates this instance in place, so whoever
        /// supplied it sees the edits.
        /// </summary>
        protected AggregationFilterDefinition _filter = null;

        #region Build And Translate
        public AggregationFilterConfiguration()
        {
            // Raised before InitializeComponent so change events fired while the designer code
            // sets initial values never reach updateFilter.
            _updatingUi++;
            InitializeComponent();
            try
            {
                if (!this.DesignMode)
                {
                    _lblName.Text = TranslationManager.Default.t("Base_Name");
                    label1.Text = TranslationManager.Default.t("AggregationFilterConfiguration_Periodicity");
                    label2.Text = TranslationManager.Default.t("AggregationFilterConfiguration_Position");
                    label3.Text = TranslationManager.Default.t("AggregationFilterConfiguration_Postponed");
                    label4.Text = TranslationManager.Default.t("AggregationFilterConfiguration_AllowPartial");
                    littleButton1.Text = TranslationManager.Default.t("VSensorParams_Advanced_Button");
                    _chkTimeShift.OnText = TranslationManager.Default.t("Base_On");
                    _chkTimeShift.OffText = TranslationManager.Default.t("Base_Off");
                    _chkAllowPartialPeriod.OnText = TranslationManager.Default.t("Base_On");
                    _chkAllowPartialPeriod.OffText = TranslationManager.Default.t("Base_Off");
                    this._cmbPeriodType.DataSource = TimePeriodUtilities.TimePeriodTranslate(); //demande la liste des types de périodes à la classe des types disponibles 
                    // Each combo binds to a list whose items show Translation and expose Value as
                    // SelectedValue, which updateFilter casts back to the matching enum.
                    this._cmbPeriodType.DisplayMember = "Translation";
                    this._cmbPeriodType.ValueMember = "Value";
                    this._cmbPosition.DataSource = TranslationManager.Default.getEnumTranslatedValues(typeof(PeriodDatePosition));
                    this._cmbPosition.DisplayMember = "Translation";
                    this._cmbPosition.ValueMember = "Value";
                    // These handlers are attached only outside design mode; the period-type combo
                    // gets its handler from InitializeComponent instead.
                    this._cmbPosition.SelectedValueChanged += new EventHandler(onControlChanged);

                    this._cmbType.DataSource = TranslationManager.Default.getEnumTranslatedValues(typeof(AggregationFilterDefinition.AggregationFunction));
                    this._cmbType.DisplayMember = "Translation";
                    this._cmbType.ValueMember = "Value";
                    this._cmbType.SelectedValueChanged += new System.EventHandler(this.onControlChanged);
                    this._txtPeriodMult.ValueChanged += new System.EventHandler(this.onControlChanged);

                    this._txtTimeShift.ValueChanged += new System.EventHandler(this.onControlChanged);
                    this._txtTimeShift.Visible = _chkTimeShift.Checked;
                }
            }
            finally
            {
                _updatingUi--;
            }

            // Must run after the decrement: with the counter still above zero, fillFromFilter
            // would return early and the controls would not show the default filter.
            if (!this.DesignMode)
                this.Filter = createFilter();
        }

        #endregion
        
        #region FilterConfigurationControl

        /// <summary>
        /// Sets the BaseProvider for context (the provider the filter will be linked 
        /// to for more complex filters).
        /// </summary>
        /// <param name="iOneDataProvider"></param>
        public void setBaseProvider(IOneDataProvider iOneDataProvider)
        {
            _currentBaseProvider = iOneDataProvider;
        }

        #endregion Filter Configuration Control

        public IFilterDefinition createFilter()
        {
            // Default is an average over one day at position FIRST, with no offset or
            // partial-period argument passed.
            return new AggregationFilterDefinition(AggregationFilterDefinition.AggregationFunction.AVG
                                                 , TimePeriod.Day, 1, PeriodDatePosition.FIRST);
        }

        public string getDefaultName(string baseMeasureName)
        {
            // SelectedValue is cast straight to TimePeriod and the multiplier to int, so the
            // period combo needs a selection before this is called.
            return string.Format(TranslationManager.Default.t("AggregationFilterConfiguration_Format")
                        , this._cmbType.Text
                        , _txtPeriodMult.Value
                        , TimePeriodUtilities.toString((TimePeriod)_cmbPeriodType.SelectedValue, (int)_txtPeriodMult.Value)
                        , baseMeasureName);
        }

        public IFilterDefinition Filter
        {
            get { return this._filter; }
            set
            {
                // Null, a non-aggregation definition or the current instance are ignored without
                // error, leaving the filter and controls as they were.
                if (value != this._filter && canConfigureFilter(value))
                {
                    this._filter = (AggregationFilterDefinition)value;
                    this.fillFromFilter();
                }
            }
        }

        public bool canConfigureFilter(IFilterDefinition filter)
        {
            return filter != null && ( filter is AggregationFilterDefinition);
        }

        #region User Input
        protected void updateFilter()
        {
            if (_filter != null)
            {
                // Every field is overwritten from the controls on each change, not only the one
                // the user edited.
                _filter.DatePosition = (PeriodDatePosition)this._cmbPosition.SelectedValue;
                _filter.Function = (AggregationFilterDefinition.AggregationFunction)this._cmbType.SelectedValue;
                _filter.PeriodCount = (int)this._txtPeriodMult.Value;
                _filter.PeriodType = (TimePeriod)_cmbPeriodType.SelectedValue;
                // An unchecked toggle stores zero, which fillFromFilter reads back as toggle off;
                // the offset control keeps its last value.
                _filter.TimePeriodOffset = _chkTimeShift.Checked ? _txtTimeShift.Value : TimeSpan.Zero;
                _filter.AllowPartialDataPeriod = _chkAllowPartialPeriod.Checked;
            }
        }

        /// <summary>
        /// Called by Filter after it changed. It updates the UI properties.
        /// </summary>
        protected void fillFromFilter()
        {
            if (_updatingUi > 0)
                return;
            try
            {
                // Keeps each control's change event stopped at controlChanged's guard, so
                // half-filled values are not written back into _filter.
                this._updatingUi++;
                this._cmbPosition.SelectedValue = _filter.DatePosition;
                this._cmbType.SelectedValue = _filter.Function;
                this._txtPeriodMult.Value = _filter.PeriodCount;
                _cmbPeriodType.SelectedValue = _filter.PeriodType;
                // A zero offset turns the toggle off; otherwise, for example, a 90-minute offset
                // turns it on and writes "5400" as the text.
                if (_filter.TimePeriodOffset.TotalSeconds == 0)
                    _chkTimeShift.Checked= false;
                else
                {
                    _chkTimeShift.Checked = true;
                    _txtTimeShift.Text = _filter.TimePeriodOffset.TotalSeconds.ToString();
                }
                _chkAllowPartialPeriod.Checked = _filter.AllowPartialDataPeriod;
            }
            finally
            {
                _updatingUi--;
            }
        }


        private void onShowAdvanced(object sender, EventArgs e)
        {
            _pnlAdvanced.Visible = !_pnlAdvanced.Visible;
        }

        private void onControlChanged(object sender, EventArgs e)
        {
            controlChanged();
        }

        protected void controlChanged()
        {
            if (_updatingUi > 0)
                return;
            
            updateFilter();
            // Raises Validated to tell listeners the filter has changed.
            this.OnValidated(EventArgs.Empty);
        }

        private void _chkTimeShift_CheckedChanged(object sender, EventArgs e)
        {
            // Both toggles use this handler; visibility always follows _chkTimeShift, whichever
            // toggle fired.
            _txtTimeShift.Visible = _chkTimeShift.Checked;
            controlChanged();
        }

        #endregion

        public override string ToString()
        {
            return TranslationManager.Default.t("AggregationFilterConfiguration_Title");
        }
    }
}
