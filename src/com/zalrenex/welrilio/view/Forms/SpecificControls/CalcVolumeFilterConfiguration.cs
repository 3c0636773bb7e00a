/*
 * Edits a volume filter definition through switches, a period multiplier and type, and an advanced
 * panel for date position and a delayed start. Loading goes one way: the Filter setter calls
 * fillFromFilter, which pushes the filter's values into the controls. Editing goes the other way:
 * every control event reaches controlChanged, which copies all controls into the same filter
 * instance through updateFilter and raises Validated. The _updatingUi counter is the shared state
 * that keeps the two directions apart, so loading never writes back into the filter. updateUi sets
 * visibility from the aggregation switch and the _advanced toggle, and getDefaultName builds a
 * display name from the current controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using com.zalrenex.Windows.Forms;
using Net.Miginfocom.Winforms;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    /// <summary>
    /// Configuration de l'aggregatemanipmanager pour le volume
    /// </summary>
    public partial class CalcVolumeFilterConfiguration : UserControl, IFilterConfigurationControl
    {
        /// <summary>
        /// Re-entry counter rather than a flag, so nested update sections stack. Above zero,
        /// controlChanged and fillFromFilter do nothing; it must return to zero after every
        /// section.
        /// </summary>
        protected int _updatingUi = 0;

        // Backgound handling
        protected IOneDataProvider _currentBaseProvider;
       
        /// <summary>
        /// Membre d'accès
        /// </summary>
        protected VolumeFilterDefinition _filter;

        /// <summary>
        /// Set only by the advanced button and read only by updateUi. It starts false, which
        /// matches the advanced panel being hidden in the designer setup.
        /// </summary>
        private bool _advanced = false;

        private System.ComponentModel.IContainer components = null;
        private Label _lblIsInfinite;
        private LookupComboBox _cmbPeriodType;
        private Label label1;
        private SelectAllUpDown _txtPeriodMult;
        private MigLayout migLayout1;
        private MigLayout _pnlAdvanced;
        private CheckBoxToggle _chkTimeShift;
        private Label label2;
        private LookupComboBox _cmbPosition;
        private Label label3;
        private LittleButton littleButton1;
        private TimeControl _txtTimeShift;
        private CheckBoxToggle _chkAllowPartialPeriod;
        private Label label4;
        private CheckBoxToggle _chkIsInfinite;
        private Label _lblIsAggregation;
        private CheckBoxToggle _chkIsAggregation;

        /// <summary>
        /// Constructeur
        /// </summary>
        public CalcVolumeFilterConfiguration()
        {
            // Held above zero while the designer code and translations run, so their change events
            // do not reach a filter that does not exist yet.
            _updatingUi++;
            // Creates the controls and wires the handlers for the switches, the period type and
            // the button, so every control field used below exists. The handlers for position,
            // multiplier and time shift are attached further down, and only outside design mode.
            InitializeComponent();

            try
            {
                // In the designer, the translations, combo sources and default filter are all
                // skipped. _filter therefore stays null there, and the null check in updateFilter
                // makes later events do nothing.
                if (!this.DesignMode)
                {
                    // Translate
                    _lblIsInfinite.Text = TranslationManager.Default.t("CalcVolumeFilterConfiguration_Label_InfiniteSumOfVolume");
                    _lblIsAggregation.Text = TranslationManager.Default.t("CalcVolumeFilterConfiguration_Label_SumOnAPeriod");

                    _chkIsInfinite.OnText = TranslationManager.Default.t("Base_yes");
                    _chkIsInfinite.OffText = TranslationManager.Default.t("Base_no");

                    _chkIsAggregation.OnText = TranslationManager.Default.t("Base_yes");
                    _chkIsAggregation.OffText = TranslationManager.Default.t("Base_no");

                    label1.Text = TranslationManager.Default.t("AggregationFilterConfiguration_Periodicity");
                    label2.Text = TranslationManager.Default.t("AggregationFilterConfiguration_Position");
                    label3.Text = TranslationManager.Default.t("AggregationFilterConfiguration_Postponed");
                    label4.Text = TranslationManager.Default.t("AggregationFilterConfiguration_AllowPartial");

                    littleButton1.Text = TranslationManager.Default.t("VSensorParams_Advanced_Button");

                    _chkTimeShift.OnText = TranslationManager.Default.t("Base_On");
                    _chkTimeShift.OffText = TranslationManager.Default.t("Base_Off");

                    _chkAllowPartialPeriod.OnText = TranslationManager.Default.t("Base_On");
                    _chkAllowPartialPeriod.OffText = TranslationManager.Default.t("Base_Off");
                    // The partial-period switch and its label stay hidden. updateFilter and
                    // fillFromFilter always treat partial periods as allowed.
                    _chkAllowPartialPeriod.Visible = false;
                    label4.Visible = false;

                    // Combo Fill
                    _cmbPeriodType.DataSource = TimePeriodUtilities.TimePeriodTranslate();
                    _cmbPeriodType.DisplayMember = "Translation";
                    _cmbPeriodType.ValueMember = "Value";

                    // The items carry PeriodDatePosition values, so updateFilter can cast
                    // SelectedValue straight back to that enum.
                    _cmbPosition.DataSource = TranslationManager.Default.getEnumTranslatedValues(typeof(PeriodDatePosition));
                    _cmbPosition.DisplayMember = "Translation";
                    _cmbPosition.ValueMember = "Value";

                    _cmbPosition.SelectedValueChanged += new EventHandler(_cmbPosition_SelectedValueChanged);

                    _txtPeriodMult.ValueChanged += new EventHandler(_txtPeriodMult_ValueChanged);

                    _txtTimeShift.ValueChanged += new EventHandler(_txtTimeShift_ValueChanged);
                    // The time control is only shown when the delayed start switch is on.
                    _txtTimeShift.Visible = _chkTimeShift.Checked;
                }
            }
            finally
            {
                // Runs even if a translation lookup throws, so the counter cannot stay above zero
                // and silence every later edit.
                _updatingUi--;
            }

            if (!this.DesignMode)
            {
                // Assigning the filter only after the counter is back to zero matters:
                // fillFromFilter returns early while _updatingUi is above zero, so doing this
                // inside the try block would leave the controls unfilled.
                Filter = createFilter();
            }
        }

        /// <summary>
        /// Fires whether or not the delayed start switch is on. updateFilter writes the time value
        /// only when the switch is checked, and zero otherwise.
        /// </summary>
        void _txtTimeShift_ValueChanged(object sender, EventArgs e)
        {
            controlChanged();
        }

        /// <summary>
        /// Actualise l'état graphique
        /// </summary>
        public void updateUi()
        {
            // The aggregation switch and its label stay visible. Only the period row and the
            // advanced button follow the switch.
            label1.Visible = _chkIsAggregation.Checked;
            _txtPeriodMult.Visible = _chkIsAggregation.Checked;
            _cmbPeriodType.Visible = _chkIsAggregation.Checked;
            littleButton1.Visible = _chkIsAggregation.Checked;
            // The advanced panel needs both the period sum switched on and the advanced toggle.
            // The toggle keeps its state while the period sum is off.
            _pnlAdvanced.Visible = _chkIsAggregation.Checked && _advanced;
        }
        
        /// <summary>
        /// positionne la donnée de base
        /// </summary>
        /// <param name="iOneDataProvider">provider</param>
        public void setBaseProvider(IOneDataProvider iOneDataProvider)
        {
            // Only stores the reference. Neither the controls nor the filter are touched.
            _currentBaseProvider = iOneDataProvider;
        }

        void _txtPeriodMult_ValueChanged(object sender, EventArgs e)
        {
            // The multiplier shares the period type's handler, so changing either one goes through
            // the same path.
            this._cmbPeriodType_SelectedIndexChanged(sender, e);
        }

        void _cmbPosition_SelectedValueChanged(object sender, EventArgs e)
        {
            controlChanged();
        }

        void _cmbPeriodType_SelectedIndexChanged(object sender, EventArgs e)
        {
            controlChanged();
        }

        /// <summary>
        /// Visibility is refreshed before the filter is written. The infinite state also decides
        /// whether getDefaultName adds its suffix.
        /// </summary>
        void _chkIsInfinite_CheckedChanged(object sender, EventArgs e)
        {
            updateUi();
            controlChanged();
        }
        
#region /* ----- IFilterConfigurationControl -----  */

        /// <summary>
        /// Créateur de filtre
        /// </summary>
        /// <returns></returns>
        public IFilterDefinition createFilter()
        {
            // Returns a new instance on each call. Because it differs from the current filter,
            // assigning it through Filter passes the setter's check and loads its defaults into
            // the controls.
            return new VolumeFilterDefinition();
        }


        /// <summary>
        /// Retourne un nom de filtre à base du nom du -filtre sans unité
        /// </summary>
        /// <param name="baseMeasureName">nom sans unité</param>
        /// <returns>nom du filtre</returns>
        public string getDefaultName(string baseMeasureName)
        {
            // Builds the name from the translated filter name and then appends the period and
            // infinite parts. For example, with a multiplier of 2 and a day period, the aggregate
            // format receives 2 and the period text for 2 days. baseMeasureName is not used.
            string t = ToString();
            if (_chkIsAggregation.Checked)
            {
                // Needs a selected period type, since SelectedValue is unboxed to TimePeriod. The
                // decimal multiplier is truncated to int for the period text.
                t += " " + string.Format(TranslationManager.Default.t("CalcVolumeFilterConfiguration_DefaultName_Aggregate"), _txtPeriodMult.Value, TimePeriodUtilities.toString((TimePeriod)_cmbPeriodType.SelectedValue, (int)_txtPeriodMult.Value));
            }
            // Checked independently of the aggregation switch, so a name can carry both the period
            // part and the infinite suffix.
            if (_chkIsInfinite.Checked)
            {
                t += " (" + TranslationManager.Default.t("CalcVolumeFilterConfiguration_DefaultName_Infinite") + ")";
            }
            return t;

        }

        /// <summary>
        /// Membre d'accès au filtre défini par la UI. 
        /// </summary>
        public IFilterDefinition Filter
        {
            get
            {
                // Returns the live instance that updateFilter changes in place, so code holding
                // this reference sees each edit without reading the property again.
                return _filter;
            }
            set
            {
                // Assigning the same instance again does nothing, so the UI is not refreshed from
                // it. Any filter that is not a VolumeFilterDefinition, including null, is ignored
                // and the current filter is kept.
                if (value != _filter && canConfigureFilter(value))
                {
                    // canConfigureFilter has just checked the type, so this cast cannot throw.
                    _filter = (VolumeFilterDefinition)value;
                    // fillFromFilter raises the counter itself, so loading a filter does not raise
                    // Validated.
                    fillFromFilter();
                }
            }
        }

        /// <summary>
        /// Indique si le filtre peut se configurer via l'UI
        /// </summary>
        /// <param name="filter">filtre</param>
        /// <returns></returns>
        public bool canConfigureFilter(IFilterDefinition filter)
        {
            // The "is" test already rejects null, so this returns false for null.
            return filter != null && filter is VolumeFilterDefinition;
        }

        /// <summary>
        /// Transfer les contrôles au filtre
        /// </summary>
        protected void updateFilter()
        {
            // _filter is null in design mode and before the constructor assigns the default
            // filter. In both cases the controls are not copied anywhere.
            if (_filter != null)
            {

                _filter.IsAggregation = _chkIsAggregation.Checked;
                _filter.IsInfinite = _chkIsInfinite.Checked;
                // Both combos need a selection here, because a null SelectedValue cannot be
                // unboxed to an enum.
                _filter.Aggregation.DatePosition = (PeriodDatePosition)_cmbPosition.SelectedValue;
                // The function is always forced to SUM and partial periods are always allowed,
                // whatever the controls show.
                _filter.Aggregation.Function = AggregationFilterDefinition.AggregationFunction.SUM;
                // The up-down value is a decimal with a designer minimum of 1. The int cast drops
                // any fraction, so 2.0 becomes 2.
                _filter.Aggregation.PeriodCount = (int)_txtPeriodMult.Value;
                _filter.Aggregation.PeriodType = (TimePeriod)_cmbPeriodType.SelectedValue;
                // A switched-off delayed start is stored as TimeSpan.Zero, which fillFromFilter
                // reads back as the switch off, so the round trip is stable. A switched-on shift
                // of zero is also read back as off.
                _filter.Aggregation.TimePeriodOffset = _chkTimeShift.Checked ? _txtTimeShift.Value : TimeSpan.Zero;
                _filter.Aggregation.AllowPartialDataPeriod = true;
            }
        }

        /// <summary>
        /// Met l'UI à jour en fonction du filtre
        /// </summary>
        protected void fillFromFilter()
        {
            // Re-entry guard. Setting the check boxes and combos below raises their change events,
            // and the counter makes controlChanged ignore them, so loading a filter never writes
            // the half-loaded UI back into it.
            if (_updatingUi > 0) return;
            try
            {
                // Incremented inside the try, so the finally always balances it, even if a cast or
                // a SelectedValue assignment throws.
                _updatingUi++;

                // The switches are set first. Their CheckedChanged handlers still run updateUi,
                // but controlChanged returns at once while the counter is raised.
                _chkIsAggregation.Checked = _filter.IsAggregation;
                _chkIsInfinite.Checked = _filter.IsInfinite;

                _cmbPosition.SelectedValue = _filter.Aggregation.DatePosition;
                _txtPeriodMult.Value = _filter.Aggregation.PeriodCount;
                _cmbPeriodType.SelectedValue = _filter.Aggregation.PeriodType;

                // An offset of exactly zero is shown as the delayed start switched off. Any other
                // offset turns the switch on and loads its value.
                if (_filter.Aggregation.TimePeriodOffset.TotalSeconds == 0)
                {
                    // The time control keeps whatever text it had. The switch's handler hides it,
                    // and updateFilter ignores it while the switch is off.
                    _chkTimeShift.Checked = false;
                }
                else
                {
                    _chkTimeShift.Checked = true;
                    // The offset is passed to the time control as a count of seconds in text, e.g.
                    // a 90-minute offset becomes "5400".
                    _txtTimeShift.Text = _filter.Aggregation.TimePeriodOffset.TotalSeconds.ToString();
                }
                // This hidden switch is wired to the time-shift handler, so changing it only syncs
                // the time control's visibility with the delayed start switch. controlChanged
                // returns early here.
                _chkAllowPartialPeriod.Checked = true;

                // Called explicitly because CheckedChanged fires only on an actual change. If the
                // loaded switches already matched the controls, visibility would otherwise not be
                // refreshed.
                updateUi();
            }
            finally
            {
                _updatingUi--;
            }
        }

