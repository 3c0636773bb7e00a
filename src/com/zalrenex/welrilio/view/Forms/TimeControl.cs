/*
 * Edits a duration as separate day, hour, minute and second text boxes, each followed by a unit
 * label in one MigLayout row, and keeps it as a total number of seconds in string form plus a
 * TimeSpan. Leaving a box fires txt_Validated, which rebuilds the total through _updateValue and
 * raises TextChanged and ValueChanged. Validating the whole control, or changing a bound or fixed
 * component, runs validateMinMax to clamp the total between the minimum and maximum. Setting Text
 * goes the other way: _updateUI splits the total back into the boxes under the _suspended counter.
 * Methods that touch the boxes re-enter themselves on the control's thread through Invoke.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using com.zalrenex.wijilib.config;
using Localizer;
using System.Drawing;
using WeifenLuo.WinFormsUI.Docking;
using com.zalrenex.units;
using com.zalrenex.wijilib;
using com.zalrenex.Windows.Forms;
using Net.Miginfocom.Winforms;

namespace com.zalrenex.welrilio.view.Forms
{
    public class TimeControl : MigLayout, IAdvancedControl
    {
        private int _isloading = 0;

        /// <summary>
        /// A fixed field of zero or more replaces its component and hides its box, while a negative
        /// value reads the component from the box; _fixedDays starts at 0, so days are hidden and
        /// forced to zero unless FixedDays is set negative.
        /// </summary>
        private int _fixedDays;
        private int _fixedHours = -1;
        private int _fixedMinutes = -1;
        private int _fixedSeconds = -1;

        private Label _lblDays;
        private Label _lblHour;
        private Label _lblMinutes;
        private Label _lblSeconds;

        private SelectAllTextBox _txtDays;
        private SelectAllTextBox _txtHour;
        private SelectAllTextBox _txtMinutes;
        private SelectAllTextBox _txtSeconds;

        /// <summary>
        /// A counter rather than a flag, because the Text setter raises it and then calls
        /// _updateUI, which raises it again; the inner decrement must not lift the outer guard.
        /// </summary>
        private int _suspended = 0;
        public event EventHandler ValueChanged = null;

        /// <summary>
        /// Both bounds are in total seconds, compared against _value in validateMinMax; a maximum
        /// of -1 means no upper bound.
        /// </summary>
        protected int _minimum;
        protected int _maximum = -1;

        /// <summary>
        /// Only _updateValue refreshes this field, so Value reflects the last read of the boxes.
        /// </summary>
        private TimeSpan _timespanValue = TimeSpan.Zero;

        /// <summary>
        /// Time control constructor.
        /// </summary>
        public TimeControl()
            : base("hidemode 1,gap 0,ins 0, nocache,flowx", "[al left,min!]0", "[al top, pref]0")
        {
            Initialize();

            // The labels first get their localized wording for the zero value held at
            // construction.
            updateLocalisation();
        }

        protected void updateLocalisation()
        {
            // Any exception from fetching or formatting is swallowed, and the labels keep their
            // previous text.
            try
            {
                //days
                var lblTextD = StringUtilities.getTimespanFormat('d', _timespanValue.Days);
                // Each unit's format is fetched with that component's current count and formatted
                // with an empty argument, so only the unit wording remains; unlike the other
                // three, the days text is not trimmed.
                if (lblTextD != null)
                    lblTextD = string.Format(lblTextD, "");
                // A null or empty result leaves the default text set in Initialize, and an
                // unchanged text is not reassigned.
                if (!string.IsNullOrEmpty(lblTextD) && _lblDays.Text != lblTextD)
                    _lblDays.Text = lblTextD;

                //hours
                var lblTextH = StringUtilities.getTimespanFormat('h', _timespanValue.Hours);
                if (lblTextH != null)
                    lblTextH = string.Format(lblTextH, "").Trim();
                if (!string.IsNullOrEmpty(lblTextH) && _lblHour.Text != lblTextH)
                    _lblHour.Text = lblTextH;

                //minutes
                var lblTextM = StringUtilities.getTimespanFormat('m', _timespanValue.Minutes);
                if (lblTextM != null)
                    lblTextM = string.Format(lblTextM, "").Trim();
                if (!string.IsNullOrEmpty(lblTextM) && _lblMinutes.Text != lblTextM)
                    _lblMinutes.Text = lblTextM;

                //seconds
                var lblTextS = StringUtilities.getTimespanFormat('s', _timespanValue.Seconds);
                if (lblTextS != null)
                    lblTextS = string.Format(lblTextS, "").Trim();
                if (!string.IsNullOrEmpty(lblTextS) && _lblSeconds.Text != lblTextS)
                    _lblSeconds.Text = lblTextS;
            }
            catch { }
        }

        protected void Initialize()
        {
            SuspendLayout();
            AutoScroll = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var loc = new Localizer.Localizer();
            loc.ResourceManager = TranslationManager.Default;

            //Ajout des contrôles de textes modifiables (jours)
            _txtDays = new SelectAllTextBox();
            // Days and hours boxes get the width of five digits; minutes and seconds are
            // remeasured below for three.
            int textSize = TextRenderer.MeasureText("00000", _txtDays.Font).Width;
            _txtDays.MinimumSize = new System.Drawing.Size(textSize, 20);
            _txtDays.MaximumSize = new System.Drawing.Size(textSize, 0);//remove height to prevent resizing!!!
            _txtDays.Margin = new Padding(0);
            _txtDays.TextType = Windows.Forms.TextType.Integer;
            _txtDays.FormatOnValidating = "0";
            _txtDays.Text = "0";
            _txtDays.TextAlign = HorizontalAlignment.Right;
            _txtDays.Validated += txt_Validated;
            // Days start hidden; updateVisibility at the end of Initialize sets every box and
            // label from its fixed field.
            _txtDays.Visible = false;

            //Ajout du second label des jours
            _lblDays = new Label();
            _lblDays.AutoSize = true;
            _lblDays.Padding = new Padding(0, 6, 0, 0);
            _lblDays.Margin = new Padding(1, 0, 3, 0);
            _lblDays.Text = "days";
            _lblDays.Visible = false;

            //Ajout des contrôles de textes modifiables (hours)
            _txtHour = new SelectAllTextBox();
            _txtHour.MinimumSize = new System.Drawing.Size(textSize, 20);
            _txtHour.MaximumSize = new System.Drawing.Size(textSize, 0);//remove height to prevent resizing!!!
            _txtHour.Margin = new Padding(0);
            _txtHour.TextType = Windows.Forms.TextType.Integer;
            _txtHour.FormatOnValidating = "0";
            _txtHour.Text = "0";
            _txtHour.TextAlign = HorizontalAlignment.Right;
            _txtHour.Validated += txt_Validated;
            //Ajout du second label des hours
            _lblHour = new Label();
            _lblHour.AutoSize = true;
            _lblHour.Padding = new Padding(0, 6, 0, 0);
            _lblHour.Margin = new Padding(1, 0, 3, 0);
            _lblHour.Text = "h";

            textSize = TextRenderer.MeasureText("000", _txtHour.Font).Width;

            //Ajout des contrôles de textes modifiables (minutes)
            _txtMinutes = new SelectAllTextBox();
            _txtMinutes.TextType = Windows.Forms.TextType.Integer;
            _txtMinutes.MinimumSize = new System.Drawing.Size(textSize, 20);
            _txtMinutes.MaximumSize = new System.Drawing.Size(textSize, 0);
            _txtMinutes.Margin = new Padding(0);
            _txtMinutes.FormatOnValidating = "00";
            _txtMinutes.Text = "0";
            _txtMinutes.TextAlign = HorizontalAlignment.Right;
            _txtMinutes.Validated += txt_Validated;
            // Two digits can still reach 99, which _updateValue caps at 59.
            _txtMinutes.MaxLength = 2;
            //Ajout du second label des minutes
            _lblMinutes = new Label();
            _lblMinutes.AutoSize = true;
            _lblMinutes.Padding = new Padding(0, 6, 0, 0);
            _lblMinutes.Margin = new Padding(1, 0, 3, 0);
            _lblMinutes.Text = "mn";

            //Ajout des contrôles de textes modifiables (secondes)
            _txtSeconds = new SelectAllTextBox();
            _txtSeconds.TextType = Windows.Forms.TextType.Integer;
            _txtSeconds.MinimumSize = new System.Drawing.Size(textSize, 20);
            _txtSeconds.MaximumSize = new System.Drawing.Size(textSize, 0);
            _txtSeconds.Margin = new Padding(0);
            _txtSeconds.FormatOnValidating = "00";
            _txtSeconds.Text = "0";
            _txtSeconds.TextAlign = HorizontalAlignment.Right;
            _txtSeconds.Validated += txt_Validated;
            _txtSeconds.MaxLength = 2;
            //Ajout du second label des secondes
            _lblSeconds = new Label();
            _lblSeconds.AutoSize = true;
            _lblSeconds.Padding = new Padding(0, 6, 0, 0);
            _lblSeconds.Margin = new Padding(1, 0, 3, 0);
            _lblSeconds.Text = "s";

            //add in layout
            this.add(_txtDays, "cell 0 0");
            // Boxes and labels alternate in cells 0 to 7 of row 0; with hidemode 1 a hidden pair
            // gets zero size.
            this.add(_lblDays, "cell 1 0");
            this.add(_txtHour, "cell 2 0");
            this.add(_lblHour, "cell 3 0");
            this.add(_txtMinutes, "cell 4 0");
            this.add(_lblMinutes, "cell 5 0");
            this.add(_txtSeconds, "cell 6 0");
            this.add(_lblSeconds, "cell 7 0");

            // Validating the whole control clamps the total to the bounds, with events.
            Validated += awl_Validated;
            updateVisibility();

            ResumeLayout();
        }

        void awl_Validated(object sender, EventArgs e)
        {
            // Passing true raises TextChanged and ValueChanged and refreshes the labels when
            // clamping changes the value.
            validateMinMax(true);
        }

        /// <summary>
        /// (By default) Check value min/max & update UI.
        /// </summary>
        public void validateMinMax(bool validate)
        {
            // Rebuilds _value from the boxes without raising, so the only event raised here comes
            // from a clamp.
            _updateValue(false);

            // Text that does not parse counts as 0, which is then raised to a positive minimum.
            int? value = StringUtilities.getIntValue(this._value);
            int oldValue = value.GetValueOrDefault(), newValue = oldValue;
            if (newValue < _minimum)
                newValue = _minimum;
            // For example, with _maximum 3600 and fixed days at 0, boxes showing 2 h give 7200,
            // clamped to 3600; _updateUI then shows 1 h 0 mn 0 s.
            if (newValue > _maximum && _maximum != -1)
                newValue = _maximum;
            if (newValue != oldValue)
            {
                this._value = newValue + "";
                _updateUI();
                // The Text setter passes false because it raises its own event afterwards.
                if (validate)
                {
                    _throwevent();
                    updateLocalisation();
                }
            }
        }

        void txt_Validated(object sender, EventArgs e)
        {
            // Ignored while _updateUI or the Text setter is writing the boxes.
            if (_suspended > 0)
                return;
            _updateValue(true);
        }

        private void _updateValue(bool throwEvent)
        {
            // Called off the UI thread, the method re-runs itself there synchronously and returns.
            if (this.InvokeRequired)
            {
                this.Invoke(new Act<bool>(_updateValue), throwEvent);
                return;
            }
            int minHour = 0;
            int minMin = 0;
            int minSec = 0;
            if (_minimum > 0)
            {
                // Splits a positive minimum into whole hours and remaining minutes; for example,
                // 5400 gives minHour 1 and minMin 30.
                minHour = _minimum / (60 * 60);
                minMin = (_minimum - (minHour * 60 * 60)) / 60;
                minSec = (_minimum - (minHour * 60 * 60) - (minMin * 60)) / 60;
            }

            // Days come from the fixed value unless it is negative, in which case the box is read
            // and unparseable text counts as 0.
            int days = _fixedDays;
            if (_fixedDays < 0)
                days = StringUtilities.getIntValue(_txtDays.Text).GetValueOrDefault();
            int hours = _fixedHours;
            if (_fixedHours < 0)
                hours = StringUtilities.getIntValue(_txtHour.Text).GetValueOrDefault();

            // Hours are capped at 23 only when days are editable; with days fixed, the hours box
            // carries the whole remainder, such as 26.
            if (hours >= 24 && _fixedDays < 0)
            {
                hours = 23;
                _txtHour.Text = "23";
            }
            // Hours below the minimum's hour part are raised and written back into the box.
            if (hours < minHour)
            {
                hours = minHour;
                _txtHour.Text = minHour + "";
            }

            int minutes = _fixedMinutes;
            if (_fixedMinutes < 0)
                minutes = StringUtilities.getIntValue(_txtMinutes.Text).GetValueOrDefault();
            // This cap also applies to a fixed minutes value, writing 59 into its hidden box.
            if (minutes >= 60)
            {
                minutes = 59;
                _txtMinutes.Text = "59";
            }
            // Minutes are raised only while hours are at or below minHour; with a minimum of 5400,
            // 1 h 10 mn becomes 1 h 30 mn but 2 h 10 mn stays.
            if (minutes < minMin && hours <= minHour)
            {
                minutes = minMin;
                _txtMinutes.Text = minMin + "";
            }

            int seconds = _fixedSeconds;
            if (_fixedSeconds < 0)
            {
                seconds = StringUtilities.getIntValue(_txtSeconds.Text).GetValueOrDefault();
                // Seconds are capped only when read from the box, so a fixed seconds value of 60
                // or more passes through.
                if (seconds >= 60)
                {
                    seconds = 59;
                    _txtSeconds.Text = "59";
                }
            }

            if (seconds < minSec)
                if (minutes <= minMin || hours <= minHour)
                {
                    seconds = minSec;
                    _txtSeconds.Text = minSec + "";
                }

            // For example, 1 day, 2 h, 3 mn and 4 s give 4 + 180 + 7200 + 86400 = 93784.
            string newValue = (seconds + minutes * 60 + hours * 3600 + days * 3600 * 24) + "";

            // The TimeSpan is set before the early return, so Value follows the boxes even when no
            // event is raised; TimeSpan carries excess hours into days, so 0 days and 26 h read
            // back as 1 day and 2 hours.
            _timespanValue = new TimeSpan(days, hours, minutes, seconds);
            // When the total has not changed, no event is raised.
            if (newValue == _value)
                return;
            this._value = newValue;

            // validateMinMax passes false to recompute silently; txt_Validated passes true.
            if (throwEvent)
            {
                _throwevent();
            }
        }

        private void _updateUI()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Act(_updateUI));
                return;
            }
            // Keeps txt_Validated out while the boxes are rewritten.
            _suspended++;
            int? valVal = StringUtilities.getIntValue(_value);
            int val = valVal.GetValueOrDefault();
            // For example, 93784 with editable days gives 1 day, 2 h, 3 mn, 4 s; with days fixed
            // at 0 it gives 26 h, 3 mn, 4 s.
            int days = _fixedDays < 0 ? (val / 3600) / 24 : _fixedDays;
            int hour = (val - (days * 24 * 3600)) / 3600;
            int min = (val - (days * 24 * 3600) - (hour * 3600)) / 60;
            int sec = val - (days * 24 * 3600) - (hour * 3600) - (min * 60);
            // Fixed components replace the computed ones after the split, and the seconds they
            // displace are not redistributed.
            if (_fixedSeconds >= 0)
                sec = _fixedSeconds;
            if (_fixedDays >= 0)
                days = _fixedDays;
            if (_fixedHours >= 0)
                hour = _fixedHours;
            if (_fixedMinutes >= 0)
                min = _fixedMinutes;

            _txtSeconds.Text = sec + "";
            _txtMinutes.Text = min + "";
            _txtHour.Text = hour + "";
            _txtDays.Text = days + "";
            _suspended--;
        }

        /// <summary>
        /// Gets or sets minimum value supported by this instance.
        /// </summary>
        public int MinimumValue
        {
            get
            {
                return _minimum;
            }
            set
            {
                _minimum = value;
                // Setting a bound revalidates at once and can raise ValueChanged if the current
                // total is clamped.
                awl_Validated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets maiximum value supported by this instance.
        /// </summary>
        public int MaximumValue
        {
            get
            {
                return _maximum;
            }
            set
            {
                // Same path as MinimumValue; -1 removes the upper bound.
                _maximum = value;
                awl_Validated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets if this instance display a unique hour text box or a dedicated text for days.
        /// </summary>
        public int FixedDays
        {
            get
            {
                return _fixedDays;
            }
            set
            {
                // Visibility is updated before revalidating so the boxes shown match the component
                // now read.
                _fixedDays = value;
                updateVisibility();
                awl_Validated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets if this instance display a unique hour text box or a dedicated text for hours.
        /// </summary>
        public int FixedHours
        {
            get
            {
                return _fixedHours;
            }
            set
            {
                _fixedHours = value;
                updateVisibility();
                awl_Validated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets if this instance display a unique minute text box or a dedicated text for minutes.
        /// </summary>
        public int FixedMinutes
        {
            get
            {
                return _fixedMinutes;
            }
            set
            {
                _fixedMinutes = value;
                updateVisibility();
                awl_Validated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets if this instance display a unique second text box or a dedicated text for seconds.
        /// </summary>
        public int FixedSeconds
        {
            get
            {
                return _fixedSeconds;
            }
            set
            {
                _fixedSeconds = value;
                updateVisibility();
                awl_Validated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Update visibility for ui.
        /// </summary>
        protected void updateVisibility()
        {
            if (InvokeRequired)
            {
                Invoke(new Act(updateVisibility));
                return;
            }

            // A negative fixed value shows the box and label; zero or more hides both.
            _lblDays.Visible = _txtDays.Visible = _fixedDays < 0;
            _lblHour.Visible = _txtHour.Visible = _fixedHours < 0;
            _lblMinutes.Visible = _txtMinutes.Visible = _fixedMinutes < 0;
            _lblSeconds.Visible = _txtSeconds.Visible = _fixedSeconds < 0;
        }

        /// <summary>
        /// Gets a value indicating the timespan represented by this instance.
        /// </summary>
        public TimeSpan Value
        {
            get
            {
                // Updated only by _updateValue, not directly by the Text setter before its
                // validateMinMax call.
                return _timespanValue;
            }
        }

        private KeyValuePair<string, IFieldInfo> _infos;

        /// <summary>
        /// Hidden from the property grid, kept out of designer serialization and hidden from
        /// IntelliSense.
        /// </summary>
        [System.ComponentModel.Browsable(false), System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public KeyValuePair<string, IFieldInfo> Infos
        {
            get
            {
                return _infos;
            }
            set
            {
                _infos = value;
            }
        }

        /// <summary>
        /// The total in seconds as a string; null until the first set or recomputation.
        /// </summary>
        private string _value;

        /// <summary>
        /// Gets or sets value of this instance.
        /// </summary>
        public override string Text
        {
            get
            {
                return _value;
            }
            set
            {
                // Raising the counter here keeps box validation out for the whole update,
                // including the nested _updateUI.
                _suspended++;
                this._value = value;
                _updateUI();
                // Clamps without events; text that does not parse shows 0 in the boxes, and
                // _updateValue then stores "0".
                validateMinMax(false);

                // Raised on every set, even when the value is unchanged or was clamped.
                _throwevent();
                _suspended--;
            }
        }

        private void _throwevent()
        {
            // TextChanged fires first, then ValueChanged if any handler is attached.
            OnTextChanged(EventArgs.Empty);
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        public bool getContainsUnit()
        {
            return true;
        }

        public void updateUnit(UIElement uIElement, UnitHelper.UnitHelperChangeEvent e)
        {
            
        }
    }
}
