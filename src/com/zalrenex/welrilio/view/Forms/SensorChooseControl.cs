/*
 * Combines a sensor lookup combo box and a refresh button in one horizontal row, used to pick a
 * sensor by name. Initialize builds both children, the signal-level image list and the localizer
 * hook. Each edit of the combo text checks the name before its first space and paints the box red
 * if it does not normalize, then raises TextChanged and ValueChanged. initSensors and AddSensor
 * fill the list, filtering each name through testSensor against AllowedSensors, so that list
 * should be set before sensors are added. The refresh button asks the controller given to
 * setController to fetch sensors again.
 */
using System;
using Net.Miginfocom.Winforms;
using com.zalrenex.wijilib;
using System.Windows.Forms;
using com.zalrenex.welrilio.view.Properties;
using Localizer;
using com.zalrenex.Windows.Forms;
using System.Drawing;

namespace com.zalrenex.welrilio.view.Forms
{
    public class SensorChooseControl : MigLayout
    {
        int _isloading = 0;
        LookupComboBox _saud;
        Button _btn;
        ImageList _imgList;
        public event EventHandler ValueChanged;
        /// <summary>
        /// Holds the combo's default background, read at creation before any red is applied;
        /// SAUD_TextChanged restores it once the name is valid again.
        /// </summary>
        protected Color _realBackColor;
        protected int _buttonClicked;

        /// <summary>
        /// MigLayout constraints lay the children out left to right with no gaps or insets.
        /// </summary>
        public SensorChooseControl()
            : base("hidemode 1, flowx,gap 0,ins 0, nocache")
        {
            Initialize();
        }
        protected void Initialize()
        {
            SuspendLayout();
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.AutoScroll = false;

            // The localizer reads from TranslationManager.Default and is used below to bind the
            // button to the Base_Refresh resource ID.
            Localizer.Localizer local = new Localizer.Localizer();
            local.ResourceManager = TranslationManager.Default;


            // Seven signal-level images; items pick one through SetItemImage with the value
            // DeviceState.getRfLevel returns.
            _imgList = new ImageList();
            _imgList.Images.Add(Resources.ewb);
            _imgList.Images.Add(Resources.evv);
            _imgList.Images.Add(Resources.evw);
            _imgList.Images.Add(Resources.evx);
            _imgList.Images.Add(Resources.evy);
            _imgList.Images.Add(Resources.evz);
            _imgList.Images.Add(Resources.ewa);


            _saud = new LookupComboBox();
            _saud.TextChanged += new EventHandler(SAUD_TextChanged);
            _saud.ImageList = _imgList;

            _saud.DrawMode = DrawMode.OwnerDrawVariable;
            _saud.AllowTypeAllSymbols = true;
            _saud.AutoSize = true;
            _saud.AutoSizeDropDown = true;
            _saud.AutoSizeMode = AutoSizeMode.GrowOnly;
            _saud.MinimumSize = new Size(160, 0);
            _realBackColor = _saud.BackColor;

            _btn = new Button();
            _btn.Text = "Rafraichir";
            _btn.TextImageRelation = TextImageRelation.ImageBeforeText;
            _btn.Image = Resources.dyt;
            _btn.AutoSize = true;
            _btn.AutoSizeMode = AutoSizeMode.GrowOnly;
            _btn.Click += new EventHandler(RefreshBtn_Clicked);

            Controls.Add(_saud);
            Controls.Add(_btn);

            local.SetResourceID(_btn, "Base_Refresh");


            ResumeLayout();
        }
        /// <summary>
        /// Runs on every change of the combo text, whether typed, picked or set through the Text
        /// property.
        /// </summary>
        void SAUD_TextChanged(object sender, EventArgs e)
        {
            string sensorName = _saud.Text;

            //trim value of serial numbers
            if (sensorName.IndexOf(' ') > 0)
            {
                sensorName = sensorName.Substring(0, sensorName.IndexOf(' '));
            }

            // A null result from normalization marks the name as invalid, and both normal and
            // focused backgrounds turn red.
            if (StringUtilities.normalizeSensorName(sensorName) == null)
            {
                _saud.BackColor = Color.Red;
                _saud.FocusBackColor = Color.Red;
            }
            else
            {
                _saud.BackColor = _realBackColor;
                _saud.FocusBackColor = _realBackColor;
            }

            // Raises this control's own TextChanged so listeners on the composite see the edit.
            OnTextChanged(EventArgs.Empty);

            //propager ev
            if (ValueChanged != null)
                ValueChanged(this, e);

        }



        protected string[] _allowedSensors;
        public string[] AllowedSensors
        {
            get { return _allowedSensors; }
            set { _allowedSensors = value; }
        }

