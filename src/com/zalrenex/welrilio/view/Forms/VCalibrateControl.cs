/*
 * Shows a calibrate button next to a status label and turns a numeric time string given through
 * Text into that label's text. Clicks on the inner button are raised as the panel's own Click
 * event, while clicks on the panel itself raise nothing. Text keeps the raw string, and the label
 * shows the formatted time only when the converted year passes a check. Text's setter writes to
 * the label that Initialize creates, and the constructor runs Initialize.
 */
using com.zalrenex.welrilio.view.Properties;
using Localizer;
using Net.Miginfocom.Winforms;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    public class VCalibrateControl : MigLayout, ILaunchActionControl
    {
        private int _isloading = 0;
        private Label _saud;
        private Button _btn;
        public VCalibrateControl() : base("hidemode 1, flowx,gap 0,ins 0, nocache")
        {
            this.Initialize();
        }

        protected void Initialize()
        {
            this.SuspendLayout();
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.AutoScroll = false;
            // The localizer sets the button caption from a resource id, which replaces the literal
            // text assigned below once UpdateResourceStrings runs.
            Localizer.Localizer locecal = new Localizer.Localizer() { ResourceManager = TranslationManager.Default };

            _saud = new Label();
            this._saud.Text = string.Empty;
            this._saud.Margin = new System.Windows.Forms.Padding(3, 9, 0, 0);

            _btn = new Button();
            this._btn.Text = "Étalonnage";
            this._btn.TextImageRelation = TextImageRelation.ImageBeforeText;
            this._btn.Image = Resources.gbl;
            this._btn.AutoSize = true;
            this._btn.AutoSizeMode = AutoSizeMode.GrowOnly;

            this._btn.Click += OnButtonClick;
            Controls.Add(this._btn);
            Controls.Add(this._saud);

            locecal.SetResourceID(this._btn, "VSensorParams_Button_Calibrate");

            locecal.UpdateResourceStrings();
            this.ResumeLayout();
        }


        public event EventHandler ValueChanged;
        private void OnValueChanged(object sender, EventArgs e) => ValueChanged?.Invoke(this, e);

        /// <summary>
        /// Raising the counter above zero lets the OnClick override pass the event on, and lowering
        /// it afterwards keeps direct clicks on the panel suppressed.
        /// </summary>
        private void OnButtonClick(object sender, EventArgs e)
        {
            this._buttonClicked = this._buttonClicked + 1;

            OnClick(e);

            this._buttonClicked = this._buttonClicked - 1;
        }

        protected override void OnClick(EventArgs e)
        {
            if (this._buttonClicked > 0)
                base.OnClick(e);
        }

        protected int _buttonClicked = 0;

        public void setDoDiag(bool value)
        {
        }

        public void setDoSave(string[] value)
        {
        }

        public bool isActiveOnLoadedDevice()
        {
            return true;
        }

        public bool isActiveOnOffDevice()
        {
            return false;
        }

        protected string _givenDate;

        public override string Text
        {
            get
            {
                return _givenDate;
            }

            set
            {
                _givenDate = value;
                // Null or empty input is stored as "0", so after any set the getter never returns
                // null and the parse below gets a number.
                if (string.IsNullOrEmpty(_givenDate))
                {
                    _givenDate = "0";
                }

                var t = ETCU.getTimeFromEpoch((long)StringUtilities.getIntValue(_givenDate));
                // Times in or before this year, including the zero fallback, leave the label
                // blank.
                if (t.Year > 2010)
                {
                    this._saud.Text = string.Format(TranslationManager.Default.t("VCalibrateControl_Text"), t);
                }
                else
                {
                    this._saud.Text = string.Empty;
                }
            }
        }
    }
}
