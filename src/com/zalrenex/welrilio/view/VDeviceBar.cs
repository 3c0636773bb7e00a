/*
 * A device status bar that shows the current sensor's name, battery and free-memory gauges,
 * temperature, recording and sending state, an overflow indicator and a list of saved measures,
 * and passes button clicks on to the communication services. Updates may arrive off the UI thread:
 * connection changes, unsolicited data from each communication, and state dictionaries pushed
 * through setState. The setters that touch controls check InvokeRequired and re-post themselves
 * first. When the controller has a device model, setState takes the state from the model through
 * updateFromTemplate; otherwise it maps the dictionary keys onto the controls. The measures combo
 * is refilled only when the device identity changes, and the _loading counter keeps its selection
 * handler quiet during the refill.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.wijilib;
using System.IO;
using com.zalrenex.wijilib.actions;

namespace com.zalrenex.welrilio.view {
    public partial class VDeviceBar : UserControl, IVDeviceBar, IExpertChangeListener  {

        /// <summary>
        /// Controls of this bar, collected by FormsUtilities.AddControls in the constructor and
        /// handed with the state dictionary to FormsUtilities.setValues.
        /// </summary>
        IDictionary<String, Control> _controls;
        /// <summary>
        /// Last measure passed to the controller, compared by file path so that choosing the same
        /// saved file again does not call setMeasures a second time.
        /// </summary>
        SavedDeviceData _lastSelectedMeasures;
        /// <summary>
        /// Nonzero while setState refills the measures combo, so the programmatic DataSource and
        /// SelectedItem changes do not reach the controller; the handler is called once by hand
        /// after it drops back to zero.
        /// </summary>
        int _loading = 0;
        /// <summary>
        /// Device id concatenated with device name for the device whose measures fill the combo,
        /// e.g. id "A1" and name "B" give "A1B"; a different value triggers a refill.
        /// </summary>
        string _lastLoadedSensor = null;

        /// <summary>
        /// Dictionary from the last setState that took the dictionary path; it is not replaced when
        /// the device model supplies the state.
        /// </summary>
        IDictionary<String, Object> _currentValues = null;
        /// <summary>
        /// Recording state used by the start/stop button: null when unknown, and false instead of
        /// true when the device model is forced off (see setRecording).
        /// </summary>
        protected Boolean? _isRecording = null;

        public VDeviceBar() {
            InitializeComponent();

            _controls = new Dictionary<string, Control>();
            FormsUtilities.AddControls(this, _controls);

            // Programmatic selection changes also raise this event, which is why the handler
            // checks _loading.
            _cmbMeasures.SelectedIndexChanged += new EventHandler(cmbMeasures_SelectedIndexChanged);

            _btnConnect.Text = TranslationManager.Default.t("VSensorBar_Connect");

            CommunicationManager.Instance.SensorConnectedChanged += new EventHandler(OnSensorConnectedChanged);
            ControllerServices.getInstance().getApplication().AddListener(this);

            // Communications that exist now are subscribed here; ones added later are picked up
            // through OnWijiListChanged.
            com.zalrenex.wijilib.WijiManager.Instance.WijiListChanged += OnWijiListChanged;
            foreach (WijiCom WijiCom in com.zalrenex.wijilib.WijiManager.Instance.getCommunications()) {
                WijiCom.SensorUnsolicitedData += _wiji_SensorUnsolicitedData;
            }
        }

        /// <summary>
        /// The event is matched to the shown sensor by comparing its sensor name with the model's
        /// device id. Off the UI thread the method calls itself again through a synchronous Invoke
        /// with the same arguments, so the checks run a second time there. Data without a WDT_ERR
        /// entry leaves the indicator untouched.
        /// </summary>
        void _wiji_SensorUnsolicitedData(object sender, BaseSensorUnsolicitedDataEvent e) {
            if (e?.DataInterpreted != null && _controller?.getDeviceModel() != null && e.SensorName == _controller.getDeviceModel().getDeviceId()) {
                // The search starts at position 0, and a negative index means the data holds no
                // error entry.
                int indexOv = DataTypeProbe.IndexOf(e.DataInterpreted.getDataTypes(), DataTypeProbe.fromDataType(DataTypes.WDT_ERR), 0);
                if (indexOv >= 0) {
                    if (InvokeRequired) {
                        Invoke(new Act<object,BaseSensorUnsolicitedDataEvent>(_wiji_SensorUnsolicitedData), sender, e);
                    } else {
                        _imgOverflow.Visible = true;
                        double err = e.DataInterpreted.getDataAsDouble(indexOv);
                        // Any nonzero error value shows ErrorImage, and exactly 0 shows
                        // InitialImage.
                        _imgOverflow.Image = err != 0 ? _imgOverflow.ErrorImage : _imgOverflow.InitialImage;
                    }
                }
            }
        }

        /// <summary>
        /// The connected flag travels as the sender itself; a sender that is not a bool is ignored.
        /// </summary>
        void OnSensorConnectedChanged(object sender, EventArgs e) {
            if (sender is bool) setSensorConnected((bool)sender);
        }

        /// <summary>
        /// Posted asynchronously to the UI thread. It re-enables the button that its click handler
        /// disabled, and the Text "C" or "D" set here is what _btnConnected_Click reads to choose
        /// between disconnecting and reconnecting.
        /// </summary>
        void setSensorConnected(bool value) {
            if (InvokeRequired) {
                BeginInvoke(new Act<bool>(setSensorConnected), value);
            } else {
                setVisibility();
                _btnConnected.Enabled = true;
                if (value) {
                    _btnConnected.BackColor = Color.LightGreen;
                    _btnConnected.Text = "C";
                } else {
                    _btnConnected.BackColor = Color.Red;
                    _btnConnected.Text = "D";
                }
            }
        }

        
        /// <summary>
        /// Acts only for loaded devices that have a device. A null selection is passed on only when
        /// something was selected before, so it clears that choice; null after null does nothing.
        /// </summary>
        void cmbMeasures_SelectedIndexChanged(object sender, EventArgs e) {
            if (_loading == 0) {
                if (_controller.isLoadedDevice() && _controller.hasDevice()) {
                    SavedDeviceData measure = _cmbMeasures.SelectedValue as SavedDeviceData;
                    if (_lastSelectedMeasures != null && measure != null && measure.getFilePath() == _lastSelectedMeasures.getFilePath()) return;
                    if (_lastSelectedMeasures != null || measure != null) {
                        _lastSelectedMeasures = measure;
                        _controller.setMeasures(measure);
                    }
                }
            }
        }

        public void setState(IDictionary<String, Object> value) {
            if (InvokeRequired) {
                BeginInvoke(new Act<IDictionary<String,Object>>(setState), value);
            } else {
                // True when the controller has a device model; then the dictionary is not applied,
                // and only visibility and the measures list below are refreshed.
                bool complete = updateFromTemplate();
                if (!complete) {
                    // Dictionary-driven state carries no start/stop information, so null hides the
                    // button.
                    updateStartStopButtons(null);
                    _currentValues = value;
                    FormsUtilities.setValues(value, _controls);

                    // Getting if we are recording
                    bool isR = false;
                    // Every key is optional and type-checked; a missing or non-string SerialNumber
                    // clears the name.
                    if (value.ContainsKey("SerialNumber") && value["SerialNumber"] is string) {
                        setSensorName((string)value["SerialNumber"]);
                    } else {
                        setSensorName(string.Empty);
                    }

                    // isR keeps the flag for the period check below and stays false when
                    // IsRecording is missing, in which case setRecording(null) hides the recording
                    // label.
                    if (value.ContainsKey("IsRecording") && value["IsRecording"] is bool) {
                        setRecording(isR = ((bool)value["IsRecording"]));
                    } else {
                        setRecording(null);
                    }

                    // The translated format receives the raw value; when this key or VBatPercent
                    // is absent the gauge keeps its previous text, while a missing Temp clears the
                    // temperature label.
                    if (value.ContainsKey("FreeMemoryPercent")) {
                        _pglMemory.Text = String.Format(TranslationManager.Default.t("VSensorBar_FreeMemory_Text"), value["FreeMemoryPercent"]);
                    }

                    if (value.ContainsKey("VBatPercent")) {
                        _pglBattery.Text = String.Format(TranslationManager.Default.t("VSensorBar_BatteryLevel_Text"), value["VBatPercent"]);
                    }

                    if (value.ContainsKey("Temp")) {
                        _lbTemp.Text = String.Format(TranslationManager.Default.t("VSensorBar_Temperature_Text"), value["Temp"]);
                    } else {
                        _lbTemp.Text = String.Empty;
                    }

                    // A period is taken only while recording; for data loggers
                    // TemperatureRecording must also be true, otherwise 0 is passed.
                    if (value.ContainsKey("PeriodeMesure") && value["PeriodeMesure"] is int && isR) {
                        if (!DeviceInformations.isDataLogger(_controller.getDeviceId()) || (value.ContainsKey("TemperatureRecording") && value["TemperatureRecording"] is bool && (bool)value["TemperatureRecording"])) {
                            setPeriodeMesure((int)value["PeriodeMesure"]);
                        } else {
                            setPeriodeMesure(0);
                        }
                    } else {
                        setPeriodeMesure(0);
                    }

                    // "is Boolean?" matches any boxed bool, and the null check also excludes a
                    // stored null; true shows ErrorImage, false InitialImage, anything else hides
                    // the indicator.
                    if (value.ContainsKey("IsOverflow") && value["IsOverflow"] is Boolean? && value["IsOverflow"] !=null) {
                        _imgOverflow.Visible = true;
                        _imgOverflow.Image = (bool)value["IsOverflow"] ? _imgOverflow.ErrorImage : _imgOverflow.InitialImage;
                    } else {
                        _imgOverflow.Visible = false;
                    }
                }
                setVisibility();
                // Comparing the id-and-name key with _lastLoadedSensor means repeated state
                // updates for the same device keep the user's selection instead of reloading the
                // list.
                if (_controller.isLoadedDevice() && _controller.hasDevice() && (_controller.getDeviceId() + _controller.getDeviceName()) != _lastLoadedSensor) {
                    _loading++;
                    _lastLoadedSensor = _controller.getDeviceId() + _controller.getDeviceName();
                    _cmbMeasures.DisplayMember = "Translation";
                    _cmbMeasures.ValueMember = "Value";
                    List<TranslatedValue<ISavedDeviceData>> cd = null;
                    try {
                        // Any failure, such as an empty result making [0] throw, is swallowed and
                        // leaves cd null, which empties the combo.
                        cd = TranslatedValue<ISavedDeviceData>.getList(DeviceUtilities.getSavedDevices(Path.GetFileName(DeviceUtilities.getDevicePath(_controller.getDeviceModel())))[0].getData());
                    } catch { }
                    if (cd != null) {
                        foreach (TranslatedValue<ISavedDeviceData> v in cd) {
                            // Display text is the translated format filled with the measure's
                            // beginning date (with offset), formatted by the translated full-date
                            // pattern.
                            v.Translation = String.Format(TranslationManager.Default.t("VSensorBar_MeasureList_Text"), v.Value.getBeginningDateWithOffset().ToString(TranslationManager.Default.t("Base_Date_Full")));
                        }
                    }
                    _cmbMeasures.DataSource = cd;
                    if (_cmbMeasures.Items != null && _cmbMeasures.Items.Count > 0) {
                        // The last entry is selected; with an empty or null source the selection
                        // is cleared.
                        _cmbMeasures.SelectedItem = _cmbMeasures.Items[_cmbMeasures.Items.Count - 1];
                    } else {
                        _cmbMeasures.SelectedItem = null;
                    }
                    _loading--;
                    // Runs after the counter is back at zero, so the controller receives the final
                    // selection, or null, exactly once.
                    cmbMeasures_SelectedIndexChanged(_cmbMeasures, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Detaching first means a re-added communication is never subscribed twice and a removed
        /// one stays detached; removing a handler that was never attached does nothing.
        /// </summary>
        void OnWijiListChanged(object sender, WijiManager.WijiListChangedEventArgs e) {
            e.getWiji().SensorUnsolicitedData -= _wiji_SensorUnsolicitedData;
            if (e.IsAdded()) {
                e.getWiji().SensorUnsolicitedData += _wiji_SensorUnsolicitedData;
            }
        }

        /// <summary>
        /// Uses a synchronous Invoke because it returns a value. Without a controller or model it
        /// changes nothing and returns false. Otherwise the gauges are hidden with -1, and a
        /// forced-off model turns recording and a true sending flag into false for the labels,
        /// while the start/stop button still gets the unmodified pair.
        /// </summary>
        public bool updateFromTemplate() {
            if (InvokeRequired) {
                return (bool)Invoke(new Fun<bool>(updateFromTemplate));
            } else {
                if (_controller?.getDeviceModel() != null) {
                    setBattery(-1, Color.GreenYellow, null);
                    setMemory(-1, Color.GreenYellow, null);
                    KeyValuePair<bool, bool?> rs = _controller.getDeviceModel().isRecordingSending(true);
                    bool rec = rs.Key;
                    bool? sen = rs.Value;
                    if (_controller.getDeviceModel().getIsForcedOff()) {
                        if (rec) rec = false;
                        if (sen == true) sen = false;
                    }
                    updateStartStopButtons(rs);
                    setRecording(rec);
                    setSending(sen);
                    setSensorName(_controller.getDeviceModel().getDeviceName());

                    return true;
                }
                return false;
            }
        }

        public void setInfos(string infos) {
        }

        /// <summary>
        /// A null pair hides the button, as does a loaded device; otherwise the controller decides.
        /// When both start and stop are allowed, the stop image wins, and the button shows if
        /// either is allowed.
        /// </summary>
        public void updateStartStopButtons(KeyValuePair<bool, bool?>? recSend)  {
            if (InvokeRequired) {
                BeginInvoke(new Act<KeyValuePair<bool, bool?>?>(updateStartStopButtons), recSend);
                return;
            }
            if (recSend.HasValue == false) {
                _btnStartStop.Visible = false;
                return;
            }
            if (_controller.getDeviceModel().isLoadedDevice()) {
                _btnStartStop.Visible = false;
                return;
            }
            bool start = _controller.canShowStartButton(recSend.Value);
            bool stop = _controller.canShowStopButton(recSend.Value);
            if (stop) {
                _btnStartStop.Image = Properties.Resources.exx; // stop
            } else {
                _btnStartStop.Image = Properties.Resources.exv; // start
            }
            _btnStartStop.Visible = start || stop;
        }

        /// <summary>
        /// The label follows value as given, but _isRecording does not: a forced-off device
        /// reporting true shows the "On" label while _isRecording is false, so the start/stop click
        /// then starts recording.
        /// </summary>
        public void setRecording(Boolean? value) {
            if (InvokeRequired) {
                BeginInvoke(new Act<Boolean?>(setRecording), value);
                return;
            }
            _isRecording = value;
            if (value == true) {
                _isRecording = _controller.getDeviceModel().getIsForcedOff() == false;
            }
            if (value == null) {
                _lblEnreg2.Visible = false;
                _lblEnreg2.BackColor = Color.Yellow;
                _lblEnreg2.Text = TranslationManager.Default.t("VSensorBar_IsRecording_Unknow");
            } else if (value == true) {
                _lblEnreg2.Visible = true;
                _lblEnreg2.BackColor = Color.LightGreen;
                _lblEnreg2.Text = TranslationManager.Default.t("VSensorBar_IsRecording_On");
            } else {
                _lblEnreg2.Visible = true;
                _lblEnreg2.BackColor = Color.Red;
                _lblEnreg2.Text = TranslationManager.Default.t("VSensorBar_IsRecording_Off");
            }
        }

        /// <summary>
        /// Null hides the icon; true shows InitialImage and false shows ErrorImage.
        /// </summary>
        public void setSending(Boolean? value) {
            if (InvokeRequired) {
                BeginInvoke(new Act<Boolean?>(setSending), value);
                return;
            }
            if (value == null) {
                _imgSms.Visible = false;
            } else {
                if (value.Value) {
                    _imgSms.Visible = true;
                    _imgSms.Image = _imgSms.InitialImage;
                } else {
                    _imgSms.Visible = true;
                    _imgSms.Image = _imgSms.ErrorImage;
                }
            }
        }

        /// <summary>
        /// The connection button shows only for a live, not loaded, device while expert mode is
        /// above 0. Any exception, such as one from a controller that is not set yet, is swallowed
        /// and leaves visibility as it was.
        /// </summary>
        public void setVisibility() {
            if (InvokeRequired) {
                BeginInvoke(new Act(setVisibility));
            } else {
                try {
                    _btnConnected.Visible = (!_controller.isLoadedDevice() && _controller.hasDevice() && ControllerServices.getInstance().getApplication().getExpertMode() > 0);
                } catch (Exception) {
                }
            }
        }

        CDevice _controller;
        /// <summary>
        /// Must be called before setState, the combo handler, setRecording or
        /// updateStartStopButtons run, since they dereference _controller without a null check.
        /// </summary>
        public void setController(CDevice controller) {
            _controller = controller;
        }

        /// <summary>
        /// Zero or negative hides the gauge and keeps its old text, but Value is still assigned.
        /// BackColor is set after Value, so col remains even if the ValueChanged handler recolours
        /// the gauge; unlike setMemory, col goes to BackColor rather than PercentColor.
        /// </summary>
        public void setBattery(int percent, Color col, string text) {
            if (InvokeRequired) {
                BeginInvoke(new Act<int,Color,string>(setBattery), percent, col, text);
            } else {
                if (percent <= 0) {
                    _pglBattery.Visible = false;
                } else {
                    _pglBattery.Visible = true;
                    _pglBattery.Text = text;
                }
                _pglBattery.Value = percent;
                _pglBattery.BackColor = col;
            }
        }

        public void setSensorName(string sensorText) {
            if (InvokeRequired) {
                BeginInvoke(new Act<string>(setSensorName), sensorText);
            } else {
                _lbSensor.Text = sensorText;
            }
        }

        /// <summary>
        /// Same hide rule as setBattery, but col goes to PercentColor, so the background chosen by
        /// _pglMemory_ValueChanged is kept.
        /// </summary>
        public void setMemory(int percent, Color col, string text) {
            if (InvokeRequired) {
                BeginInvoke(new Act<int,Color,string>(setMemory), percent, col, text);
            } else {
                if (percent <= 0) {
                    _pglMemory.Visible = false;
                } else {
                    _pglMemory.Visible = true;
                    _pglMemory.Text = text;
                }
                _pglMemory.Value = percent;
                _pglMemory.PercentColor = col;
            }
        }

        /// <summary>
        /// Splits seconds into hours, minutes and seconds, leaving out zero parts, each with a
        /// leading space. For 3725: rem is 1, h holds the 125 seconds left, m is 2 and sec is 5,
        /// giving " 1h 2mn 5s"; 3600 gives " 1h". Other non-positive inputs give an empty string,
        /// except -5555, which gives a single space.
        /// </summary>
        public string getPeriodeAsString(int periode) {
            string s=String.Empty;
            if (periode > 0) {
                int rem = periode / 3600;
                int h = (periode - rem * 3600);
                int m = h / 60;
                int sec = periode - rem * 3600 - m * 60;
                if (rem > 0) s += " " + rem.ToString() + "h";
                if (m > 0) s += " " + m.ToString() + "mn";
                if (sec > 0) s += " " + sec.ToString() + "s";

            } else if (periode == -5555) {
                return " ";
            }
            return s;
        }

        public void setPeriodeMesure(int periodeMesure) {
            if (InvokeRequired) {
                BeginInvoke(new Act<int>(setPeriodeMesure), periodeMesure);
            }
        }

        /// <summary>
        /// Under 20 is red, under 60 yellow with orange, and otherwise white with light green; e.g.
        /// 45 gives yellow.
        /// </summary>
        private void _pglBattery_ValueChanged(object sender, EventArgs e) {
            float percentBat = _pglBattery.Value;
            if (percentBat < 20) {
                _pglBattery.BackColor = Color.Red;
                _pglBattery.PercentColor = Color.FromArgb(100, 0, 0);
            } else if (_pglBattery.Value < 60) {
                _pglBattery.BackColor = Color.Yellow;
                _pglBattery.PercentColor = Color.Orange;
            } else {
                _pglBattery.BackColor = Color.White;
                _pglBattery.PercentColor = Color.FromArgb(255, 190, 233, 190);
            }
        }

        /// <summary>
        /// Free memory uses lower thresholds than the battery: under 5 is red, under 30 yellow, and
        /// otherwise white; e.g. 12 gives yellow.
        /// </summary>
        private void _pglMemory_ValueChanged(object sender, EventArgs e) {
            float percentFreeM = _pglMemory.Value;
            if (percentFreeM < 5) {
                _pglMemory.BackColor = Color.Red;
                _pglMemory.PercentColor = Color.FromArgb(100, 0, 0);
            } else if (_pglMemory.Value < 30) {
                _pglMemory.BackColor = Color.Yellow;
                _pglMemory.PercentColor = Color.Orange;
            } else {
                _pglMemory.BackColor = Color.White;
                _pglMemory.PercentColor = Color.FromArgb(255, 190, 233, 190);
            }
        }

        /// <summary>
        /// Queues a read-state action so fresh state comes back through setState.
        /// </summary>
        private void _btnRefresh_Click(object sender, EventArgs e) {
            CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_ReadState());
        }

        /// <summary>
        /// With the option to replace the visible sensor set, the first connected device is removed
        /// only after both the save-if-different prompt and the recording test return true; either
        /// refusal cancels the load. Without a detected connection, an error box is shown instead.
        /// </summary>
        private void _btnConnect_Click(object sender, EventArgs e) {
            if (CommunicationServices.getInstance().IsWijiConnected()) {
                if (Settings.Instance.ReplaceVisibleSensorOnLoad) {
                    CDevice c = ControllerServices.getInstance().getFirstConnectedDevice();
                    if (c != null) {
                        if (!ViewServices.getInstance().SaveIfParamsDifferentsOnBridgeBox(c)) return;
                        if (!ViewServices.getInstance().TestBridgeBoxRecording(c, true)) return;
                        ControllerServices.getInstance().removeAvailableDevice(c.getDeviceId());
                    }
                }
                CommunicationServices.getInstance().LoadDevice();
            } else {
                MessageBox.Show(this, TranslationManager.Default.t("VMain_Wiji_NotDetected"), TranslationManager.Default.t("CommunicationError"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// "C" is the connected text set by setSensorConnected, so it disconnects; otherwise it
        /// reconnects by sending an empty command. The button stays disabled until the next
        /// setSensorConnected call.
        /// </summary>
        private void _btnConnected_Click(object sender, EventArgs e) {
            if (_btnConnected.Text == "C") { // disconnect
                CommunicationServices.getInstance().getCurrentAccessPoint().DisconnectAccessPoint(true);
            }
            else
            { // reconnect
                CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_SendCommands(""));
            }
            _btnConnected.Enabled=false;
        }

        /// <summary>
        /// Expert mode is part of the connection button's visibility rule, so it is re-evaluated
        /// here.
        /// </summary>
        public void expertChanged(bool value) {
            setVisibility();
        }

        private void _lblEnreg2_Click(object sender, EventArgs e) {

        }

        /// <summary>
        /// A null _isRecording does nothing, since neither comparison matches. Recording stops when
        /// true and starts when false on a forced-off model; starting on a non-V3 controller first
        /// asks the user about deleting data files.
        /// </summary>
        private void _btnStartStop_Click(object sender, EventArgs e) {
            if (_isRecording == true || (_isRecording == false && _controller.getDeviceModel().getIsForcedOff())) {
                if (!_controller.isV3() && _isRecording == false) {
                    if (!ViewServices.getInstance().AskQuestion(TranslationManager.Default.t("CBridgeBox_V2DeleteDataFiles_Title"), TranslationManager.Default.t("CBridgeBox_V2DeleteDataFiles_Question"))) return;
                }
                CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_Rec(!_isRecording.Value, _controller.getDeviceId()));
            }
        }


    }
}
