/*
 * A composite control for choosing a time zone. It combines a TimezoneChooser, an info label, a
 * checkbox and a lookup combo box, laid out left to right. Setting Text runs setTimezone, which
 * fills the label and chooser, builds one or two combo entries, sets the checkbox and then calls
 * updateVisibility. Reading Text returns the chooser's current zone. Edits in the chooser or the
 * combo box raise TextChanged and then ValueChanged. The checkbox switches the chooser between
 * read-only and editable, and unchecking it resets the chooser to the default zone.
 */
using com.zalrenex.Windows.Forms;
using Net.Miginfocom.Winforms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Allows user to chose a Timezone.
    /// </summary>
    public class TimezoneChooserUser : MigLayout
    {
        int _isloading;
        /// <summary>
        /// Raw value last passed to setTimezone, which may be null or empty. The chooser instead
        /// receives the default zone in that case.
        /// </summary>
        string _timezoneName;

        TimezoneChooser _ucTimeZone;
        Label _lblTimeZoneInfo;
        CheckBox _chkTimeZone;
        LookupComboBox _cmbTimeZoneSimple;

        /// <summary>
        /// Event that fired if timezone has changed by the user.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Create a new Instance of Timezone Chooser.
        /// </summary>
        public TimezoneChooserUser()
            : base("hidemode 1, flowx,gap 0,ins 0, nocache")
        {
            init();
        }

        /// <summary>
        /// Any exception thrown inside the try is swallowed, so steps already done before it stay
        /// applied.
        /// </summary>
        void setTimezone(string timezoneName)
        {
            _timezoneName = timezoneName;

            string timeZoneInfo = string.Empty;

            try
            {
                // For an empty name, the label shows the not-defined text followed by the default
                // zone's description, and the rest of the method works with the default zone's
                // name.
                if (string.IsNullOrEmpty(timezoneName))
                {
                    timeZoneInfo = TranslationManager.Default.t("VBridgeBox_TimeZone_NotDefined") + TimeZoneUtilities.getTimezones(null, null)[Settings.Instance.getDefaultTimezone()];
                    timezoneName = Settings.Instance.getDefaultTimezone();
                }
                else
                {
                    timeZoneInfo = TimeZoneUtilities.getTimezones(null, null)[timezoneName];
                }


                this._ucTimeZone.setTimezone(timezoneName);
                this._lblTimeZoneInfo.Text = timeZoneInfo;


                // The list always holds a keep-this-zone entry. A use-default entry is added only
                // when the zone differs from the default, so it has either one or two items.
                List<TranslatedValue<string>> values = new List<TranslatedValue<string>>();

                TranslatedValue<string> timeZoneThisSMS = new TranslatedValue<string>(timezoneName);
                timeZoneThisSMS.Translation = TranslationManager.Default.t("VBridgeBox_TimeZone_Conserve") + " [" + TimeZoneUtilities.getTimezones(null, null)[timezoneName] + "]";
                values.Add(timeZoneThisSMS);

                if (timezoneName != (Settings.Instance.getDefaultTimezone()))
                {
                    timeZoneThisSMS = new TranslatedValue<string>(Settings.Instance.getDefaultTimezone());
                    timeZoneThisSMS.Translation = TranslationManager.Default.t("VBridgeBox_TimeZone_UseDefault") + " [" + TimeZoneUtilities.getTimezones(null, null)[Settings.Instance.getDefaultTimezone()] + "]";
                    values.Add(timeZoneThisSMS);
                  
                    // Checking the box runs _chkTimeZone_CheckedChanged, which makes the chooser
                    // editable for a non-default zone.
                    this._chkTimeZone.Checked = true;
                }
                else
                {
                    // Unchecking resets the chooser to the default zone, which here is already the
                    // value it holds.
                    this._chkTimeZone.Checked = false;
                }

                // A combo box that has no parent yet may lack a BindingContext, which DataSource
                // binding needs.
                if (_cmbTimeZoneSimple.BindingContext == null)
                {
                    _cmbTimeZoneSimple.BindingContext = new BindingContext();
                }
                // The members name the TranslatedValue properties, so each entry shows its
                // Translation and yields its Value.
                _cmbTimeZoneSimple.DisplayMember = "Translation";
                _cmbTimeZoneSimple.ValueMember = "Value";
                _cmbTimeZoneSimple.DataSource = values;

                updateVisibility();
            }
            catch { }
        }

        /// <summary>
        /// Returns the chooser's value, not _timezoneName, so after an empty set it returns the
        /// default zone.
        /// </summary>
        string getTimezone()
        {
            return _ucTimeZone.getTimezone();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
        }


        /// <summary>
        /// Init
        /// </summary>
        public void init()
        {
            // Called from the constructor. The order in which controls are added below sets their
            // left-to-right order in the flowx layout.
            _ucTimeZone = new TimezoneChooser();
            _lblTimeZoneInfo = new Label();
            _chkTimeZone = new CheckBox();
            this._cmbTimeZoneSimple = new LookupComboBox();

            this.AutoScroll = false;
            this.SuspendLayout();
            this._ucTimeZone.SuspendLayout();
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;


            _cmbTimeZoneSimple.AllowTypeAllSymbols = false;
            this._cmbTimeZoneSimple.SelectedIndexChanged += new System.EventHandler(this._cmbTimeZone_SelectedIndexChanged);
            _cmbTimeZoneSimple.Visible = false;

            this._chkTimeZone.CheckedChanged += new EventHandler(_chkTimeZone_CheckedChanged);
            this._chkTimeZone.Margin = new Padding(3, 9, 3, 3);
            this._chkTimeZone.Visible = false;


            this._ucTimeZone.Margin = this._ucTimeZone.Padding = new Padding(0);
            this._ucTimeZone.Visible = false;
            this._ucTimeZone.ValueChanged += new EventHandler(_ucTimeZone_ValueChanged);
            // The chooser starts read-only and becomes editable only while the checkbox is
            // checked.
            _ucTimeZone.ReadOnly = true;
            
            this._lblTimeZoneInfo.AutoSize = true;
            this._lblTimeZoneInfo.Margin = new Padding(3, 9, 3, 0);

            this.Controls.Add(this._cmbTimeZoneSimple);
            this.Controls.Add(this._chkTimeZone);
            this.Controls.Add(this._ucTimeZone);
            this.Controls.Add(this._lblTimeZoneInfo);

            this._ucTimeZone.ResumeLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        void _ucTimeZone_ValueChanged(object sender, EventArgs e)
        {
            OnValueChanged();
        }
  
        private void _cmbTimeZone_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnValueChanged();
        }

        private void OnValueChanged()
        {
            // Text maps to the time zone, so TextChanged is raised alongside ValueChanged.
            OnTextChanged(EventArgs.Empty);

            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Updates Text and Combobox visibility.
        /// </summary>
        public void updateVisibility()
        {
            // With expert true, the chooser and checkbox are shown. The combo box is hidden
            // because it needs expert to be false, and the label is hidden because showTextbox is
            // true.
            bool expert = true;
            bool showTextbox = true;

            if (expert)
                showTextbox = true;
            else
                if (string.IsNullOrEmpty(_timezoneName))
                    showTextbox = false;
                else
                    if (_timezoneName != Settings.Instance.getDefaultTimezone())
                        showTextbox = true;
                    else
                        showTextbox = false;

            this._ucTimeZone.Visible = _chkTimeZone.Visible = expert;

            _cmbTimeZoneSimple.Visible = showTextbox && !expert;

            _lblTimeZoneInfo.Visible = !showTextbox;
        }


        void _chkTimeZone_CheckedChanged(object sender, EventArgs e)
        {
            // Setting ReadOnly from the checkbox keeps the chooser editable only while an override
            // of the default is requested.
            _ucTimeZone.ReadOnly = !_chkTimeZone.Checked;
            if (_chkTimeZone.Checked == false)
            {
                _ucTimeZone.setTimezone(Settings.Instance.getDefaultTimezone());
            }
        }

        /// <summary>
        /// Gets or sets the Timezone.
        /// </summary>
        public override string Text
        {
            get
            {
                return getTimezone();
            }
            set
            {
                setTimezone(value);
            }
        }
    }
}
