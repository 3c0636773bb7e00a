/*
 * Edits one cron schedule line through a single WinForms row. The row holds a combo of interval
 * choices in minutes, where fractions below 1 stand for a seconds step in hundredths and -1 for
 * free text. Beside it sit boxes for a fixed second, minute and hour, an optional hour range and a
 * weekday popup. The Text getter builds a tab-separated line from these, and the setter parses a
 * line with CronLine.parseLine, fills the same boxes and picks the nearest interval, falling back
 * to free text when the line does not fit them. updateVisibility decides which parts show and runs
 * after binding, parsing and each selection change. A loading counter keeps programmatic edits
 * from raising TextChanged and ValueChanged, while forced second, minute and hour values pin those
 * fields and override typed ones.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using com.zalrenex.welrilio.view.Properties;
using com.zalrenex.Windows.Forms;
using Net.Miginfocom.Winforms;
using com.zalrenex.parser;
using com.zalrenex.units;
using Localizer;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Controller for adding a cron to plan an action
    /// </summary>
    public partial class SimpleCronTime : MigLayout, ICronTimeControl, IAdvancedControl
    {
        #region Private Field

        /// <summary>
        /// When non-null, getBaseValue reports -1 whatever the combo holds.
        /// </summary>
        private string _specialValue = null;
        /// <summary>
        /// While above zero, OnValueChanged returns without raising any event.
        /// </summary>
        private int _isloading = 0;
        /// <summary>
        /// When false, the weekday and hour-range parts are hidden and written as "*".
        /// </summary>
        private bool _canBeComplexCron = true;
        /// <summary>
        /// Null lets the user edit the minute. A value pins it, and Text writes that value instead
        /// of the box.
        /// </summary>
        private int? _forcedMinutes = null;
        /// <summary>
        /// Null lets the user edit the hour. A value pins it for daily and multi-day lines.
        /// </summary>
        private int? _forcedHours = null;
        /// <summary>
        /// Starts at 0, so until setForcedSeconds(null) is called the second box stays hidden and
        /// Text writes second 0.
        /// </summary>
        private int? _forcedSeconds = 0;
        /// <summary>
        /// Holds the last parse result, null included. The getter returns it only when the combo
        /// has no items.
        /// </summary>
        private CronLine _currentValue = null;
        /// <summary>
        /// The caller's list without the -1 sentinel, kept so it can be rebound with the sentinel
        /// in front.
        /// </summary>
        private double[] _possibleValues;
        private Localizer.Localizer _localizer;
        /// <summary>
        /// Set by the Text setter when a line cannot be shown by the simple boxes. From then on the
        /// -1 choice is allowed.
        /// </summary>
        private bool _hasSpecialValue = false;

        private LookupComboBox _cmbMainChoice;
        private SelectAllTextBox _txtSpecial;

        private Label _lblAt;
        private Label _lblBetween;
        private SelectAllTextBox _txtHour;
        private Label _lblHour;
        private Label _lblHourUnit;
        private Label _lblHourBetweenUnit;
        private SelectAllTextBox _txtHourBetween1;
        private SelectAllTextBox _txtHourBetween2;
        private Label _lblHour2And;
        private SelectAllTextBox _txtMinute;
        private Label _lblMinute;
        private Label _lblMinuteUnit;

        private SelectAllTextBox _txtSecond;
        private Label _lblSecond;
        private Label _lblSecondUnit;

        private Button _btnShowWeek;
        private CheckBox _btnShowHoursBetween;

        private CronWeekPopup _weekPopup;
        private System.Windows.Forms.Label _lblWeekInfo;

        /// <summary>
        /// Text representing range of hours
        /// </summary>
        private string _txtHourBetween1LastValidValue = "0";
        private string _txtHourBetween2LastValidValue = "23";
        /// <summary>
        /// True once -1 has been bound at index 0. The setter then treats index 1 as the first real
        /// choice.
        /// </summary>
        private bool possibleHasSpecial = false;
        /// <summary>
        /// Written by updateVisibility and read by getHourBetween, so the range part follows the
        /// current layout.
        /// </summary>
        protected bool _canSeeHoursBetween = false;

        #endregion Private Field

        #region Public Event

        /// <summary>
        /// Raised when value changes
        /// </summary>
        public event EventHandler ValueChanged;
        #endregion Public Event

        /// <summary>
        /// Selects the first item whose value is at least baseValue, so a parsed interval rounds up
        /// to the nearest listed choice. If every item is smaller, the selection is left unchanged.
        /// </summary>
        public void setValue(double baseValue)
        {
            for (int i = 0; i < _cmbMainChoice.Items.Count; i++)
            {
                // The cast relies on the items being the TranslatedValue<double> entries that
                // setPossibleValues binds.
                if (baseValue <= ((TranslatedValue<double>)_cmbMainChoice.Items [i]).Value)
                {
                    _cmbMainChoice.SelectedIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the chosen interval in minutes: 0 when nothing is bound or the selection is not
        /// a double. The Text getter and updateVisibility branch on this number.
        /// </summary>
        public double getBaseValue()
        {
            if (_cmbMainChoice.DataSource == null)
            {
                return 0;
            }
            // -1 marks the free-text choice, matching the sentinel that setPossibleValues puts
            // first in the list.
            if (_specialValue != null)
            {
                return -1;
            }

            object v = (_cmbMainChoice.SelectedValue);

            // A null SelectedValue, as when nothing is selected, falls through to 0.
            if (v is double)
            {
                return (double)v;
            }
            return 0;
        }

        #region UI Controls

        public void setForcedSeconds(int? forcedSeconds)
        {
            // A counter rather than a flag, so that nested loading sections only re-enable change
            // events when the outermost one ends.
            _isloading++;
            _forcedSeconds = forcedSeconds;
            if (forcedSeconds.HasValue)
            {
                // Kept in 0..59. A negative input such as -5 becomes 5.
                _forcedSeconds = Math.Abs(forcedSeconds.Value % 60);
            }

            if (hasForcedSeconds())
            {
                // The second label is kept hidden by updateVisibility, and Text reads the forced
                // value directly rather than the box.
                _txtSecond.Text = _lblSecond.Text = _forcedSeconds.Value.ToString();
            }

            _isloading--;
        }

        public bool hasForcedSeconds()
        {
            return _forcedSeconds.HasValue;
        }

        public int? getForcedSeconds()
        {
            return _forcedSeconds;
        }

        /// <summary>
        /// Normalised like setForcedSeconds, so 75 becomes 15.
        /// </summary>
        public void setForcedMinutes(int? forcedMinutes)
        {
            _isloading++;
            _forcedMinutes = forcedMinutes;
            if (forcedMinutes.HasValue)
            {
                _forcedMinutes = Math.Abs(forcedMinutes.Value % 60);
            }

            if (hasForcedMinutes())
            {
                // Both box and label take the value, because updateVisibility shows the label
                // instead of the box whenever the minute is forced.
                _txtMinute.Text = _lblMinute.Text = _forcedMinutes.Value.ToString();
            }

            _isloading--;
        }

        public bool hasForcedMinutes()
        {
            return _forcedMinutes.HasValue;
        }

        public int? getForcedMinutes()
        {
            return _forcedMinutes;
        }

        /// <summary>
        /// Unlike seconds and minutes, the hour is stored as given without wrapping, so 25 stays 25
        /// and is written as such into daily lines.
        /// </summary>
        public void setForcedHours(int? forcedHours)
        {
            _isloading++;
            _forcedHours = forcedHours;
            if (hasForcedHours())
            {
                _txtHour.Text = _lblHour.Text = _forcedHours.Value.ToString();
            }

            _isloading--;
        }

        public bool hasForcedHours()
        {
            return _forcedHours.HasValue;
        }

        public int? getForcedHours()
        {
            return _forcedHours;
        }

        #endregion UI Controls

        #region Configuration

        public bool getCanBeComplexCron()
        {
            return _canBeComplexCron;
        }

        /// <summary>
        /// getWeekElement, setWeekElement and getHourBetween read this at once. Which controls show
        /// only changes at the next updateVisibility, run by setPossibleValues, the Text setter or
        /// a selection change.
        /// </summary>
        public void setCanBeComplexCron(bool canBeComplex)
        {
            _canBeComplexCron = canBeComplex;
        }

        #endregion Configuration

        #region Interface
        public void setLocalizer(Localizer.Localizer localizer)
        {
        }

        #endregion Interface
        public void setPossibleValues(double[] values)
        {
            // The combo may only be bound on the UI thread, so calls from other threads are
            // marshalled there first.
            if (InvokeRequired) {
                // Invoke waits until the UI thread has run the call, so the list is bound when
                // this returns.
                Invoke(new Act<double[]> (setPossibleValues), new object[]{values} );
                return;
            }
			
            _isloading++;
            _possibleValues = values;
            // -1 is put in front of the list as a sentinel for free-text entry. This happens only
            // when a special value has been seen or expert mode is above 1, and possibleHasSpecial
            // records it so it is not added twice.
            if (_hasSpecialValue || ControllerServices.getInstance().getApplication().getExpertMode() > 1) {
                if (_possibleValues != null) {
                    // A new array is built, so _possibleValues keeps the list without the
                    // sentinel: {5, 60, 1440} is bound as {-1, 5, 60, 1440}.
                    values = new double[_possibleValues.Length + 1];
                    values [0] = -1;
                    Array.Copy(_possibleValues, 0, values, 1, _possibleValues.Length);
                    possibleHasSpecial = true;
                }
            }

            // Rebinding DataSource resets the selection, so the old value is captured first and
            // restored afterwards. Without a BindingContext, the binding would not take effect on
            // a control that is not yet parented.
            object selected = _cmbMainChoice.SelectedValue;
            if (_cmbMainChoice.BindingContext == null) {
                _cmbMainChoice.BindingContext = new BindingContext();
            }
            _cmbMainChoice.DataSource = TranslatedValue<double>.getList(values,"Base_Cron_Value_");
            _cmbMainChoice.DisplayMember = "Translation";
            _cmbMainChoice.ValueMember = "Value";
            if (selected != null) {
                _cmbMainChoice.SelectedValue = selected;
            }
            // The loading count is dropped before updateVisibility because updateHours inside it
            // raises the change event.
            _isloading--;
            // The layout is reset as for base value 0, not for the restored selection.
            updateVisibility(0);
        }

        public double[] getPossibleValues()
        {
            return _possibleValues;
        }

        public override string Text
        {
            get
            {
                // With no choices bound the line cannot be built from the boxes, so the last
                // parsed line is returned.
                if (_cmbMainChoice.Items.Count == 0)
                {
                    if (_currentValue == null)
                        return null;
                    return _currentValue.ToString();
                }

                // A box holding non-numeric or empty text counts as 0. The boxes are
                // numeric-only and start at "0" or "00".
                int seconds, minute, hour;
                int.TryParse(_txtSecond.Text, out seconds);
                int.TryParse(_txtMinute.Text, out minute);
                int.TryParse(_txtHour.Text, out hour);
                if (hasForcedSeconds())
                {
                    seconds = getForcedSeconds().Value;
                }
                if (hasForcedMinutes())
                {
                    minute = getForcedMinutes().Value;
                }
                if (hasForcedHours())
                {
                    hour = getForcedHours().Value;
                }

                // Both parts come back as "*" when the week popup or hour range is unavailable.
                string dayWeek = getWeekElement();
                string hourBetween = getHourBetween();

                double v = getBaseValue();

                if (v == -1)
                {
                    // The free-text entry keeps fields separated by spaces, and the stored line
                    // uses tabs, so spaces are turned into tabs here; the setter turns them back.
                    return _txtSpecial.Text.Trim().Replace(' ', '\t');
                }
                // 0 means no interval is chosen and is written as an empty line.
                if (v == 0)
                {
                    return string.Empty;
                }
                // 0.01 stands for every second. The first field is left as "*", so no step is
                // written.
                if (v == 0.01)
                {
                    return "*\t*\t" + hourBetween + "\t*\t*\t" + dayWeek;
                }
                if (v < 1)
                {
                    return "*/" + ((int)(60 / Math.Round(60 / ((v) * 100)))) + "\t*\t" + hourBetween + "\t*\t*\t" + dayWeek;
                }
                // One minute is written as a fixed second in every minute: second 30 with no range
                // gives six fields, 30 followed by five "*".
                if (v == 1)
                {
                    return seconds + "\t*\t" + hourBetween + "\t*\t*\t" + dayWeek;
                }
                string s = string.Empty;
                if (v < 60)
                {
                    s = "*/" + ((int)(60 / Math.Round(60 / ((v)))) ) + "\t"+ hourBetween + "\t*\t*\t" + dayWeek;
                }
                else if (v == 60)
                {
                    // Hourly lines use the fixed minute, in whichever hours the range allows.
                    s = minute + "\t"+ hourBetween + "\t*\t*\t" + dayWeek;
                }
                else if (v < 24 * 60)
                {
                    // Steps of less than a day are snapped to a divisor of 24 hours and applied to
                    // the hour range: 180 gives 24/3 = 8, then 24/8 = 3, so "/3"; 300 gives 24/5 =
                    // 4.8, rounded to 5, then 24/5 = 4.8, truncated to 4.
                    s = minute + "\t"+ hourBetween + "/" + ((int)(24d / Math.Round(24d / (v / 60)))) + "\t*\t*\t" + dayWeek;
                }
                else if (v == 24 * 60)
                {
                    // Daily lines use the fixed hour and minute. No hour range is written.
                    s = minute + "\t" + hour + "\t*\t*\t" + dayWeek;
                }
                else if (v < 24 * 60 * 10)
                {
                    s = minute + "\t" + hour + "\t*/" + ((int)Math.Round(v / (24d * 60))) + "\t*\t" + dayWeek;
                }
                else
                {
                    return string.Empty;
                }
                // A zero second is left out, so the line has five fields. Any other second adds a
                // leading seconds field, which makes six.
                if (seconds != 0)
                {
                    return seconds + "\t" + s;
                }
                else
                {
                    return s;
                }
            }
            set
            {
                if (value != null)
                {
                    // An unparseable value leaves col null, and the else branch below then picks
                    // the first real choice.
                    CronLine col = CronLine.parseLine(value);
                    _currentValue = col;

                    if (col != null)
                    {
                        // The command part is emptied before the line is copied into the free-text
                        // box.
                        col.Command = string.Empty;
                        // couldSimpleParse collects every check: the weekday first, then seconds,
                        // minute, hour, day and month. Each must have one sub-element of a kind
                        // the boxes can show.
                        bool couldSimpleParse = setWeekElement(col.WeekDay);
                        couldSimpleParse =
                            ((col.Seconds == null) ||
                            ((col.Seconds.SubElements.Count == 1) && (col.Seconds.BaseElement.isFixed || col.Seconds.BaseElement.isContinuous)))
                            && couldSimpleParse;

                        couldSimpleParse =
                            (col.Minute.SubElements.Count == 1)
                            && (col.Minute.BaseElement.isFixed || col.Minute.BaseElement.isContinuous)
                            && couldSimpleParse;

                        couldSimpleParse =
                            (col.Hour.SubElements.Count == 1)
                            && couldSimpleParse;

                        couldSimpleParse =
                            ((col.Day.SubElements.Count == 1)
                            && (col.Day.BaseElement.isEvery)
                            && couldSimpleParse);

                        couldSimpleParse =
                            ((col.Month.SubElements.Count == 1)
                            && (col.Month.BaseElement.isEvery)
                            && couldSimpleParse);
                        if ((col.Seconds == null) || col.Seconds.BaseElement.isFixed)
                        {
                            // A forced second wins over the parsed one. It also fills the box when
                            // the line has no seconds field.
                            if (getForcedSeconds().HasValue && (col.Seconds == null || getForcedSeconds() != col.Seconds.BaseElement.Begin))
                            {
                                _lblSecond.Text = _txtSecond.Text = getForcedSeconds().ToString();
                            }
                            else if (col.Seconds != null && !col.Seconds.BaseElement.isEvery)
                            {
                                _lblSecond.Text = _txtSecond.Text = col.Seconds.BaseElement.Begin.ToString();
                            }

                            if (col.Minute.BaseElement.isFixed)
                            {
                                // If minute is forced and not the same as the one we want to set, we force it to value
                                if (getForcedMinutes().HasValue && getForcedMinutes() != col.Minute.BaseElement.Begin)
                                {
                                    _lblMinute.Text = _txtMinute.Text = getForcedMinutes().ToString();
                                }
                                else
                                {
                                    // The minute label is shown only for a forced minute, so only
                                    // the box needs the parsed value.
                                    _txtMinute.Text = col.Minute.BaseElement.Begin.ToString();
                                }

                                if (col.Hour.BaseElement.isFixed)
                                {
                                    // If hour is forced and not the same as the one we want to set, we force it to value
                                    if (getForcedHours().HasValue && getForcedHours() != col.Hour.BaseElement.Begin)
                                    {
                                        _lblHour.Text = _txtHour.Text = getForcedHours().ToString();
                                    }
                                    else
                                    {
                                        _txtHour.Text = col.Hour.BaseElement.Begin.ToString();
                                    }

                                    // Each is in units of the field, so it is scaled to minutes to
                                    // match the combo values: days × 1440, hours × 60.
                                    setValue(col.Day.BaseElement.Each * 24 * 60);
                                }
                                else
                                {
                                    setValue(col.Hour.BaseElement.Each * 60);
                                }
                            }
                            else
                            {
                                setValue(col.Minute.BaseElement.Each);
                            }
                        }
                        else
                        {
                            // This reverses the hundredths encoding: a seconds step of 15 maps
                            // back to 0.15.
                            setValue((col.Seconds.BaseElement.Each / 100d));
                        }

                        // When the minute is not fixed, the hour part is read as a range even if
                        // it is a single value, so the range boxes show it.
                        couldSimpleParse = setHourElement(col.Hour, !col.Minute.BaseElement.isFixed) && couldSimpleParse;

                        // A line the simple fields cannot show switches the control to the -1
                        // "special" choice, which edits the whole line as text. The special entry
                        // is added to the list first if it is not already there.
                        if (!couldSimpleParse)
                        {
                            // Only this line sets it, so the -1 choice stays allowed for later
                            // rebinding and selections.
                            _hasSpecialValue = true;
                            if (!possibleHasSpecial)
                            {
                                // Rebinding now prepends -1, because _hasSpecialValue is set, so
                                // the selection below can find it.
                                setPossibleValues(_possibleValues);
                            }
                            _cmbMainChoice.SelectedValue = (double)-1;  

                            _txtSpecial.Text = col.ToString().Trim().Replace('\t', ' ');
                        }
                    }
                    else
                    {
                        // When the special entry sits at index 0, index 1 is the first real
                        // choice.
                        if (possibleHasSpecial)
                        {
                            _cmbMainChoice.SelectedIndex = 1;
                        }
                        else
                        {
                            _cmbMainChoice.SelectedIndex = 0;
                        }
                    }
                }

                // Runs for null values too, so even Text = null lays the control out again for the
                // current choice.
                updateVisibility(getBaseValue());
            }
        }

        /// <summary>
        /// Raises TextChanged before ValueChanged, so listeners of either event see the new Text.
        /// </summary>
        public void OnValueChanged()
        {
            // Text changes made while loading are not passed on as value changes.
            if (_isloading > 0)
            {
                return;
            }
            OnTextChanged(EventArgs.Empty);
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        public SimpleCronTime() : base("hidemode 1, flowx,gap 0,ins 0, nocache")
        {
            // InitializeComponent sets both range boxes to "0", so the defaults must be written
            // after it.
            InitializeComponent();

            // The range defaults are 00 to 24, meaning the whole day. The end value is exclusive.
            _txtHourBetween1.Text = "00";
            _txtHourBetween2.Text = "24";
        }

        /// <summary>
        /// Creates each child control and wires its events, then adds the controls left to right
        /// into row 0 with consecutive cell indexes, so the add order is the on-screen order. The
        /// week popup is not placed in a cell; it is attached to the week button. The method ends
        /// with updateVisibility(0), so the control starts in the layout for no chosen interval.
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoScroll = false;
            this.SuspendLayout();

            _localizer = new Localizer.Localizer();
            _localizer.ResourceManager = TranslationManager.Default;

            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;

            //
            // _cmbMainChoice
            //
            _cmbMainChoice = new LookupComboBox();
            _cmbMainChoice.AllowTypeAllSymbols = false;
            _cmbMainChoice.FormattingEnabled = true;
            _cmbMainChoice.WriteValueOnItemChanged = true;
            _cmbMainChoice.SelectedIndexChanged += (s, e) => _cmbMainChoice_SelectedIndexChanged(s, e);
            //
            // _txtSpecial
            //
            _txtSpecial = new SelectAllTextBox();
            _txtSpecial.Text = "";
            _txtSpecial.MaximumSize = new System.Drawing.Size(225, 20);
            _txtSpecial.MinimumSize = new System.Drawing.Size(100, 20);
            _txtSpecial.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            _txtSpecial.TextChanged += (s, e) => _txtSpecial_TextChanged(s, e);
            //
            // _lblAt
            //
            _lblAt = new System.Windows.Forms.Label();
            _lblAt.AutoSize = true;
            _lblAt.Text = "§";
            _lblAt.Margin = new System.Windows.Forms.Padding(0, 6, 3, 0);
            _localizer.SetProperty(_lblAt, "Text");
            _localizer.SetResourceID(_lblAt, "Base_at");
            //
            // _lblBetween
            //
            _lblBetween = new System.Windows.Forms.Label();
            _lblBetween.AutoSize = true;
            _lblBetween.Text = "between";
            _lblBetween.Margin = new System.Windows.Forms.Padding(0, 6, 3, 0);
            _localizer.SetProperty(_lblBetween, "Text");
            _localizer.SetResourceID(_lblBetween, "Base_Between");
            //
            // _txtHour
            //
            _txtHour = new SelectAllTextBox();
            _txtHour.MaxLength = 2;
            _txtHour.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            _txtHour.TextType = TextType.Numerical;
            _txtHour.Text = "0";
            _txtHour.MaximumSize = new System.Drawing.Size(25, 20);
            _txtHour.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            _txtHour.TextChanged += (s, e) => _txtHour_TextChanged(s, e);
            //
            // _lblHour
            //
            _lblHour = new System.Windows.Forms.Label();
            _lblHour.AutoSize = true;
            _lblHour.Text = "0";
            _lblHour.Margin = new System.Windows.Forms.Padding(0, 6, 3, 0);
            //
            // _lblHourUnit
            //
            _lblHourUnit = new System.Windows.Forms.Label();
            _lblHourUnit.AutoSize = true;
            _lblHourUnit.Text = "h";
            _lblHourUnit.Margin = new System.Windows.Forms.Padding(0, 6, 3, 0);
            //
            // _txtHourBetween1
            //
            _txtHourBetween1 = new SelectAllTextBox();
            _txtHourBetween1.MaxLength = 2;
            _txtHourBetween1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            _txtHourBetween1.TextType = TextType.Numerical;
            _txtHourBetween1.Text = "0";
            _txtHourBetween1.MaximumSize = new System.Drawing.Size(25, 20);
            _txtHourBetween1.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            _txtHourBetween1.TextChanged += (s, e) => _txtHourBetween1_TextChanged(s, e);
            _txtHourBetween1.Validated += (s, e) => _txtHourBetween1_Validated(s, e);
            //
            // _lblHour2And
            //
            _lblHour2And = new System.Windows.Forms.Label();
            _lblHour2And.AutoSize = true;
            _lblHour2And.Text = "and";
            _lblHour2And.Margin = new System.Windows.Forms.Padding(0, 6, 3, 0);
            _localizer.SetProperty(_lblHour2And, "Text");
            _localizer.SetResourceID(_lblHour2And, "Base_BetweenAnd");
            //
            // _txtHourBetween2
            //
            _txtHourBetween2 = new SelectAllTextBox();
            _txtHourBetween2.MaxLength = 2;
            _txtHourBetween2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            _txtHourBetween2.TextType = TextType.Numerical;
            _txtHourBetween2.Text = "0";
            _txtHourBetween2.MaximumSize = new System.Drawing.Size(25, 20);
            _txtHourBetween2.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            _txtHourBetween2.TextChanged += (s, e) => _txtHourBetween2_TextChanged(s, e);
            _txtHourBetween2.Validated += (s, e) => _txtHourBetween2_Validated(s, e);
            _lblHourBetweenUnit = new System.Windows.Forms.Label();
            _lblHourBetweenUnit.AutoSize = true;
            _lblHourBetweenUnit.Text = "h";
            _lblHourBetweenUnit.Margin = new System.Windows.Forms.Padding(0, 6, 3, 0);
            //
            // _txtMinute
            //
            _txtMinute = new SelectAllTextBox();
            _txtMinute.MaxLength = 2;
            _txtMinute.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            _txtMinute.TextType = TextType.Numerical;
            _txtMinute.Text = "00";

            _txtMinute.MaximumSize = new System.Drawing.Size(25, 20);
            _txtMinute.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            _txtMinute.TextChanged += (s, e) => _txtTime_TextChanged(s, e);
            //
            // _lblMinute
            //
            _lblMinute = new System.Windows.Forms.Label();
            _lblMinute.AutoSize = true;
            _lblMinute.Text = "00";
            _lblMinute.Margin = new System.Windows.Forms.Padding(0, 6, 3, 0);
            //
            // _lblMinuteUnit
            //
            _lblMinuteUnit = new System.Windows.Forms.Label();
            _lblMinuteUnit.AutoSize = true;
            _lblMinuteUnit.Text = "mn";
            _lblMinuteUnit.Margin = new System.Windows.Forms.Padding(0, 6, 3, 0);
            //
            // _txtSecond
            //
            _txtSecond = new SelectAllTextBox();
            _txtSecond.MaxLength = 2;
            _txtSecond.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            _txtSecond.TextType = TextType.Numerical;
            _txtSecond.Text = "00";

            _txtSecond.MaximumSize = new System.Drawing.Size(25, 20);
            _txtSecond.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            _txtSecond.TextChanged += (s, e) => _txtTime_TextChanged(s, e);
            //
            // _lblSecond
            //
            _lblSecond = new System.Windows.Forms.Label();
            _lblSecond.AutoSize = true;
            _lblSecond.Text = "00";
            _lblSecond.Margin = new System.Windows.Forms.Padding(0, 6, 3, 0);
            //
            // _lblSecondUnit
            //
            _lblSecondUnit = new System.Windows.Forms.Label();
            _lblSecondUnit.AutoSize = true;
            _lblSecondUnit.Text = "s";
            _lblSecondUnit.Margin = new System.Windows.Forms.Padding(0, 6, 3, 0);
            //
            // _btnShowWeek
            //
            _btnShowWeek = new System.Windows.Forms.Button();
            _btnShowWeek.Text = ">";
            _btnShowWeek.Image = Resources.eqs;
            _btnShowWeek.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            _btnShowWeek.Click += (sender, e) => _btnShowWeek_Click(sender, e);
            //
            // _btnShowHoursBetween
            //
            _btnShowHoursBetween = new System.Windows.Forms.CheckBox();
            _btnShowHoursBetween.Appearance = System.Windows.Forms.Appearance.Button;
            _btnShowHoursBetween.Text = ">";
            _btnShowHoursBetween.Image = Resources.eky;
            _btnShowHoursBetween.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            _btnShowHoursBetween.CheckedChanged += (s, e) => _btnShowHoursBetween_CheckedChanged(s, e);
            //
            // _lblWeekInfo
            //
            _lblWeekInfo = new System.Windows.Forms.Label();
            _lblWeekInfo.AutoSize = true;
            _lblWeekInfo.Text = string.Empty;
            _lblWeekInfo.Margin = new System.Windows.Forms.Padding(0, 6, 3, 0);

            int i = 0;
            base.add(_cmbMainChoice, "cell " + i++ + " 0");
            base.add(_txtSpecial, "cell " + i++ + " 0");

            base.add(_lblAt, "cell " + i++ + " 0");
            base.add(_txtHour, "cell " + i++ + " 0");
            base.add(_lblHour, "cell " + i++ + " 0");
            base.add(_lblHourUnit, "cell " + i++ + " 0");

            base.add(_txtMinute, "cell " + i++ + " 0");
            base.add(_lblMinute, "cell " + i++ + " 0");
            base.add(_lblMinuteUnit, "cell " + i++ + " 0");


            base.add(_lblBetween, "cell " + i++ + " 0");
            base.add(_txtHourBetween1, "cell " + i++ + " 0");
            base.add(_lblHour2And, "cell " + i++ + " 0");
            base.add(_txtHourBetween2, "cell " + i++ + " 0");
            base.add(_lblHourBetweenUnit, "cell " + i++ + " 0");
            base.add(_btnShowHoursBetween, "cell " + i++ + " 0");

            base.add(_txtSecond, "cell " + i++ + " 0");
            base.add(_lblSecond, "cell " + i++ + " 0");
            base.add(_lblSecondUnit, "cell " + i++ + " 0");

            base.add(_btnShowWeek, "cell " + i++ + " 0");
            base.add(_lblWeekInfo, "cell " + i++ + " 0");

            //
            // _weekPopup
            //
            _weekPopup = new CronWeekPopup();
            _weekPopup.UserControl = _btnShowWeek;
            _weekPopup.TextChanged += (sender, ev) => _weekPopup_TextChanged(sender, ev);

            _localizer.UpdateResourceStrings();

            updateVisibility(0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void _cmbMainChoice_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The chosen interval decides which fields show; the change is then passed on.
            updateVisibility(getBaseValue());
            OnValueChanged();
        }

        private void _txtSpecial_TextChanged(object sender, EventArgs e)
        {
            OnValueChanged();
        }

        /// <summary>
        /// Keeps 1 ≤ end ≤ 24 and begin &lt; end. If begin has to be pushed down, the event is left
        /// to that text change rather than raised here.
        /// </summary>
        private void _txtHourBetween2_Validated(object sender, EventArgs e)
        {
            int v;
            // Text that does not parse, such as an empty box, is left alone and raises nothing
            // here.
            if (!int.TryParse(_txtHourBetween2.Text, out v))
            {
                return;
            }
            int original = v;
            if (v < 1)
            {
                v = 1;
            }
            if (v > 24)
            {
                v = 24;
            }

            if (v != original)
            {
                _txtHourBetween2.Text = v.ToString();
            }

            int v2;
            // A begin that is not below the clamped end is pulled down: end 10 with begin 12 makes
            // begin 9.
            if (int.TryParse(_txtHourBetween1.Text, out v2) && v2 >= v)
            {
                _txtHourBetween1.Text = (v - 1).ToString();
                return;
            }
            OnValueChanged();
        }

        /// <summary>
        /// Keeps 0 ≤ begin ≤ 23 and begin &lt; end. If end has to be pushed up, the event comes
        /// from that text change.
        /// </summary>
        private void _txtHourBetween1_Validated(object sender, EventArgs e)
        {
            int v;
            if (!int.TryParse(_txtHourBetween1.Text, out v))
            {
                return;
            }
            int original = v;
            if (v < 0)
            {
                v = 0;
            }
            if (v > 23)
            {
                v = 23;
            }
            if (v != original)
            {
                _txtHourBetween1.Text = v.ToString();
            }

            int v2;
            // Worked case: begin 30 is clamped to 23, and an end of 20 is then pushed up to 24.
            if (int.TryParse(_txtHourBetween2.Text, out v2) && v2 <= v)
            {
                _txtHourBetween2.Text = (v + 1).ToString();
                return;
            }
            OnValueChanged();
        }

        private void _txtHourBetween2_TextChanged(object sender, EventArgs e)
        {
            OnValueChanged();
        }

        private void _txtHourBetween1_TextChanged(object sender, EventArgs e)
        {
            OnValueChanged();
        }

        private void _btnShowWeek_Click(object sender, EventArgs e)
        {
            // The same button opens and closes the popup.
            if (!_weekPopup.Visible)
            {
                _weekPopup.Show();
            }
            else
            {
                _weekPopup.Hide();
            }
        }

        private void _weekPopup_TextChanged(object sender, EventArgs e)
        {
            // The label mirrors the popup's summary, so the chosen days show without opening it.
            _lblWeekInfo.Text = _weekPopup.getTextRepresentation();
            OnValueChanged();
        }

        private void _btnShowHoursBetween_CheckedChanged(object sender, EventArgs e)
        {
            // The range boxes keep their values while hidden and when shown again.
            updateHours(_btnShowHoursBetween.Checked, false);
        }

        /// <summary>
        /// Shows or hides the range row and flips the toggle's arrow. With setDefault, the range is
        /// reset to the full day, 00 to 24. It calls OnValueChanged each time, which does nothing
        /// while _isloading is above zero.
        /// </summary>
        public void updateHours(bool visible, bool setDefault)
        {
            _lblBetween.Visible = visible;
            _txtHourBetween1.Visible = visible;
            if (setDefault)
            {
                _txtHourBetween1.Text = "00";
            }
            _lblHour2And.Visible = visible;

            _txtHourBetween2.Visible = visible;
            if (setDefault)
            {
                _txtHourBetween2.Text = "24";
            }
            _lblHourBetweenUnit.Visible = visible;
            _btnShowHoursBetween.Text = (visible ? "<" : ">");
            OnValueChanged();
        }

        private void _txtTime_TextChanged(object sender, EventArgs e)
        {
            OnValueChanged();
        }

        private void _txtHour_TextChanged(object sender, EventArgs e)
        {
            OnValueChanged();
        }

        #region cron rendering
        public string getWeekElement()
        {
            // In simple mode, weekday parsing reports failure, which makes the setter treat the
            // line as not simply parseable.
            if (!_canBeComplexCron)
            {
                return "*";
            }
            return _weekPopup.getWeekElement();
        }

        /// <summary>
        /// Hands the element to the week popup and returns its answer, which the setter folds into
        /// couldSimpleParse. With complex lines disabled it returns false without touching the
        /// popup.
        /// </summary>
        public bool setWeekElement(CronLineTimeElement cte)
        {
            if (!_canBeComplexCron)
            {
                return false;
            }
            return _weekPopup.setWeekElement(cte);
        }

        public string getHourBetween()
        {
            // The hour range only applies when updateVisibility allows it; otherwise every hour is
            // written.
            if (!_canSeeHoursBetween) {
                return "*";
            }
            if (_canBeComplexCron && _btnShowHoursBetween.Checked)
            {
                // The second box is exclusive: "24" means up to and including 23, so 9 and 17 give
                // "9-16". A full 0..24 range collapses to "*".
                int begin = 0;
                int end = 23;
                // int.TryParse writes 0 on failure, so the starting values do not survive
                // unparseable text: an empty end box gives end 0, not 23.
                int.TryParse(_txtHourBetween1.Text, out begin);
                if (int.TryParse(_txtHourBetween2.Text, out end))
                {
                    end--;
                }
                // An end box of "0" would give -1, which is clamped here to 0.
                if (end < 0)
                {
                    end = 0;
                }
                if (begin == 0 && end == 23)
                {
                    return "*";
                }
                if (begin == end)
                {
                    return begin.ToString() ?? "";
                }
                return begin.ToString() + "-" + end.ToString();
            }
            return "*";
        }

        /// <summary>
        /// Shows a parsed hour in the range boxes when it is a range or forceBetween is set, and
        /// hides the range for "*" or a single fixed hour. With forceBetween, Begin and End both 8
        /// show 08 and 09, a one-hour range. An element that matches none of the branches leaves
        /// the range as it was.
        /// </summary>
        public bool setHourElement(CronLineTimeElement cte, bool forceBetween)
        {
            if (cte.BaseElement.isEvery)
            {
                updateHours(false, false);
            }
            else if (cte.BaseElement.isFixed && !forceBetween)
            {
                updateHours(false, false);
            }
            else if (forceBetween || cte.BaseElement.Begin != cte.BaseElement.End)
            {
                // The inverse of getHourBetween: the inclusive cron end gets 1 added for the
                // exclusive box, so "9-16" shows 09 and 17.
                int end = cte.BaseElement.End + 1;

                _txtHourBetween1.Text = (cte.BaseElement.Begin < 10 ? "0" : "") + cte.BaseElement.Begin.ToString();
                _txtHourBetween2.Text = (end < 10 ? "0" : "") + end.ToString();

                _btnShowHoursBetween.Checked = true;
                updateHours(true, false);
            }

            // Lists such as "1,5" have more than one sub-element, and these boxes cannot show
            // them.
            return cte.SubElements.Count == 1;
        }
        #endregion cron rendering

        #region Stuff depending on the state

        /// <summary>
        /// Lays out the row for base value a: minutes, or -1 for free text. Below 1 no second box
        /// shows, and 1 to 59 shows only the second. 60 to 1439 adds the minute, and 1440 and above
        /// adds the hour too. A forced minute or hour appears as a label instead of a box, while a
        /// forced second is not shown at all.
        /// </summary>
        private void updateVisibility(double a)
        {
            bool visibleSeconds = !hasForcedSeconds();
            bool hasMinutes = false;
            bool visibleMinutes = false;

            bool hh = false;
            bool hr = false;
            // The week button and its summary need a positive interval and complex lines allowed.
            bool showWeek = a > 0 && _canBeComplexCron;
            bool canSeeHoursBetween = a > 0;
            bool specialAllowed = _hasSpecialValue || ControllerServices.getInstance().getApplication().getExpertMode() > 1;

            if (specialAllowed && a < 0)
            {
                _txtSpecial.Visible = true;
                hr = showWeek = canSeeHoursBetween = false;
            }
            else
            {
                _txtSpecial.Visible = false;

                if (a < 1)
                {
                    visibleSeconds = false;
                }

                // Worked case: a = 120 shows the minute but no hour, while a = 1440 shows hour and
                // minute and hides the range through hh.
                if (a < 60)
                {
                }
                else if (a < 1440)
                {
                    hh = false;
                    hasMinutes = true;
                    visibleMinutes = !hasForcedMinutes();
                }
                else
                {
                    hh = true;
                    hr = !hasForcedHours();
                    hasMinutes = true;
                    visibleMinutes = !hasForcedMinutes();
                }
            }


            // Ranges are hidden for steps of 12 hours or more, for daily time-of-day schedules,
            // and when only simple lines are allowed.
            if (a >= 720 || (hh || !_canBeComplexCron))
            {
                canSeeHoursBetween = false;
            }
            _canSeeHoursBetween = canSeeHoursBetween;

            // The second label is kept hidden. The box and its unit follow visibleSeconds.
            _lblSecond.Visible = false;
            _txtSecond.Visible = _lblSecondUnit.Visible = visibleSeconds;

            _lblAt.Visible = hh || hasMinutes || visibleSeconds;


            // Forced hours and minutes are written back on every visibility change, so the boxes
            // cannot drift from the forced value.
            if (hasForcedHours() && hh)
            {
                _txtHour.Text = _lblHour.Text = getForcedHours().ToString();
            }
            _txtHour.Visible = hr;
            _lblHour.Visible = hh && !hr;
            _lblHourUnit.Visible = hh || hr;


            if (!canSeeHoursBetween)
            {
                // Hiding goes through updateHours as well, so the range state change is passed on
                // like any other.
                updateHours(false, false);
            }
            else
            {
                updateHours(_btnShowHoursBetween.Checked, false);
            }

            _btnShowHoursBetween.Visible = canSeeHoursBetween;

            if (hasForcedMinutes() && hasMinutes)
            {
                _lblMinute.Text = _txtMinute.Text = getForcedMinutes().ToString();
            }
            _txtMinute.Visible = visibleMinutes;
            _lblMinute.Visible = hasMinutes && !visibleMinutes;
            _lblMinuteUnit.Visible = hasMinutes;

            _btnShowWeek.Visible = showWeek;
            _lblWeekInfo.Visible = showWeek;

            // Add the special value to the possible values when it is allowed but not yet listed
            if (_possibleValues != null && !possibleHasSpecial && specialAllowed)
            {
                // setPossibleValues sets possibleHasSpecial before its own call back here, so this
                // re-entry happens only once.
                setPossibleValues(_possibleValues);
            }
        }

        #endregion Stuff depending on the state

        public bool getContainsUnit()
        {
            return true;
        }

        public void updateUnit(UIElement uIElement, com.zalrenex.units.UnitHelper.UnitHelperChangeEvent e)
        {
        }
    }

}
