/*
 * A diagnostic window that checks the modem of one device by running a sensor-info action again
 * and again. Each finished action is turned into a ModemDiagResult, built from the state the
 * device left behind. From these the window shows the last, average and minimum signal, along with
 * operator, service, SIM and technology, and lists every reading. Showing the form starts a
 * warm-up and a counted loop of up to 14 runs. The immediate and advanced buttons instead repeat
 * runs until the deadline in _waitUntil. Each action end reaches StateChanged, which stores the
 * reading and calls Relaunch to decide whether LaunchMeasure runs again. Hiding the form cancels
 * the run, detaches the listeners and saves the session's readings. setValues must be called
 * before the form is shown, because OnVisibleChanged dereferences _model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using BrightIdeasSoftware;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using com.zalrenex.welrilio.model;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.Languages;
using System.Threading;
using com.zalrenex.Windows.Forms;
using System.Net.Cache;
using com.zalrenex.welrilio.model.savedfiles;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    public partial class VDiagModem : Form, IStateChangeListener, IMessageChangeListener, IProgressChangeListener
    {
        [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
        public partial class ModemDiagResult
        {
            /// <summary>
            /// Json.NET serializes these fields directly, because of the field-based JsonObject
            /// setting. The lists saved in OnVisibleChanged and read back in LoadSaved keep only
            /// these raw values; every display property below is recomputed from them.
            /// </summary>
            [Newtonsoft.Json.JsonProperty]
            DateTime _time;
            [Newtonsoft.Json.JsonProperty]
            double _rssi;
            [Newtonsoft.Json.JsonProperty]
            double _vbat;
            [Newtonsoft.Json.JsonProperty]
            string _operator;
            [Newtonsoft.Json.JsonProperty]
            string _service;
            [Newtonsoft.Json.JsonProperty]
            string _sim;
            [Newtonsoft.Json.JsonProperty]
            string _band;
            [Newtonsoft.Json.JsonProperty]
            string _imei;
            /// <summary>
            /// get replaces a null antenna or technology with an empty string, so a reading built
            /// there holds "" rather than null for these two.
            /// </summary>
            [Newtonsoft.Json.JsonProperty]
            [System.ComponentModel.DefaultValue("")]
            string _antenna;
            [Newtonsoft.Json.JsonProperty]
            [System.ComponentModel.DefaultValue("")]
            string _techno;
            /// <summary>
            /// Stays -1 when the service text is not a plain integer. Service, ServiceError and
            /// ServiceType branch on that marker.
            /// </summary>
            [Newtonsoft.Json.JsonProperty]
            int _serviceType = -1;

            /// <summary>
            /// Stamps the reading with the local time it was built, which is when the action ended.
            /// When a saved list is loaded, Json.NET calls this constructor and then overwrites
            /// _time with the stored value.
            /// </summary>
            public ModemDiagResult()
            {
                _time = DateTime.Now;
            }

            /// <summary>
            /// A reading from the modem values the sensor info command left in the bridge box
            /// state; the IMEI is taken from a response line starting with "IMEI". Null when the
            /// action gave no responses or the state holds no modem.
            /// </summary>
            public static ModemDiagResult get(object result, DeviceState state)
            {
                // The cast with "as" yields null when the inner state is some other kind of state,
                // and the check below then returns null.
                BridgeBoxState bb = (state != null) ? state.InnerState as BridgeBoxState : null;
                if (!(result is string[]) || bb == null || !bb.HasModem)
                    return null;

                ModemDiagResult mdr = new ModemDiagResult();
                mdr._rssi = bb.ModemRSSI;
                mdr._vbat = bb.BatteryVoltage;
                mdr._operator = bb.ModemOperator;
                // The service text is made non-null so the Trim here and the StartsWith calls in
                // Service cannot throw. Operator, SIM and band are copied as they are and may stay
                // null.
                mdr._service = bb.ModemService ?? string.Empty;
                mdr._sim = bb.ModemSimStatus;
                mdr._band = bb.ModemBand;
                mdr._techno = bb.ModemTechnology ?? string.Empty;
                mdr._antenna = bb.ModemExternalAntenna ?? string.Empty;
                int serviceType;
                // Trim lets padded codes parse, so " 1 " becomes 1; text such as "ERROR" leaves
                // _serviceType at -1.
                if (int.TryParse(mdr._service.Trim(), out serviceType))
                    mdr._serviceType = serviceType;
                foreach (string response in (string[])result)
                {
                    // Splitting on both CR and LF leaves empty pieces between "\r\n" pairs; these
                    // fail the prefix test harmlessly.
                    foreach (string line in (response ?? string.Empty).Split('\r', '\n'))
                    {
                        // Each matching line overwrites the last one, so the final IMEI line wins.
                        // Example: "IMEI: 3512" gives ": 3512" after Substring(4), then "3512"
                        // after trimming spaces, colons and equals signs.
                        if (line.Trim().StartsWith("IMEI", StringComparison.OrdinalIgnoreCase))
                            mdr._imei = line.Trim().Substring(4).Trim(' ', ':', '=');
                    }
                }
                return mdr;
            }

            public DateTime Time
            {
                get { return _time; }
            }

            public string Hour
            {
                // Time only, in the current culture's long format, with no date part. This is the
                // aspect that _colHour displays and sorts on.
                get { return _time.ToLongTimeString(); }
            }

            public double RssiValue
            {
                get { return _rssi; }
            }

            public string Rssi
            {
                // Formatted with the current culture, so -85 gives "-85 dBm".
                get { return _rssi.ToString() + " dBm"; }
            }

            public string Imei
            {
                get { return _imei; }
            }

            public string Techno
            {
                get { return _techno; }
            }

            public string Antenna
            {
                get { return _antenna; }
            }

            public string Asu
            {
                // Maps dBm onto the ASU scale using double arithmetic. Example: -85 gives
                // (−85+113)/2 = 14, and -112 gives 0.5.
                get { return ((_rssi + 113) / 2).ToString(); }
            }

            public string Operator
            {
                get { return _operator; }
            }

            /// <summary>
            /// 1 when no operator was reported, otherwise 0; updateInfoText picks the error icon
            /// when this is above 0.
            /// </summary>
            public int OperatorError
            {
                get
                {
                    if (string.IsNullOrEmpty(_operator))
                        return 1;
                    return 0;
                }
            }

            public string ServiceReal
            {
                get { return _service; }
            }

            /// <summary>
            /// Numeric codes 0, 1, 2, 3 and 5 get translated texts; 4 and any other number fall
            /// back to the raw text. For non-numeric text, a case-insensitive "error" or "unknow"
            /// prefix is translated, so "Unknown" also matches. Anything else is shown raw.
            /// </summary>
            public string Service
            {
                get 
                {
                    if (_serviceType >= 0)
                    {
                        switch (_serviceType)
                        {
                            case 0:
                                return TranslationManager.Default.t("ModemDiag_Service_0");
                            case 1:
                                return TranslationManager.Default.t("ModemDiag_Service_1");
                            case 2:
                                return TranslationManager.Default.t("ModemDiag_Service_2");
                            case 3:
                                return TranslationManager.Default.t("ModemDiag_Service_3");
                            case 5:
                                return TranslationManager.Default.t("ModemDiag_Service_5");
                            default:
                                return _service;
                        }
                    }

                    if (_service.StartsWith("error", StringComparison.InvariantCultureIgnoreCase))
                        return TranslationManager.Default.t("VExport_Export_Item_Error");
                    if (_service.StartsWith("unknow", StringComparison.InvariantCultureIgnoreCase))
                        return TranslationManager.Default.t("Base_Unknown");
                    return _service;
                }
            }

            /// <summary>
            /// Three levels. It is 0 for codes 1 and 5, 1 for codes 0 and 2, and 2 for everything
            /// else, including 3, 4 and the non-numeric -1. updateInfoText treats level 2 during a
            /// no-signal reading as the modem still starting.
            /// </summary>
            public int ServiceError
            {
                get 
                {
                    if (_serviceType == 1 || _serviceType == 5)
                        return 0;
                    if (_serviceType == 2 || _serviceType == 0)
                        return 1;
                    return 2;
                }
            }

            public int ServiceType
            {
                get { return _serviceType; }
            }

            public string SimReal
            {
                get { return _sim; }
            }

            /// <summary>
            /// Types 0, 1 and 3 give translated texts. Other types show the raw status, so "SIM
            /// PUK" (type 2) or an unrecognised text (type -1) appears unchanged.
            /// </summary>
            public string Sim
            {
                get
                {
                    switch (SimType)
                    {
                        case 0:
                            return TranslationManager.Default.t("Base_Ready");
                        case 1:
                            return TranslationManager.Default.t("CBridgeBox_PinCode_NeedPinCode");
                        case 3:
                            return TranslationManager.Default.t("VExport_Export_Item_Error");
                        case 4:
                            return "Blocked";
                    }

                    return _sim;
                }
            }

            /// <summary>
            /// A second, explanatory SIM line. It is empty unless a case matches, and
            /// updateInfoText hides its label when it is empty.
            /// </summary>
            public string Sim2
            {
                get
                {
                    switch (SimType)
                    {
                        case 3:
                            return TranslationManager.Default.t("CBridgeBox_PinCode_SIMError");
                        case 4:
                            return "You need to insert your SIM card in your phone to unblock it";
                    }

                    return string.Empty;
                }
            }

            /// <summary>
            /// Exact, case-sensitive comparisons; the static string.Equals accepts a null _sim and
            /// returns false. PIN2, PUK and PUK2 all map to 2, and any other text gives -1.
            /// </summary>
            public int SimType
            {
                get
                {
                    if (string.Equals("READY", _sim))
                        return 0;
                    if (string.Equals("ERROR", _sim))
                        return 3;
                    if (string.Equals("SIM PIN", _sim))
                        return 1;
                    if (string.Equals("SIM PIN2", _sim))
                        return 2;
                    if (string.Equals("SIM PUK", _sim))
                        return 2;
                    if (string.Equals("SIM PUK2", _sim))
                        return 2;

                    return -1;
                }
            }

            /// <summary>
            /// The same as SimType. Checks of the form "&gt; 0" therefore treat READY (0) and an
            /// unrecognised status (-1) as no error. 1 brings up the PIN chooser, and 3 is hidden
            /// during startup.
            /// </summary>
            public int SimError
            {
                get
                {
                    return SimType;
                }
            }

            public string Band
            {
                get { return _band; }
            }

            public double VBat
            {
                get { return _vbat; }
            }
        }

        /// <summary>
        /// Set by setValues; its device id drives the technology column, and its parameters may be
        /// saved before a run.
        /// </summary>
        protected IJIDevice _model;
        /// <summary>
        /// The main repeated action: keep the connection up, then read sensor info. Built in
        /// setAction; LaunchMeasure uses it when given null.
        /// </summary>
        protected IActionParameters _action;
        protected IActionParameters _actionWarmUp;
        protected IActionParameters _actionStayAlive;
        protected IActionParameters _actionResetModem;
        protected IActionParameters _actionRegistration;
        /// <summary>
        /// Serial of the device under test. Actions target it, and listener events from any other
        /// device or access point are ignored.
        /// </summary>
        protected string _waitedSensor;

        /// <summary>
        /// When true, LaunchMeasure may prepend a parameter-save action if the model reports
        /// changed parameters.
        /// </summary>
        protected bool _save;

        /// <summary>
        /// Start of the current run, used as the zero point of both countdown and deadline
        /// percentages.
        /// </summary>
        protected DateTime _startAction = DateTime.MinValue;
        /// <summary>
        /// Readings currently displayed. resetInfoText clears it, and read-only mode replaces it
        /// with a saved list.
        /// </summary>
        protected List<ModemDiagResult> _values = new List<ModemDiagResult>();
        /// <summary>
        /// Every reading taken by this instance. Reset does not clear it, and it is saved when the
        /// form hides.
        /// </summary>
        protected List<ModemDiagResult> _valuesToSave = new List<ModemDiagResult>();
        /// <summary>
        /// Set once per instance, so every save made by this window uses the same file name.
        /// </summary>
        DateTime _firstLaunch;

        /// <summary>
        /// Blank 16×16 placeholder shown in the status icons before any reading exists.
        /// </summary>
        private System.Drawing.Image emptyImage = new System.Drawing.Bitmap(16, 16);
        /// <summary>
        /// Run count for the progress formula in counted mode: 14 when the form is shown, 0 in
        /// deadline and reset runs.
        /// </summary>
        private int _totalLaunch = -1;
        IActionParameters _launchedAction;
        int _minTimeBetweenDiag = 500;
        /// <summary>
        /// Counted mode stops early once this many readings with usable signal have been collected.
        /// </summary>
        int _minLaunchTimes = 8;
        /// <summary>
        /// Tick count at which the modem was seen starting up; 0 means unset. Missing operator,
        /// service or SIM texts are blanked for 15 s after it.
        /// </summary>
        protected int _startupBeginAt = 0;
        /// <summary>
        /// Moment a delayed advanced run begins. The wait thread loops until then, and the
        /// countdown bar measures against it.
        /// </summary>
        DateTime _beginLaunchAt = DateTime.MinValue;
        /// <summary>
        /// End of a deadline run; DateTime.MinValue means counted mode or no deadline.
        /// </summary>
        DateTime _waitUntil = DateTime.MinValue;
        /// <summary>
        /// Consecutive readings with a SIM error; StateChanged cancels the run when this gets too
        /// high.
        /// </summary>
        int _simErrors = 0;
        bool _firstDataAdded = false;
        /// <summary>
        /// Previous visibility, so OnVisibleChanged acts only on real shown/hidden transitions.
        /// </summary>
        protected bool _previousVisible;

        /// <summary>
        /// Both are read and written from the UI thread and from the delayed-start thread.
        /// </summary>
        bool _canceled = false;
        bool _running = false;
        /// <summary>
        /// Relaunches left in counted mode; _rssiLaunchTimes counts readings with usable signal
        /// toward _minLaunchTimes.
        /// </summary>
        int _launchTimes = 0;
        int _rssiLaunchTimes = 0;
        protected bool _advancedMode = false;
        /// <summary>
        /// True when the model is a loaded device. Launching is blocked, and saved runs are shown
        /// instead.
        /// </summary>
        bool _readOnlyMode = false;

        public VDiagModem()
        {
            _firstLaunch = DateTime.Now;
            InitializeComponent();
            // The progress widgets stay hidden until a run starts.
            _pgTotal.Visible = false;
            _pgAction.Visible = false;
            _lblCurrentActionState.Visible = false;

            // The localizer translates through the shared translation manager; the explicit
            // assignments below then set texts directly.
            localizer1.ResourceManager = TranslationManager.Default;
            // The keys "modem_0" to "modem_5" must match the names returned by
            // getModemRssiImageName. Both the status icons and the list columns look up images by
            // these keys.
            imageList1.Images.Add("modem_0", global::com.zalrenex.welrilio.view.Properties.Resources.ety);
            imageList1.Images.Add("modem_1", global::com.zalrenex.welrilio.view.Properties.Resources.etz);
            imageList1.Images.Add("modem_2", global::com.zalrenex.welrilio.view.Properties.Resources.eua);
            imageList1.Images.Add("modem_3", global::com.zalrenex.welrilio.view.Properties.Resources.eub);
            imageList1.Images.Add("modem_4", global::com.zalrenex.welrilio.view.Properties.Resources.euc);
            imageList1.Images.Add("modem_5", global::com.zalrenex.welrilio.view.Properties.Resources.eud);

            _lblAverageSignalLabel.Text = TranslationManager.Default.t("AggregationFunction_AVG");
            _lblDelayedStart.Text = TranslationManager.Default.t("VDiagModem_StartTheDiagnostic");
            _lblDuration.Text = TranslationManager.Default.t("VDiagModem_TestDuring");
            _lblLastOperatorLabel.Text = TranslationManager.Default.t("ModemDiag_Operator");
            _lblLastServiceLabel.Text = TranslationManager.Default.t("ModemDiag_Service");
            _lblLastSignalLabel.Text = TranslationManager.Default.t("ModemDiag_SignalStrength");
            _lblLastSimLabel.Text = TranslationManager.Default.t("SIMCard");
            _lblTechnoLabel.Text = TranslationManager.Default.t("ModemDiag_Techno");
            _lblMinimumSignalLabel.Text = TranslationManager.Default.t("AggregationFunction_MIN");
            _lblMinute.Text = "mn";
            Text = TranslationManager.Default.t("CBridgeBox_ModemDiagnostic_Title");
            _btnAdvanced.Text = TranslationManager.Default.t("VCalibrate_Advanced_Text");
            _btnAdvancedLaunch.Text = TranslationManager.Default.t("VSensorTroubleShoot_ButtonLaunchAction");
            _btnLaunchImmediate.Text = TranslationManager.Default.t("VDiagModem_Button_LaunchAnImmediateDiagnostic");
            _btnCancelAction.Text = TranslationManager.Default.t("Base_Cancel");
            _btnValidate.Text = TranslationManager.Default.t("Base_Close");
            _colBand.Text = TranslationManager.Default.t("ModemDiag_Band");
            _colHour.Text = TranslationManager.Default.t("Base_Time");
            _colOperator.Text = TranslationManager.Default.t("ModemDiag_Operator");
            _colService.Text = TranslationManager.Default.t("ModemDiag_Service");
            _colSim.Text = "SIM";
            _colTechno.Text = TranslationManager.Default.t("ModemDiag_Techno");
            _btnCopy.Text = TranslationManager.Default.t("TableControl_Copy");
            _btnResetValues.Text = TranslationManager.Default.t("TableControl_Empty");

            // Delay choices in seconds, with 0 shown as "Now". Values under 60 are labelled in
            // seconds and larger ones in whole minutes, so 120 becomes 2 "mn".
            var sources = new List<TranslatedValue<int>>();
            var delaySeconds = new[] { 15, 30, 45, 60, 120, 180, 300, 600 };
            sources.Add(new TranslatedValue<int>(0).translate(TranslationManager.Default.t("Now")));
            foreach (var timeS in delaySeconds)
            {
                if (timeS < 60)
                    sources.Add(new TranslatedValue<int>(timeS).translateF(StringUtilities.getTimespanFormat("second-future", timeS, true, null), timeS, "s"));
                else
                    sources.Add(new TranslatedValue<int>(timeS).translateF(StringUtilities.getTimespanFormat("minute-future", timeS / 60, true, null), timeS / 60, "mn"));
            }
            // ValueMember "Value" makes SelectedValue the int number of seconds, which
            // _btnAdvancedLaunch_Click casts directly.
            _lstDelayedStart.DataSource = sources;
            _lstDelayedStart.ValueMember = "Value";
            _lstDelayedStart.DisplayMember = "Translation";
            // Both columns return an image key string that the list resolves against its
            // SmallImageList, imageList1.
            _colAsu.ImageGetter = getModemRssiColumnImage;
            _colRssi.ImageGetter = getModemRssiColumnImage;
            // Overrides the designer setting so results are shown without check boxes.
            _lstResults.CheckBoxes = false;
            _lstResults.Sort(_colHour, SortOrder.Descending);

            // _model is still null here, so the technology row and column start hidden until
            // setValues runs.
            resetInfoText();
        }

        public void setValues(string deviceSn, IJIDevice bb)
        {
            _waitedSensor = deviceSn;
            _model = bb;
            // Called again so technology visibility is recomputed for the new device.
            resetInfoText();
        }

        /// <summary>
        /// Builds every action the window launches. The warm-up reads sensor info first and then
        /// asks to stay connected; the main action does the same two steps in the reverse order.
        /// Must run before any launch, since the launch paths use these fields.
        /// </summary>
        public void setAction(IActionParameters action, bool save)
        {
            _save = save;

            _actionWarmUp = new SendCommands(new WijiCommand(Commands.GetSensorInfo),
                new WijiCommand(Commands.STAY_CONNECTED, true));
            _actionStayAlive = new SendCommands("");
            _actionResetModem = new SendCommands(new WijiCommand("modem reset"));
            _action = new SendCommands(new WijiCommand(Commands.STAY_CONNECTED, true),
                new WijiCommand(Commands.GetSensorInfo)).setName("ModemDiag");

            // Launched by the immediate-diagnostic button as the first action of a five-minute
            // deadline run.
            _actionRegistration = (BaseActionParameters)new SendCommands(new WijiCommand(Commands.STAY_CONNECTED, true),
                new WijiCommand("modem registration", 5000, true, null))
                .setName("Modem Registration");
        }

        /// <summary>
        /// Called from listener callbacks; blocking Invoke moves the work to the UI thread before
        /// any control is touched.
        /// </summary>
        protected void updateInfoText()
        {
            if (InvokeRequired)
            {
                Invoke(new Act(updateInfoText));
                return;
            }

            if (_values != null)
            {
                if (_values.Count != 0)
                {
                    double sum = 0;
                    double min = double.MaxValue;
                    double minVBat = double.MaxValue;
                    int countAvg = 0;

                    // Only readings with -113 < RSSI < 0 count toward average, minimum and lowest
                    // battery. Example: -80, -90 and -113 give an average of -85 and a minimum of
                    // -90; the -113 reading is skipped. The battery minimum also ignores voltages
                    // of 0 or less.
                    for (int i = 0; i < _values.Count; i++)
                    {
                        if (_values[i].RssiValue > -113 && _values[i].RssiValue < 0)
                        {
                            sum += _values[i].RssiValue;
                            countAvg++;
                            if (_values[i].RssiValue < min)
                                min = _values[i].RssiValue;
                            if (_values[i].VBat < minVBat && _values[i].VBat > 0)
                                minVBat = _values[i].VBat;
                        }
                    }

                    // NaN marks "no usable reading"; the labels then show "?" and the icon falls
                    // back to "modem_0".
                    if (countAvg == 0)
                        sum = double.NaN;
                    else
                        sum = sum / countAvg;

                    if (min == double.MaxValue)
                        min = double.NaN;

                    if (minVBat == double.MaxValue)
                        minVBat = double.NaN;

                    // Readings are appended in arrival order, so the last element is the newest.
                    ModemDiagResult mdr = _values[_values.Count - 1];

                    _imgAverageSignalValue.Image = getModemRssiImage(sum);
                    _lblAverageSignalValue.Text = double.IsNaN(sum) ? "?" : Math.Round(sum).ToString() + " dBm";


                    _imgMinimumSignalValue.Image = getModemRssiImage(min);
                    _lblMinimumSignalValue.Text = double.IsNaN(min) ? "?" : min.ToString() + " dBm";

                    _imgLastSignalValue.Image = getModemRssiImage(mdr);
                    // At -113 or below there is no usable signal. The label then shows "Starting
                    // modem..." for service level 2, or otherwise the service text.
                    if (mdr.RssiValue > -113)
                        _lblLastSignalValue.Text = mdr.Rssi;
                    else
                        if (mdr.ServiceError > 1)
                            _lblLastSignalValue.Text = "Starting modem...";
                        else
                            _lblLastSignalValue.Text = mdr.Service;

                    bool isStartingUp = false;
                    // isStartingUp holds only once _startupBeginAt is set, and while the ETCU.GE
                    // test on _startupBeginAt + 15000 against the current tick count passes.
                    if (_startupBeginAt != 0 && ETCU.GE(_startupBeginAt + 15000, Environment.TickCount))
                    {
                        isStartingUp = true;
                    }


                    _imgLastOperatorValue.Image = (mdr.OperatorError > 0 ? global::com.zalrenex.welrilio.view.Properties.Resources.erm : global::com.zalrenex.welrilio.view.Properties.Resources.dxp);
                    // During startup a missing operator is left blank instead of showing empty or
                    // error text.
                    _lblLastOperatorValue.Text = mdr.OperatorError > 0 & isStartingUp ? "" : mdr.Operator;

                    _imgLastServiceValue.Image = (mdr.ServiceError > 0 ? global::com.zalrenex.welrilio.view.Properties.Resources.erm : global::com.zalrenex.welrilio.view.Properties.Resources.dxp);
                    _lblLastServiceValue.Text = mdr.ServiceError > 1 & isStartingUp ? "" : mdr.Service;

                    _imgLastSimValue.Image = (mdr.SimError > 0 ? global::com.zalrenex.welrilio.view.Properties.Resources.erm : global::com.zalrenex.welrilio.view.Properties.Resources.dxp);
                    _lblLastSimValue.Text = mdr.SimError == 3 & isStartingUp ? "" : mdr.Sim;
                    // The PIN entry appears only for the "SIM PIN" status, and never in read-only
                    // mode.
                    pinChooseControl1.Visible = mdr.SimError == 1 && !_readOnlyMode;

                    _lblLastSimValue2.Text = mdr.Sim2;
                    _lblLastSimValue2.Visible = !string.IsNullOrEmpty(mdr.Sim2) && !(mdr.SimError == 3 & isStartingUp);
                    _lblLastSimValue2.ForeColor = mdr.SimError == 0 ? Color.DarkOliveGreen :
                        mdr.SimError == 1 ? Color.DarkOrange :
                        Color.DarkRed;

                    // Sorting by time runs only until the first data arrives, so a sort the user
                    // picks later is kept on refresh.
                    _lstResults.SetObjects(_values);
                    if (!_firstDataAdded)
                        _lstResults.Sort(_colHour, SortOrder.Descending);
                    if (_values.Count > 0)
                        _firstDataAdded = true;

                    _lblImeiValue.Text = mdr.Imei;
                    _lblTechno.Text = mdr.Techno;
                    // Shows the lowest battery voltage among usable readings, not the latest one.
                    _lblVbatValue.Text = (double.IsNaN(minVBat) ? "?" : minVBat.ToString() + "V");
                }
                else
                {
                    resetInfoText();
                }
            }
            else
            {
                resetInfoText();
            }
        }

        /// <summary>
        /// Called every 500 ms from the wait thread. BeginInvoke queues the update without blocking
        /// that thread.
        /// </summary>
        protected void setActionStateCountDown()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Act(setActionStateCountDown));
                return;
            }

            if(!_canceled)
            {
                if (_beginLaunchAt > DateTime.Now)
                {
                    _lblCurrentActionState.Text = "Action start in " + StringUtilities.getTimeSpanString(_beginLaunchAt - DateTime.Now, null, false, true);
                    _pgAction.Visible = true;
                    _pgTotal.Visible = true;

                    // The action bar counts down toward the start. Example: 60 s delay with 15 s
                    // elapsed gives 45/60 = 75%.
                    double pc = (_beginLaunchAt - DateTime.Now).TotalSeconds / (_beginLaunchAt - _startAction).TotalSeconds * 100;
                    int percentage = (int)pc;
                    _pgAction.Value = percentage < 0 ? 0 : percentage > 100 ? 100 : percentage;

                    // The total bar covers the whole span from the click to the deadline. Example:
                    // 60 s delay plus 5 min gives 360 s, so 15 s elapsed shows 4%.
                    double totalPC = (DateTime.Now - _startAction).TotalSeconds / (_waitUntil - _startAction).TotalSeconds * 100;
                    int totalPercentage = (int)totalPC;
                    _pgTotal.Value = totalPercentage < 0 ? 0 : totalPercentage > 100 ? 100 : totalPercentage;
                }
            }

        }

        /// <summary>
        /// Column image getter: returns a key name, or null for rows that are not readings.
        /// </summary>
        protected object getModemRssiColumnImage(object o)
        {
            var mdr = o as ModemDiagResult;
            if (mdr == null)
                return null;
            return getModemRssiImageName(mdr);
        }

        /// <summary>
        /// A missing operator forces the no-signal key whatever the RSSI.
        /// </summary>
        protected string getModemRssiImageName(ModemDiagResult mdr)
        {
            if (string.IsNullOrEmpty(mdr.Operator))
                return "modem_0";
            return getModemRssiImageName(mdr.RssiValue);
        }

        /// <summary>
        /// Maps dBm to six keys by thresholds. Example: -95 is above -101 and at most -91, so it
        /// gives "modem_3"; -60 gives "modem_5"; NaN or -113 and below give "modem_0".
        /// </summary>
        protected string getModemRssiImageName(double rssi)
        {
            if (double.IsNaN(rssi))
                return "modem_0";

            if (rssi <= -113) return "modem_0";
            if (rssi <= -105) return "modem_1";
            if (rssi <= -101) return "modem_2";
            if (rssi <= -91) return "modem_3";
            if (rssi <= -71) return "modem_4";
            return "modem_5";
        }

        protected Image getModemRssiImage(ModemDiagResult mdr)
        {
            return imageList1.Images[getModemRssiImageName(mdr)];
        }

        /// <summary>
        /// Used for the average and minimum, which have no reading and hence no operator check.
        /// </summary>
        protected Image getModemRssiImage(double rssi)
        {
            return imageList1.Images[getModemRssiImageName(rssi)];
        }

        /// <summary>
        /// Clears the shown readings but not _valuesToSave, so a reset does not remove readings
        /// from the session's save.
        /// </summary>
        protected void resetInfoText()
        {
            if (InvokeRequired)
            {
                Invoke(new Act(resetInfoText));
                return;
            }

            _values.Clear();
            _lstResults.SetObjects(_values);
            _lstResults.Sort(_colHour, SortOrder.Descending);

            _imgLastSignalValue.Image = emptyImage;
            _imgAverageSignalValue.Image = emptyImage;
            _imgMinimumSignalValue.Image = emptyImage;
            _imgLastOperatorValue.Image = emptyImage;
            _imgLastServiceValue.Image = emptyImage;
            _imgLastSimValue.Image = emptyImage;
            _lblAverageSignalValue.Text = "";
            _lblLastSignalValue.Text = "";
            _lblMinimumSignalValue.Text = "";
            _lblLastSimValue.Text = "";
            _lblLastOperatorValue.Text = "";
            _lblLastServiceValue.Text = "";
            _lblImeiValue.Text = "";
            // Technology is shown only when a model is set and DeviceInformations.isV4 accepts its
            // id. RebuildColumns makes the list apply the changed IsVisible.
            _lblTechnoLabel.Visible = _lblTechno.Visible = (_model != null && DeviceInformations.isV4(_model.getDeviceId()));
            _colTechno.IsVisible = (_model != null && DeviceInformations.isV4(_model.getDeviceId()));
            _lstResults.RebuildColumns();
            _lblTechno.Text = "";
        }

        #region Actions 
        /// <summary>
        /// Starts one action for _waitedSensor and registers this form for state, progress and
        /// message events. _model must be set.
        /// </summary>
        protected void LaunchMeasure(bool saveIfNeeded, IActionParameters action)
        {
            string debug = "---------< Modem diag Launched at " + System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff");
            Console.WriteLine(debug);
            _canceled = false;
            _running = true;
            CommunicationManager.Instance.addStateChangeListener(this);
            CommunicationManager.Instance.addProgressChangeListener(this);
            CommunicationManager.Instance.addMessageChangeListener(this);

            // A null action means the main diagnostic action.
            IActionParameters launchAction = (action != null ? action : _action);
            // When saving is on and the device parameters changed, a composite action sends the
            // parameters first and then the measurement.
            if (_save && saveIfNeeded && _model.hasParametersChanged())
                launchAction = new CompositeActionParameters(CommunicationServices.getInstance().GetAction_SetWijiBoxParams(false, _model),
                    launchAction
                );
            // Remembered by reference. The listeners only react to this exact object, which may be
            // the composite rather than the action passed in.
            _launchedAction = launchAction;
            // Suspends the shared waiting box; it is resumed when the loop ends or the form
            // closes.
            ControllerServices.getInstance().GetSimpleWaitingBox().Suspend();
            // Every deadline launch, relaunches from Relaunch included, goes through the
            // background thread, so the warm-up is sent again before each one. Once _beginLaunchAt
            // has passed, the waiting loop is skipped.
            if (_waitUntil != DateTime.MinValue)
            {
                setActionStateCountDown();
                new Thread(WaitForLaunchThreaded)
                {
                    Priority = ThreadPriority.BelowNormal,
                    IsBackground = true
                }.Start(new object[]{ launchAction, _beginLaunchAt });
                return;
            }
            // Counted mode without a deadline launches directly on the caller's thread.
            CommunicationServices.getInstance().LaunchAction(launchAction, _waitedSensor, false);
        }

        protected void WaitForLaunchThreaded(object p)
        {
            var launchAction = ((object[])p)[0] as IActionParameters;
            var untilLaunchAM = (DateTime)((object[])p)[1];
            // The warm-up is not _launchedAction here, so its own end events are ignored by
            // StateChanged.
            if (_actionWarmUp != null)
            {
                CommunicationServices.getInstance().LaunchAction(_actionWarmUp, _waitedSensor, false);
            }
            // Holds the connection open and refreshes the countdown every 500 ms until the start
            // time, unless canceled.
            while (!_canceled && DateTime.Now < untilLaunchAM)
            {
                if (CommunicationServices.getInstance().getCurrentAccessPoint() != null)
                    CommunicationServices.getInstance().getCurrentAccessPoint().StayConnected(_waitedSensor);
                setActionStateCountDown();
                Thread.Sleep(500);
            }
            // A cancel during the wait only resets the UI; the measurement is never launched.
            if (_canceled)
                LaunchMeasureThreaded_ActionLaunching(false);
            else
                CommunicationServices.getInstance().LaunchAction(launchAction, _waitedSensor, false);
        }

        #endregion

        /// <summary>
        /// Closing is turned into hiding, so the instance can be shown again. The current command
        /// is canceled, with errors ignored, the listeners are removed and the waiting box is
        /// resumed. The actual close goes ahead only while the form is disposing.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!this.Disposing)
            {
                e.Cancel = true;
                try
                {
                    CommunicationManager.Instance.getCurrentWijiCom().CancelCurrentCommand();
                }
                catch (Exception)
                {
                }
                CommunicationManager.Instance.removeStateChangeListener(this);
                CommunicationManager.Instance.removeProgressChangeListener(this);
                CommunicationManager.Instance.removeMessageChangeListener(this);
                ControllerServices.getInstance().GetSimpleWaitingBox().Resume();
                Hide();
            }
        }

        /// <summary>
        /// Marshals to the UI thread and returns the result of the UI-thread call.
        /// </summary>
        public bool LoadSaved()
        {
            if (InvokeRequired)
            {
                return (bool) Invoke(new Fun<bool>(LoadSaved));
            }
            // Loads every saved extra for this device whose name matches the pattern written in
            // OnVisibleChanged.
            var debugInfo = SavedFilesManager.DEFAULT.loadExtras("ModemDiag_*", _waitedSensor);

            if (debugInfo != null)
            {
                List<TranslatedValue<List<ModemDiagResult>>> sourc = new List<TranslatedValue<List<ModemDiagResult>>>();
                foreach (object result in debugInfo)
                {
                    if (result is List<ModemDiagResult>)
                    {
                        var md = (List<ModemDiagResult>)result;
                        // Empty lists are skipped, because the label needs the time of the first
                        // reading.
                        if (md.Count > 0)
                        {
                            var start = md[0].Time;
                            sourc.Add(new TranslatedValue<List<ModemDiagResult>>(md).translateF("Modem diag at {0}", start));
                        }
                    }
                }
                _cmbSave.DataSource = sourc;
                _cmbSave.DisplayMember = "Translation";
                _cmbSave.ValueMember = "Value";
                if (sourc.Count > 0)
                {
                    _cmbSave.Visible = true;
                    _cmbSave.Enabled = true;
                    _cmbSave.SelectedIndex = 0;
                    // Called explicitly so the first saved run is shown at once, whether or not
                    // setting SelectedIndex raised the event.
                    _cmbSave_SelectedIndexChanged(this, EventArgs.Empty);
                    return true;
                }
            }
            _cmbSave.Enabled = true;
            return false;
        }

        #region ComActions Implementation

        /// <summary>
        /// Runs on the UI thread. Only the end of the launched action for this device (or its
        /// access point, when no sensor is given) records a reading and decides whether to go on.
        /// </summary>
        public void StateChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object result)
        {
            if (InvokeRequired)
            {
                Invoke(new Act<WijiCom, ISensorLinkInfo, IActionParameters, ActionState, object>(StateChanged),
                    com, sensor, action, state, result);
                return;
            }

            try
            {
                if (action == _launchedAction)
                {
                    if ((sensor == null && com.getAccessPointSn() == _waitedSensor) ||
                        (sensor != null && sensor.SensorName == _waitedSensor))
                    {
                        if (CommunicationManager.IsActionEnded(state))
                        {
                            string debug = "---------> Modem diag Ended at ";
                            Console.WriteLine(debug + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff"));
                            // The reading is built from the state the communication layer keeps
                            // for the device; it is null when the result is not a response array
                            // or the device has no modem.
                            ModemDiagResult mdr = ModemDiagResult.get(result, com.getSensorInfoState(_waitedSensor));

                            if (mdr != null)
                            {
                                _values.Add(mdr);
                                _valuesToSave.Add(mdr);
                                if (mdr.SimError > 0)
                                {
                                    // Post-increment compares the old count, so the run is
                                    // canceled at the sixth consecutive SIM error. In counted
                                    // mode, each earlier SIM error adds one extra run so it does
                                    // not use up the budget.
                                    if (_simErrors++ >= 5)
                                    {
                                        _canceled = true;
                                        _simErrors = 0;
                                    }
                                    else if (_launchTimes > 0)
                                        _launchTimes++;
                                }
                                else
                                    _simErrors = 0;

                                // No signal or a SIM error marks the start of a startup window if
                                // none is open. A usable reading counts toward the early-stop
                                // threshold in counted mode.
                                if (mdr.RssiValue <= -113 || mdr.SimError > 0)
                                {
                                    if (_startupBeginAt == 0)
                                        _startupBeginAt = Environment.TickCount;
                                }
                                else if (_launchTimes > 0)
                                    _rssiLaunchTimes++;
                            }
                            // The end of a reset or warm-up restarts the 15 s startup window.
                            if (action == _actionResetModem || action == _actionWarmUp)
                            {
                                _startupBeginAt = Environment.TickCount;
                            }
                            Exception resultException;
                            if (CommunicationManager.IsActionError(state))
                            {
                                // The error may come as the exception itself or as the first item
                                // of an object array.
                                resultException = result as Exception;
                                if (result is object[] && ((object[])result).Length > 0)
                                    resultException = ((object[])result)[0] as Exception;
                                if (resultException != null && resultException.Message == "Modem reset")
                                {
                                    MessageBox.Show(
                                        TranslationManager.Default.t("VDiagModem_Error_BatteryLow"),
                                        string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    _canceled = true;
                                }
                            }

                            // _canceled is tested first, so a canceled run never calls Relaunch.
                            // Relaunch itself may already have started the next action when it
                            // returns true.
                            if (_canceled || !Relaunch())
                            {
                                try
                                {
                                    LaunchMeasureThreaded_ActionLaunching(false);
                                    // An unfinished state or an exception result leaves a red
                                    // status line; a clean finish hides it.
                                    if (state != ActionState.Finished || result is Exception)
                                    {
                                        resultException = result as Exception;
                                        _lblCurrentActionState.Visible = true;
                                        _lblCurrentActionState.ForeColor = Color.Red;
                                        if (_canceled)
                                            _lblCurrentActionState.Text = "Canceled";
                                        else
                                            _lblCurrentActionState.Text = (resultException == null ? "Error" : resultException.Message);
                                    }
                                    else
                                        _lblCurrentActionState.Visible = false;
                                }
                                finally
                                {
                                    ControllerServices.getInstance().GetSimpleWaitingBox().Resume();
                                }
                            }

                            // Refreshes the display after every matching action end, whether or
                            // not another run follows.
                            updateInfoText();

                        }
                    }
                }

                // This part has no action or device filter: any running, waiting or connecting
                // state shows its translated name, or the enum name when no translation exists.
                switch (state)
                {
                    case ActionState.Running:
                    case ActionState.Waiting:
                    case ActionState.Connecting:
                        _lblCurrentActionState.ForeColor = Color.Black;
                        string secondMessage = StringManager.getTranslation("ComActions_State_" + state.ToString()) ?? state.ToString();
                        _lblCurrentActionState.Visible = true;
                        _lblCurrentActionState.ForeColor = Color.Black;

                        _lblCurrentActionState.Text = secondMessage;
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The filter is checked before marshaling, so events for other actions never block on
        /// Invoke.
        /// </summary>
        public void MessageChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, string message)
        {
            if (action == _launchedAction &&
                ((sensor == null && com.getAccessPointSn() == _waitedSensor) ||
                (sensor != null && sensor.SensorName == _waitedSensor)))
            {
                if (InvokeRequired)
                {
                    Invoke(new Act<WijiCom, ISensorLinkInfo, IActionParameters, string>(
                        MessageChanged), com, sensor, action, message);
                    return;
                }
                _lblCurrentActionState.ForeColor = Color.Black;
                _lblCurrentActionState.Visible = true;
                _lblCurrentActionState.Text = message;
            }
        }

        /// <summary>
        /// Filtered like MessageChanged, then run on the UI thread.
        /// </summary>
        public void ProgressChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, int overallProgress, int stepProgress, string stepName)
        {
            if (action == _launchedAction &&
                ((sensor == null && com.getAccessPointSn() == _waitedSensor) ||
                (sensor != null && sensor.SensorName == _waitedSensor)))
            {
                if (InvokeRequired)
                {
                    Invoke(new Act<WijiCom, ISensorLinkInfo, IActionParameters, int, int, string>(
                        ProgressChanged), com, sensor, action, overallProgress, stepProgress, stepName);
                    return;
                }
                _pgTotal.Visible = true;
                int overallPC = 100;
                if (_waitUntil != DateTime.MinValue)
                {
                    // Deadline mode uses elapsed time over the whole run, like the countdown.
                    overallPC = (int)((DateTime.Now - _startAction).TotalSeconds / (_waitUntil - _startAction).TotalSeconds * 100);
                }
                else
                {
                    // Counted mode adds the completed share to the current action's share.
                    // Example: _totalLaunch 14 and _launchTimes 13 give 0, plus an overallProgress
                    // of 70 integer-divided by 14, which is 5%. With _totalLaunch 0 the first term
                    // is negative infinity, clamps to 0, and the divisor becomes 1.
                    double pc = (_totalLaunch - _launchTimes - 1.0) / _totalLaunch * 100;
                    if (pc < 0)
                        pc = 0;
                    if (_totalLaunch == 0)
                        _totalLaunch = 1;
                    overallPC = (int)(pc + (overallProgress / _totalLaunch));
                }
                if (overallPC < 0)
                    overallPC = 0;
                if (overallPC > 100)
                    overallPC = 100;
                if (stepProgress < 0)
                    stepProgress = 0;
                if (stepProgress > 100)
                    stepProgress = 100;

                _pgTotal.Value = overallPC;
                _pgAction.Visible = true;
                _pgAction.Value = stepProgress;
                // The step name is forwarded as the status message.
                MessageChanged(com, sensor, action, stepName);
            }
        }

        /// <summary>
        /// Acts only on a real change of visibility.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (this._previousVisible != this.Visible)
            {
                if(this.Visible)
                {
                    _simErrors = 0;
                    _firstDataAdded = false;
                    _values.Clear();
                    resetInfoText();
                    _lstResults.Sort(_colHour, SortOrder.Descending);
                    // setEnabledAll returns true for a loaded device, which only shows saved runs.
                    // Otherwise a counted loop starts: up to 14 runs, stopping early after 8
                    // usable readings, with the warm-up as the first action.
                    if (!setEnabledAll(_model.isLoadedDevice()))
                    {
                        _startAction = DateTime.Now;
                        _waitUntil = DateTime.MinValue;
                        _beginLaunchAt = DateTime.MinValue;
                        _launchTimes = _totalLaunch = 14;
                        _rssiLaunchTimes = 0;
                        _minLaunchTimes = 8;
                        LaunchMeasureThreaded_ActionLaunching(true);
                        LaunchMeasure(true, _actionWarmUp);
                    }

                }
                else
                {
                    // On hide: cancel, stop listening and, unless read-only, save the session
                    // under a name built from the first-launch time. LoadSaved later finds it with
                    // "ModemDiag_*".
                    try
                    {
                        CommunicationManager.Instance.getCurrentWijiCom().CancelCurrentCommand();
                    }
                    catch (Exception)
                    {
                    }
                    CommunicationManager.Instance.removeStateChangeListener(this);
                    CommunicationManager.Instance.removeProgressChangeListener(this);
                    CommunicationManager.Instance.removeMessageChangeListener(this);
                    if (!_readOnlyMode && _valuesToSave != null && _valuesToSave.Count > 0)
                    {
                        SavedFilesManager.DEFAULT.saveExtra(string.Format("ModemDiag_{0:yyyyMMdd_HHmmss}", _firstLaunch), _valuesToSave, _waitedSensor);
                    }
                }
            }
            this._previousVisible = this.Visible;

            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Decides the next step after an action ends. In counted mode the budget is decremented,
        /// and the loop stops once enough usable readings exist. In deadline mode it relaunches
        /// while before _waitUntil. Otherwise counters and deadlines are reset and false is
        /// returned. The early stop returns before that reset block.
        /// </summary>
        protected bool Relaunch()
        {
            if (!_canceled)
                if (!_readOnlyMode)
                {
                    if (_launchTimes > 0)
                    {
                        _launchTimes--;
                        if (_rssiLaunchTimes >= _minLaunchTimes)
                            return false;
                        LaunchMeasure(false, null);
                        return true;
                    }
                    else if (_waitUntil != DateTime.MinValue && DateTime.Now < _waitUntil)
                    {
                        LaunchMeasure(false, null);
                        return true;
                    }
                }
            _launchTimes = _totalLaunch = 0;
            _beginLaunchAt = DateTime.MinValue;
            _waitUntil = DateTime.MinValue;
            return false;
        }

        #endregion

        private void _btnValidate_Click(object sender, EventArgs e)
        {
            // Ends the held connection, possibly after saving parameters, then hides, which
            // removes the listeners and saves readings.
            LaunchMeasure(true, new SendCommands(new WijiCommand(Commands.STAY_CONNECTED, false)));
            DialogResult = DialogResult.OK;
            Hide();
        }

        private void _btnLaunchImmediate_Click(object sender, EventArgs e)
        {
            if (_running) return;
            if (_readOnlyMode) return;

            LaunchMeasureThreaded_ActionLaunching(true);
            // A deadline run of five minutes from now with no delay. The registration action is
            // launched first, and Relaunch then repeats the main action.
            _launchTimes = _totalLaunch = 0;
            _startAction = _beginLaunchAt = DateTime.Now;
            _waitUntil = _beginLaunchAt.AddMinutes(5);
            _simErrors = 0;
            LaunchMeasure(false, _actionRegistration);
        }

        /// <summary>
        /// Marshals to the UI thread. Read-only mode disables launching, turns advanced mode on to
        /// show the saved list, and loads saved runs. The returned flag tells OnVisibleChanged
        /// whether to skip measuring.
        /// </summary>
        private bool setEnabledAll(bool b)
        {
            if (InvokeRequired)
            {
                 return (bool)Invoke(new Fun<bool, bool>(setEnabledAll), b);
            }
            _readOnlyMode = b;
            _btnCancelAction.Enabled = !_readOnlyMode;
            _btnLaunchImmediate.Enabled = !_readOnlyMode;
            _btnResetValues.Visible = !_readOnlyMode;
            _pnlAdvancedLaunch.Enabled = !_readOnlyMode;
            _cmbSave.Visible = _readOnlyMode;
            if (_readOnlyMode)
            {
                _btnAdvanced.Checked = true;
                LoadSaved();
            }
            return _readOnlyMode;
        }

        private void LaunchMeasureThreaded_ActionLaunching(bool running)
        {
            // _running and _canceled are changed before marshaling, so they change on the calling
            // thread. Leaving a running state also clears _canceled.
            if (_running)
                _canceled = false;
            _running = running;
            if (InvokeRequired)
            {
                Invoke(new Act<bool>(LaunchMeasureThreaded_ActionLaunching), running);
                return;
            }
            // The launch controls are locked while running, so a second run cannot start over the
            // first.
            _btnAdvancedLaunch.Enabled = !_running;
            _btnLaunchImmediate.Enabled = !_running;
            _lstDelayedStart.Enabled = !_running;
            _txtDuration.Enabled = !_running;
            _btnResetModem.Enabled = !_running;
            if (_running)
            {
                _pgTotal.Value = 0;
                _pgTotal.Visible = true;
                _pgAction.Value = 0;
                _lblCurrentActionState.Text = "";
                // A minimum height keeps the layout from jumping when the status text is empty.
                _lblCurrentActionState.MinimumSize = new System.Drawing.Size(0, 20);
                _lblCurrentActionState.ForeColor = Color.Black;
                _pgAction.Visible = true;
                _btnCancelAction.Visible = true;
                _btnCancelAction.Enabled = true;
            }
            else
            {
                _pgAction.Visible = false;
                _pgTotal.Visible = false;
                _btnCancelAction.Visible = false;
            }
        }

        private void _btnAdvancedLaunch_Click(object sender, EventArgs e)
        {
            if (_running) return;
            if (_readOnlyMode)
                return;

            _launchTimes = _totalLaunch = 0;
            _startAction = DateTime.Now;
            // Delay in seconds from the combo, then a duration in whole minutes (1 to 30 in the
            // designer). Example: 30 s and 5 min put the deadline 5.5 min after the click.
            _beginLaunchAt = DateTime.Now.AddSeconds((int)_lstDelayedStart.SelectedValue);
            _waitUntil = _beginLaunchAt.AddMinutes((int)_txtDuration.Value);
            _simErrors = 0;
            LaunchMeasureThreaded_ActionLaunching(true);
            LaunchMeasure(false, null);
        }

        private void _btnCancelAction_Click(object sender, EventArgs e)
        {
            // _canceled is set again after the reset call, because that call clears it while a run
            // is in progress.
            _canceled = true;
            try
            {
                CommunicationManager.Instance.getCurrentWijiCom().CancelCurrentCommand();
            }
            catch
            {
            }
            LaunchMeasureThreaded_ActionLaunching(false);
            _canceled = true;
        }

        private void pinChooseControl1_Click(object sender, EventArgs e)
        {
            // The PIN typed in the chooser is sent as its own action. It is not _launchedAction,
            // so the listeners ignore its events.
            IActionParameters action = new SetPinCodeParameters(null, pinChooseControl1.Text, null, true);
            CommunicationServices.getInstance().LaunchAction(action);
        }

        private void _btnResetValues_Click(object sender, EventArgs e)
        {
            // Display only; _valuesToSave keeps the readings for the save on hide.
            _values.Clear();
            resetInfoText();
            _lstResults.Sort(_colHour, SortOrder.Descending);
        }

        private void _cmbSave_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only read-only mode loads saved runs into the view.
            if (!_readOnlyMode) return;

            var savedResults = _cmbSave.SelectedItem as TranslatedValue<List<ModemDiagResult>>;
            if (savedResults != null)
            {
                // The saved list object itself becomes the displayed list.
                _values = savedResults.Value;
                updateInfoText();
            }
        }

        public void copyToClipboard()
        {
            // copy this data as plaintext and st_table
            StringBuilder plainText = new StringBuilder();
            StringBuilder htmlText = new StringBuilder("");

            // Rows are taken in the list's current display order, so sorting and filtering shape
            // the copy.
            for (int i = 0; i < _lstResults.GetItemCount(); i++)
            {
                OLVListItem item = _lstResults.GetItem(i);
                htmlText.Append("<tr>");

                if (i > 0)
                    plainText.AppendLine();
                for (int j = 0; j < item.SubItems.Count; j++)
                {
                    ListViewItem.ListViewSubItem subItem = item.SubItems[j];
                    // A tab goes between cells even when a cell is empty, so plain-text columns
                    // stay aligned; in HTML an empty cell becomes an empty td.
                    if (j > 0)
                        plainText.Append("\t");
                    if (subItem != null && subItem.Text != string.Empty)
                    {
                        // A cell's Tag, when set, is copied in place of its displayed text.
                        if (subItem.Tag != null)
                        {
                            object tmpTag = subItem.Tag;
                            htmlText.Append("<td>").Append(tmpTag).Append("</td>");
                            plainText.Append(tmpTag);
                        }
                        else if (subItem.Text != null)
                        {
                            htmlText.Append("<td>").Append(subItem.Text).Append("</td>");
                            plainText.Append(subItem.Text);
                        }
                    }
                    else
                        htmlText.Append("<td>").Append("</td>");
                }
                htmlText.Append("</tr>");
            }
            // HTML should be encapsulated within a header:
            htmlText.Append("");

            // One DataObject carries both HTML and Unicode text, so the pasting program can pick a
            // format.
            Clipboard.Clear();
            DataObject dataObj = new DataObject();
            ClipboardHelper.SetHtml(htmlText.ToString(), null, null, dataObj);
            dataObj.SetText(plainText.ToString(), TextDataFormat.UnicodeText);
            Clipboard.SetDataObject(dataObj);
        }

        private void _btnCopy_Click(object sender, EventArgs e)
        {
            copyToClipboard();
        }

        private void _btnResetModem_Click(object sender, EventArgs e)
        {
            if (_running) return;
            if (_readOnlyMode) return;

            _simErrors = 0;
            _startAction = DateTime.Now;
            LaunchMeasureThreaded_ActionLaunching(true);
            // Neither counted nor deadline mode, so Relaunch returns false after the reset action
            // and the loop ends after one run.
            _launchTimes = _totalLaunch = 0;
            _waitUntil = DateTime.MinValue;
            LaunchMeasure(false, _actionResetModem);
        }

        private void _btnAdvanced_CheckedChanged(object sender, EventArgs e)
        {
            _advancedMode = _btnAdvanced.Checked;
            _pnlAdvancedLaunch.Visible = _advancedMode;
            
            Size clientSize = this.ClientSize;

            // Space left for the results list. Example: a client height of 387 minus 337 for the
            // layout and 30 for the button bar leaves 20. Turning advanced on then grows the form
            // by 80 to reach 100, and turning it off shrinks any extra back to 20.
            int extraHeight = clientSize.Height - migLayout1.Height - panel2.Height;
            if (_advancedMode && extraHeight < 100)
                this.Height += (100 - extraHeight);
            else if (!_advancedMode && extraHeight > 20)
                this.Height -= (extraHeight - 20);
            _pnlAdvancedInfos.Visible = _advancedMode;
        }
    }
}