#endregion

        private void littleButton1_Click(object sender, EventArgs e)
        {
            // This toggles only the visibility of the advanced panel and does not change the
            // filter.
            _advanced = !_advanced;
            updateUi();
        }

        /// <summary>
        /// Reprend les contrôles sous forme de datasetManipmanager
        /// </summary>
        protected void controlChanged()
        {
            // Every control event funnels here. The UI is copied into the filter, then Validated
            // is raised so the owner can react to the new settings.
            if (_updatingUi > 0) return;
            updateFilter();
            OnValidated(EventArgs.Empty);
        }

        /// <summary>
        /// Visibility is updated before the guard in controlChanged, so it follows the switch even
        /// while a filter is being loaded.
        /// </summary>
        private void _chkTimeShift_CheckedChanged(object sender, EventArgs e)
        {
            _txtTimeShift.Visible = _chkTimeShift.Checked;
            controlChanged();
        }

        /// <summary>
        /// Renvoie une chaine
        /// </summary>
        public override string ToString()
        {
            // This text is also the first part of the name that getDefaultName returns.
            return TranslationManager.Default.t("CalculatedVolumeFilter_name");
        }

        /// <summary>
        /// Same order as the infinite switch: visibility first, then the filter is written and
        /// Validated is raised.
        /// </summary>
        private void _chkIsAggregation_CheckedChanged(object sender, EventArgs e)
        {
            updateUi();
            controlChanged();
        }

        /// <summary>
        /// Libère les ressources utilisées.
        /// </summary>
        /// <param name="disposing">true si les ressources managées doivent être supprimées</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only when called with disposing true and when it holds a
            // container.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds two nested MigLayout panels. The docked outer panel holds the switches, the
        /// period row and the advanced button, and _pnlAdvanced holds the position, delayed start
        /// and partial-period rows. Layout is suspended for the whole setup and resumed at the end.
        /// Both decimal arrays on the multiplier encode 1, so its minimum and starting value are
        /// both 1.
        /// </summary>
        private void InitializeComponent()
        {
            this._lblIsInfinite = new System.Windows.Forms.Label();
            this._cmbPeriodType = new com.zalrenex.Windows.Forms.LookupComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this._txtPeriodMult = new com.zalrenex.Windows.Forms.SelectAllUpDown();
            this.migLayout1 = new Net.Miginfocom.Winforms.MigLayout();
            this.littleButton1 = new LittleButton();
            this._pnlAdvanced = new Net.Miginfocom.Winforms.MigLayout();
            this._txtTimeShift = new TimeControl();
            this._chkAllowPartialPeriod = new CheckBoxToggle();
            this._chkTimeShift = new CheckBoxToggle();
            this.label2 = new System.Windows.Forms.Label();
            this._cmbPosition = new com.zalrenex.Windows.Forms.LookupComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this._chkIsInfinite = new CheckBoxToggle();
            this._lblIsAggregation = new System.Windows.Forms.Label();
            this._chkIsAggregation = new CheckBoxToggle();
            ((System.ComponentModel.ISupportInitialize)(this._txtPeriodMult)).BeginInit();
            this.migLayout1.SuspendLayout();
            this._pnlAdvanced.SuspendLayout();
            this.SuspendLayout();
            // 
            // _lblIsInfinite
            // 
            this._lblIsInfinite.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblIsInfinite, "cell 0 0, gaptop 6");
            this._lblIsInfinite.Location = new System.Drawing.Point(3, 6);
            this._lblIsInfinite.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblIsInfinite.Name = "_lblIsInfinite";
            this._lblIsInfinite.Size = new System.Drawing.Size(97, 18);
            this._lblIsInfinite.TabIndex = 1;
            this._lblIsInfinite.Text = "Infinite volume sum";
            // 
            // _cmbPeriodType
            // 
            this._cmbPeriodType.AllowTypeAllSymbols = false;
            this._cmbPeriodType.AutoSizeDropDown = true;
            this._cmbPeriodType.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            this._cmbPeriodType.ChangedBackColor = System.Drawing.Color.FromArgb(255, 224, 192);
            this.migLayout1.SetControlConstraints(this._cmbPeriodType, "cell 4 1");
            this._cmbPeriodType.DropDownWidth = 10;
            this._cmbPeriodType.FocusBackColor = System.Drawing.Color.FromArgb(230, 230, 255);
            this._cmbPeriodType.FormattingEnabled = true;
            this._cmbPeriodType.ImageList = null;
            this._cmbPeriodType.Location = new System.Drawing.Point(250, 27);
            this._cmbPeriodType.MinimumSize = new System.Drawing.Size(121, 0);
            this._cmbPeriodType.Name = "_cmbPeriodType";
            this._cmbPeriodType.Size = new System.Drawing.Size(121, 21);
            this._cmbPeriodType.TabIndex = 9;
            this._cmbPeriodType.WriteValueOnItemChanged = true;
            this._cmbPeriodType.SelectedIndexChanged += new System.EventHandler(this._cmbPeriodType_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.migLayout1.SetControlConstraints(this.label1, "cell 2 1, gaptop 6");
            this.label1.Location = new System.Drawing.Point(155, 30);
            this.label1.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(43, 21);
            this.label1.TabIndex = 10;
            this.label1.Text = "Période";
            // 
            // _txtPeriodMult
            // 
            this.migLayout1.SetControlConstraints(this._txtPeriodMult, "cell 3 1");
            this._txtPeriodMult.InterceptArrowKeys = false;
            this._txtPeriodMult.Location = new System.Drawing.Point(204, 27);
            this._txtPeriodMult.MaximumSize = new System.Drawing.Size(40, 0);
            this._txtPeriodMult.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._txtPeriodMult.Name = "_txtPeriodMult";
            this._txtPeriodMult.SelectionLength = 0;
            this._txtPeriodMult.SelectionStart = 0;
            this._txtPeriodMult.Size = new System.Drawing.Size(40, 20);
            this._txtPeriodMult.TabIndex = 11;
            this._txtPeriodMult.ValidateOnTyping = false;
            this._txtPeriodMult.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // migLayout1
            // 
            this.migLayout1.BorderColor = System.Drawing.Color.Black;
            this.migLayout1.BorderSize = 1;
            this.migLayout1.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
            this.migLayout1.ColumnConstraints = "[para]0[min!,fill]10[para]0[fill,min][min!, fill][grow, fill]";
            this.migLayout1.Controls.Add(this._chkIsAggregation);
            this.migLayout1.Controls.Add(this._chkIsInfinite);
            this.migLayout1.Controls.Add(this.littleButton1);
            this.migLayout1.Controls.Add(this._pnlAdvanced);
            this.migLayout1.Controls.Add(this._cmbPeriodType);
            this.migLayout1.Controls.Add(this._lblIsAggregation);
            this.migLayout1.Controls.Add(this._lblIsInfinite);
            this.migLayout1.Controls.Add(this.label1);
            this.migLayout1.Controls.Add(this._txtPeriodMult);
            this.migLayout1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.migLayout1.LayoutConstraints = "hidemode 1,gap 0,ins 0";
            this.migLayout1.Location = new System.Drawing.Point(0, 0);
            this.migLayout1.MinimumSize = new System.Drawing.Size(392, 156);
            this.migLayout1.Name = "migLayout1";
            this.migLayout1.RowConstraints = "[al top,min!]0";
            this.migLayout1.Size = new System.Drawing.Size(502, 161);
            this.migLayout1.TabIndex = 13;
            // 
            // littleButton1
            // 
            this.littleButton1.AutoSize = true;
            this.littleButton1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.migLayout1.SetControlConstraints(this.littleButton1, "cell 0 3, wrap 0, span");
            this.littleButton1.Dock = System.Windows.Forms.DockStyle.Top;
            this.littleButton1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.littleButton1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.littleButton1.Location = new System.Drawing.Point(3, 54);
            this.littleButton1.MaximumSize = new System.Drawing.Size(0, 14);
            this.littleButton1.Name = "littleButton1";
            this.littleButton1.Size = new System.Drawing.Size(116, 14);
            this.littleButton1.TabIndex = 15;
            this.littleButton1.Text = "Paramètres avancés";
            this.littleButton1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.littleButton1.UseVisualStyleBackColor = true;
            this.littleButton1.Click += new System.EventHandler(this.littleButton1_Click);
            // 
            // _pnlAdvanced
            // 
            this._pnlAdvanced.AutoSize = true;
            this._pnlAdvanced.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._pnlAdvanced.BorderColor = System.Drawing.Color.Black;
            this._pnlAdvanced.BorderSize = 1;
            this._pnlAdvanced.BorderStyle = System.Windows.Forms.ButtonBorderStyle.Dotted;
            this._pnlAdvanced.ColumnConstraints = "[para]0[para][min!][grow, fill]";
            this.migLayout1.SetControlConstraints(this._pnlAdvanced, "cell 0 4, growx,shrinky, wrap 0,span");
            this._pnlAdvanced.Controls.Add(this._txtTimeShift);
            this._pnlAdvanced.Controls.Add(this._chkAllowPartialPeriod);
            this._pnlAdvanced.Controls.Add(this._chkTimeShift);
            this._pnlAdvanced.Controls.Add(this.label2);
            this._pnlAdvanced.Controls.Add(this._cmbPosition);
            this._pnlAdvanced.Controls.Add(this.label4);
            this._pnlAdvanced.Controls.Add(this.label3);
            this._pnlAdvanced.LayoutConstraints = "hidemode 1,ins 0";
            this._pnlAdvanced.Location = new System.Drawing.Point(3, 74);
            this._pnlAdvanced.MinimumSize = new System.Drawing.Size(386, 79);
            this._pnlAdvanced.Name = "_pnlAdvanced";
            this._pnlAdvanced.Padding = new System.Windows.Forms.Padding(1);
            this._pnlAdvanced.RowConstraints = "[al top,min!]0";
            this._pnlAdvanced.Size = new System.Drawing.Size(496, 79);
            this._pnlAdvanced.TabIndex = 13;
            this._pnlAdvanced.Visible = false;
            // 
            // _txtTimeShift
            // 
            this._txtTimeShift.AutoSize = true;
            this._txtTimeShift.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._txtTimeShift.BorderColor = System.Drawing.Color.Black;
            this._txtTimeShift.BorderSize = 1;
            this._txtTimeShift.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
            this._txtTimeShift.ColumnConstraints = "[al left,min!]0";
            this._pnlAdvanced.SetControlConstraints(this._txtTimeShift, "cell 2 1");
            this._txtTimeShift.FixedDays = -1;
            this._txtTimeShift.FixedHours = -1;
            this._txtTimeShift.FixedMinutes = -1;
            this._txtTimeShift.FixedSeconds = 0;
            this._txtTimeShift.LayoutConstraints = "hidemode 1,gap 0,ins 0, nocache, flowx";
            this._txtTimeShift.Location = new System.Drawing.Point(204, 31);
            this._txtTimeShift.MaximumValue = -1;
            this._txtTimeShift.MinimumSize = new System.Drawing.Size(174, 19);
            this._txtTimeShift.MinimumValue = 0;
            this._txtTimeShift.Name = "_txtTimeShift";
            this._txtTimeShift.RowConstraints = "[al top, min!]0";
            this._txtTimeShift.Size = new System.Drawing.Size(174, 19);
            this._txtTimeShift.TabIndex = 14;
            this._txtTimeShift.Text = "-1";
            // 
            // _chkAllowPartialPeriod
            // 
            this._chkAllowPartialPeriod.AutoSize = true;
            this._chkAllowPartialPeriod.BorderColor = System.Drawing.SystemColors.ControlText;
            this._chkAllowPartialPeriod.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
            this._chkAllowPartialPeriod.BorderColorHover = System.Drawing.SystemColors.Highlight;
            this._pnlAdvanced.SetControlConstraints(this._chkAllowPartialPeriod, "cell 1 2");
            this._chkAllowPartialPeriod.ForeColorOff = System.Drawing.SystemColors.ControlText;
            this._chkAllowPartialPeriod.Location = new System.Drawing.Point(161, 56);
            this._chkAllowPartialPeriod.Name = "_chkAllowPartialPeriod";
            this._chkAllowPartialPeriod.OffColor = System.Drawing.Color.Silver;
            this._chkAllowPartialPeriod.OnColor = System.Drawing.Color.LimeGreen;
            this._chkAllowPartialPeriod.Size = new System.Drawing.Size(33, 19);
            this._chkAllowPartialPeriod.TabIndex = 13;
            this._chkAllowPartialPeriod.Text = "Off";
            this._chkAllowPartialPeriod.UseSelectable = true;
            this._chkAllowPartialPeriod.UseVisualStyleBackColor = true;
            this._chkAllowPartialPeriod.CheckedChanged += new System.EventHandler(this._chkTimeShift_CheckedChanged);
            // 
            // _chkTimeShift
            // 
            this._chkTimeShift.AutoSize = true;
            this._chkTimeShift.BorderColor = System.Drawing.SystemColors.ControlText;
            this._chkTimeShift.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
            this._chkTimeShift.BorderColorHover = System.Drawing.SystemColors.Highlight;
            this._pnlAdvanced.SetControlConstraints(this._chkTimeShift, "cell 1 1");
            this._chkTimeShift.ForeColorOff = System.Drawing.SystemColors.ControlText;
            this._chkTimeShift.Location = new System.Drawing.Point(161, 31);
            this._chkTimeShift.Name = "_chkTimeShift";
            this._chkTimeShift.OffColor = System.Drawing.Color.Silver;
            this._chkTimeShift.OnColor = System.Drawing.Color.LimeGreen;
            this._chkTimeShift.Size = new System.Drawing.Size(33, 19);
            this._chkTimeShift.TabIndex = 13;
            this._chkTimeShift.Text = "Off";
            this._chkTimeShift.UseSelectable = true;
            this._chkTimeShift.UseVisualStyleBackColor = true;
            this._chkTimeShift.CheckedChanged += new System.EventHandler(this._chkTimeShift_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this._pnlAdvanced.SetControlConstraints(this.label2, "cell 0 0, gaptop 6");
            this.label2.Location = new System.Drawing.Point(4, 7);
            this.label2.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.label2.Name = "label2";
            this.label2.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
            this.label2.Size = new System.Drawing.Size(44, 21);
            this.label2.TabIndex = 1;
            this.label2.Text = "Position";
            // 
            // _cmbPosition
            // 
            this._cmbPosition.AllowTypeAllSymbols = false;
            this._cmbPosition.AutoSizeDropDown = true;
            this._cmbPosition.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            this._cmbPosition.ChangedBackColor = System.Drawing.Color.FromArgb(255, 224, 192);
            this._pnlAdvanced.SetControlConstraints(this._cmbPosition, "cell 1 0,span");
            this._cmbPosition.DropDownWidth = 10;
            this._cmbPosition.FocusBackColor = System.Drawing.Color.FromArgb(230, 230, 255);
            this._cmbPosition.FormattingEnabled = true;
            this._cmbPosition.ImageList = null;
            this._cmbPosition.Location = new System.Drawing.Point(161, 4);
            this._cmbPosition.MinimumSize = new System.Drawing.Size(121, 0);
            this._cmbPosition.Name = "_cmbPosition";
            this._cmbPosition.Size = new System.Drawing.Size(121, 21);
            this._cmbPosition.TabIndex = 12;
            this._cmbPosition.WriteValueOnItemChanged = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this._pnlAdvanced.SetControlConstraints(this.label4, "cell 0 2, gaptop 6");
            this.label4.Location = new System.Drawing.Point(4, 59);
            this.label4.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.label4.Name = "label4";
            this.label4.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
            this.label4.Size = new System.Drawing.Size(151, 19);
            this.label4.TabIndex = 10;
            this.label4.Text = "Autoriser les périodes partielles";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this._pnlAdvanced.SetControlConstraints(this.label3, "cell 0 1, gaptop 6");
            this.label3.Location = new System.Drawing.Point(4, 28);
            this.label3.Name = "label3";
            this.label3.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
            this.label3.Size = new System.Drawing.Size(68, 25);
            this.label3.TabIndex = 10;
            this.label3.Text = "Début différé";
            // 
            // _chkIsInfinite
            // 
            this._chkIsInfinite.AutoSize = true;
            this._chkIsInfinite.BorderColor = System.Drawing.SystemColors.ControlText;
            this._chkIsInfinite.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
            this._chkIsInfinite.BorderColorHover = System.Drawing.SystemColors.Highlight;
            this.migLayout1.SetControlConstraints(this._chkIsInfinite, "cell 1 0");
            this._chkIsInfinite.ForeColorOff = System.Drawing.SystemColors.ControlText;
            this._chkIsInfinite.Location = new System.Drawing.Point(106, 3);
            this._chkIsInfinite.Name = "_chkIsInfinite";
            this._chkIsInfinite.OffColor = System.Drawing.Color.Silver;
            this._chkIsInfinite.OnColor = System.Drawing.Color.LimeGreen;
            this._chkIsInfinite.Size = new System.Drawing.Size(33, 18);
            this._chkIsInfinite.TabIndex = 16;
            this._chkIsInfinite.Text = "Off";
            this._chkIsInfinite.UseSelectable = true;
            this._chkIsInfinite.UseVisualStyleBackColor = true;
            this._chkIsInfinite.CheckedChanged += new System.EventHandler(this._chkIsInfinite_CheckedChanged);
            // 
            // _lblIsAggregation
            // 
            this._lblIsAggregation.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblIsAggregation, "cell 0 1");
            this._lblIsAggregation.Location = new System.Drawing.Point(3, 30);
            this._lblIsAggregation.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this._lblIsAggregation.Name = "_lblIsAggregation";
            this._lblIsAggregation.Size = new System.Drawing.Size(84, 21);
            this._lblIsAggregation.TabIndex = 1;
            this._lblIsAggregation.Text = "Sum on a period";
            // 
            // _chkIsAggregation
            // 
            this._chkIsAggregation.AutoSize = true;
            this._chkIsAggregation.BorderColor = System.Drawing.SystemColors.ControlText;
            this._chkIsAggregation.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
            this._chkIsAggregation.BorderColorHover = System.Drawing.SystemColors.Highlight;
            this.migLayout1.SetControlConstraints(this._chkIsAggregation, "cell 1 1");
            this._chkIsAggregation.ForeColorOff = System.Drawing.SystemColors.ControlText;
            this._chkIsAggregation.Location = new System.Drawing.Point(106, 27);
            this._chkIsAggregation.Name = "_chkIsAggregation";
            this._chkIsAggregation.OffColor = System.Drawing.Color.Silver;
            this._chkIsAggregation.OnColor = System.Drawing.Color.LimeGreen;
            this._chkIsAggregation.Size = new System.Drawing.Size(33, 21);
            this._chkIsAggregation.TabIndex = 16;
            this._chkIsAggregation.Text = "Off";
            this._chkIsAggregation.UseSelectable = true;
            this._chkIsAggregation.UseVisualStyleBackColor = true;
            this._chkIsAggregation.CheckedChanged += new System.EventHandler(this._chkIsAggregation_CheckedChanged);
            // 
            // CalcVolumeFilterConfiguration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.migLayout1);
            this.Name = "CalcVolumeFilterConfiguration";
            this.Size = new System.Drawing.Size(502, 161);
            ((System.ComponentModel.ISupportInitialize)(this._txtPeriodMult)).EndInit();
            this.migLayout1.ResumeLayout(false);
            this.migLayout1.PerformLayout();
            this._pnlAdvanced.ResumeLayout(false);
            this._pnlAdvanced.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