        /// <summary>
        /// Resets every existing item to the unknown signal image; items are never removed, so
        /// sensors no longer connected stay listed with that image.
        /// </summary>
        public void initSensors(bool retrieve)
        {
            //Reset signal level images
            for (int i = 0; i < _saud.Items.Count; i++)
            {
                _saud.SetItemImage(_saud.Items[i], DeviceState.getRfLevel(DeviceState.RSSI_UNKNOW));
            }

            // With retrieve true, sensors are read from every active communication whose current
            // access point state exists and whose serial number is an access point; other
            // communications are skipped.
            if (retrieve)
            { //retrieve connection status
                foreach (WijiCom com in WijiManager.Instance.getCommunications())
                {
                    if (com.IsActive && com.GetCurrentAccessPointState() != null && DeviceInformations.isAccessPoint(com.GetCurrentAccessPointState().SerialNumber))
                    {
                        foreach (string name in com.GetConnectedSensors())
                        {
                            // Raw names are filtered here, and AddSensor filters again after
                            // normalizing them.
                            if (testSensor(name))
                            {
                                AddSensor(name, DeviceState.RSSI_UNKNOW);
                            }
                        }
                    }
                    else
                        continue;
                }
            }
            // Setting GrowAndShrink and then GrowOnly leaves the same GrowOnly mode Initialize
            // set, passing briefly through the mode that allows shrinking.
            _saud.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _saud.AutoSizeMode = AutoSizeMode.GrowOnly;
        }


        /// <summary>
        /// With no allowed list, or an empty one, only level sensors, data loggers and temperature
        /// sensors pass. Otherwise each entry is a keyword (V3 and BridgeBox both test for a bridge
        /// box, then Level, Temp, Ov, Logger) or, if not a keyword, a name prefix matched ignoring
        /// case; the first entry that matches returns true. Example: with {"Temp","AB"}, "AB12"
        /// passes by prefix.
        /// </summary>
        public bool testSensor(string name)
        {
            if (_allowedSensors != null && _allowedSensors.Length > 0)
            {
                foreach (string sd in _allowedSensors)
                {
                    if (sd.Equals("V3", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (DeviceInformations.isBridgeBox(name))
                            return true;
                    }
                    else if (sd.Equals("Level", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (DeviceInformations.isLevelSensor(name))
                            return true;
                    }
                    else if (sd.Equals("Temp", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (DeviceInformations.isTempSensor(name))
                            return true;
                    }
                    else if (sd.Equals("Ov", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (DeviceInformations.isStandAloneOverflow(name))
                            return true;
                    }
                    else if (sd.Equals("Logger", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (DeviceInformations.isDataLogger(name))
                            return true;
                    }
                    else if (sd.Equals("BridgeBox", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (DeviceInformations.isBridgeBox(name))
                            return true;
                    }
                    else if (name.StartsWith(sd, StringComparison.InvariantCultureIgnoreCase))
                        return true;
                }
            }
            else
            {
                if (DeviceInformations.isLevelSensor(name))
                    return true;
                if (DeviceInformations.isDataLogger(name))
                    return true;
                if (DeviceInformations.isTempSensor(name))
                    return true;

                return false;
            }

            return false;
        }


        /// <summary>
        /// Add a sensors to combobox
        /// </summary>
        /// <param name="name"></param>
        /// <param name="rssi"></param>
        public void AddSensor(string name, float rssi)
        {
            try
            {
                name = StringUtilities.normalizeSensorName(name);
            }
            catch
            {
                name = null;
            }
            if (name == null) return;

            if (!testSensor(name))
            {
                return;
            }
            //Try to find a translation
            string label;

            // The label comes from Settings.SensorNames keyed by the normalized name; with none,
            // the caption is the name plus a trailing space.
            if (!Settings.Instance.SensorNames.TryGetValue(name, out label))
                label = string.Empty;

            TranslatedValue<string> lab = null;
            // Searches for an existing item with the same normalized name, skipping items that are
            // not TranslatedValue; lab stays null unless the loop breaks on a match.
            for (int i = 0; i < _saud.Items.Count; i++)
            {
                if (_saud.Items[i] is TranslatedValue<string>)
                {
                    lab = (TranslatedValue<string>)_saud.Items[i];
                    if (lab.Value == name)
                    {
                        break;
                    }
                    else
                        lab = null;
                }
            }
            // A repeated name updates the caption and signal image of the existing item instead of
            // adding a second one; "S1" with label "Tank" becomes caption "S1 Tank".
            bool found = lab != null;
            if (lab == null)
                lab = new TranslatedValue<string>();
            lab.Value = name;
            
            lab.Translation = name + " " + label;
            if (!found)
                _saud.Items.Add(lab);

            _saud.SetItemImage(lab, DeviceState.getRfLevel(rssi));
        }


        #region Id to Text

        /// <summary>
        /// Used only by the refresh button; while it is null, refreshing just raises TextChanged.
        /// </summary>
        protected ICBridgeBox _controller;

        public void setController(ICBridgeBox controller)
        {
            _controller = controller;
        }

        #endregion

        #region properties

        /// <summary>
        /// The getter gives the combo text up to its first space, the same trimming
        /// SAUD_TextChanged applies; the setter writes the whole value, which runs
        /// SAUD_TextChanged.
        /// </summary>
        public override string Text
        {
            get
            {
                string sensorName = _saud.Text;

                //trim value of serial numbers
                if (sensorName.IndexOf(' ') > 0)
                {
                    sensorName = sensorName.Substring(0, sensorName.IndexOf(' '));
                }
                return sensorName;

            }

            set
            {
                _saud.Text = value;
            }
        }

        #endregion

        #region Button refresh clicked

        private void RefreshBtn_Clicked(object sender, EventArgs e)
        {
            // TextChanged is raised before the controller is asked to fetch sensors.
            OnTextChanged(EventArgs.Empty);
            if (_controller != null)
                _controller.LaunchGetSensors();
        }
 
        #endregion
    }
}
