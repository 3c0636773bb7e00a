/*
 * Lets the user pick a "Region/City" time zone with two lookup combo boxes and shows the current
 * time in that zone beside them. init builds the controls, starts a one-second timer and applies
 * the system's current zone. OnHandleCreated loads the region list, whose selection change fills
 * the city list, and then reapplies the stored zone. _isloading is raised around programmatic
 * updates, so CmbCity_SelectedIndexChanged only reacts to user choices. Those choices update
 * _timezoneName and _zoneInfo and raise ValueChanged, and ReadOnly swaps the combos for a label
 * that shows the same choice.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using com.zalrenex.Windows.Forms;

using Net.Miginfocom.Winforms;
using Localizer;

namespace com.zalrenex.welrilio.view.Forms
{
    public class TimezoneChooser : MigLayout
    {
        /// <summary>
        /// Counter: while it is above zero, city selection changes are treated as programmatic and
        /// ignored.
        /// </summary>
        private int _isloading;
        private string _timezoneName;
        private LookupComboBox _cmbRegion;
        private LookupComboBox _cmbCity;
        private Label _lblTime;
        private ZoneInfoFile _zoneInfo;
        private bool _isReadOnly;
        private Label _lblTimeZoneRO;
        private Localizer.Localizer _localizer;
        /// <summary>
        /// The minute of the last label refresh; -1 forces a refresh on the first tick.
        /// </summary>
        private int _previousTimerMinute = -1;
        public event EventHandler ValueChanged;

        /// <summary>
        /// Stores the zone name and its zone data, then selects the text before the first '/' as
        /// the region and the full name as the city. "Europe/Paris" selects region "Europe" and
        /// city "Europe/Paris". _isloading keeps this from raising ValueChanged, and a null or
        /// empty name falls back to the system's current zone.
        /// </summary>
        public void setTimezone(string timezone)
        {

            if (DesignMode)
            {
                return;
            }


            if (string.IsNullOrEmpty(timezone))
            {
                setDefaultTimezone();
                return;
            }

            _timezoneName = timezone;
            this._zoneInfo = TimeZoneUtilities.getZoneInfo(_timezoneName);


            _isloading++;
            var pos = timezone.IndexOf('/');

            // The region is set first because a region change rebuilds the city list through
            // CmbRegion_SelectedIndexChanged.
            _cmbRegion.SelectedValue = _timezoneName.Substring(0, pos);
            _cmbCity.SelectedValue = _timezoneName;
            _lblTimeZoneRO.Text = _cmbRegion.SelectedItem?.ToString() + " / " + _cmbCity.SelectedItem?.ToString();

            setTimeDisplay();

            _isloading--;

          
        }

        public void setDefaultTimezone()
        {
            setTimezone(TimeZoneUtilities.getCurrentTimezone());
        }

        public string getTimezone()
        {
            return _timezoneName;
        }

        /// <summary>
        /// Looks up the current name in the map from zone names to files; returns null when there
        /// is no entry or in the designer.
        /// </summary>
        public string getTimezonePath()
        {
            if (DesignMode)
            {
                return null;
            }
            if(TimeZoneUtilities.GetOlsonFilesMap().TryGetValue(_timezoneName, out string s))
            {
                return s;
            }
            return null;
        }

        public bool ReadOnly
        {
            get { return _isReadOnly; }
            set { _InternalSetReadOnly(value); }
        }


        /// <summary>
        /// Acts only on a real change. Off the UI thread it re-runs itself through Invoke, which
        /// waits for completion. The read-only label and the two combos are shown alternately, with
        /// layout suspended so it is recomputed once.
        /// </summary>
        private void _InternalSetReadOnly(bool value)
        {

            var isChange = _isReadOnly != value;
            if (isChange)
            {
                if (this.InvokeRequired)
                    this.Invoke(new com.zalrenex.Act<bool>(_InternalSetReadOnly), value);
                else
                {
                    this._isReadOnly = value;
                    SuspendLayout();

                    _lblTimeZoneRO.Visible = _isReadOnly;
                    _cmbRegion.Visible = !_isReadOnly;
                    _cmbCity.Visible = !_isReadOnly;

                    ResumeLayout();

                }
            }
        }


        public void setLocalizer(Localizer.Localizer localizer)
        {
            _localizer = localizer;
        }

        /// <summary>
        /// The base receives the layout constraints: horizontal flow with no gaps or insets.
        /// </summary>
        public TimezoneChooser() : base("hidemode 1, flowx,gap 0,ins 0, nocache")
        {
            this.init();
        }
       
        /// <summary>
        /// Data sources are bound only once the handle exists. The region list is loaded under
        /// _isloading, and then the zone stored by init is applied again so both combos show it.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            _isloading++;
          

            InitDataSources();

            _isloading--;
            setTimezone(_timezoneName);

            base.OnHandleCreated(e);
        }


        public void init()
        {

            this.SuspendLayout();

            this.AutoSize = true;
            this.AutoScroll = false;
            // The timer ticks every second, but Timer_Tick refreshes the label only when the
            // minute changes; the timer is disposed with the control.
            System.Windows.Forms.Timer timer = new Timer();
            timer.Interval = 1000;
            timer.Tick += Timer_Tick;
            this.Disposed += (s, e) => timer.Dispose();
            timer.Start();
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            

            _cmbRegion = new LookupComboBox();
            _cmbRegion.AllowTypeAllSymbols = false;
            _cmbRegion.FormattingEnabled = true;
            _cmbRegion.WriteValueOnItemChanged = true;
            _cmbRegion.AutoSize = true;
            _cmbRegion.AutoSizeDropDown = true;
            _cmbRegion.AutoSizeMode = AutoSizeMode.GrowOnly;
            _cmbRegion.SelectedIndexChanged += CmbRegion_SelectedIndexChanged;

            _cmbCity = new LookupComboBox();
            _cmbCity.AllowTypeAllSymbols = false;
            _cmbCity.FormattingEnabled = true;
            _cmbCity.WriteValueOnItemChanged = true;

            _cmbCity.AutoSize = true;
            _cmbCity.AutoSizeDropDown = true;
            _cmbCity.AutoSizeMode = AutoSizeMode.GrowOnly;
            _cmbCity.SelectedIndexChanged += CmbCity_SelectedIndexChanged;


            _lblTimeZoneRO = new Label();
            _lblTimeZoneRO.AutoSize = true;
            _lblTimeZoneRO.Margin = new Padding(0, 6, 3, 0);
            _lblTimeZoneRO.Visible = false;

            _lblTime = new Label();
            _lblTime.AutoSize = true;
            _lblTime.Margin = new Padding(0, 6, 3, 0);

            
           
            this.Controls.Add(_cmbRegion);
            this.Controls.Add(_cmbCity);
            this.Controls.Add(_lblTimeZoneRO);
            this.Controls.Add(_lblTime);

            // A width of 0 leaves the width unlimited, while the height is capped at 19 pixels.
            this.MaximumSize = new System.Drawing.Size(0,19);

            this.ResumeLayout(false);
            this.PerformLayout();

            // Sets _timezoneName before the handle exists; the combos are filled and synced later
            // in OnHandleCreated.
            setDefaultTimezone();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            if (now.Minute != _previousTimerMinute)
            {
                _previousTimerMinute = now.Minute;
                setTimeDisplay();
            }
        }

        /// <summary>
        /// Shows the time in the chosen zone, with a day word in front when the zone's date differs
        /// from the local date. delta is the difference in day of year, for example 1 when the zone
        /// is already on the next day. The word comes from the "day1" entry of the localisation's
        /// "datefields"; failing that, from the "day" entry with a signed count such as "+1", and
        /// failing that, from the zone's short date.
        /// </summary>
        private void setTimeDisplay()
        {
            if (DesignMode)
            {
                return;
            }

            // Calls from other threads are queued on the UI thread with BeginInvoke, which does
            // not wait.
            if (InvokeRequired)
            {
                this.BeginInvoke(new com.zalrenex.Act(setTimeDisplay));
                return;
            }
           

            if (_zoneInfo != null)
            {
                string s = string.Empty;
                var date = _zoneInfo.getLocalTime(DateTime.Now);
                var delta = date.DayOfYear - (DateTime.Now).DayOfYear;
                if (delta!=0)
                {
                    string key = "day"+delta.ToString();

                    var l = TimeZoneUtilities.GetUnicodeLocalisation(System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);

                    Dictionary<string, string> dateFields = null;
                    if (l != null) 
                        if(l.TryGetValue("datefields", out dateFields))
                        {
                            if(!dateFields.TryGetValue(key, out s))
                            {
                                if (dateFields.TryGetValue("day", out s))
                                {
                                    if (delta < 0)
                                        s = delta.ToString() + " " + s;
                                    else
                                        s = "+" + delta.ToString() + " " + s;
                                       

                                }

                            }
                            
                        }

                    if(string.IsNullOrEmpty(s))
                        s = _zoneInfo.getNow(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);

                    s += " ";
                }
                _lblTime.Text = s +  _zoneInfo.getNow(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);
            }
            // The time label is hidden when no zone data was found for the name.
            _lblTime.Visible = _zoneInfo != null;

        }

        /// <summary>
        /// Fills the region combo with translated continent names. Binding needs a BindingContext,
        /// so one is created when the combo has none.
        /// </summary>
        private void InitDataSources()
        {

            if (DesignMode)
            {
                return;
            }
            _continents = TimeZoneUtilities.getContinents(true);

            var regions = new List<TranslatedValue<string>>();

            foreach (var r in _continents)
            {
                regions.Add(new TranslatedValue<string>(r.Key){Translation =r.Value});

            }


            if (_cmbRegion.BindingContext == null)
                _cmbRegion.BindingContext = new BindingContext();
            _cmbRegion.DisplayMember = "Translation";
            _cmbRegion.ValueMember = "Value";
            _cmbRegion.DataSource = regions;


        }


        /// <summary>
        /// Loads the zones of the selected region, sorts them with TranslatedValue's comparer and
        /// binds them to the city combo, with the full zone name as the value.
        /// </summary>
        private void InitCities()
        {
            if (DesignMode)
            {
                return;
            }
            Dictionary<string, string> currentCity = TimeZoneUtilities.getTimezones((string)this._cmbRegion.SelectedValue, null);

            var cities = new List<TranslatedValue<string>>();

            foreach (var city in currentCity)
            {
                cities.Add(new TranslatedValue<string>(city.Key) { Translation = city.Value });
            }


            cities.Sort(new TranslatedValue<string>());


            if (_cmbCity.BindingContext == null)
                _cmbCity.BindingContext = new BindingContext();
            _cmbCity.DisplayMember = "Translation";
            _cmbCity.ValueMember = "Value";
            _cmbCity.DataSource =  cities;

        }

        private Dictionary<string, string> _continents;

        /// <summary>
        /// Only user changes get past _isloading; they adopt the city's zone name, refresh the
        /// label and time, and raise ValueChanged.
        /// </summary>
        private void CmbCity_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (DesignMode)
            {
                return;
            }
            if (_isloading > 0) return;
            _timezoneName = (string)this._cmbCity.SelectedValue;
            this._zoneInfo = TimeZoneUtilities.getZoneInfo(_timezoneName);
            _lblTimeZoneRO.Text = this._cmbRegion.SelectedItem?.ToString() + " / " + _cmbCity.SelectedItem?.ToString();
            setTimeDisplay();
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private void CmbRegion_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.InitCities();
        }


        /// <summary>
        /// Text is the zone name. Setting it goes through setTimezone and so raises no
        /// ValueChanged.
        /// </summary>
        public override string Text
        {
            get => this.getTimezone();
            set
            {
                this.setTimezone(value);
            }
        }
    }
}
