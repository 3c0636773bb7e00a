/*
 * Controls one device's screen: it links a device model to a lazily created view and turns user
 * requests into device actions. Every Launch method follows the same order. It disables the view,
 * registers this object as a state-change listener, builds the action, and hands it to
 * CommunicationServices. StateChanged then receives each action event, keeps the ones for this
 * device, and on completion updates the model, saves configs, shows messages, and re-enables the
 * view. The connect sequence runs in HandleConnectResult through "connect1" and "connect2"
 * composites, ending with the firmware question and the default template. The editing, read-only
 * and safe-mode flags decide what the view offers, and each setter re-runs initViewDetails.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.parser;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.objects;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;

namespace com.zalrenex.welrilio.view
{
    public abstract partial class CDevice : ICDevice, IDisposable, IStateChangeListener, IExpertChangeListener
    {
        // device operations worth keeping a trace of (battery gauge resets, ...)
        public static System.Diagnostics.TraceSource INFOLOG = new System.Diagnostics.TraceSource("Info");
        // set while device values are emulated for debugging
        public static bool DebugEmulation;

        /// <summary>
        /// Failures are negative and successes positive. ApplyDefaultConfigurationIfExists relies
        /// on that sign to stop at the first template that applied. UIOnly means only the current
        /// params were filled. ActionsLaunched means something was also sent to the device.
        /// </summary>
        public enum ConfigureWithDefaultParametersResult
        {
            NoConfigInFile = -10,
            NoConfigFile = -2,
            HadConfig = -1,
            UIOnly = 1,
            ActionsLaunched = 2
        }


        /// <summary>
        /// Almost every getter reads through this model. It is null before setModel and again after
        /// Dispose, which is why several getters test it and return null, -1 or false instead.
        /// </summary>
        protected IJIDevice _deviceModel;

        /// <summary>
        /// Created only by getView. Methods that use this field directly can see null before the
        /// view is first requested or after Dispose.
        /// </summary>
        protected IVDevice _view;

        /// <summary>
        /// Only stored and returned here; nothing in this class reads it to decide anything.
        /// </summary>
        protected bool _showOnlyAfterDeviceLoaded;

        /// <summary>
        /// Values parsed from the "GetSensors" reply, keyed by the first 16 characters of each
        /// line. This class only adds or overwrites entries, so a sensor missing from a later reply
        /// keeps its last value.
        /// </summary>
        Dictionary<string, float> _currentBridgeBoxSensors = new Dictionary<string, float>();

        /// <summary>
        /// When not null this replaces the device id in getDisplayName. Setting it back to null
        /// restores that fallback.
        /// </summary>
        private string _displayName;

        /// <summary>
        /// Raised by setWillReloadConfig and lowered by the next completed V3GetConfig. That one
        /// config load is then treated as a first load and may show the not-editable message.
        /// </summary>
        protected bool _firstConfigReceived;

        /// <summary>
        /// Number of SetRFPower completions still awaited from LaunchUpdateSensorsRfPower. It is -1
        /// before any batch and can go below zero once the box-level action also completes.
        /// </summary>
        private int _sensorsToUpdateRfPower = -1;
        /// <summary>
        /// Power level for the box itself after a sensor batch. It becomes 2 when any sensor's
        /// power was reduced and returns to 0 once that box action is launched.
        /// </summary>
        private int _updatedRfPower;
        /// <summary>
        /// Summary text built up line by line as SetRFPower results arrive. The GetSensors
        /// completion shows it once and then empties it.
        /// </summary>
        private string _sensorsUpdateRfPowerResult;

        /// <summary>
        /// Edit mode. canDoActions and canEdit both require it, and V3GetConfig and
        /// TestConfigCanBeChanged switch it on and off.
        /// </summary>
        protected bool _isEditing;
        /// <summary>
        /// HTML explanation shown while editing is off. TestConfigCanBeChanged fills it, and
        /// RemoveSendConfigurationFromParams clears it.
        /// </summary>
        protected string _extraInfosNotEditing = null;

        /// <summary>
        /// Safe-mode state. isErrorStopped counts any value above 0 as stopped, and isEditAvailable
        /// blocks editing from numeric value 40 up.
        /// </summary>
        protected SafeModeType _safemodestatus = SafeModeType.Unchecked;

        /// <summary>
        /// When set, canDoActions and isEditAvailable both return false.
        /// </summary>
        protected bool _isReadOnly;

        /// <summary>
        /// Subclasses construct the controller empty and attach the model later through setModel.
        /// </summary>
        protected CDevice()
        {
        }

        /// <summary>
        /// Called with true once, right after the view is created. It is called with false every
        /// time the editing, extra-info, read-only or safe-mode state changes.
        /// </summary>
        protected abstract void initViewDetails(bool firstInit);

        /// <summary>
        /// Callers set it to true before replacing params and back to false afterwards, around each
        /// config reload in this class.
        /// </summary>
        public abstract void setIsLoading(bool value);

        /// <summary>
        /// Creates the view on first use under a lock on this instance, so concurrent callers
        /// cannot build two views. The controller is attached before initViewDetails so the view
        /// can already call back into it.
        /// </summary>
        protected virtual IVDevice getView()
        {
            lock (this)
            {
                if (_view == null)
                {
                    _view = createView();
                    _view.setController(this);
                    initViewDetails(true);
                    // refreshStateView calls getView again. _view is already assigned and a
                    // Monitor lock can be re-entered by the same thread, so that call returns the
                    // new view without recursing.
                    refreshStateView();
                }
            }
            return _view;
        }

        /// <summary>
        /// Default view factory. Subclasses may override it to supply a different view type.
        /// </summary>
        protected virtual IVDevice createView()
        {
            return ViewServices.getInstance().GetDevice();
        }

        /// <summary>
        /// Goes through getView, so showing the view also creates it if needed.
        /// </summary>
        public void ShowView()
        {
            ViewServices.getInstance().GetApplication().ShowView(getView());
        }

        /// <summary>
        /// Passes the field as is and does not create a view, so it may hand over null when the
        /// view was never shown.
        /// </summary>
        public void HideView()
        {
            ViewServices.getInstance().GetApplication().HideView(_view);
        }

        /// <summary>
        /// Returns false when there is no model.
        /// </summary>
        public bool getIsForcedOff()
        {
            return _deviceModel != null && _deviceModel.getIsForcedOff();
        }

        /// <summary>
        /// Requires a model, unlike getIsForcedOff. The button checks below treat the pair as true
        /// when either its Key is true or its nullable Value is true.
        /// </summary>
        public KeyValuePair<bool, bool?> isRecordingSending(bool configOnly)
        {
            return _deviceModel.isRecordingSending(configOnly);
        }

        public KeyValuePair<bool, bool?> willDoRecordingSending(bool configOnly)
        {
            return _deviceModel.willDoRecordingSending(configOnly);
        }

        /// <summary>
        /// The start button needs a forced-off device on which actions are allowed, and the
        /// config-only recording/sending query must report true. Example: forced off with (false,
        /// true) shows it, while (false, null) does not.
        /// </summary>
        public bool canShowStartButton()
        {
            var isForcedOff = getIsForcedOff();
            if (isForcedOff && canDoActions())
            {
                return canShowStartButton(isRecordingSending(true));
            }

            return false;
        }

        /// <summary>
        /// Lets a caller query isRecordingSending once and reuse the pair for both button checks.
        /// The forced-off and action tests are still repeated here.
        /// </summary>
        public bool canShowStartButton(KeyValuePair<bool, bool?> recSend)
        {
            var isForcedOff = getIsForcedOff();
            if (isForcedOff && canDoActions())
                return recSend.Key || recSend.Value == true;
            return false;
        }

        /// <summary>
        /// Mirror of the start button: the device must not be forced off, and the same
        /// recording/sending pair must be true.
        /// </summary>
        public bool canShowStopButton()
        {
            var isForcedOff = getIsForcedOff();
            if (!isForcedOff && canDoActions())
                return canShowStopButton(isRecordingSending(true));
            return false;
        }

        /// <summary>
        /// Gives the same result as the parameterless overload when passed the same pair, only
        /// checking forced-off first.
        /// </summary>
        public bool canShowStopButton(KeyValuePair<bool, bool?> recSend)
        {
            var isForcedOff = getIsForcedOff();
            if (isForcedOff)
                return false;
            if (canDoActions())
                return recSend.Key || recSend.Value == true;
            return false;
        }

        public bool canDoActions()
        {
            // Actions need a writable file system, edit mode, and a real device connected live
            // rather than loaded from a file.
            return isReadOnlyFs() == false && isEditing() && !isLoadedDevice() && hasDevice();
        }

        /// <summary>
        /// True only when no files were loaded and willDoRecordingSending(false) reports neither
        /// flag as true. Example: (false, null) gives true, while (false, true) or any loaded file
        /// gives false.
        /// </summary>
        public bool hasFormatWithoutChanges()
        {
            if (_deviceModel.getLoadedFiles().Count == 0)
            {
                KeyValuePair<bool, bool?> wdrs = _deviceModel.willDoRecordingSending(false);
                if (wdrs.Key == false && wdrs.Value != true)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null without a model. Dispose and removeAvailableDevice use this id, so it must
        /// be read before the model is cleared.
        /// </summary>
        public string getUniqueViewId()
        {
            if (_deviceModel == null)
                return null;
            return _deviceModel.getUniqueViewId();
        }

        /// <summary>
        /// Decided by DeviceInformations.isBridgeBox on the device id. A missing model passes a
        /// null id to that check.
        /// </summary>
        public bool isV3()
        {
            return DeviceInformations.isBridgeBox(getDeviceId());
        }


        public bool getShowOnlyAfterDeviceLoaded()
        {
            return _showOnlyAfterDeviceLoaded;
        }

        public void setShowOnlyAfterDeviceLoaded(bool val)
        {
            _showOnlyAfterDeviceLoaded = val;
        }

        public void setMeasures(SavedDeviceData save)
        {
        }

        /// <summary>
        /// Does nothing here. Subclasses override it, and this class calls it after each change to
        /// the current params.
        /// </summary>
        public virtual void refreshParamsView()
        {
        }

        /// <summary>
        /// Converts the model's state into a dictionary for the view. The model call is outside the
        /// try, so a missing model throws to the caller. View errors are written to the console and
        /// not rethrown, so StateChanged keeps going.
        /// </summary>
        public virtual void refreshStateView()
        {
            IDictionary<string, object> data = _deviceModel.getDeviceState().toDictionary();
            try
            {
                getView().setState(data);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error view " + e);
            }
        }

        /// <summary>
        /// Returns -1 without a model. getUpgradeConfigAction treats any value of 0 or less as
        /// having no versioned params to carry over.
        /// </summary>
        public int getUiVersion()
        {
            if (_deviceModel == null)
                return -1;
            return _deviceModel.getUiVersion();
        }

        public string getDeviceId()
        {
            if (_deviceModel == null)
                return null;
            return _deviceModel.getDeviceId();
        }

        /// <summary>
        /// Requires a model. It reads the name from the device infos, not from the current params.
        /// </summary>
        public string getDeviceName()
        {
            return _deviceModel.getDeviceInfos().getName();
        }

        public string getDeviceType()
        {
            return _deviceModel.getDeviceType();
        }

        /// <summary>
        /// Falls back to the device id, so it returns null only when no name was set and there is
        /// no model.
        /// </summary>
        public string getDisplayName()
        {
            if (_displayName != null)
                return _displayName;
            return getDeviceId();
        }

        /// <summary>
        /// The state view is refreshed at once.
        /// </summary>
        public void setDisplayName(string name)
        {
            _displayName = name;
            refreshStateView();
        }

        /// <summary>
        /// True only when a model exists and it reports itself as a real device.
        /// </summary>
        public bool hasDevice()
        {
            return _deviceModel != null && _deviceModel.IsRealDevice();
        }

        /// <summary>
        /// Only stores the model. Neither view is refreshed, so callers refresh after attaching.
        /// </summary>
        public virtual void setModel(IJIDevice model)
        {
            _deviceModel = model;
        }

        public IJIDevice getDeviceModel()
        {
            return _deviceModel;
        }

        /// <summary>
        /// False without a model. canDoActions refuses actions for a loaded device.
        /// </summary>
        public bool isLoadedDevice()
        {
            return _deviceModel != null && _deviceModel.isLoadedDevice();
        }

        /// <summary>
        /// Same test as getIsForcedOff.
        /// </summary>
        public bool isDeviceForcedOff()
        {
            return _deviceModel != null && _deviceModel.getIsForcedOff();
        }

        public DateTime getDeviceLoadedDate()
        {
            return _deviceModel.getDeviceLoadedDate();
        }

        /// <summary>
        /// Only the current params, which the view shows, are replaced. The loaded params are left
        /// untouched. The loading flag brackets the clear, the refill and both refreshes.
        /// </summary>
        public virtual void setCurrentConfigFromSavedOne(IJIDevice withDevice)
        {
            setIsLoading(true);
            getDeviceModel().getCurrentParams().clearConfiguration(true);
            // With a null file list the values are taken from withDevice's current params object.
            getDeviceModel().getCurrentParams().fromFiles(null, withDevice.getCurrentParams(), false);
            refreshParamsView();
            refreshStateView();
            setIsLoading(false);
        }

        /// <summary>
        /// Returns null without a model, when the state is not a BaseState, or when the log
        /// directory has no file list. Otherwise it returns the names in the directory's order.
        /// </summary>
        public List<string> getLogFiles()
        {
            if (_deviceModel == null)
                return null;
            IState state = _deviceModel.getDeviceState().getWijiState();
            if (state is BaseState) {
                DirStruct dir = ((BaseState)state).getLogDir();
                List<FileStruct> files = dir.getFiles();
                if (files != null) {
                    var fileNames = new List<string>();
                    foreach (FileStruct f in files) {
                        fileNames.Add(f.getName());
                    }
                    return fileNames;
                }
            }

            return null;
        }

        /// <summary>
        /// Scans the last full directory listing for paths naming other sensors. A path counts when
        /// it contains "/IJ", is not a directory and does not contain this device's serial. The
        /// segment from "IJ" to the next slash must look like a serial: 16 characters, '-' at index
        /// 7, a letter at index 2 and a digit at index 8. Example: "/DATA/IJAB123-45678901/m.csv"
        /// yields "IJAB123-45678901".
        /// </summary>
        public Dictionary<string, int> getPairedSensorsFiles()
        {
            if (_deviceModel == null)
                return null;
            IState state = _deviceModel.getDeviceState().getWijiState();
            DirStruct dir;
            if (state is BaseState baseState) {
                dir = baseState.getLastFullDir();
                // Without an interpreter for the last full listing the result is null.
                if (dir.interpreter == null)
                    return null;
            } else
                return null;


            List<FileStruct> files = dir.getFiles();
            if (files != null) {
                // Created on the first match, so the method returns null both for an empty listing
                // and when no path matched.
                Dictionary<string, int> fileNames = null;
                foreach (FileStruct g in files) {
                    int isReceived = 0;
                    string fileName = g.getName();
                    if (fileName.Contains("/IJ") && !g.isDir() && !fileName.Contains(state.SerialNumber)) {
                        string autre_sensor = fileName.Substring(fileName.IndexOf("/IJ") + 1);
                        if (autre_sensor.Contains("/")) {
                            autre_sensor = autre_sensor.Substring(0, autre_sensor.IndexOf("/"));
                            if (autre_sensor.Length == 16 && autre_sensor[7] == '-' && Char.IsLetter(autre_sensor[2]) &&
                                Char.IsDigit(autre_sensor[8])) {
                                if (fileNames == null)
                                    fileNames = new Dictionary<string, int>();
                                // Every value ends up 0. Several files under the same serial just
                                // keep one entry.
                                if (!fileNames.TryGetValue(autre_sensor, out isReceived))
                                    isReceived = 0;
                                fileNames[autre_sensor] = isReceived;
                            }
                        }
                    }
                }

                return fileNames;
            }

            return null;
        }

        /// <summary>
        /// Level, temperature, data-logger and stand-alone overflow names always pass. Bridge-box
        /// and V3 names pass only on firmware strictly above 17.02, which reads the model's state
        /// and so needs a model. Example: 17.02 gives false and 17.03 gives true.
        /// </summary>
        public bool canRetrieveSensorData(string sensorName)
        {
            if (DeviceInformations.isLevelSensor(sensorName))
                return true;
            if (DeviceInformations.isTempSensor(sensorName))
                return true;
            if (DeviceInformations.isDataLogger(sensorName))
                return true;
            if (DeviceInformations.isStandAloneOverflow(sensorName))
                return true;
            if (DeviceInformations.isBridgeBox(sensorName)) {
                // Bridge boxes and V3 devices can have sensor data retrieved only on firmware
                // above 17.02.
                if (_deviceModel.getDeviceState().FirmwareRevision > 17.02m)
                    return true;
            }

            if (DeviceInformations.isV3(sensorName)) {
                if (_deviceModel.getDeviceState().FirmwareRevision > 17.02m)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The next completed V3GetConfig in StateChanged reads and clears this flag.
        /// </summary>
        public void setWillReloadConfig()
        {
            _firstConfigReceived = true;
        }

        /// <summary>
        /// Takes the first state found in this order: the DeviceState result, then the sensor
        /// link's current state, then the access point state of the connection. It is applied only
        /// when the model and its device state both exist.
        /// </summary>
        protected void ApplyGetSensorStateResult(WijiCom com, ISensorLinkInfo sensor, object result)
        {
            IState state = null;
            DeviceState deviceState = result as DeviceState;
            if (deviceState != null)
                state = deviceState.InnerState;
            if (state == null && sensor is SensorLinkInfo && ((SensorLinkInfo)sensor).CurrentState != null)
                state = ((SensorLinkInfo)sensor).CurrentState.InnerState;
            if (state == null && com != null) {
                BaseState inner = com.GetCurrentAccessPointState();
                if (inner != null)
                    state = inner;
            }

            if (state != null && _deviceModel != null && _deviceModel.getDeviceState() != null) {
                _deviceModel.getDeviceState().fromWijilibState(state);
            }
        }

        /// <summary>
        /// Receives the events of every action while this object is registered, including actions
        /// for other devices. Per-device work runs only for events judged to be for this device and
        /// only on Finished. SetRFPower completions are counted for any device. Any ended action
        /// for this device re-enables the view at the end.
        /// </summary>
        public virtual void StateChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object result)
        {
            // Stays true if the check below throws, so events are still handled in that case.
            bool isForme = true;
            try {
                // This decides whether the event concerns this device. With no sensor, the access
                // point's serial must equal this device id. With a sensor, its name must match. If
                // the check throws, isForme stays true, so events are still handled.
                isForme = (sensor == null && com.GetCurrentAccessPointState().SerialNumber == _deviceModel.getDeviceId()) || (sensor != null && sensor.SensorName == _deviceModel.getDeviceId());
            } catch (Exception e) {
                System.Diagnostics.Trace.TraceError("Error on CBridgeBox StateChanged IsForme : " + e);
            }

            try {
                if (isForme) {
                    // Logged for every state this action reports, not only on completion. Numeric
                    // states from ErrorOccured up, other than Finished, are logged as Critical and
                    // all others as Information.
                    if (CommunicationServices.TAG_RestoreReadWrite.Equals(action.getTag())) {
                        // Log the result of the battery gauge reset procedure
                        INFOLOG.TraceEvent(
                            (int)state >= (int)ActionState.ErrorOccured && state != ActionState.Finished ? System.Diagnostics.TraceEventType.Critical : System.Diagnostics.TraceEventType.Information, 1,
                            "Battery Gauge reset on " + _deviceModel.getDeviceId() + " : " + state.ToString());
                    }

                    // Failed or cancelled actions skip all branches below and go straight to the
                    // SetRFPower counting and the final re-enable.
                    if (state == ActionState.Finished) {
                        SendCommands sc = action as SendCommands;
                        // sc is set when the action itself is a SendCommands, and resp when the
                        // result is a string array. The composite search below may fill both
                        // later.
                        string[] resp = result is string[] ? (string[])result : null;
                        try {
                            // A composite action returns one result per sub-action in an Object[].
                            // The sub-action whose tag equals the composite's string tag is
                            // picked, and its own string[] response is extracted at the same
                            // index. Any cast failure is swallowed and sc/resp keep their earlier
                            // values.
                            if (sc == null && action is CompositeActionParameters && result is Object[] && action.getTag() is string) {
                                string tag = (string)action.getTag();
                                for (int i = 0; i < ((CompositeActionParameters)action).getActionParameters().Length; i++) {
                                    if (((CompositeActionParameters)action).getActionParameters()[i] is SendCommands &&
                                        tag.Equals(((CompositeActionParameters)action).getActionParameters()[i].getTag())) {
                                        sc = (SendCommands)(((CompositeActionParameters)action).getActionParameters()[i]);
                                        resp = (string[])((Object[])result)[i];
                                        break;
                                    }
                                }
                            }
                        } catch {
                        }

                        // GetSensorState.date is excluded because that instance only reads the
                        // date. Its result is not meant to overwrite the model's device state.
                        if (action is GetSensorState && action != GetSensorState.date) {
                            ApplyGetSensorStateResult(com, sensor, result);
                        }

                        // After a firmware update the state view is refreshed.
                        // getUpgradeConfigAction(0.0m) rebuilds the params without changing the
                        // firmware revision, and the config is saved when it returns an action.
                        // The return skips HandleConnectResult and the enable step at the end.
                        if (action.getName() == "updateFirmware") {
                            refreshStateView();
                            if (getUpgradeConfigAction(0.0m) != null) {
                                SavedFilesManager.DEFAULT.saveConfig(getDeviceModel(), DateTime.Now, false, false);
                            }
                            return;
                        } else if (action.getName() == "RecOn") {
                            // Recording started: the model is marked not forced off before the
                            // state view refreshes. A composite result is also passed to the
                            // communication manager for its sub-actions.
                            _deviceModel.setIsForcedOff(false);
                            refreshStateView();
                            if (action is CompositeActionParameters && result is Object[]) {
                                CommunicationManager.retreatCompositeParametersState(com, sensor, action, state, result, this);
                            }
                        } else if (action.getName() == "ModbusReadActionParameters") {
                            // Only a string result is shown, in an information box with the Modbus
                            // test title.
                            if (result is string)
                                _view.showInformations((string)result, TranslationManager.Default.t("ModbusSlave_TestResult_Title"));
                        }
                        else if (action is GetFileBase && "ReadLogs".Equals(action.getName()) && result is MemoryFile[]) {
                            // Each returned log is written under its bare file name. The try
                            // encloses the whole loop, so a failure stops the remaining files
                            // silently.
                            try {
                                MemoryFile[] readLogs = (MemoryFile[])result;
                                for (int iReadLogs = 0; iReadLogs < readLogs.Length; iReadLogs++) {
                                    DeviceUtilities.WriteFile(getDeviceModel(), readLogs[iReadLogs].getFileNameOnly(), true, readLogs[iReadLogs].getContent());
                                }
                            } catch {
                            }
                        } else if (action.getName() == "RecOff") {
                            // Recording stopped: same steps as RecOn, with the model marked forced
                            // off.
                            _deviceModel.setIsForcedOff(true);
                            refreshStateView();
                            if (action is CompositeActionParameters && result is Object[]) {
                                CommunicationManager.retreatCompositeParametersState(com, sensor, action, state, result, this);
                            }
                        } else if (sc != null && resp != null) {
                            // Reached only when a SendCommands and its string[] reply were found,
                            // either directly or inside a composite. The reply is then handled by
                            // the command's name or tag.
                            if (resp.Length >= 1 && "ModemDiag".Equals(sc.getName())) {
                                // nothing to do for a modem diagnostic response
                            } else if ("GetSensors".Equals(sc.getTag())) {
                                // The first reply holds the whole sensor list. Splitting on '\r'
                                // and '\n' separately turns CRLF into empty lines, which the
                                // length check drops.
                                string globalResp = resp[0];
                                if (globalResp != null) {
                                    string[] resps = globalResp.Split(new[] { '\r', '\n' });
                                    for (int iResp = 0; iResp < resps.Length; iResp++) {
                                        string respp = resps[iResp];
                                        // Sensor list lines shorter than 50 characters are headers
                                        // or noise. In a valid line the first 16 characters are
                                        // the serial, and the numeric value starts at column 48.
                                        if (respp.Length >= 50) {
                                            string resppp = respp.Trim();
                                            // A line is kept only if, after trimming, it starts
                                            // with "IJ" and is longer than 50 characters. The
                                            // parsed value's length output is not used.
                                            if (resppp.StartsWith("IJ") && resppp.Length > 50) {
                                                int len;
                                                // The value is read from column 48 to the end of the
                                                // trimmed line. A null result, from no number there,
                                                // skips the line.
                                                decimal? val = Utilities.getDecimalValue(resppp, 48, resppp.Length, out len);
                                                string sensorSN = resppp.Substring(0, 16);
                                                if (val != null) {
                                                    if (canRetrieveSensorData(sensorSN)) {
                                                        // Only sensor kinds whose data this device can
                                                        // retrieve are kept. Later lines for the same serial
                                                        // overwrite earlier values.
                                                        _currentBridgeBoxSensors[sensorSN] = (float)val.Value;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }


                                // The view is re-enabled here, after the sensor list has been
                                // stored.
                                if (_view != null)
                                    _view.setEnabled(true);

                                // The RF power summary built during LaunchUpdateSensorsRfPower is
                                // shown once, after the final sensor refresh, and then cleared so
                                // it is not shown again.
                                if (!string.IsNullOrEmpty(_sensorsUpdateRfPowerResult)) {
                                    _view.showInformations(_sensorsUpdateRfPowerResult, TranslationManager.Default.t("CBridgeBox_GetSensors_SensorsPowerUpdated"));
                                    _sensorsUpdateRfPowerResult = string.Empty;
                                }
                            } else if ("TestRetrieve".Equals(sc.getTag()) && resp.Length != 0) {
                                ShowTestRetrieveResults(resp);
                            } else if (sc.getTag() is string[]) {
                                string resultDump = "";
                                string[] ff = (string[])sc.getTag();
                                // resp is a array of all responses to commands
                                foreach (string str in resp) {
                                    // str is a string with all responses of a command
                                    string[] strs = str == null ? new string[0] : str.Split(new[] { '\r', '\n' });
                                    foreach (string line in strs) {
                                        for (int i = 0; i < ff.Length; i++) {
                                            if (line.IndexOf(ff[i], StringComparison.OrdinalIgnoreCase) >= 0) {
                                                if (resultDump.Length > 0)
                                                    resultDump += "\n";
                                                resultDump += line.Trim();
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (resultDump.Length > 0) {
                                    _view.showInformations(resultDump, "");
                                } else {
                                    // The true third argument is the same flag ApplyGetSetPinCode
                                    // passes for failures.
                                    _view.showInformations("No results", "", true);
                                }
                            }
                        } else if (action is V3GetConfig) {
                            // Marks this device as active before loading its config, then sets the
                            // loading flag for the whole reload.
                            ControllerServices.getInstance().setActiveDevice(getUniqueViewId());
                            setIsLoading(true);
                            // Editing is switched on before the files load so
                            // TestConfigCanBeChanged can switch it off again if parts of the
                            // config are not interpreted.
                            setIsEditing(true);
                            // The _firstConfigReceived flag is passed before it is cleared. The
                            // loader then knows this is the first config after a reload, and
                            // TestConfigCanBeChanged shows its message only on that first pass.
                            getDeviceModel().setLoadedParams((MemoryFile[])result, _firstConfigReceived, true, true);

                            if (_firstConfigReceived) {
                                _firstConfigReceived = false;
                                TestConfigCanBeChanged(true);
                            }

                            // After a reload has cleared editing, the test runs again silently so
                            // editing stays off while the config still has parts that cannot be
                            // interpreted.
                            if (!isEditing())
                                TestConfigCanBeChanged(false);
                            // The "noupdate" tag skips the info-file scan, the name update and the
                            // first pair of refreshes. Only the final state refresh and the
                            // loading reset still run.
                            if (!"noupdate".Equals(action.getTag())) {
                                byte[] infoFile = new byte[0];
                                // Only the first file whose name ends with "info" is taken,
                                // because the length check stops later matches.
                                foreach (MemoryFile ff in (MemoryFile[])result) {
                                    // Matches absolute names ending in "info", whatever directory
                                    // they are in.
                                    if (ff.getAbsoluteName().EndsWith("info") && infoFile.Length == 0)
                                        infoFile = ff.getContent();
                                }

                                // A calibration-tagged reload skips renaming and the params
                                // refresh. The state view is still refreshed below.
                                if (!(action.getTag() is CCalibrate)) {
                                    // The device name stored in the template value "info.Name"
                                    // becomes the saved sensor name for this device id.
                                    if (infoFile != null && getDeviceModel().getLoadedParams().getTemplatedParams() != null) {
                                        object val = getDeviceModel().getLoadedParams().getTemplatedParams().getValue("info.Name", true);
                                        if (val is string)
                                            Settings.Instance.UpdateSensorNames(getDeviceId(), (string)val);
                                    }

                                    refreshStateView();
                                    refreshParamsView();
                                }
                            }

                            // Runs for every V3GetConfig completion, so the state view is
                            // refreshed even for "noupdate" and calibration reloads.
                            refreshStateView();

                            setIsLoading(false);
                        } else if (action is SetBridgeBoxParams) {
                            // After params are sent, the sent files become the loaded params so
                            // the model matches what the device now holds.
                            setIsLoading(true);
                            // The partial flag follows the TAG_SetBridgeBoxParamsPartial tag, so
                            // only the sent files replace the loaded ones.
                            _deviceModel.setLoadedParams(((SetBridgeBoxParams)action).getFiles(_deviceModel.getDeviceId()), false, false, false,
                                CommunicationServices.TAG_SetBridgeBoxParamsPartial.Equals(action.getTag()));
                            refreshStateView();
                            ConfigFileInfo cfi =
                                SavedFilesManager.DEFAULT.saveConfig(getDeviceModel(), DateTime.Now, false, false); // just to get a filename for updating sensor data
                            // The saved sensor names and the device list both take the name from
                            // the current params after the send.
                            Settings.Instance.UpdateSensorNames(_deviceModel.getDeviceId(), _deviceModel.getCurrentParams().getName());
                            ViewServices.getInstance().updateDeviceList(getDeviceId(), _deviceModel.getCurrentParams().getName(), null, cfi);
                            setIsLoading(false);
                        } else if (action is DoProcess) {
                            // Only the first measurement is reported. Labels and units are looked
                            // up under keys such as "12[3]" and "12[3].unit", the form
                            // calcProcessCommands builds.
                            IMeasurement[] results = result as IMeasurement[];
                            Dictionary<string, string> dtTranslations = ((DoProcess)action).getDtTranslations();

                            // The no-measure text stays when the result is null or empty or its
                            // first entry is null. An exception while appending leaves whatever
                            // text was built so far.
                            string message = TranslationManager.Default.t("CBridgeBox_DoProcess_Text_NoMeasure");
                            if (results != null && results.Length > 0 && results[0] != null) {
                                try {
                                    message = string.Format(TranslationManager.Default.t("CBridgeBox_DoProcess_Text_MeasuresRetrieved"), results[0].getTime());
                                    message += "\n";
                                    for (int iM = 0; iM < results[0].getDataTypes().Length; iM++) {
                                        IDataTypeProbe dtp = results[0].getDataTypes()[iM];
                                        string dtname = dtp.toUserString();
                                        // The unit is empty when there is no probe, no base unit,
                                        // or the unit is dimensionless. A translation entry can
                                        // replace both label and unit.
                                        string unit = dtp == null || (dtp.getBaseUnit() == null || dtp.getBaseUnit() == null || dtp.getBaseUnit() == units.Unit.Dimensionless) ? "" : dtp.getBaseUnit().Abbreviation;
                                        if (dtTranslations != null && dtTranslations.ContainsKey("" + dtp.getDataType() + "[" + dtp.getProbe() + "]"))
                                            dtname = dtTranslations["" + dtp.getDataType() + "[" + dtp.getProbe() + "]"];
                                        if (dtTranslations != null && dtTranslations.ContainsKey("" + dtp.getDataType() + "[" + dtp.getProbe() + "].unit"))
                                            unit = dtTranslations["" + dtp.getDataType() + "[" + dtp.getProbe() + "].unit"];

                                        message += dtname + " : " + results[0].getValueAsObject(iM) + " " + unit + "\n";
                                    }
                                } catch {
                                }
                            }

                            if (_view != null) {
                                _view.showInformations(message, TranslationManager.Default.t("CBridgeBox_DoProcess_Title"));
                            }
                        } else if (action is SetPinCodeParameters) {
                            // The message and its error flag depend on the SetPinCodeResult value.
                            ApplyGetSetPinCode(result);
                        } else if (action is GetFileBase && "GetMeasures".Equals(action.getName()) &&
                                   action != GetFile.getInfoFile) {
                            // Handles measure retrieval, excluding the shared info-file GetFile
                            // instance, which reuses the same name.
                            try {
                                MemoryFile[] mf = result as MemoryFile[];

                                // With incremental retrieval, an empty result can still mean data
                                // was saved this session. Empty placeholders are built from the
                                // session file names, so the file lists and the later delete still
                                // cover those files.
                                if ((mf == null || mf.Length == 0) && IncrementalDataRetrievalHelper.HasSavedFilesThisSession) {
                                    string[] sessionFiles = IncrementalDataRetrievalHelper.GetSessionSavedDeviceFileNames();
                                    mf = new MemoryFile[sessionFiles.Length];
                                    for (int i = 0; i < sessionFiles.Length; i++) {
                                        mf[i] = new MemoryFile(sessionFiles[i], Array.Empty<byte>());
                                    }
                                }

                                // allFiles counts only files with content for the no-data check.
                                // allFilenames keeps every returned file for the V3 delete.
                                List<byte[]> allFiles = new List<byte[]>();
                                List <string> allFilenames = new List<string>();

                                if (mf != null) {
                                    foreach (MemoryFile memoryFile in mf) {
                                        // Placeholder files have no content, so allFiles counts
                                        // only real downloaded content. A V3 device keeps absolute
                                        // paths because its delete takes full paths. Other devices
                                        // use bare names.
                                        if (memoryFile != null && memoryFile.getContent() != null && memoryFile.getContent().Length > 0) {
                                            allFiles.Add(memoryFile.getContent());
                                        }

                                        if (memoryFile != null) {
                                            if (DeviceInformations.isV3(_deviceModel.getDeviceId()))
                                                allFilenames.Add(memoryFile.getAbsoluteName());
                                            else
                                                allFilenames.Add(memoryFile.getFileNameOnly());
                                        }
                                    }
                                }


                                // The "echo" tag forces raw data types to stay visible in the
                                // graph.
                                setMeasures(mf, "echo".Equals(action.getTag()));

                                if (shouldShowNoDataOnDevice(mf, allFiles.Count)) {
                                    _view.showInformations(TranslationManager.Default.t("CServices_NoData_Text"), TranslationManager.Default.t("CServices_NoData_Title"));
                                }

                                // HandleConnectResult sets the "DeleteMeasures" tag when the user
                                // chose to retrieve and delete.
                                if ("DeleteMeasures".Equals(action.getTag())) {
                                    IActionParameters param;
                                    // Deletion takes the incremental listing first, then the V3
                                    // path list, and otherwise falls back to the device's generic
                                    // delete-measures action.
                                    if (IncrementalDataRetrievalHelper.HasListedDeviceFiles) {
                                        string[] delFiles = IncrementalDataRetrievalHelper.GetListedDeviceFilesForDelete();
                                        param = new DeleteFiles(null, true, true, delFiles);
                                    } else if (DeviceInformations.isV3(_deviceModel.getDeviceId())) {
                                        param = new DeleteFiles(null, true, true, allFilenames.ToArray());
                                    } else {
                                        param = CommunicationServices.getInstance().LaunchDeleteMeasuresAction(false, true, false);
                                    }

                                    CommunicationServices.getInstance().LaunchAction(param, true);
                                }
                            } catch (Exception e) {
                                System.Diagnostics.Trace.TraceError("Error on GetMeasures : " + e + "\n" + e.StackTrace);
                            }
                        } else if (action is GetEcho && action.getTag() is string && ((string)action.getTag()).StartsWith("ShowMeasurement")) {
                            // The echo reply bytes are decoded from offset 0.
                            EchoInfo ei = new EchoInfo(result as byte[], 0);
                            // The tag has the form "ShowMeasurement/<sensor height>". The height
                            // is read from after the slash, and the echo value is subtracted from
                            // it. Example: height 300 with echo 120 gives 180.
                            int? min = StringUtilities.getIntValue(action.getTag().ToString(), action.getTag().ToString().IndexOf("/"), 10);
                            // min is nullable. If no height can be parsed, the difference is null
                            // and its placeholder formats as an empty string.
                            _view.showInformations(
                                String.Format(TranslationManager.Default.t("VSensor_ShowMeasure_Text"), min - ei.getValue(), ei.getValue()),
                                TranslationManager.Default.t("VSensor_ShowMeasure_Title"));
                        } else if (action is Initialize) {
                            // An initialize resets the loaded params to an empty set, marks the
                            // device as not forced off, and clears the current params. Any
                            // exception is only traced.
                            try {
                                _deviceModel.setLoadedParams(new MemoryFile[0], true, true, true);
                                
                                _deviceModel.setIsForcedOff(false);
                                if (action != Initialize.instanceFileSystem) {
                                    _deviceModel.getCurrentParams().clearConfiguration(true);
                                } else {
                                    _deviceModel.getCurrentParams().clearConfiguration(true);
                                }

                                refreshParamsView();
                            } catch (Exception e) {
                                System.Diagnostics.Trace.TraceError("Error on Initialized : " + e + "\n" + e.StackTrace);
                            }
                        } else if (action is CompositeActionParameters && result is Object[]) {
                            // Composites not matched by an earlier branch are passed to the
                            // communication manager to handle their sub-results.
                            CommunicationManager.retreatCompositeParametersState(com, sensor, action, state, result, this);
                        }

                        // Runs after every finished branch except the firmware update, which
                        // returns earlier. It ignores everything but "connect" composites.
                        HandleConnectResult(com, sensor, action, state, result);
                    }
                }

                // SetRFPower completions are counted whether or not the event is for this device,
                // because each sensor in a batch reports under its own name.
                if (CommunicationManager.IsActionEnded(state) && action is SetRFPower) {
                    // Events for the box itself, with no sensor or the sensor named as this
                    // device, use the box label as both type and serial. Other events use the
                    // sensor label with the sensor's name.
                    string type = TranslationManager.Default.t("Base_Sensor");
                    string sn;
                    if (sensor == null || sensor.SensorName == getDeviceId()) {
                        type = TranslationManager.Default.t("Base_GSMBox");
                        sn = type;
                    } else {
                        sn = sensor.SensorName;
                    }

                    // The result holds old and new power levels as indexes. A lower index means
                    // more power, as the messages show: 0 is reported as already maximum and 9 as
                    // already minimum. Old 3 and new 5 is reported as "Reduced".
                    if (state == ActionState.Finished && result is int[]) {
                        int[] recalc = (int[])result;
                        if (recalc[0] < recalc[1]) {
                            _sensorsUpdateRfPowerResult += string.Format(TranslationManager.Default.t("CBridgeBox_UpdateRfPower_Reduced"), type, sn,
                                BaseRFState.getPowerAsDbm(recalc[0]), BaseRFState.getPowerAsDbm(recalc[1]));
                            // A reduction on any sensor marks the box itself for a final power
                            // update to level 2.
                            _updatedRfPower = 2;
                        } else if (recalc[0] > recalc[1]) {
                            _sensorsUpdateRfPowerResult += string.Format(TranslationManager.Default.t("CBridgeBox_UpdateRfPower_Raised"), type, sn,
                                BaseRFState.getPowerAsDbm(recalc[0]), BaseRFState.getPowerAsDbm(recalc[1]));
                        } else if (recalc[0] == 0) {
                            _sensorsUpdateRfPowerResult += string.Format(TranslationManager.Default.t("CBridgeBox_UpdateRfPower_AlreadyMax"), type, sn);
                        } else if (recalc[0] == 9) {
                            _sensorsUpdateRfPowerResult += string.Format(TranslationManager.Default.t("CBridgeBox_UpdateRfPower_AlreadyMin"), type, sn);
                        } else {
                            _sensorsUpdateRfPowerResult += string.Format(TranslationManager.Default.t("CBridgeBox_UpdateRfPower_NoChange"), type, sn);
                        }
                        
                        // Only this device's own current params take the new level. Sensor results
                        // only add to the summary.
                        if (isForme) {
                            _deviceModel.getCurrentParams().setRfPower(recalc[1]);
                        }
                    } else {
                        // A failed action or an unexpected result adds an error line for that
                        // device.
                        _sensorsUpdateRfPowerResult += string.Format(TranslationManager.Default.t("CBridgeBox_UpdateRfPower_Error"), type, sn);
                    }

                    // Each finished SetRFPower lowers the pending count. Nothing more happens
                    // until the last one. Then either the box-level SetRFPower is launched, after
                    // which _updatedRfPower is 0 and the next completion falls through to
                    // LaunchGetSensors, or the sensor list is refreshed directly.
                    _sensorsToUpdateRfPower--;
                    if (_sensorsToUpdateRfPower > 0)
                        return;
                    // Example with two sensors: 2 becomes 1 and returns; 1 becomes 0 and, after a
                    // reduction, launches box power 2. The box completion takes 0 to -1 with
                    // _updatedRfPower at 0, which reaches LaunchGetSensors.
                    if (_updatedRfPower > 0 && _sensorsToUpdateRfPower == 0) {
                        CommunicationManager.Instance.addStateChangeListener(this);
                        // The listener is added again before launching, so the box's own
                        // completion reaches this method.
                        CommunicationServices.getInstance().LaunchAction(new SetRFPower(_updatedRfPower, true));
                        _updatedRfPower = 0;
                    } else {
                        LaunchGetSensors();
                        return;
                    }
                }
            } catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError("Error on CBridgeBox StateChanged : " + e);
            }

            // Any ended action for this device re-enables the view, whatever branch ran above.
            if (CommunicationManager.IsActionEnded(state) && isForme && _view != null) {
                _view.setEnabled(true);
            }
        }

        /// <summary>
        /// Returns the same dictionary instance StateChanged fills, so callers see later updates.
        /// </summary>
        public Dictionary<string, float> getCurrentBridgeBoxSensors()
        {
            return _currentBridgeBoxSensors;
        }

        /// <summary>
        /// Returns whether at least one action was launched. The view stays disabled until
        /// StateChanged has counted down every launched action.
        /// </summary>
        public bool LaunchUpdateSensorsRfPower(string[] sensors, float[] rssi)
        {
            // The view is disabled first. It is re-enabled below when nothing is launched, and
            // otherwise by StateChanged.
            _view.setEnabled(false);
            // The returned actions line up with sensors by index, and a null entry skips that
            // sensor. The array must have at least as many entries as sensors.
            SetRFPower[] actions = CommunicationServices.getInstance().GetAction_BridgeBoxUpdateSensorsRfPower(rssi);
            // The counters and the summary are reset, so each batch starts clean.
            _sensorsToUpdateRfPower = 0;
            _updatedRfPower = 0;
            _sensorsUpdateRfPowerResult = string.Empty;
            int ind = 0;
            WijiCom com = null;
            for (int i = 0; i < sensors.Length; i++) {
                if (actions[i] != null) {
                    // The connection is chosen once, on the first sensor that has an action, and
                    // reused for the whole batch.
                    if (ind == 0) {
                        // When the current link is this box itself, the sensor actions go through
                        // an active access point's connection instead. The first active one found
                        // is used.
                        if (CommunicationManager.Instance.getCurrentWijiComSn() == _deviceModel.getDeviceId()) {
                            foreach (string comid in ControllerServices.getInstance().getApplication().getCommunications()) {
                                if (DeviceInformations.isAccessPoint(comid)) {
                                    com = CommunicationManager.Instance.getWijiComFromSerialNumber(comid);
                                    // An inactive access point is dropped. If none is active, com
                                    // stays null and is passed on as is.
                                    if (com != null && !com.IsActive)
                                        com = null;
                                    if (com != null)
                                        break;
                                }
                            }
                        } else {
                            com = CommunicationManager.Instance.getCurrentWijiCom();
                        }
                    }

                    if (ind == 0) {
                        // The listener is registered once per batch, before the first launch.
                        CommunicationManager.Instance.addStateChangeListener(this);
                    }

                    ind++;

                    CommunicationServices.getInstance().LaunchAction(actions[i], sensors[i], com);
                }
            }

            // The pending count is set only after all launches. A completion arriving before this
            // point sees the value 0 set above.
            _sensorsToUpdateRfPower = ind;
            if(ind == 0)
                _view.setEnabled(true);
            return ind > 0;
        }

        /// <summary>
        /// newVersion 0 keeps the firmware revision, which is how StateChanged calls it after an
        /// update. A positive value is stored as the new revision before the params are rebuilt.
        /// </summary>
        public IActionParameters getUpgradeConfigAction(decimal newVersion)
        {
            // A UI version of 0 or less means there are no versioned params to carry over. With no
            // loaded files, the last good saved config from the past day is used as the source
            // instead.
            if (getUiVersion() > 0) {
                // Snapshot of the current params, taken before setLoadedParams rebuilds them, so
                // user values can be written back.
                MemoryFile[] oldFiles = _deviceModel.getCurrentParams().toFiles();
                if (_deviceModel.getLoadedFiles().Count == 0) {
                    IJIDevice device = null;
                    try {
                        // Looks only at configs from the last day. A cancelled password prompt
                        // leaves device null, and the current snapshot is used.
                        device = SavedFilesManager.DEFAULT.getLastGoodConfig(getDeviceId(), DateTime.Now.AddDays(-1));
                    } catch (DevicePasswordCanceledException) {
                    }

                    if (device != null) {
                        oldFiles = device.getCurrentParams().toFiles();
                    }
                }

                if (newVersion > 0)
                    _deviceModel.getDeviceState().setFirmwareRevision(newVersion);
                // Params are reloaded for the possibly new firmware revision, then filled back
                // from the old files so user values survive the template change.
                _deviceModel.setLoadedParams(new List<MemoryFile>(_deviceModel.getLoadedFiles().Values), false, true, true);
                _deviceModel.getCurrentParams().fromFiles(oldFiles);
            }

            // Returns the send-all-params action unless a default template has already launched
            // its own actions. In that case null is returned.
            if (ApplyDefaultConfigurationIfExists(false) != ConfigureWithDefaultParametersResult.ActionsLaunched)
                return CommunicationServices.getInstance().GetAction_SetWijiBoxParams(true, _deviceModel);

            return null;
        }



        /// <summary>
        /// Returns true when there is no loaded template, or when the template reported no
        /// unmatched files or parts. Otherwise editing is switched off and false is returned. With
        /// showMessage the reason is also set as HTML extra info and the details are traced as a
        /// warning.
        /// </summary>
        public bool TestConfigCanBeChanged(bool showMessage)
        {
            // t stays null when there are no loaded params or they have no template, and the
            // method then returns true.
            IBridgeBoxParams bridge = _deviceModel.getLoadedParams();
            ITemplatedParams t = null;
            if (bridge != null)
                t = _deviceModel.getLoadedParams().getTemplatedParams();

            ITemplatedParams test = t;
            // Files or file parts the template could not match make the config unsafe to edit, so
            // editing is disabled.
            if (test != null && (test.getTestReadExtraFiles() != null || test.getTestReadExtraResult() != null)) {
                setIsEditing(false);
                if (showMessage) {
                    setExtraInfosNotEditing(TranslationManager.Default.t("CBridgeBox_ConfigNotLoaded_Text").Replace("\n", "<br />"));
                    string sMessage = string.Format("Device configuration for {0} can't be loaded:", _deviceModel.getDeviceId());
                    string sBase = "\n\t\t\t\t";
                    if (test.getTestReadExtraFiles() != null)
                        sMessage += sBase + "Files not interpreted : " + string.Join(", ", test.getTestReadExtraFiles().ToArray());
                    if (test.getTestReadExtraResult() != null) {
                        sMessage += sBase + "Files parts not interpreted :";
                        foreach (TemplateMatchResult ft in test.getTestReadExtraResult()) {
                            sMessage += sBase + ft.ConfigFile.getPath();
                            foreach (object ftpart in ft.MatchedFileParts)
                                sMessage += sBase + "\t\t" + ftpart;
                        }
                    }

                    System.Diagnostics.Trace.TraceWarning(sMessage);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// True only for a device without a modem whose loaded or current templated params still
        /// contain send-config files. It returns false without a model.
        /// </summary>
        protected bool ShouldPromptModemUnpluggedWithSendConfig()
        {
            if (_deviceModel != null && !_deviceModel.HasModem()) {
                IBridgeBoxParams loadedParams = _deviceModel.getLoadedParams();
                ITemplatedParams tLoaded = loadedParams != null ? loadedParams.getTemplatedParams() : null;
                ITemplatedParams tCurrent = _deviceModel.getCurrentParams() != null ? _deviceModel.getCurrentParams().getTemplatedParams() : null;
                if (tLoaded != null && tLoaded.hasSendConfigFiles()) {
                    return true;
                }

                if (tCurrent != null && tCurrent.hasSendConfigFiles()) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stops when there are no current templated params. Otherwise it pushes the params to the
        /// device even if nothing was removed.
        /// </summary>
        protected virtual void HandleModemUnpluggedRemoveSend()
        {
            if (!RemoveSendConfigurationFromParams())
                return;
            ForceSaveDeviceConfiguration();
        }

        protected bool RemoveSendConfigurationFromParams()
        {
            ITemplatedParams tParams = null;
            if (_deviceModel != null) {
                // Remove from current params (source for UI)
                IBridgeBoxParams currentParams = _deviceModel.getCurrentParams();
                if (currentParams != null)
                    tParams = _deviceModel.getCurrentParams().getTemplatedParams();
            }

            ITemplatedParams t = tParams;
            if (t == null)
                return false;

            // The UI copy is the source of truth. The loaded copy is cleaned only when something
            // was actually removed there. The method returns true whenever templated params exist,
            // even if nothing was removed.
            if (t.removeSendConfiguration()) {
                // Remove from loaded params (source for save)
                if (_deviceModel.getLoadedParams() != null && _deviceModel.getLoadedParams().getTemplatedParams() != null) {
                    _deviceModel.getLoadedParams().getTemplatedParams().removeSendConfiguration();
                }

                setIsEditing(true);
                setExtraInfosNotEditing(null);
                refreshParamsView();
                refreshStateView();
            }

            return true;
        }

        /// <summary>
        /// Does nothing without a model, without a real device, or for a device loaded from a file.
        /// In those cases the view is left as it was.
        /// </summary>
        protected void ForceSaveDeviceConfiguration()
        {
            if (_deviceModel != null) {
                bool deviceLoaded = hasDevice();
                if (deviceLoaded && !isLoadedDevice()) {
                    IVDevice view = _view;
                    if (view != null)
                        _view.setEnabled(false);
                    CommunicationManager.Instance.addStateChangeListener(this);
                    BaseSendFile action =
                        CommunicationServices.getInstance().GetAction_SetWijiBoxParams(false, _deviceModel); // send the new config parameters to the device
                    // If the partial send has no files to send, all params are sent instead. With
                    // no action at all the view is re-enabled, because no completion will arrive
                    // to do it.
                    if (action == null || action.getFileNames() == null || action.getFileNames().Length == 0)
                        action = CommunicationServices.getInstance().GetAction_SetWijiBoxParams(true, _deviceModel);
                    if (action != null)
                        CommunicationServices.getInstance().LaunchAction(action);
                    else if (_view != null)
                        _view.setEnabled(true);
                }
            }
        }

        /// <summary>
        /// The composite has no tag, so HandleConnectResult ignores its completion. The view stays
        /// disabled until StateChanged sees it end.
        /// </summary>
        protected void HandleModemUnpluggedRetry()
        {
            IVDevice view = _view;
            if (view != null)
                _view.setEnabled(false);
            CommunicationManager.Instance.addStateChangeListener(this);
            CompositeActionParameters act = new CompositeActionParameters();
            // Sends command P1 (timeout 500), then re-reads state and params in one composite for
            // this device.
            act.addActionParameters(new SendCommands(new WijiCommand(Commands.P1, 500, true)));
            act.addActionParameters(CommunicationServices.getInstance().GetAction_ReadState());
            act.addActionParameters(CommunicationServices.getInstance().GetAction_GetWijiBoxParams(false));
            CommunicationServices.getInstance().LaunchAction(act, getDeviceId());
        }

        protected virtual void HandleModemUnpluggedCloseConfig()
        {
            // A form view is closed on its UI thread. Only a non-form view causes removal from the
            // available devices.
            Form form = _view as Form;
            if (form != null && !form.IsDisposed) {
                if (form.InvokeRequired)
                    form.BeginInvoke(new MethodInvoker(form.Close));
                else
                    form.Close();
                return;
            }

            ControllerServices.getInstance().removeAvailableDevice(getUniqueViewId());
        }

        /// <summary>
        /// Scans each long reply for fixed phrases printed by the device and turns them into
        /// severity-tagged messages. Messages accumulate across replies and are shown together as
        /// one HTML list.
        /// </summary>
        private static void ShowTestRetrieveResults(string[] responses)
        {
            // The keys are severity levels (-1 success, 1 warning, 2 error) used when the list is
            // rendered.
            List<KeyValuePair<int, string>> messages = new List<KeyValuePair<int, string>>();
            for (int iResp = 0; iResp < responses.Length; iResp++) {
                // Test responses of 50 characters or less carry no report and are skipped.
                if (responses[iResp].Length <= 50)
                    continue;

                string resp = responses[iResp];
                // Either PPP phrasing counts as an Internet connection. That gates the SMS, MKDIR
                // and FTP checks below.
                bool connected = resp.IndexOf("PPP connected after") >= 0 || resp.IndexOf("PPP connected in") >= 0;
                if (connected)
                    messages.Add(new KeyValuePair<int, string>(-1, TranslationManager.Default.t("CBridgeBox_TestRetrieve_ConnectedToInternet")));

                bool noModem = resp.IndexOf("No modem connection available") >= 0;
                if (noModem)
                    messages.Add(new KeyValuePair<int, string>(2, TranslationManager.Default.t("CBridgeBox_TestRetrieve_PPPNoModemConnectionAvailable")));

                bool noNetworkParameters = resp.IndexOf("Unable to load network parameters") >= 0;
                if (noNetworkParameters)
                    messages.Add(new KeyValuePair<int, string>(2, TranslationManager.Default.t("CBridgeBox_TestRetrieve_PPPNoNetIniFile")));

                bool connectionFailed = resp.IndexOf("PPP connection attempt(s) failed") >= 0;
                if (connectionFailed)
                    messages.Add(new KeyValuePair<int, string>(2, TranslationManager.Default.t("CBridgeBox_TestRetrieve_PPPUnableToConnectToInternet")));

                // SMS counts are evaluated only when there was neither an Internet connection nor
                // a connection error. Example: "0 sms sent out of 3" is reported as none sent, and
                // "2 sms sent out of 3" as partial.
                bool hasConnectionError = noModem | noNetworkParameters | connectionFailed;
                // The missing GSM network is reported whatever the connection outcome.
                if (resp.IndexOf("No gsm network available to send sms") >= 0)
                    messages.Add(new KeyValuePair<int, string>(2, TranslationManager.Default.t("CBridgeBox_TestRetrieve_SMS_NoGSMNetworkAvailable")));

                if (!connected && !hasConnectionError) {
                    int smsTotal = 0;
                    int smsSent = 0;
                    // Sent and total counts are summed over every match. Example: "1 sms sent out
                    // of 2" and "2 sms sent out of 2" give 3 of 4, a partial-send warning.
                    foreach (Match match in Regex.Matches(resp, "([0-9]*) sms sent out of ([0-9]*)")) {
                        if (match.Groups.Count > 2) {
                            smsSent += int.Parse(match.Groups[1].Value);
                            smsTotal += int.Parse(match.Groups[2].Value);
                        }
                    }

                    if (smsTotal > 0 && smsSent == 0)
                        messages.Add(new KeyValuePair<int, string>(2, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_SMS_NoSmsSent"), smsTotal)));
                    else if (smsTotal > 0 && smsTotal != smsSent)
                        messages.Add(new KeyValuePair<int, string>(1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_SMS_SomeSmsSent"), smsSent, smsTotal)));
                    else if (smsTotal > 0)
                        messages.Add(new KeyValuePair<int, string>(-1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_SMS_AllSmsSent"), smsSent)));
                }

                // A remote directory failure is reported only after a successful connection.
                if (connected && resp.IndexOf("FTP MKDIR failed") >= 0)
                    messages.Add(new KeyValuePair<int, string>(2, TranslationManager.Default.t("CBridgeBox_TestRetrieve_PPP_ErrorCreatingRemoteDirectory")));

                if (resp.IndexOf("file(s) retrieved from remote device") >= 0)
                    messages.Add(new KeyValuePair<int, string>(-1, TranslationManager.Default.t("CBridgeBox_TestRetrieve_RF_FilesRetrievedOnDevices")));

                // Built anew for each reply, so device results from different replies are reported
                // separately.
                Dictionary<string, List<string>> deviceErrors = new Dictionary<string, List<string>>();
                // Every device named in an RF dialog gets an entry. A device with no matched error
                // lines is reported as a successful connection.
                foreach (Match match in Regex.Matches(resp, "Starting RF dialog with device (.{16})")) {
                    if (match.Groups.Count > 1 && !deviceErrors.ContainsKey(match.Groups[1].Value))
                        deviceErrors[match.Groups[1].Value] = new List<string>();
                }

                if (deviceErrors.Count > 0) {
                    // Each pair is a pattern capturing a 16-character serial, with its short error
                    // label. Duplicate labels per device are dropped.
                    string[][] rfErrors = {
                        new[] { "Unknown version \\(.*\\) for device (.{16})", "Unknow version" },
                        new[] { "File transfer from device (.{16}) failed", "File transfer failed" },
                        new[] { "Unable to get version of device (.{16})", "no version" },
                        new[] { "Unable to connect to device (.{16})", "can't connect" }
                    };
                    foreach (string[] rfError in rfErrors) {
                        foreach (Match match in Regex.Matches(resp, rfError[0])) {
                            // Errors are recorded only for devices that started an RF dialog in
                            // the same reply, and each label is added once per device.
                            if (match.Groups.Count > 1 && deviceErrors.ContainsKey(match.Groups[1].Value) && !deviceErrors[match.Groups[1].Value].Contains(rfError[1]))
                                deviceErrors[match.Groups[1].Value].Add(rfError[1]);
                        }
                    }

                    foreach (KeyValuePair<string, List<string>> device in deviceErrors) {
                        if (device.Value.Count == 0)
                            messages.Add(new KeyValuePair<int, string>(-1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_RF_ConnectionDoneWithDevice"), device.Key)));
                        else
                            messages.Add(new KeyValuePair<int, string>(1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_RF_ConnectionErrorToDevice"), device.Key, string.Join(", ", device.Value.ToArray()))));
                    }
                }

                // FTP results count only when connected. A failed client start counts as a
                // failure. Example: two successful transfers and one failed PUT give a warning
                // with 2 sent and 1 failed.
                if (connected) {
                    int ftpFailed = Regex.Matches(resp, "Failed to start FTP client").Count;
                    ftpFailed += Regex.Matches(resp, "FTP (PUT|APPEND) failed").Count;
                    int ftpSent = Regex.Matches(resp, "FTP (PUT|APPEND) successful").Count;
                    if (ftpFailed > 0 && ftpSent == 0)
                        messages.Add(new KeyValuePair<int, string>(2, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_FTP_NoFilesSent"), ftpFailed)));
                    else if (ftpFailed > 0)
                        messages.Add(new KeyValuePair<int, string>(1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_FTP_SomeFilesSent"), ftpSent, ftpFailed)));
                    else if (ftpSent > 0)
                        messages.Add(new KeyValuePair<int, string>(-1, string.Format(TranslationManager.Default.t("CBridgeBox_TestRetrieve_FTP_AllFilesSent"), ftpSent)));
                }
            }

            // No recognised line at all is reported as a failure to connect.
            if (messages.Count == 0)
                messages.Add(new KeyValuePair<int, string>(2, TranslationManager.Default.t("CBridgeBox_TestRetrieve_PPPUnableToConnectToInternet")));

            ViewServices.getInstance().ShowMessage(TranslationManager.Default.t("CBridgeBox_TestRetrieve_Title"), VMessageBox.GetHtmlFromList(messages),
                MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Used by the connect chain when no data is retrieved, so the config is still saved and
        /// the device list shows the current params' name.
        /// </summary>
        private void saveConfigAndUpdateDeviceList()
        {
            ConfigFileInfo cfi = SavedFilesManager.DEFAULT.saveConfig(getDeviceModel(), DateTime.Now, true, false);
            Settings.Instance.UpdateSensorNames(_deviceModel.getDeviceId(), _deviceModel.getCurrentParams().getName());
            ViewServices.getInstance().updateDeviceList(getDeviceId(), _deviceModel.getCurrentParams().getName(), null, cfi);
        }

        /// <summary>
        /// Every exception is swallowed, so a failure anywhere in the chain stops it without a
        /// message.
        /// </summary>
        private void HandleConnectResult(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object result)
        {
            try {
                // A non-string tag makes the tag null, and the check below then returns.
                string tag = action.getTag() is string ? (string)action.getTag() : null;
                object[] results = result as object[];
                // Only composite actions whose string tag starts with "connect" and whose result
                // is an object array belong to the connect chain. Anything else returns
                // immediately.
                if (!(action is CompositeActionParameters) || tag == null || !tag.StartsWith("connect") || results == null)
                    return;

                // This is the first stage of the connect chain. It collects date correction and
                // measure retrieval into one composite tagged "connect2". When that composite
                // finishes, StateChanged routes back here into the "connect2" branch, which runs
                // the firmware and template step.
                if (tag == "connect1") {
                    // The device becomes active before any question is asked.
                    ControllerServices.getInstance().setActiveDevice(getUniqueViewId());
                    CompositeActionParameters next = new CompositeActionParameters();
                    next.setTag("connect2");
                    try {
                        // results[0] must be the DeviceState from the first sub-action of
                        // "connect1". A different shape throws and falls into the catch below,
                        // which forces SetDate.
                        IDeviceStateDate stateDate = (IDeviceStateDate)((DeviceState)results[0]).InnerState;
                        DateTime deviceDate = stateDate.DeviceDate;
                        bool isUtc = stateDate.DateIsUtc;
                        DateTime readDate = stateDate.StateDate;
                        // The offset is positive when the device clock leads the PC. It is
                        // computed in UTC so daylight-saving or local-zone differences do not
                        // count as drift. Example: device at 10:07 with the state read at 10:00
                        // gives +420 s, which exceeds the ±5 minute band and triggers the
                        // question.
                        TimeSpan offset = deviceDate.ToUniversalTime() - readDate.ToUniversalTime();
                        System.Diagnostics.Trace.TraceInformation("Get Date : system=" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " / sensor=" + deviceDate.ToString("yyyy/MM/dd HH:mm:ss") + (isUtc ? " (utc)" : ""));
                        // A device date in year 2000 or earlier means the clock was reset. The
                        // user is only informed and SetDate is always queued, with no question
                        // asked. The offset is still recorded first so the model knows how far the
                        // readings may be shifted.
                        if (deviceDate.Year <= 2000) {
                            getDeviceModel().setMaximumTimeOffset((int)offset.TotalSeconds);
                            ViewServices.getInstance().AskQuestion(TranslationManager.Default.t("CLoadSensor_UpdateSensorDate_Title"),
                                string.Format(TranslationManager.Default.t("CLoadSensor_UpdateSensorDate_TextResetted"), deviceDate), true);
                            next.addActionParameters(SetDate.instance);
                        } else if (offset.TotalMinutes < -5 || offset.TotalMinutes > 5) {
                            getDeviceModel().setMaximumTimeOffset((int)offset.TotalSeconds);
                            string leadOrLate = string.Format(offset.TotalSeconds > 0 ? TranslationManager.Default.t("CLoadSensor_UpdateSensorDate_Lead") : TranslationManager.Default.t("CLoadSensor_UpdateSensorDate_Late"),
                                StringUtilities.getTimeSpanString(offset, null, false, true));
                            if (ViewServices.getInstance().AskQuestion(TranslationManager.Default.t("CLoadSensor_UpdateSensorDate_Title"),
                                    string.Format(TranslationManager.Default.t("CLoadSensor_UpdateSensorDate_Question"), readDate, leadOrLate)))
                                next.addActionParameters(SetDate.instance);
                        }
                    } catch (Exception e) {
                        System.Diagnostics.Trace.TraceError("Error On Date when loading device : {0}\n{1}", e, e.StackTrace);
                        System.Diagnostics.Trace.TraceInformation("Error On Date when loading device : {0}\n{1}", e, e.StackTrace);
                        // If the date cannot be read (missing state, failed cast), the date is set
                        // anyway rather than left unchecked.
                        next.addActionParameters(SetDate.instance);
                    }

                    // Retrieval depends on the state kind for this device. A bridge box only
                    // reports whether data exists, while a level sensor reports memory counters.
                    // Other kinds queue nothing here and save no config.
                    DeviceState sensorState = com.getSensorInfoState(getDeviceId());
                    if (sensorState != null && sensorState.InnerState is BridgeBoxState) {
                        if (((BridgeBoxState)sensorState.InnerState).HasMainData) {
                            // A bridge box reports only whether main data exists, not a count, so
                            // -1 is passed as the measure count.
                            AskGetMeasuresResponses answer = ViewServices.getInstance().AskGetMeasures(-1, 0, 0, false);
                            // Only the "get back and delete" answer tags the retrieval for
                            // deletion afterwards.
                            bool deleteAfter = answer == AskGetMeasuresResponses.GetBackAndDelete;
                            if (answer != AskGetMeasuresResponses.Nothing) {
                                IActionParameters retrieve = CommunicationServices.getInstance().GetAction_RetrieveDataFiles(_deviceModel, true, false, true);
                                // The name "GetMeasures" is what StateChanged matches to store and
                                // graph the result. The "DeleteMeasures" tag makes it delete the
                                // files from the device afterwards.
                                retrieve.setName("GetMeasures");
                                next.addActionParameters(retrieve);
                                if (deleteAfter)
                                    retrieve.setTag("DeleteMeasures");
                            } else if (getDeviceModel().getLoadedFiles() != null) {
                                saveConfigAndUpdateDeviceList();
                            }
                        } else {
                            saveConfigAndUpdateDeviceList();
                        }
                    } else if (sensorState != null && sensorState.InnerState is LevelSensorState) {
                        LevelSensorState levelState = (LevelSensorState)sensorState.InnerState;
                        // Used slots are total minus free. Measure memory and
                        // overflow-plus-counter memory are counted separately because the prompt
                        // shows both figures.
                        int measuresCount = levelState.TotalMeasuresMemory - levelState.FreeMeasuresMemory;
                        // Example: measure memory 1000 total and 900 free gives 100. Overflow 50
                        // total and 40 free, plus counters 20 total and 20 free, gives 10.
                        int overflowCount = levelState.TotalOverflowMemory - levelState.FreeOverflowMemory + levelState.TotalCounterMemory - levelState.FreeCounterMemory;
                        List<string> dataFiles = new List<string>();
                        List<string> overflowFiles = new List<string>();
                        // The listing correction applies only with a SensorLinkInfo. Otherwise the
                        // raw counters drive the prompt.
                        if (sensor != null && sensor is SensorLinkInfo) {
                            SensorLinkInfo linkInfo = (SensorLinkInfo)sensor;
                            if (linkInfo.CurrentState != null && linkInfo.CurrentState.InnerState != null) {
                                BaseState innerState = linkInfo.CurrentState.InnerState;
                                DirStruct dir = innerState.getDir();
                                // A file can count as both current data and overflow. Only
                                // dataFiles is read afterwards, while overflowFiles just adjusts
                                // the prompt count.
                                foreach (FileStruct file in dir.getFiles()) {
                                    if (innerState.Language.isCorrectDataFile(sensor.SensorName, file.getName(), FilesTypeInfos.CurrentDatas))
                                        dataFiles.Add(file.getName());
                                    if (innerState.Language.isCorrectDataFile(sensor.SensorName, file.getName(), FilesTypeInfos.Overflow))
                                        overflowFiles.Add(file.getName());
                                }
                            }

                            // The file listing corrects the memory counters. Files present with a
                            // zero counter become -1, meaning "unknown count but data exists", so
                            // the prompt is still shown. A positive counter with no files becomes
                            // 0, because there is nothing to read.
                            if (dataFiles.Count > 0 && measuresCount == 0)
                                measuresCount = -1;
                            else if (dataFiles.Count == 0 && measuresCount > 0)
                                measuresCount = 0;
                            if (overflowFiles.Count > 0 && overflowCount == 0)
                                overflowCount = -1;
                            else if (overflowFiles.Count == 0 && overflowCount > 0)
                                overflowCount = 0;
                        }

                        // The prompt appears when either count is non-zero. -1 counts as non-zero.
                        if (measuresCount != 0 || overflowCount != 0) {
                            AskGetMeasuresResponses answer = ViewServices.getInstance().AskGetMeasures(measuresCount, overflowCount, 0, false);
                            bool deleteAfter = answer == AskGetMeasuresResponses.GetBackAndDelete;
                            if (answer != AskGetMeasuresResponses.Nothing) {
                                // Only the current data files are read, under the "GetMeasures"
                                // name that StateChanged matches.
                                IActionParameters read = CommunicationServices.getInstance().GetAction_ReadFiles(dataFiles.ToArray());
                                read.setName("GetMeasures");
                                next.addActionParameters(read);
                                if (deleteAfter)
                                    read.setTag("DeleteMeasures");
                            } else {
                                saveConfigAndUpdateDeviceList();
                            }
                        } else {
                            saveConfigAndUpdateDeviceList();
                        }
                    }

                    // If nothing was queued there will be no "connect2" callback. The firmware
                    // question and default template step must therefore run here directly, or they
                    // would never happen for this connection.
                    if (next.getActionParameters().Length != 0) {
                        CommunicationServices.getInstance().LaunchAction(next);
                    } else {
                        // The memory check runs before the firmware call. A V3 device under
                        // 5 % free storage shows its warning and skips the default template. The
                        // template is otherwise applied only when the firmware prompt returns
                        // false.
                        if (testFreeMemoryBeforeUpgrade() && !CommunicationServices.getInstance().AskUpdateFirmwareAsync(getDeviceModel().getDeviceState()))
                            ApplyDefaultConfigurationIfExists(false);
                    }
                } else if (tag == "connect2") {
                    // The second stage ends the chain with the same memory check, firmware
                    // question and template step as the path where nothing was queued.
                    if (testFreeMemoryBeforeUpgrade() && !CommunicationServices.getInstance().AskUpdateFirmwareAsync(getDeviceModel().getDeviceState()))
                        ApplyDefaultConfigurationIfExists(false);
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Only a real V3 device can block. Examples: 4 % shows the warning and returns false, 5 %
        /// returns true, and -1 returns true.
        /// </summary>
        public bool testFreeMemoryBeforeUpgrade()
        {
            if (_deviceModel != null && _deviceModel.IsRealDevice() && isV3()) {
                int freePercent = _deviceModel.getDeviceState().getFreeTotalMemoryPercent();
                // A negative percentage means the free space is unknown and does not block. Below
                // 5 % the warning is shown and false is returned.
                if (freePercent < 5 && freePercent >= 0) {
                    string beware = TranslationManager.Default.t("CBridgeBox_testFreeMemoryBeforeUpgrade_Text_Beware");
                    ViewServices.getInstance().AskQuestion(TranslationManager.Default.t("CBridgeBox_testFreeMemoryBeforeUpgrade_NoDiskSpace_Title"),
                        "<div  style='font-weight:bold;font-size:1.5em'><div color=red>" + beware + "</div>"
                        + string.Format(TranslationManager.Default.t("CBridgeBox_testFreeMemoryBeforeUpgrade_Text"), freePercent)
                        + TranslationManager.Default.t("CBridgeBox_testFreeMemoryBeforeUpgrade_Text2").Replace("\n", "<br />")
                        + "</div><div style='margin-top:20px'>" + TranslationManager.Default.t("CBridgeBox_testFreeMemoryBeforeUpgrade_Text3") + "</div>", true);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Hides the view and unregisters from the available devices and both listener lists before
        /// clearing the fields. getUniqueViewId needs the model, so it has to run before the model
        /// is nulled.
        /// </summary>
        public virtual void Dispose()
        {
            HideView();
            ControllerServices.getInstance().removeAvailableDevice(getUniqueViewId());
            CommunicationManager.Instance.removeStateChangeListener(this);
            ControllerServices.getInstance().getApplication().RemoveListener(this);
            // The references are cleared after unregistering, so later callbacks see a null model.
            _view = null;
            _deviceModel = null;
        }

        /// <summary>
        /// Requires edit mode and that editing is currently allowed.
        /// </summary>
        public bool canEdit()
        {
            return _isEditing && isEditAvailable();
        }

        /// <summary>
        /// Example: with a writable file system, a safe-mode value of 39 allows editing and 40
        /// blocks it.
        /// </summary>
        public bool isEditAvailable()
        {
            // Safe-mode levels of 40 and above forbid editing.
            return !isReadOnlyFs() && (int)getErrorStoppedType() < 40;
        }

        public bool isEditing()
        {
            return _isEditing;
        }

        /// <summary>
        /// Re-runs initViewDetails and refreshes the state view, so a model must be attached.
        /// </summary>
        public virtual void setIsEditing(bool p)
        {
            _isEditing = p;
            initViewDetails(false);
            refreshStateView();
        }

        public string getExtraInfosNotEditing()
        {
            return _extraInfosNotEditing;
        }

        /// <summary>
        /// Only re-runs initViewDetails. The state view is not refreshed.
        /// </summary>
        public void setExtraInfosNotEditing(string extra)
        {
            _extraInfosNotEditing = extra;
            initViewDetails(false);
        }

        public bool isReadOnlyFs()
        {
            return _isReadOnly;
        }

        public void setIsReadOnlyFs(bool p)
        {
            _isReadOnly = p;
            initViewDetails(false);
            refreshStateView();
        }

        /// <summary>
        /// Any safe-mode value above 0 counts as stopped.
        /// </summary>
        public bool isErrorStopped()
        {
            return _safemodestatus > 0;
        }

        public SafeModeType getErrorStoppedType()
        {
            return _safemodestatus;
        }

        public void setIsErrorStopped(SafeModeType p)
        {
            _safemodestatus = p;
            initViewDetails(false);
            refreshStateView();
        }

        /// <summary>
        /// True only when no file had content and the returned array is null or empty, unless
        /// incremental retrieval is on and has retrieved data. Example: count 0 with placeholder
        /// files returns false, because the array is not empty.
        /// </summary>
        protected static bool shouldShowNoDataOnDevice(MemoryFile[] bres, int inMemoryFileCount)
        {
            // "No data" is shown only when nothing has content and nothing was returned.
            // Incremental retrieval that already fetched data this session suppresses it.
            if (inMemoryFileCount <= 0) {
                if (bres == null || bres.Length == 0) {
                    if (IncrementalDataRetrievalHelper.IsEnabled && IncrementalDataRetrievalHelper.HasRetrievedData) {
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Null or empty data does nothing, not even a config save. Otherwise the retrieved files
        /// are resolved into stored data files, the config is saved with the same timestamp, and
        /// their data providers are combined and graphed. The device list is updated at the end.
        /// </summary>
        public virtual void setMeasures(MemoryFile[] data, bool forceShowRaw)
        {
            if (data != null && data.Length != 0) {
                DateTime inDate = DateTime.Now;
                DataFileInfo[] fileStoreInfo = null;
                try {
                    fileStoreInfo = SavedFilesManager.DEFAULT.resolveRetrievedDataFileInfos(data, getDeviceId(), inDate);
                } catch (Exception) { // e.g not enough memory left
                    // After the error box, the method continues with an empty info array. The
                    // config is still saved and the device list updated.
                    MessageBox.Show(TranslationManager.Default.getTranslation("ui.setMeasures.error.save"));
                }

                if (fileStoreInfo == null)
                    fileStoreInfo = new DataFileInfo[0];

                // The config is saved with the same timestamp as the data files so they stay
                // paired.
                ConfigFileInfo configInfo = SavedFilesManager.DEFAULT.saveConfig(getDeviceModel(), inDate, true, false); // save it with retrieved files
                try {
                    if (fileStoreInfo.Length != 0) {
                        string sn = fileStoreInfo[0].getDeviceSn();
                        List<IDataProvider> ldtp = new List<IDataProvider>();
                        foreach (DataFileInfo filestore in fileStoreInfo) {
                            IDataProvider idtp = filestore.getDataProvider(false);
                            if (idtp != null)
                                ldtp.Add(idtp);
                        }

                        // The combined provider is named after the first file's serial plus the
                        // current time in yyyyMMddHHmmss form.
                        CombinedDataProvider comb = new CombinedDataProvider($"{sn}_{DateTime.Now.ToString("yyyyMMddHHmmss")}", sn, ldtp.ToArray());
                        // Providers that came from files with a data provider. Files without one
                        // are not counted.
                        int originalLength = comb.getDataProviders().Length;
                        if (comb != null && comb.getDataCount() > 0) {
                            IDataProvider[] parameters = comb.getDataProviders();

                            // filter the raw data
                            if (ControllerServices.getInstance().getApplication().getExpertMode() <= 0 && !forceShowRaw) {
                                // Outside expert mode, unless raw display is forced, raw data
                                // types are removed. A provider with only raw types is dropped, a
                                // mixed one is rebuilt from its non-raw parts, and one with no raw
                                // types is kept. If nothing is left, the unfiltered list is used.
                                List<IDataProvider> list_params = new List<IDataProvider>();
                                foreach (IDataProvider idp in parameters) {
                                    bool hasRaw = false;
                                    bool hasOthers = false;
                                    bool isOkForAll = false;
                                    foreach (IDataTypeProbe dtp in idp.getDataTypesProbes()) {
                                        if (dtp == null) {
                                            isOkForAll = true;
                                        } else if (dtp.isRaw()) {
                                            hasRaw = true;

                                        } else {
                                            hasOthers = true;
                                        }
                                    }

                                    if (!isOkForAll) {
                                        if (hasRaw) {
                                            if (hasOthers) {
                                                List<IDataProvider> otherpars = new List<IDataProvider>();
                                                foreach (IOneDataProvider odp in idp.getOneDataProviders()) {
                                                    if (!odp.getDataTypeProbe().isRaw())
                                                        otherpars.Add(odp);
                                                }

                                                CombinedDataProvider combo = new CombinedDataProvider(idp.getName(), idp.getDevice(), otherpars.ToArray());
                                                list_params.Add(combo);
                                            }
                                        } else {
                                            list_params.Add(idp);
                                        }
                                    }
                                }

                                if (list_params.Count > 0) {
                                    parameters = list_params.ToArray();
                                }
                            }

                            // The graph view opens only when the combined data holds at least one
                            // value.
                            ViewServices.getInstance().GetApplication().ShowView(ViewServices.getInstance().GetGraph(parameters, getDeviceId()).getController().GetConfiguredGraph());
                            // Fewer providers than files means some files could not be read.
                            if (originalLength < data.Length) {
                                ViewServices.getInstance().ShowMessage(TranslationManager.Default.getTranslation("ui.setMeasures.corruptedFiles.title"),
                                    string.Format(TranslationManager.Default.getTranslation("ui.setMeasures.corruptedFiles.text"), data.Length - parameters.Length, data.Length),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation,
                                    MessageBoxDefaultButton.Button1);
                            }
                        }
                    }

                    // Runs even when no graph was shown, so the device list always gets the stored
                    // files and the config.
                    ViewServices.getInstance().updateDeviceList(getDeviceId(), getDeviceName(), fileStoreInfo, configInfo);
                } catch (Exception e) {
                    System.Diagnostics.Trace.TraceError("Erro : Can't show retreieved files : " + e.Message + "\n" + e.StackTrace);
                }
            }
        }

        /// <summary>
        /// The commands and translations come from calcProcessCommands. The translations travel
        /// inside the action and are read back by StateChanged's DoProcess branch to label the
        /// values.
        /// </summary>
        public void LaunchDoProcess(KeyValuePair<string, KeyValuePair<int, byte>[]>[] commands, string[] doSave, Dictionary<string, string> dtTranslations)
        {
            _view.setEnabled(false);
            CommunicationManager.Instance.addStateChangeListener(this);
            IActionParameters ap = new DoProcess(commands, dtTranslations);
            ap = CommunicationServices.getInstance().GetActionWithSaveIfNeeded(_deviceModel, ap, doSave);
            CommunicationServices.getInstance().LaunchAction(ap);
        }

        public void LaunchAction(WijiCommand[] commands, bool doDiag, string[] doSave) => LaunchAction(commands, doDiag, doSave, null);
        /// <summary>
        /// The toFindAndShow array becomes the action's tag. StateChanged then filters the reply
        /// lines with it, and doDiag sets whether state is also retrieved.
        /// </summary>
        public void LaunchAction(WijiCommand[] commands, bool doDiag, string[] doSave, string[] toFindAndShow)
        {
            _view.setEnabled(false);
            CommunicationManager.Instance.addStateChangeListener(this);
            IActionParameters ap = new SendCommands(commands);
            ap.setRetreiveState(doDiag);
            ap.setTag(toFindAndShow);
            ap = CommunicationServices.getInstance().GetActionWithSaveIfNeeded(_deviceModel, ap, doSave);
            CommunicationServices.getInstance().LaunchAction(ap);
        }

        /// <summary>
        /// An empty save list is passed, and state is not retrieved afterwards.
        /// </summary>
        public void LaunchPasswordRequestAction(PasswordAction.PasswordOperation operation, string password = null)
        {
            _view.setEnabled(false);

            CommunicationManager.Instance.addStateChangeListener(this);

            IActionParameters ap = new PasswordAction(operation, password);
            ap.setRetreiveState(false);
            ap = CommunicationServices.getInstance().GetActionWithSaveIfNeeded(_deviceModel, ap, new string[0]);
            CommunicationServices.getInstance().LaunchAction(ap, true);
        }

        /// <summary>
        /// Always passes "/SYSTEM/modem.ini" as the save list. StateChanged shows a string result
        /// for actions named "ModbusReadActionParameters".
        /// </summary>
        public void LaunchModbusRead(string type, string endian, double slaveId, double address, double length, bool supplyUse, double supplyPeriph, double supplyDelay, double readFunction)
        {
            _view.setEnabled(false);
            CommunicationManager.Instance.addStateChangeListener(this);
            IActionParameters ap = new ModbusReadActionParameters(type, endian, slaveId, address, length, supplyUse, supplyPeriph, supplyDelay, readFunction);
            ap = CommunicationServices.getInstance().GetActionWithSaveIfNeeded(_deviceModel, ap, new string[] { "/SYSTEM/modem.ini" });
            CommunicationServices.getInstance().LaunchAction(ap);
        }

        /// <summary>
        /// Shows the outcome of a modem configuration (SetPinCodeParameters): each SetPinCodeResult
        /// has its own text; the failures are shown as errors.
        /// </summary>
        protected void ApplyGetSetPinCode(object result)
        {
            // Returns silently for a result that is not a SetPinCodeResult or when there is no
            // view. Example: PUK2 selects "CBridgeBox_PinCode_SIMBlocked" and shows it as an
            // error.
            if (!(result is SetPinCodeResult) || _view == null)
                return;
            string key;
            bool error = false;
            switch ((SetPinCodeResult)result) {
                case SetPinCodeResult.MODEM_ERROR: key = "ModemError"; error = true; break;
                case SetPinCodeResult.SIM_ERROR: key = "SIMError"; error = true; break;
                case SetPinCodeResult.READY: key = "SIMReady"; break;
                case SetPinCodeResult.PIN:
                case SetPinCodeResult.PIN2: key = "PIN"; error = true; break;
                case SetPinCodeResult.PUK:
                case SetPinCodeResult.PUK2: key = "SIMBlocked"; error = true; break;
                case SetPinCodeResult.SEEMS_OK: key = "SeemsOk"; break;
                case SetPinCodeResult.OTHER_ERROR: key = "OtherError"; error = true; break;
                case SetPinCodeResult.MODEM_RESET: key = "ModemReset"; break;
                case SetPinCodeResult.APN_SET:
                case SetPinCodeResult.APN_AND_PIN_SET: key = "ApnSet"; break;
                case SetPinCodeResult.OTHER_APN_SET: key = "OtherApnSet"; break;
                case SetPinCodeResult.APN_TEST_OK: key = "ApnTestOk"; break;
                case SetPinCodeResult.APN_TEST_ERROR: key = "ApnTestError"; error = true; break;
                case SetPinCodeResult.TECHNO_OK: key = "TECHNO_OK"; break;
                case SetPinCodeResult.TECHNO_FALLBACK: key = "TECHNO_FALLBACK"; break;
                case SetPinCodeResult.TECHNO_NONE: key = "TECHNO_NONE"; error = true; break;
                case SetPinCodeResult.TECHNO_OTHER: key = "TECHNO_OTHER"; break;
                default: key = "Other"; break;
            }
            _view.showInformations(TranslationManager.Default.t("CBridgeBox_PinCode_" + key), TranslationManager.Default.t("CBridgeBox_PinCode_Title"), error);
        }

        /// <summary>
        /// The modem settings go out as one SetPinCodeParameters action, with the legacy flag
        /// defaulting to true.
        /// </summary>
        public void LaunchSetModemConfig(string techno, string pincode, string apn, string[] doSave, bool legacy = true)
        {
            _view.setEnabled(false);
            CommunicationManager.Instance.addStateChangeListener(this);
            IActionParameters ap = new SetPinCodeParameters(techno, pincode, apn, legacy);
            ap = CommunicationServices.getInstance().GetActionWithSaveIfNeeded(_deviceModel, ap, doSave);
            CommunicationServices.getInstance().LaunchAction(ap);
        }

        /// <summary>
        /// State is retrieved after the LoRa operation. The optional ADR and SF values pass through
        /// unchanged.
        /// </summary>
        public void LaunchLoraAction(LoraAction.LoraOperation operation, string commandLora, string[] doSave, bool? adrValue = null, int? sfValue = null)
        {
            _view.setEnabled(false);

            CommunicationManager.Instance.addStateChangeListener(this);

            IActionParameters ap = new LoraAction(operation, commandLora, adrValue, sfValue);
            ap.setRetreiveState(true);
            ap = CommunicationServices.getInstance().GetActionWithSaveIfNeeded(_deviceModel, ap, doSave);
            CommunicationServices.getInstance().LaunchAction(ap, false);
        }

        /// <summary>
        /// No save list is applied. The action comes straight from CommunicationServices with state
        /// retrieval on.
        /// </summary>
        public void LaunchRestoreExtBat()
        {
            _view.setEnabled(false);
            CommunicationManager.Instance.addStateChangeListener(this);
            IActionParameters ap = CommunicationServices.getInstance().GetAction_RestoreExtBat();
            ap.setRetreiveState(true);
            CommunicationServices.getInstance().LaunchAction(ap, false);
        }

        /// <summary>
        /// Same action factory as LaunchRestoreErrorStopped, with the flag set to true instead of
        /// false.
        /// </summary>
        public void LaunchRestoreReadWrite()
        {
            _view.setEnabled(false);

            CommunicationManager.Instance.addStateChangeListener(this);

            var ap = CommunicationServices.getInstance().GetAction_RestoreReadWrite(true);
            ap.setRetreiveState(true);
            CommunicationServices.getInstance().LaunchAction(ap, false);
        }

        public void LaunchRestoreErrorStopped()
        {
            _view.setEnabled(false);

            CommunicationManager.Instance.addStateChangeListener(this);

            var ap = CommunicationServices.getInstance().GetAction_RestoreReadWrite(false);
            ap.setRetreiveState(true);
            CommunicationServices.getInstance().LaunchAction(ap, false);
        }

        /// <summary>
        /// Example: revision 3.0 shows the message and returns with the view still enabled, while
        /// 3.01 launches the listing.
        /// </summary>
        public void LaunchGetSensors()
        {
            // Firmware 3.0 and older cannot list visible sensors.
            if (_deviceModel.getDeviceState().FirmwareRevision <= 3.0m) {
                _view.showInformations(TranslationManager.Default.t("CBridgeBox_NoGetSensors_Text"), TranslationManager.Default.t("CBridgeBox_NoGetSensors_Title"));
                return;
            }

            _view.setEnabled(false);
            CommunicationManager.Instance.addStateChangeListener(this);
            CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_GetWijiBoxVisibleSensors());
        }

        /// <summary>
        /// Without a modem the method returns before touching the view or the listeners.
        /// </summary>
        public void LaunchGetModemDiag(string[] doSave)
        {
            if (!_deviceModel.HasModem())
                return;
            
            _view.setEnabled(false);
            CommunicationManager.Instance.addStateChangeListener(this);
            IActionParameters ap = CommunicationServices.getInstance().GetAction_GetWijiBoxModemDiag();
            ap = CommunicationServices.getInstance().GetActionWithSaveIfNeeded(_deviceModel, ap, doSave);
            CommunicationServices.getInstance().LaunchAction(ap, true);
        }

        public void LaunchSendSms(string phoneNumber, string[] doSave)
        {
            if (!_deviceModel.HasModem())
                return;
            
            _view.setEnabled(false);
            CommunicationManager.Instance.addStateChangeListener(this);
            IActionParameters ap = CommunicationServices.getInstance().GetAction_WijiBoxSendSmsTest(phoneNumber);
            ap = CommunicationServices.getInstance().GetActionWithSaveIfNeeded(_deviceModel, ap, doSave);
            CommunicationServices.getInstance().LaunchAction(ap);
        }

        /// <summary>
        /// With no command, the model builds the default test. A given command is first passed
        /// through the model's updateCommandToSend.
        /// </summary>
        public void LaunchTestRetrieve(string command, int timeout, string[] doSave)
        {
            _view.setEnabled(false);
            CommunicationManager.Instance.addStateChangeListener(this);
            IActionParameters ap = command != null
                ? CommunicationServices.getInstance().GetAction_WijiBoxTestRetrieve(_deviceModel.updateCommandToSend(command), timeout)
                : CommunicationServices.getInstance().GetAction_WijiBoxTestRetrieve(_deviceModel);
            ap = CommunicationServices.getInstance().GetActionWithSaveIfNeeded(_deviceModel, ap, doSave);
            CommunicationServices.getInstance().LaunchAction(ap, false);
            // The loaded params are reset from the current params just after launching, so they
            // match what the test sends.
            _deviceModel.setLoadedParams(_deviceModel.getCurrentParams().toFiles(), true, true, true);
        }

        /// <summary>
        /// The sensor height travels in the tag, and StateChanged's ShowMeasurement branch
        /// subtracts the echo from it. No save list is applied.
        /// </summary>
        public void LaunchV2GetUsMeasurement(IUsCapabilities uscap)
        {
            _view.setEnabled(false);
            CommunicationManager.Instance.addStateChangeListener(this);
            if (uscap == null) {
                IUsCapabilities [] uscaps = _deviceModel.getCurrentParams().getUsCapabilities();
                if (uscaps != null && uscaps.Length > 0)
                    uscap = uscaps[0];
            }
            
            // A null capability falls back to the first one in the current params.
            var ap = new GetEcho().setTag($"ShowMeasurement/{uscap.getHauteurCapteur()}");
            CommunicationServices.getInstance().LaunchAction(ap, false);
        }

        /// <summary>
        /// Non-V3 devices need the user to confirm deleting data files before recording starts. V3
        /// devices start without asking.
        /// </summary>
        private void LaunchStartRecordingAfterConfirmation()
        {
            if (!isV3() && !ViewServices.getInstance().AskQuestion(TranslationManager.Default.t("CBridgeBox_V2DeleteDataFiles_Title"),
                    TranslationManager.Default.t("CBridgeBox_V2DeleteDataFiles_Question")))
                return;
            
            CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_Rec(true, getDeviceId()));
        }

        public void LaunchStartStopDevice(bool startRecording)
        {
            if (isLoadedDevice()) {
                getDeviceModel().setIsForcedOff(!startRecording);
                refreshStateView();
            } else {
                // On non-V3 devices, starting recording requires confirming the deletion of data
                // files. A loaded (offline) device only toggles the flag locally.
                if (!isV3() && startRecording && !ViewServices.getInstance().AskQuestion(TranslationManager.Default.t("CBridgeBox_V2DeleteDataFiles_Title"),
                        TranslationManager.Default.t("CBridgeBox_V2DeleteDataFiles_Question")))
                    return;
                
                // A live device gets a recording action for the device id. Stopping never asks.
                CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_Rec(startRecording, getDeviceId()));
            }
        }

        /// <summary>
        /// Pairs the "command" and "data" tag dictionaries by key. Each command becomes a list of
        /// (data type, probe) pairs, and label and unit translations are collected under keys like
        /// "12[3]" and "12[3].unit".
        /// </summary>
        public KeyValuePair<string, KeyValuePair<int, byte>[]>[] calcProcessCommands(IFieldInfoWithContext config, SortedList<string, string> filesToReplace, out Dictionary<string, string> dtTranslations)
        {
            dtTranslations = new Dictionary<string, string>();
            List<KeyValuePair<string, KeyValuePair<int, byte>[]>> results = new List<KeyValuePair<string, KeyValuePair<int, byte>[]>>();
            var commands = config.getTags().getValueDictionary("command", config.getMathContext());
            var datas = config.getTags().getValueDictionary("data", config.getMathContext());
            if (commands != null && datas != null) {
                foreach (var cmd in commands) {
                    string data;
                    List<KeyValuePair<int, byte>> resultData = new List<KeyValuePair<int, byte>>();
                    if (datas.TryGetValue(cmd.Key, out data)) {
                        foreach (string str in data.Split(new char[] { ';' })) {
                            int ind;
                            string oStr = str;
                            string label = null;
                            string unit = null;
                            // Each ';' entry has the form "dt[probe]=label=unit", and label and
                            // unit are optional. Without '[', the whole string is parsed as dt and
                            // probe is 0. Example: "12[3]=lvl=cm" gives (12,3), with label "lvl"
                            // and unit "cm".
                            if ((ind = oStr.IndexOf("=")) >= 0) {
                                label = oStr.Substring(ind + 1);
                                oStr = oStr.Substring(0, ind);
                            }

                            if (label != null) {
                                if ((ind = label.IndexOf("=")) >= 0) {
                                    unit = label.Substring(ind + 1);
                                    label = label.Substring(0, ind);
                                }
                            }

                            if ((ind = oStr.IndexOf('[')) <= 0)
                                ind = 1000;
                            int? dt = StringUtilities.getIntValue(oStr, 0, ind);
                            int? probe = ind < oStr.Length ? StringUtilities.getIntValue(oStr, ind + 1, 100) : 0;
                            if (dt != null && probe != null) {
                                // The probe is cast to byte in the default unchecked context, so
                                // 256 wraps to 0.
                                resultData.Add(new KeyValuePair<int, byte>(dt.Value, (byte)probe.Value));
                                if (!string.IsNullOrEmpty(label)) {
                                    // A label is stored only when the config translates it to a
                                    // non-empty text. A unit is stored as written.
                                    if (!string.IsNullOrEmpty(config.getTranslation(label, null, null)))
                                        dtTranslations[dt.Value.ToString() + "[" + probe.Value.ToString() + "]"] = config.getTranslation(label, null, null);
                                }

                                if (unit != null)
                                    dtTranslations[dt.Value.ToString() + "[" + probe.Value.ToString() + "].unit"] = unit;
                            }
                        }
                    } else {
                        // A command with no data entry adds nothing.
                        continue;
                    }

                    // Commands without a matching data entry or with no parsed pairs are left out.
                    // File placeholders in the command are replaced.
                    if (resultData.Count > 0)
                        results.Add(new KeyValuePair<string, KeyValuePair<int, byte>[]>(StringUtilities.replaceInString(cmd.Value, filesToReplace), resultData.ToArray()));
                }
            }

            return results.ToArray();
        }

        public IDictionary<string, string> retrieveDefaultConfigurations(bool onlyforcedOne)
        {
            // Forced templates use ".ijfz". The full list adds ".ijcz" files and also the forced
            // ones. The user folder is scanned after the static one, so its templates override
            // entries of the same name.
            string ext = ".ijcz";
            SortedDictionary<string, string> result = new SortedDictionary<string, string>();
            if (onlyforcedOne) {
                ext = ".ijfz";
            }

            string txStatic = Path.Combine(LocalDirectory.getApplicationDataPath(), "templates");
            string txDynamic = Path.Combine(LocalDirectory.getApplicationDataPath(), "userTemplates");
            List<string> files = new List<string>();
            if (!onlyforcedOne) {
                if (Directory.Exists(txStatic))
                    files.AddRange(Directory.GetFiles(txStatic, "IJ*.ijfz"));
                if (Directory.Exists(txDynamic))
                    files.AddRange(Directory.GetFiles(txDynamic, "IJ*.ijfz"));
            }

            if (Directory.Exists(txStatic))
                files.AddRange(Directory.GetFiles(txStatic, "IJ*" + ext));
            if (Directory.Exists(txDynamic))
                files.AddRange(Directory.GetFiles(txDynamic, "IJ*" + ext));
            // The key is the file name without extension. testSensorIdString decides whether the
            // template fits this device; a null status skips it, and an empty name becomes
            // "Template <key>". Names are sorted, and a later file with the same name replaces an
            // earlier one.
            foreach (string str in files) {
                string key = Path.GetFileNameWithoutExtension(str);
                Doublet<string, string[]> status = getDeviceModel().getDeviceState().testSensorIdString(key);
                if (status != null) {
                    string name = status.Key;
                    if (status.Key == string.Empty)
                        name = "Template " + key;
                    result[name] = str;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns NoConfigFile when the template does not fit this device, and NoConfigInFile when
        /// the archive cannot be read or holds nothing. Otherwise the current params are replaced
        /// from the archive, then the template's keys decide whether anything is also sent.
        /// </summary>
        public ConfigureWithDefaultParametersResult ConfigureWithDefaultParameters(string fileWithDefaultsParameters)
        {
            string key = Path.GetFileNameWithoutExtension(fileWithDefaultsParameters);
            Doublet<string, string[]> status = getDeviceModel().getDeviceState().testSensorIdString(key);
            if (status != null) {
                // One 4096-byte buffer is reused to copy every entry.
                byte[] buffer = new byte[4096];
                ICSharpCode.SharpZipLib.Zip.ZipFile zip = null;
                List<MemoryFile> list_files = new List<MemoryFile>();
                string configJson = string.Empty;
                try {
                    // A missing or unreadable file throws inside the try and gives NoConfigInFile.
                    zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(System.IO.File.OpenRead(fileWithDefaultsParameters));
                    foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry zipEntry in zip) {
                        if (zipEntry.IsFile) {
                            string name = zipEntry.Name;
                            // Entry names are made root-relative so they match device paths.
                            // "/config.json" is held apart and not sent as a device file.
                            if (name[0] != '/')
                                name = '/' + name;
                            Stream zipStream = zip.GetInputStream(zipEntry);
                            using (MemoryStream streamWriter = new MemoryStream()) {
                                ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(zipStream, streamWriter, buffer);
                                if (name.Equals("/config.json")) {
                                    configJson = System.Text.Encoding.UTF8.GetString(streamWriter.ToArray());
                                } else {
                                    list_files.Add(new MemoryFile(name, streamWriter.ToArray()));
                                }
                            }
                        }
                    }
                } catch {
                    // Any read or unzip failure counts as no configuration in the file.
                    return ConfigureWithDefaultParametersResult.NoConfigInFile;
                } finally {
                    if (zip != null) {
                        // Setting IsStreamOwner makes Close also close the opened file stream.
                        zip.IsStreamOwner = true;
                        zip.Close();
                    }
                }

                // The current params are cleared and refilled only when the archive had device
                // files or a config.json. A config.json alone clears them without refilling.
                if (list_files.Count > 0 || configJson.Length > 0) {
                    getDeviceModel().getCurrentParams().clearConfiguration(true);
                    if (list_files.Count > 0)
                        getDeviceModel().getCurrentParams().fromFiles(list_files, null, false);
                    refreshParamsView();
                }

                IActionParameters action = null;
                // The template's key list decides what is pushed. "program" sends the params,
                // while "apn" and "pin" send the modem settings. When both apply, they run as one
                // composite.
                if (status.Value != null) {
                    bool program = false;
                    string apn = null;
                    string pin = null;
                    string rat = null;
                    // Each key is looked up by exact string. "ratChoice" only matters when an APN
                    // or PIN is also sent.
                    if (Array.IndexOf(status.Value, "apn") >= 0) {
                        apn = getDeviceModel().getCurrentParams().getTemplatedParams().getValue("modem.apn", false) as string;
                    }

                    if (Array.IndexOf(status.Value, "program") >= 0) {
                        program = true;
                    }

                    if (Array.IndexOf(status.Value, "pin") >= 0) {
                        pin = getDeviceModel().getCurrentParams().getTemplatedParams().getValue("modem.pin", false) as string;
                    }

                    if (Array.IndexOf(status.Value, "ratChoice") >= 0) {
                        rat = getDeviceModel().getCurrentParams().getTemplatedParams().getValue("modem.ratChoice", false) as string;
                    }

                    if (program) {
                        action = CommunicationServices.getInstance().GetAction_SetWijiBoxParams(false, getDeviceModel());
                    }

                    // Modem settings are sent only when the APN or the PIN is non-empty. A
                    // technology choice alone sends nothing.
                    if (!string.IsNullOrEmpty(apn) || !string.IsNullOrEmpty(pin)) {
                        if (action != null)
                            action = new CompositeActionParameters(new IActionParameters[] { action, new SetPinCodeParameters(rat, pin, apn, true) });
                        else
                            action = new SetPinCodeParameters(rat, pin, apn, true);
                    }

                    if (action != null) {
                        CommunicationServices.getInstance().LaunchAction(action, false);
                        return ConfigureWithDefaultParametersResult.ActionsLaunched;
                    }
                }

                // The params were filled but nothing was sent.
                if (list_files.Count > 0 || configJson.Length > 0) {
                    return ConfigureWithDefaultParametersResult.UIOnly;
                }

                return ConfigureWithDefaultParametersResult.NoConfigInFile;
            } else {
                return ConfigureWithDefaultParametersResult.NoConfigFile;
            }
        }

        /// <summary>
        /// Unless force is set, a model holding any non-empty loaded file returns HadConfig.
        /// Otherwise forced templates are tried in name order until one applies.
        /// </summary>
        public ConfigureWithDefaultParametersResult ApplyDefaultConfigurationIfExists(bool force)
        {
            bool hasConfig = false;
            if (getDeviceModel().getLoadedFiles() != null) {
                // Existing non-empty loaded files block the template unless force is set.
                if (getDeviceModel().getLoadedFiles().Count > 0 && !force) {
                    // Returns on the first non-empty file. A set of only empty files falls through
                    // to the template search.
                    foreach (MemoryFile fs in getDeviceModel().getLoadedFiles().Values) {
                        if (fs != null && fs.getContent() != null && fs.getContent().Length != 0)
                            hasConfig = true;
                        if (hasConfig)
                            return ConfigureWithDefaultParametersResult.HadConfig;
                    }
                }
            }

            IDictionary <string, string> deviceTemplates = retrieveDefaultConfigurations(true);
            // With no forced template at all, the result stays NoConfigFile.
            ConfigureWithDefaultParametersResult res = ConfigureWithDefaultParametersResult.NoConfigFile;
            foreach (var keyval in deviceTemplates) {
                res = ConfigureWithDefaultParameters(keyval.Value);
                // Non-negative results (UIOnly or ActionsLaunched) stop the search at the first
                // template that applied. Otherwise the last failure is returned.
                if (res >= 0) {
                    return res;
                }
            }

            return res;
        }

        /// <summary>
        /// Requires a model with templated current params.
        /// </summary>
        public Dictionary<string, IContext> getContexts()
        {
            return _deviceModel.getCurrentParams().getTemplatedParams().getContexts();
        }

        /// <summary>
        /// Returns null without a model or device state.
        /// </summary>
        public DeviceBoards getBoards()
        {
            IJIDevice device = getDeviceModel();
            if (device != null) {
                IJIDeviceState deviceState = device.getDeviceState();
                if (deviceState != null) {
                    return deviceState.getBoards();
                }
            }

            return null;
        }

        /// <summary>
        /// Resources for the current UI culture. tryParents true lets a missing culture fall back
        /// to its parent culture.
        /// </summary>
        public System.Collections.IDictionaryEnumerator getBaseTranslations()
        {
            return LocalDirectory.BaseTranslation.GetResourceSet(CultureInfo.CurrentCulture, false, true).GetEnumerator();
        }

        /// <summary>
        /// Same as getBaseTranslations, for the invariant culture.
        /// </summary>
        public System.Collections.IDictionaryEnumerator getBaseInvariantTranslations()
        {
            return LocalDirectory.BaseTranslation.GetResourceSet(CultureInfo.InvariantCulture, false, true).GetEnumerator();
        }

        public string getBaseTranslation(string key)
        {
            return TranslationManager.Default.t(key);
        }

        /// <summary>
        /// Returns null without a model. Otherwise the lookup goes through the base template of the
        /// current params.
        /// </summary>
        public string getBaseTranslation(string key, string noValue, CultureInfo culture)
        {
            if (getDeviceModel() == null)
                return null;
            return getDeviceModel().getCurrentParams().getTemplatedParams().getBaseTemplate().getTranslation(key, noValue, culture);
        }

        /// <summary>
        /// Does nothing here. Subclasses may override it.
        /// </summary>
        public virtual void expertChanged(bool value)
        {
        }

        /// <summary>
        /// Reads "SMSQueueCount" from the state dictionary. It returns 0 when the dictionary is
        /// empty, the key is missing, or the value is not an int.
        /// </summary>
        public int getSMSInQueueCount()
        {
            IDictionary<string, object> data = getDeviceModel().getDeviceState().toDictionary();
            if (data != null && data.Count > 0)
            {
                object val;
                if (data.TryGetValue("SMSQueueCount", out val) && val is int)
                    return (int)val;
            }
            return 0;
        }

        /// <summary>
        /// The optional file path goes into the action. doSave may be null and is handed on as is.
        /// </summary>
        public void LaunchCertificateAction(CertificateAction.CertificateOperation operation, string filePath = null, string[] doSave = null)
        {
            _view.setEnabled(false);

            CommunicationManager.Instance.addStateChangeListener(this);

            IActionParameters ap = new CertificateAction(operation, filePath);
            ap.setRetreiveState(false);
            ap = CommunicationServices.getInstance().GetActionWithSaveIfNeeded(_deviceModel, ap, doSave);
            CommunicationServices.getInstance().LaunchAction(ap, true);
        }
    }
}
