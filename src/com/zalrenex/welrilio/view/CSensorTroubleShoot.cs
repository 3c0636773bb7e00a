/*
 * Runs a troubleshooting page that sends maintenance actions to a sensor or an access point. Show
 * fills the view with the active device and the known communications. chooseSensor and
 * setAccessPoint pick the target, and setParameter and setAction store the input that Launch
 * reads. Launch finds a WijiCom through getAccessPoint, records the action in _currentAction,
 * registers this object as a state-change listener and hands a built action to
 * CommunicationServices. StateChanged then gets the progress callbacks, re-enables the view,
 * reports the result for _currentAction and unregisters once the action ends, while a stress test
 * relaunches itself after every ended run until one is aborted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.zalrenex.wijilib.objects;
using com.zalrenex.binary;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.actions;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.welrilio.model;
using com.zalrenex.wijilib.config;
using System.IO;
using com.zalrenex.parser;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Presenter de gestion de la page permettant de resoudre des problemes de capteurs.
    /// </summary>
    public class CSensorTroubleShoot : ICSensorTroubleShoot, IStateChangeListener
    {
        /// <summary>
        /// Page.
        /// </summary>
        private IVSensorTroubleShoot _view;
        /// <summary>
        /// Parametre de l'action de resolution du probleme.
        /// </summary>
        private String _params;
        /// <summary>
        /// Action de type <see cref="TroubleShootAction"/>.
        /// </summary>
        private TroubleShootAction _action;
        /// <summary>
        /// SN du capteur selectionne.
        /// </summary>
        private String _sensorName;
        /// <summary>
        /// SN du capteur avant selection.
        /// </summary>
        private String _oldSensorName;
        /// <summary>
        /// SN de la borne selectionnee.
        /// </summary>
        private String _apName;
        /// <summary>
        /// Chemin de sauvegarde des fichiers lus sur le capteur.
        /// </summary>
        private string _saveDir;
        /// <summary>
        /// Action de type <see cref="TroubleShootAction"/> en cours dans la page.
        /// </summary>
        private TroubleShootAction _currentAction;

        /// <summary>
        /// Number of stress test runs that have ended and been relaunched; setParameter resets it
        /// to zero and the final summary prints it.
        /// </summary>
        protected int _stressTestLaunch;
        /// <summary>
        /// Errors collected across stress test runs; setParameter creates the list, so StateChanged
        /// can add to it only after that call. A run that ends without an exception as its result
        /// adds a null entry, which the summary prints as "Connection".
        /// </summary>
        protected List<Exception> _stressTestErrors;
        /// <summary>
        /// Device reused from one stress test run to the next; null makes the next Launch create a
        /// new device from the target and skip sending parameters.
        /// </summary>
        protected IJIDevice _stressTestDevice;

        /// <summary>
        /// Retourne la page associee a cet objet.
        /// </summary>
        /// <returns>Page associee.</returns>
        public IVSensorTroubleShoot getView()
        {
            // The view is created and bound to this controller on first use only, and every other
            // method reaches it through getView.
            if (_view == null)
            { 
                _view = ViewServices.getInstance().GetSensorTroubleShoot();
                _view.setController(this);
            }
            return _view;
        }

        /// <summary>
        /// Affiche la page de transfert.
        /// </summary>
        public void Show()
        {
            // Both branches fill the access point list the same way; they differ only in whether a
            // sensor is preselected from the active device.
            if (ControllerServices.getInstance().getActiveDevice() != null && ControllerServices.getInstance().getActiveDevice().hasDevice())
            {
                // A previous access point choice is cleared so that Launch targets the sensor name
                // set just below.
                _apName = null;
                getView().setSensor(ControllerServices.getInstance().getActiveDevice().getDeviceId());
                // The previous sensor name is set as well, so a later setAccessPoint(null) returns
                // to this sensor.
                _sensorName = _oldSensorName = ControllerServices.getInstance().getActiveDevice().getDeviceId();
                // The current WijiCom serial is preferred, and the access point serial is used
                // only while the result is still empty; for example, a null WijiCom serial and an
                // access point serial "X" select "X".
                String currentSn = string.Empty;
                if (CommunicationManager.Instance.getCurrentWijiComSn() != null)
                {
                    currentSn = CommunicationManager.Instance.getCurrentWijiComSn();
                }
                if (currentSn == string.Empty && (CommunicationServices.getInstance().getCurrentAccessPointSn() != null))
                {
                    currentSn = CommunicationServices.getInstance().getCurrentAccessPointSn();
                }
                getView().setAccessPoints(ControllerServices.getInstance().getApplication().getCommunications(), currentSn);
                getView().Show();
                return;
            }
            // With no active device, both sensor names are cleared, so Launch can only target an
            // access point chosen later.
            _apName = null;
            getView().setSensor(null);
            _oldSensorName = _sensorName = null;
            // Same two-step choice of the preselected serial as in the branch above.
            String currentApSn = string.Empty;
            if (CommunicationManager.Instance.getCurrentWijiComSn() != null)
            {
                currentApSn = CommunicationManager.Instance.getCurrentWijiComSn();
            }
            if (currentApSn == string.Empty && (CommunicationServices.getInstance().getCurrentAccessPointSn() != null))
            {
                currentApSn = CommunicationServices.getInstance().getCurrentAccessPointSn();
            }
            getView().setAccessPoints(ControllerServices.getInstance().getApplication().getCommunications(), currentApSn);
            getView().Show();
            return;
        }

        /// <summary>
        /// Definit le parametre de l'action de resolution du probleme.
        /// </summary>
        /// <param name="param">Parametre.</param>
        public void setParameter(String param)
        {
            // Each new parameter also starts a fresh stress test count and error list.
            _stressTestLaunch = 0;
            _stressTestErrors = new List<Exception>();
            _params = param;
        }

        /// <summary>
        /// Definit l'action de type <see cref="TroubleShootAction"/> a executer.
        /// </summary>
        /// <param name="action">Action.</param>
        public void setAction(TroubleShootAction action)
        {
            _action = action;
        }

        /// <summary>
        /// Affiche une boite de saisie pour choisir le capteur
        /// </summary>
        /// <returns>SN du capteur.</returns>
        public string chooseSensor()
        {
            // A null or empty choice (a cancelled dialog) keeps the earlier selection, which is
            // returned unchanged.
            string nsn = ControllerServices.getInstance().GetSensorChoice().ChooseSensor(false);
            if (!string.IsNullOrEmpty(nsn))
            {
                _oldSensorName = _sensorName = nsn;
            }
            return _sensorName;
        }

        /// <summary>
        /// Sauvegarde le numero de serie de la borne a utiliser.
        /// </summary>
        /// <param name="ap">Numero de serie.</param>
        /// <returns>Numero de serie.</returns>
        public string setAccessPoint(string ap)
        {
            // A null access point means going back to the sensor, so the remembered sensor name is
            // restored and returned. Otherwise the current sensor is remembered, cleared so that
            // Launch targets the access point, and the access point name is returned. Example:
            // with sensor "A", setAccessPoint("B") leaves _oldSensorName "A" and _sensorName null
            // and returns "B"; setAccessPoint(null) then restores and returns "A".
            if (ap == null)
            {
                _sensorName = _oldSensorName;
            }
            else
            {
                if (!string.IsNullOrEmpty(_sensorName))
                {
                    _oldSensorName = _sensorName;
                }
                _sensorName = null;
                _apName = ap;
                return _apName;
            }
            return _sensorName;
        }

        /// <summary>
        /// Verifie qu'une com requise a ete trouvée.
        /// </summary>
        /// <param name="wijiCom">Com a verifier.</param>
        /// <param name="apName">SN de la borne.</param>
        /// <param name="sensorName">SN du capteur.</param>
        /// <returns>True si oui, false sinon.</returns>
        private bool isRequiredCom(WijiCom wijiCom, string apName, string sensorName)
        {
            // A com without a current access point state never matches.
            if (wijiCom == null || wijiCom.GetCurrentAccessPointState() == null)
                return false;
            // The com matches as the access point itself when no sensor is given, or when the
            // sensor is the access point, and its access point serial equals apName.
            if ((string.IsNullOrEmpty(sensorName) || sensorName == apName) && wijiCom.GetCurrentAccessPointState().SerialNumber == apName)
                return true;
            // Otherwise the com matches if it knows the named sensor.
            if (!string.IsNullOrEmpty(sensorName) && wijiCom.getSensorInfo(sensorName) != null)
                return true;
            return false;
        }

        /// <summary>
        /// Lance la lecture de l'etat du capteur.
        /// </summary>
        /// <param name="ap">SN de la borne.</param>
        /// <param name="sensor">SN du capteur.</param>
        /// <param name="refresh">Force la lecture meme si le capteur est la borne.</param>
        public void UpdateState(string ap, string sensor, bool refresh)
        {
            // getAccessPoint shows its own error message and re-enables the view when it returns
            // null.
            WijiCom wijiCom = this.getAccessPoint(ap, sensor);

            try
            {
                if (wijiCom != null && this.getView().getDeviceProperties() != null)
                {
                    // A read is skipped when the sensor is the access point itself, unless refresh
                    // forces it.
                    if (refresh || !(sensor == ap))
                    {
                        // The view is disabled and this listener registered before the launch, so
                        // the Finished callback in StateChanged can re-enable it.
                        getView().setEnabled(false);
                        CommunicationManager.Instance.addStateChangeListener(this);
                        CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_ReadState(), sensor, wijiCom);
                    }
                }
            }
            catch
            {
                // Any failure while starting the read gives control back to the user.
                getView().setEnabled(true);
            }
        }

        /// <summary>
        /// Retourne la com associée à la borne.
        /// </summary>
        /// <param name="apName">SN de la borne.</param>
        /// <param name="sensorName">SN du capteur.</param>
        /// <returns>Com trouvée, ou null.</returns>
        public WijiCom getAccessPoint(string apName, string sensorName)
        {
            // The current WijiCom is kept when it fits; otherwise every known communication is
            // tested and the first match wins.
            WijiCom wijiCom = CommunicationManager.Instance.getCurrentWijiCom();
            try
            {
                if (!isRequiredCom(wijiCom, apName, sensorName))
                {
                    wijiCom = null;
                    foreach (WijiCom candidate in WijiManager.Instance.getCommunications())
                    {
                        if (isRequiredCom(candidate, apName, sensorName))
                        {
                            wijiCom = candidate;
                            break;
                        }
                    }
                }
                // With no match, the view is re-enabled and an incorrect access point message is
                // shown, and the caller gets null.
                if (wijiCom == null)
                {
                    getView().setEnabled(true);
                    getView().showMessage(TranslationManager.Default.t("VSensorTroubleShoot_Error_IncorrectAccessPoint"));
                }
            }
            catch
            {
            }

            return wijiCom;
        }
        /// <summary>
        /// Execute l'action de type <see cref="TroubleShootAction"/>.
        /// </summary>
        /// <param name="action">Action.</param>
        public void Launch(TroubleShootAction action)
        {
            // The target is the selected sensor, or the access point when setAccessPoint has
            // cleared the sensor name.
            string target = _sensorName;
            if (string.IsNullOrEmpty(target))
                target = _apName;
            // The view stays disabled until StateChanged sees the end of the action, the catch
            // below runs, or a case re-enables it itself; on a null com, getAccessPoint has
            // already re-enabled it.
            getView().setEnabled(false);
            try
            {
                WijiCom wijiCom = getAccessPoint(_apName, _sensorName);
                if (wijiCom == null)
                    return;

                // _currentAction and the listener registration must be in place before any action
                // starts, because StateChanged dispatches on _currentAction.
                _currentAction = action;
                CommunicationManager.Instance.addStateChangeListener(this);
                switch (action)
                {
                    case TroubleShootAction.DeleteFilter:
                        CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_DeleteFilter(), target, wijiCom);
                        break;
                    case TroubleShootAction.StressTest:
                        // The first run, and any run after a failure, creates a new device from
                        // the target and only retrieves data. Later runs also send the two SYSTEM
                        // ini files of the device loaded by the previous run.
                        CompositeActionParameters state;
                        if (_stressTestDevice == null)
                        {
                            _stressTestDevice = DeviceUtilities.CreateDevice(target);
                            state = CommunicationServices.getInstance().getRetrieveDataAction(_stressTestDevice, false);
                        }
                        else
                        {
                            state = CommunicationServices.getInstance().getRetrieveDataAction(_stressTestDevice, false);
                            if (_stressTestDevice != null)
                                state.addActionParameters(CommunicationServices.getInstance().GetAction_SetWijiBoxParams(true, _stressTestDevice, new string[] { "/SYSTEM/data.ini", "/SYSTEM/us.ini" }, false));
                        }
                        // Next(2) gives 0 or 1, so about half of the runs append a Wait with a
                        // value from 0 to 29.
                        if (new Random().Next(2) != 0)
                            state.addActionParameters(new Wait(new Random().Next(30)));
                        // The run is tagged with its device and named with the current count, for
                        // example "Stress Test 3".
                        state.setTag(_stressTestDevice);
                        state.setName("Stress Test " + _stressTestLaunch.ToString());
                        CommunicationServices.getInstance().LaunchAction(state, target, wijiCom);
                        break;
                    case TroubleShootAction.RetrieveLostSensors:
                        // The file update.dll next to the executable is decrypted with
                        // XteaEncryption and parsed as a UTF-8 INI text. CID and AID are read from
                        // its WIJI section.
                        bool finded = false;
                        if (File.Exists(Path.Combine(LocalDirectory.ExecutablePathOnly, "update.dll")))
                        {
                            int? cid = 0, aid = 0;
                            IniParser parser = IniParser.ReadIniFile(new XteaEncryption().DecryptBytes(File.ReadAllBytes(Path.Combine(LocalDirectory.ExecutablePathOnly, "update.dll"))), Encoding.UTF8);
                            if (parser != null)
                            {
                                IniValue sidValue = parser.getValue("WIJI", "CID");
                                IniValue aidValue = parser.getValue("WIJI", "AID");
                                // Both values must be present, non-empty and parse as integers;
                                // only then is the action launched, with the two values and the
                                // raw file bytes.
                                if (sidValue != null && aidValue != null && !string.IsNullOrEmpty(sidValue.Value) && !string.IsNullOrEmpty(aidValue.Value))
                                {
                                    cid = Utilities.getIntValue(sidValue.Value);
                                    aid = Utilities.getIntValue(aidValue.Value);
                                    if (cid.HasValue && aid.HasValue)
                                    {
                                        finded = true;
                                        CommunicationServices.getInstance().LaunchAction(new SensorsCidProblem(cid.Value, aid.Value, File.ReadAllBytes(Path.Combine(LocalDirectory.ExecutablePathOnly, "update.dll"))), target, wijiCom);
                                    }
                                }
                            }
                        }
                        // After a launch, the view stays disabled and StateChanged reports the
                        // number of sensors found. In every other case the view is re-enabled and
                        // a not-found message is shown.
                        if (finded)
                            return;

                        getView().setEnabled(true);
                        getView().showMessage(TranslationManager.Default.t("VSensorTroubleShoot_Error_CIDAIDNotFind"));
                        break;
                    // Same file, section and checks as above, but with APCidProblem; StateChanged
                    // reports the result bits.
                    case TroubleShootAction.RetrieveLostAP:
                        finded = false;
                        if (File.Exists(Path.Combine(LocalDirectory.ExecutablePathOnly, "update.dll")))
                        {
                            int? sid = 0, aid = 0;
                            IniParser parser = IniParser.ReadIniFile(new XteaEncryption().DecryptBytes(File.ReadAllBytes(Path.Combine(LocalDirectory.ExecutablePathOnly, "update.dll"))), Encoding.UTF8);
                            if (parser != null)
                            {
                                IniValue sidValue = parser.getValue("WIJI", "CID");
                                IniValue aidValue = parser.getValue("WIJI", "AID");
                                if (sidValue != null && aidValue != null && !string.IsNullOrEmpty(sidValue.Value) && !string.IsNullOrEmpty(aidValue.Value))
                                {
                                    sid = Utilities.getIntValue(sidValue.Value);
                                    aid = Utilities.getIntValue(aidValue.Value);
                                    if (sid.HasValue && aid.HasValue)
                                    {
                                        finded = true;
                                        CommunicationServices.getInstance().LaunchAction(new APCidProblem(sid.Value, aid.Value, File.ReadAllBytes(Path.Combine(LocalDirectory.ExecutablePathOnly, "update.dll"))), target, wijiCom);
                                    }
                                }
                            }
                        }
                        if (finded)
                            return;

                        getView().setEnabled(true);
                        getView().showMessage(TranslationManager.Default.t("VSensorTroubleShoot_Error_CIDAIDNotFind"));
                        break;
                    case TroubleShootAction.Format:
                        // Format first builds the format action. A certificate SetAuto step is
                        // added when the device or its model is unknown, or when the model's state
                        // supports certificates.
                        IActionParameters acf = CommunicationServices.getInstance().GetAction_Format(false, target, false);
                        IActionParameters acta = acf;
                        CDevice t = ControllerServices.getInstance().getDevice(target, false);
                        if (t != null && t.getDeviceModel() != null)
                        {
                            IJIDeviceState m_defaultState = t.getDeviceModel().getDeviceState();
                            if (DeviceInformations.supportsCertificates(t.getDeviceId(), m_defaultState))
                            {
                                IActionParameters act = new CertificateAction(CertificateAction.CertificateOperation.SetAuto, null);
                                // Only the format step and the whole composite retrieve state at
                                // the end, not the certificate step alone.
                                act.setRetreiveState(false);
                                acta = new CompositeActionParameters(acf, act);
                            }
                        }
                        else
                        {
                            IActionParameters act = new CertificateAction(CertificateAction.CertificateOperation.SetAuto, null);
                            act.setRetreiveState(false);
                            acta = new CompositeActionParameters(acf, act);
                        }
                        acta.setRetreiveState(true);
                        // The target serial is the tag, so StateChanged knows which device's
                        // password and encryption settings to drop.
                        acta.setTag(target);
                        CommunicationServices.getInstance().LaunchAction(acta, target, wijiCom);
                        break;
                    case TroubleShootAction.DeleteInfo:
                        // Sends a single RemoveInfo command with the argument "info".
                        CommunicationServices.getInstance().LaunchAction(new SendCommands(new WijiCommand(Commands.RemoveInfo, "info")), target, wijiCom);
                        break;
                    case TroubleShootAction.SendCommand:
                        // The raw text from setParameter is sent as the command input.
                        CommunicationServices.getInstance().LaunchAction(new SendCommands(_params, true, -1, 300000, 0), target, wijiCom);
                        break;
                    case TroubleShootAction.UpdateFirmware:
                        SendFirmwareFile ha = CommunicationServices.getInstance().GetAction_UpdateFirmware(new FirmwareInfo(_params), false);
                        ha.setName("TsUpdateFirmware");
                        CommunicationServices.getInstance().LaunchAction(ha, target, wijiCom);
                        break;
                    case TroubleShootAction.GetFile:
                        // The parameter holds newline-separated values: the first is the file to
                        // read on the target and the last is the local save directory. For example
                        // "/SYSTEM/us.ini\nout" reads /SYSTEM/us.ini and later saves it in out; a
                        // single line is used as both.
                        string[] fileParams = _params.Split('\n');
                        _saveDir = fileParams[fileParams.Length - 1];
                        CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_ReadFiles(new string[] { fileParams[0] }), target, wijiCom);
                        break;
                    case TroubleShootAction.SendFile:
                        // The first line is a local file read right away and the second is the
                        // name given to it on the target; a failed read ends in the catch below.
                        string[] sendParams = _params.Split('\n');
                        byte[] vals = File.ReadAllBytes(sendParams[0]);
                        CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_SendFiles(sendParams[1], vals), target, wijiCom);
                        break;
                    case TroubleShootAction.Reset:
                        // Sends "reset" twice, with zero values and false flags.
                        string[] commands = new string[] { "reset", "reset" };
                        int[] commandValues = new int[2];
                        bool[] commandFlags = new bool[2];
                        CommunicationServices.getInstance().LaunchAction(CommunicationServices.getInstance().GetAction_SendCommands(commands, commandValues, commandFlags), target, wijiCom);
                        break;
                }
            }
            catch
            {
                // Any exception while building or launching re-enables the view; the listener and
                // _currentAction stay as they were set.
                getView().setEnabled(true);
            }
        }

        /// <summary>
        /// Finished re-enables the view, reports the result for the current action, loads any
        /// sensor state read and unregisters this listener. Aborted and error states only
        /// unregister. The stress test block at the end is checked on every callback.
        /// </summary>
        public void StateChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object result)
        {
            if (state == ActionState.Finished)
            {
                getView().setEnabled(true);
                switch (_currentAction)
                {
                    case TroubleShootAction.Format:
                        // The tag is the serial set by Launch; its stored password and encryption
                        // parameters are removed and its device view is hidden.
                        if (action.getTag() is string)
                        {
                            string sn = (string)action.getTag();
                            DevicePasswordManager.RemovePassword(sn);
                            CDevice device = ControllerServices.getInstance().getDevice(sn, false);
                            if (device != null)
                            {
                                if (device.getDeviceModel() != null)
                                    device.getDeviceModel().RemoveAllEncryptionParameters();
                                device.HideView();
                            }
                        }
                        break;
                    case TroubleShootAction.RetrieveLostSensors:
                        if (action is SensorsCidProblem)
                        {
                            // Only an int result is reported, inserted into the message as the
                            // number of sensors retrieved.
                            if (result == null || !(result is int))
                                return;

                            getView().showMessage(string.Format(TranslationManager.Default.t("CSensorTroubleShoot_RetrievedLostSensors"), result));
                        }
                        break;
                    case TroubleShootAction.RetrieveLostAP:
                        if (action is APCidProblem)
                        {
                            if (result == null || !(result is int))
                                return;
                            // The message depends on whether bit 0x1 or bit 0x2 of the result is
                            // set. Example: 4 gives 0 and the nothing-to-do message, while 2 or 3
                            // gives the retrieved message.
                            if (((int)result & 0x1 | (int)result & 0x2) == 0)
                                getView().showMessage(TranslationManager.Default.t("CSensorTroubleShoot_RetrievedLostAccessPoint_NothingToDo"));
                            else
                                getView().showMessage(TranslationManager.Default.t("CSensorTroubleShoot_RetrievedLostAccessPoint"));
                        }
                        break;
                    case TroubleShootAction.SendCommand:
                        if (action is SendCommands)
                        {
                            if (result == null)
                                return;

                            // The result is a string array that lines up with the commands sent. A
                            // null entry is marked as an error, and each reply is split on CRLF
                            // into tab-indented lines with NUL characters shown as "\0". Example:
                            // "OK\r\n12" prints as two lines.
                            StringBuilder str = new StringBuilder();
                            str.AppendLine(TranslationManager.Default.t("CSensorTroubleShoot_CommandsSent"));
                            WijiCommand[] commands = ((SendCommands)action).Commands;
                            string[] values = ((string[])result);
                            for (int i = 0; i < values.Length; i++)
                            {
                                str.AppendLine(" " + commands[i].Command + " : " + (values[i] == null ? TranslationManager.Default.t("CSensorTroubleShoot_SentCommandResult_Error") : ""));
                                if (values[i] != null)
                                {
                                    string[] lines = values[i].Split(new string[] { "\r\n" }, StringSplitOptions.None);
                                    foreach (string l in lines)
                                    {
                                        str.AppendLine("\t" + l.Replace("\0", "\\0"));
                                    }
                                }
                            }
                            getView().showMessage(str.ToString());
                        }
                        break;
                    case TroubleShootAction.GetFile:
                        if (action is GetFileBase)
                        {
                            // The save directory is created if needed. Each file with content is
                            // written under its bare name, empty ones are skipped and counted out,
                            // and the count and the directory are shown.
                            if (!Directory.Exists(_saveDir))
                                Directory.CreateDirectory(_saveDir);
                            int count = 0;
                            MemoryFile[] mfs = ((MemoryFile[])result);
                            for (int i = 0; i < mfs.Length; i++)
                            {
                                if (mfs[i].getContent() != null && mfs[i].getContent().Length != 0)
                                {
                                    String fileName = mfs[i].getFileNameOnly();
                                    File.WriteAllBytes(Path.Combine(_saveDir, fileName), mfs[i].getContent());
                                    count++;
                                }
                            }
                            getView().showMessage(string.Format(TranslationManager.Default.t("CSensorTroubleShoot_ReadFilesResult"), count, _saveDir));
                        }
                        break;
                }
                try
                {
                    // A state read result is loaded into a device built from its serial and
                    // converted to a dictionary; when no device can be built, it goes through
                    // MapUtilities instead. Any error here is ignored.
                    if (action is GetSensorState && getView().getDeviceProperties() != null)
                    {
                        IJIDevice d = DeviceUtilities.CreateDevice(((DeviceState)result).InnerState.SerialNumber);
                        if (d != null)
                        {
                            d.getDeviceState().fromWijilibState(((DeviceState)result).InnerState);
                            d.getDeviceState().toDictionary();
                        }
                        else
                            MapUtilities.getValues(null, ((DeviceState)result).InnerState, null, true);
                    }
                }
                catch { }
                // This listener is removed only after the result has been handled.
                CommunicationManager.Instance.removeStateChangeListener(this);
            }
            else if (state == ActionState.Aborted || state == ActionState.ComErrorOccured || state == ActionState.ErrorOccured || state == ActionState.TimedOut)
            {
                CommunicationManager.Instance.removeStateChangeListener(this);
            }

            if (_currentAction == TroubleShootAction.StressTest)
            {
                // Every ended stress run except an aborted one is recorded and relaunched.
                if (state != ActionState.Aborted && CommunicationManager.IsActionEnded(state))
                {
                    // An error, a timeout or a null result stores the result as an Exception (null
                    // if it is not one) and drops the device, so the next run starts from a new
                    // device.
                    if (state == ActionState.ErrorOccured || state == ActionState.TimedOut || result == null)
                    {
                        _stressTestErrors.Add(result as Exception);
                        _stressTestDevice = null;
                    }
                    else if (state == ActionState.Finished)
                    {
                        // The result is an object array whose first element is itself an array:
                        // its element 0 carries the device state and its element 2 the files
                        // loaded from the device.
                        object[] oa = (object[])result;
                        if (result != null)
                        {
                            object[] ds = (object[])oa[0];
                            if (ds != null)
                            {
                                if (ds[0] is DeviceState && ((DeviceState)ds[0]).InnerState != null)
                                {
                                    _stressTestDevice.getDeviceState().fromWijilibState(((DeviceState)ds[0]).InnerState);
                                }
                                if (ds[2] is MemoryFile[] && _stressTestDevice != null)
                                    _stressTestDevice.setLoadedParams((MemoryFile[])ds[2], true, false, true, false);
                            }
                            else
                                _stressTestDevice = null;
                        }
                        else
                            _stressTestDevice = null;
                    }
                    // The count grows, the view is disabled again and the access point is
                    // disconnected before the next run; Launch registers the listener again.
                    _stressTestLaunch++;
                    getView().setEnabled(false);
                    com.DisconnectAccessPoint(true);
                    this.Launch(TroubleShootAction.StressTest);
                    return;
                }
                else if (CommunicationManager.IsActionEnded(state))
                {
                    // An aborted run ends the loop with a summary. For example, 5 launches with 2
                    // errors print each error on its own line, and a null error prints as
                    // "Connection".
                    string errors = string.Empty;
                    foreach (var error in _stressTestErrors)
                    {
                        if (error == null)
                            errors += "\nConnection";
                        else
                            errors += "\n" + error.ToString();
                    }
                    getView().showMessage(string.Format("Stress test : {0} launches / {1} errors {2}", _stressTestLaunch, _stressTestErrors.Count, errors));
                }
            }
        }
    }
}
