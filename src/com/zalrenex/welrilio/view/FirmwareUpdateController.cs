/*
 * Runs a firmware update page that drives remote devices through an update with the globally
 * configured protocol (MQTT, HTTP, or anything else handled as FTP). initialize builds
 * _deviceUpdateInfos from the element tree given to setElements, and each entry's Status decides
 * which action touches it. An expert user picks a firmware file for a single device, which makes
 * it ToUpdate. The "update" action uploads the firmware, cut into protocol-sized chunks, then a
 * cmd.sh and a startup.first script, and marks the device Pending. refresh then reads the device's
 * update log and moves the device to UpToDate, Error or InProgress.
 */
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using com.zalrenex.welrilio.view.RemoteConnection;
using com.zalrenex.binary;

using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Page controller that keeps per-device update state between web actions; the initialized
    /// flag, refreshState and getWebService it uses come from the base class.
    /// </summary>
    public class FirmwareUpdateController : CGenericPageControllerBase, IFirmwareUpdateController
    {
        private string _ftpDir;
        /// <summary>
        /// Element tree supplied by setElements; initialize looks only at its top-level
        /// DeviceElement entries and returns early while this is null.
        /// </summary>
        private List<Element> _elements;


        #region Variables
        private FTPService _ftpService = FTPService.Instance;
        /// <summary>
        /// Upper-cased copy of the remote configuration type, read in initialize; it picks the
        /// chunk size and the command syntax in the generated scripts. It is null until initialize
        /// runs.
        /// </summary>
        private string _globalProtocol;
        /// <summary>
        /// Result of the connection test in initialize; while false, no devices are loaded.
        /// </summary>
        private bool _isConnected = false;

        /// <summary>
        /// Cached expert flag from the application; manual firmware selection requires it.
        /// </summary>
        private bool _isExpertMode = false;


        /// <summary>
        /// One entry per device whose serial number could be resolved; the status filters below and
        /// every action work on these entries.
        /// </summary>
        private List<DeviceUpdateInfo> _deviceUpdateInfos = new List<DeviceUpdateInfo>();

        #endregion

        #region Constants

        /// <summary>
        /// Log the device scripts append to under /log; refresh downloads it, parses it and deletes
        /// it on the device.
        /// </summary>
        private const string LOG_FILE_NAME = "fw_update.log";
        /// <summary>
        /// Command script written to the device's command path; its text is built by
        /// getCmdFileString.
        /// </summary>
        private const string CMD_SH_FILE_NAME = "cmd.sh";
        /// <summary>
        /// Script that cmd.sh downloads into /TMP and then moves to /system/startup.sh so that it
        /// runs after the reboot.
        /// </summary>
        private const string STARTUP_FILE_NAME = "startup.first";


        // Tailles de chunks spécifiques par protocole
        private const int HTTP_CHUNK_SIZE = 100 * 1024;  // 100 KB
        /// <summary>
        /// With this size, a 100,000-byte firmware gives ceil(100000 / 40960) = 3 chunks.
        /// </summary>
        private const int MQTT_CHUNK_SIZE = 40 * 1024;   // 40 KB
        /// <summary>
        /// Zero means no split: getChunksCount returns 1 and DecomposeFirmware sends one chunk
        /// named without an index suffix.
        /// </summary>
        private const int FTP_CHUNK_SIZE = 0;            // Pas de découpage pour FTP

        #endregion

        public FirmwareUpdateController() : base()
        {
        }

        public override string getConfigId()
        {
            return "_FIRMWARE_UPDATE_";
        }

        public override string getWebPageUri()
        {
            return "firmware-update";
        }

        /// <summary>
        /// Snapshot sent to the web page. canUpdate is true when any device is ToUpdate. protocol
        /// and protocolName fall back to "unknown" and "Aucun" while initialize has not set
        /// _globalProtocol.
        /// </summary>
        public override JObject getControllerState()
        {
            return new JObject
            {
                ["canUpdate"] = getDevicesToUpdate().Any(),
                ["canUpdateManual"] = canUpdateManual(),
                ["canCancelUpdate"] = canCancelUpdate(),
                ["isExpertMode"] = _isExpertMode,
                ["data"] = devicesInfosAsJArray(),
                ["protocol"] = _globalProtocol?.ToLower() ?? "unknown",
                ["protocolName"] = _globalProtocol ?? "Aucun",
                ["isConnected"] = _isConnected,
            };
        }

        protected override Size getPageSize()
        {
            return new Size(1300, 700);
        }

        protected override string getWindowTitle()
        {
            return TranslationManager.Default.t("_.remote.fw.update.title");
        }


        /// <summary>
        /// Rebuilds the device list from scratch on every call, so repeated initialization never
        /// duplicates entries, but it also drops any earlier statuses and logs.
        /// </summary>
        public override void initialize()
        {
            _isExpertMode = ControllerServices.getInstance().getApplication().isExpert();

            _globalProtocol = Settings.Instance.RemoteConfigType.ToUpper();


            _deviceUpdateInfos.Clear();

            // The test connection is made with a fixed serial through the global setting and is
            // disposed right after the test by the using block.
            using (var connection = RemoteConnectionFactory.CreateProtocolWithGlobalSetting("IJA0102-00000000"))
            {
                _isConnected = connection.TestConnection();
            }

            // When the test fails, the list stays empty and the page shows no device.
            if (!_isConnected) return;

            if (_elements == null) return;
            foreach (Element element in _elements)
            {
                if (element is DeviceElement device)
                {
                    // The device is updated and refreshed before its subtree is searched for saved
                    // configurations.
                    device.updateInnerDevice();
                    device.refresh();
                    // Collects ConfigFileInfo tags depth-first; only the first one found becomes
                    // SavedInfo, or null when the subtree has none.
                    var updateInfo = getConfigSavedInfos(device, null);
                    string deviceSn = device.getDevice();
                    // Without a serial on the element, the serial is taken from the first child of
                    // the first GroupConfigurations section whose first child carries a
                    // ConfigFileInfo tag; other sections are skipped.
                    if (deviceSn == null)
                    {
                        foreach (Element sect in device.getChildren())
                        {
                            if (sect.getType() == Element.ElementType.GroupConfigurations)
                            {
                                if (sect.getChildren() != null && sect.getChildren().Count > 0)
                                {
                                    if (((Element)(sect.getChildren()[0])).getTag() is ConfigFileInfo)
                                    {
                                        deviceSn = ((ConfigFileInfo)((Element)(sect.getChildren()[0])).getTag()).getDeviceSn();
                                        break;
                                    }

                                }
                            }
                        }
                    }
                    // Devices without a serial from either source are left out of the list.
                    if (deviceSn != null)
                        _deviceUpdateInfos.Add(new DeviceUpdateInfo(deviceSn, updateInfo.Any() ? updateInfo[0] : null));
                }
            }
        }

        /// <summary>
        /// Polls every Pending or InProgress device for its update log. Returns true when there is
        /// nothing to poll. Returns false when a device raised an unexpected error, or when its log
        /// held a version line that did not parse or did not equal the target.
        /// </summary>
        public override bool refresh()
        {
            bool result = true;

            List<DeviceUpdateInfo> deviceInProgess = getDevicesInProgressOrPending();

            if (!deviceInProgess.Any()) return result;

            foreach (var deviceInfo in deviceInProgess)
            {
                try
                {
                    using (var connection = RemoteConnectionFactory.CreateProtocolWithGlobalSetting(deviceInfo.Sn))
                    {
                        // The log path is given by the connection, so it follows the active
                        // protocol.
                        string logFilePath = connection.GetLogPath();

                        var fileContent = connection.GetFile(LOG_FILE_NAME, logFilePath);

                        // A missing or empty log leaves the device's status unchanged.
                        if (fileContent != null && fileContent.Length > 0)
                        {
                            var configInfo = deviceInfo.SavedInfo;
                            // Save log file in local folder   
                            string localLogFilePath = configInfo.getFilePath().Replace(configInfo.getFileName(), LOG_FILE_NAME.Split('.')[0] + $"_{DateTime.Now:yyyyMMddHHmmss}.log");
                            // The local copy goes next to the saved config: the config's file name
                            // in its path is replaced by "fw_update_" plus a 14-digit
                            // yyyyMMddHHmmss stamp and ".log".
                            File.WriteAllBytes(localLogFilePath, fileContent);

                            // When neither flag gets set, the log holds no result yet and the
                            // device is marked InProgress below.
                            bool updateSuccess = false;
                            bool updateFailed = false;

                            // Lire et parser le contenu du fichier local
                            using (var reader = new StreamReader(localLogFilePath))
                            {
                                string line;
                                // Reading stops at the first "failed" line or at the first version
                                // that equals the target.
                                while ((line = reader.ReadLine()) != null)
                                {
                                    // The scripts log "<step> failed" through getErrorTestCmd. Any
                                    // such line shows the whole log in an error modal and stores
                                    // it on the device. The remote log is then deleted so the same
                                    // failure is not reported again.
                                    if (line.Contains("failed"))
                                    {
                                        var lines = File.ReadAllText(localLogFilePath);
                                        getWebService().SendShowModal(TranslationManager.Default.tf("_.remote.fw.update.notify.logFailed.message", lines), TranslationManager.Default.t("_.remote.fw.update.notify.logFailed.title"), "ERROR");
                                        deviceInfo.Log = lines;

                                        connection.DeleteFile(LOG_FILE_NAME, logFilePath);
                                        updateFailed = true;
                                        break;
                                    }

                                    // Matches "Rev : " followed by an integer or a dotted number
                                    // and a space; group 1 holds the number alone.
                                    var match = Regex.Match(line, @"Rev : (\d+(?:\.\d+)?) ");
                                    if (match.Success)
                                    {
                                        // Delete log file on device
                                        connection.DeleteFile(LOG_FILE_NAME, logFilePath);

                                        string versionString = match.Groups[1].Value;
                                        // Remplacer le séparateur décimal de . à , si nécessaire
                                        string[] versionParts = versionString.Split('.');
                                        // The minor part is padded to two digits, so "3.5" becomes
                                        // "3,05" (3.05, not 3.5) and "3.12" stays "3,12"; a
                                        // version without a dot is left as it is.
                                        if (versionParts.Length == 2)
                                        {
                                            string majorVersion = versionParts[0];
                                            string minorVersion = versionParts[1].PadLeft(2, '0');

                                            versionString = majorVersion + "," + minorVersion;
                                        }

                                        // The decimal comma is given explicitly, so parsing does
                                        // not depend on the current culture.
                                        if (decimal.TryParse(versionString, NumberStyles.Number, new NumberFormatInfo { NumberDecimalSeparator = "," }, out decimal version))
                                        {
                                            if (version == deviceInfo.TargetFwVersion.Value)
                                            {
                                                updateSuccess = true;
                                                deviceInfo.CurrentFwVersion = version;
                                                break;
                                            }

                                        }

                                        // Reached when the version did not parse or differed from
                                        // the target; the method will return false, but reading
                                        // goes on with the next lines.
                                        System.Diagnostics.Trace.TraceError("Invalid version format for", deviceInfo);
                                        result = false;
                                    }
                                }
                            }
                            // On success the config is saved again, named "FW Updated -
                            // <timestamp>". The device becomes UpToDate and its target is cleared,
                            // so a later selection starts fresh.
                            if (updateSuccess)
                            {
                                deviceInfo.SavedInfo.getDeviceConfig(false).getCurrentParams().setConfigName("FW Updated - " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
                                SavedFilesManager.DEFAULT.saveConfig(deviceInfo.SavedInfo.getDeviceConfig(false), DateTime.Now, false, true);

                                deviceInfo.Status = DeviceUpdateStatus.UpToDate;
                                deviceInfo.TargetFwVersion = null;

                                getWebService().SendShowModal(TranslationManager.Default.tf("_.remote.fw.update.notify.success.message", deviceInfo.Sn, deviceInfo.CurrentFwVersion), TranslationManager.Default.t("_.remote.fw.update.notify.success.title"), "INFO");
                            }
                            else if (updateFailed)
                            {
                                // A failure removes the command scripts from the device and
                                // deletes the local "FW Updating" config before the device is
                                // marked Error.
                                cancelDeviceUpdate(deviceInfo);
                                deviceInfo.Status = DeviceUpdateStatus.Error;
                            }
                            else deviceInfo.Status = DeviceUpdateStatus.InProgress;
                        }

                    }
                }
                catch (RemoteConnectionException ex)
                {
                    // C'est normal de ne pas trouver le fichier log avant que la mise à jour ne commence
                    if (ex?.ErrorCode != "DOWNLOAD_FAILED")
                        result = false;
                }
                catch (Exception ex)
                {
                    // Any other exception shows a connection-error modal for this device; the loop
                    // still goes on with the next device.
                    System.Diagnostics.Trace.TraceError("Erreur lors de la récupération des logs pour " + deviceInfo.Sn + ": " + ex.Message);
                    getWebService().SendShowModal(TranslationManager.Default.tf("_.remote.fw.update.notify.connectionError.message", deviceInfo.Sn, ex.Message), TranslationManager.Default.t("_.remote.fw.update.notify.connectionError.title"), "ERROR");

                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Depth-first collection of ConfigFileInfo tags. An element carrying such a tag is added
        /// and its children are not visited; any other element is searched through its children.
        /// Passing null for l starts a new list, and the same list is returned.
        /// </summary>
        protected static List<ConfigFileInfo> getConfigSavedInfos(Element el, List<ConfigFileInfo> l)
        {
            if (l == null) l = new List<ConfigFileInfo>();
            if (el != null)
            {
                if (el.getTag() is ConfigFileInfo)
                {
                    l.Add((ConfigFileInfo)el.getTag());//child->no more
                }
                else if (el.getChildren() != null)
                {
                    foreach (object o in el.getChildren())
                    {
                        getConfigSavedInfos((Element)o, l);
                    }
                }
            }

            return l;
        }

        #region Device lists

        /// <summary>
        /// The status filters return new lists from FindAll, but the entries are the shared
        /// objects, so status changes made through them are kept.
        /// </summary>
        internal List<DeviceUpdateInfo> getDevicesToUpdate()
        {
            return _deviceUpdateInfos.FindAll(d => d.Status == DeviceUpdateStatus.ToUpdate);
        }

        internal List<DeviceUpdateInfo> getDevicesUpToDate()
        {
            return _deviceUpdateInfos.FindAll(d => d.Status == DeviceUpdateStatus.UpToDate);
        }

        internal List<DeviceUpdateInfo> getDevicesInProgress()
        {
            return _deviceUpdateInfos.FindAll(d => d.Status == DeviceUpdateStatus.InProgress);
        }

        internal List<DeviceUpdateInfo> getDevicesPending()
        {
            return _deviceUpdateInfos.FindAll(d => d.Status == DeviceUpdateStatus.Pending);
        }

        /// <summary>
        /// The set that refresh polls.
        /// </summary>
        internal List<DeviceUpdateInfo> getDevicesInProgressOrPending()
        {
            return _deviceUpdateInfos.FindAll(d => d.Status == DeviceUpdateStatus.InProgress || d.Status == DeviceUpdateStatus.Pending);
        }

        internal List<DeviceUpdateInfo> getDevicesWithoutConfig()
        {
            return _deviceUpdateInfos.FindAll(d => d.Status == DeviceUpdateStatus.NoConfig);
        }

        internal List<DeviceUpdateInfo> getDevicesInError()
        {
            return _deviceUpdateInfos.FindAll(d => d.Status == DeviceUpdateStatus.Error);
        }

        /// <summary>
        /// Returns the live list itself, unlike the filters above.
        /// </summary>
        internal List<DeviceUpdateInfo> getDevices()
        {
            return _deviceUpdateInfos;
        }

        /// <summary>
        /// Versions are serialized as strings using the current culture, or as null when unset;
        /// "logs" appears only after a failure log was stored.
        /// </summary>
        public JArray devicesInfosAsJArray()
        {
            return JArray.FromObject(_deviceUpdateInfos.Select(d =>
            {
                var json = new JObject
                {
                    ["sn"] = d.Sn,
                    ["currentFwVersion"] = d.CurrentFwVersion?.ToString(),
                    ["targetFwVersion"] = d.TargetFwVersion?.ToString(),
                    ["status"] = d.Status.ToString(),
                };
                if (d.Log != null)
                    json["logs"] = d.Log.ToString();
                return json;
            }).ToList());
        }

        #endregion

        #region Action handling

        /// <summary>
        /// Dispatches on the action id and returns a notification object or null; unknown ids are
        /// only traced.
        /// </summary>
        public override JToken handleAction(IJIWebSocketProtocol wsp)
        {
            JToken j = null;
            switch (wsp.Id)
            {
                case "update": j = sendUpdate(j); break;
                case "select-firmware":
                    selectFirmware();
                    refreshState();
                    break;
                case "cancel-update":
                    // Succeeds only when some device was Pending; otherwise a warning modal is
                    // shown and null is returned.
                    if (cancelUpdate())
                        j = getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.fw.update.status.cancel.success"), BaseWebService.NOTIFY_TYPE.SUCCESS);
                    else
                        getWebService().SendShowModal(TranslationManager.Default.t("_.remote.fw.update.notify.cancel.none.message"), TranslationManager.Default.t("_.remote.fw.update.notify.cancel.none.title"), "WARNING");
                    refreshState();
                    break;
                case "toggle-expert-mode": j = toggleExpertMode(wsp); break;

                default:
                    System.Diagnostics.Trace.TraceError("Error on FTPUpdateFWController for handleAction. Unknow action :" + wsp.Id);
                    break;
            }
            return j;
        }

        /// <summary>
        /// Scripts are sent only when every firmware chunk was reported sent, so a device does not
        /// receive a cmd.sh that downloads chunks it lacks. The j argument is replaced by the
        /// result.
        /// </summary>
        private JToken sendUpdate(JToken j)
        {
            bool sentFw = sendNeededFWToRemoteServer();

            bool sentCmd;
            if (sentFw)
            {
                sentCmd = sendCmdSHFileToFtp();
            }
            else
            {
                sentCmd = false;
            }

            refreshState();

            // The translation key is built by concatenation, giving
            // "_.remote.fw.update.status.sendsuccess" or "_.remote.fw.update.status.senderror".
            j = getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.fw.update.status.send" + (sentCmd ? "success" : "error")), sentCmd ? BaseWebService.NOTIFY_TYPE.SUCCESS : BaseWebService.NOTIFY_TYPE.ERROR);
            return j;
        }

        /// <summary>
        /// Only works in manual mode: expert mode, exactly one device, and that device UpToDate or
        /// ToUpdate. The chosen file's revision becomes the target and the device becomes ToUpdate;
        /// a cancelled dialog changes nothing.
        /// </summary>
        private void selectFirmware()
        {
            if (canUpdateManual())
            {
                var firmwareInfo = selectFirmwarefile();
                if (firmwareInfo != null)
                {
                    getDevices()[0].TargetFwVersion = firmwareInfo.FirmwareRevision;
                    getDevices()[0].FwInfo = firmwareInfo;
                    getDevices()[0].Status = DeviceUpdateStatus.ToUpdate;
                    refreshState();
                }
            }
        }

        /// <summary>
        /// Only Pending devices are cancelled; a device already InProgress is not touched.
        /// refreshState(true) runs before the Pending devices are picked and again after they are
        /// cancelled. Returns false when none were Pending.
        /// </summary>
        private bool cancelUpdate()
        {
            bool returnValue = true;

            refreshState(true);

            var deviceFWToCancel = getDevicesPending();

            if (deviceFWToCancel.Any())
            {
                foreach (var deviceInfo in deviceFWToCancel)
                {
                    cancelDeviceUpdate(deviceInfo);
                }

                returnValue = true;

                refreshState(true);
            }
            else
            {
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Deletes cmd.sh and startup.first from the device's command path. Errors there are only
        /// traced, so the local cleanup still runs. The local saved config is deleted only when its
        /// name contains "FW Updating", the name set by sendCmdSHFileToFtp.
        /// </summary>
        private void cancelDeviceUpdate(DeviceUpdateInfo deviceInfo)
        {
            try
            {
                using (var connection = RemoteConnectionFactory.CreateProtocolWithGlobalSetting(deviceInfo.Sn))
                {
                    if (connection != null)
                    {
                        string fwPath = connection.GetCommandPath();
                        // A null command path is passed on as an empty string.
                        connection.DeleteFile(CMD_SH_FILE_NAME, fwPath ?? "");
                        connection.DeleteFile(STARTUP_FILE_NAME, fwPath ?? "");
                    }
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Erreur lors de la suppression des fichiers de commande: " + ex.Message);
            }
            // delete saved info datafile if saved in status updating
            if (deviceInfo.SavedInfo.getConfigName().Contains("FW Updating"))
                try
                {
                    // Supprimer le fichier
                    File.Delete(deviceInfo.SavedInfo.getFilePath());

                    Thread.Sleep(200);

                    Console.WriteLine("File deleted successfully!");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error deleting file: " + ex.Message);
                }
        }

        /// <summary>
        /// Manual selection needs expert mode, exactly one device, and that device UpToDate or
        /// ToUpdate.
        /// </summary>
        private bool canUpdateManual() => _isExpertMode && getDevices().Count() == 1 && (getDevices()[0].Status == DeviceUpdateStatus.UpToDate || getDevices()[0].Status == DeviceUpdateStatus.ToUpdate);

        /// <summary>
        /// Parses the action data as JSON and reads its "password" field; a missing or empty
        /// password returns null and changes nothing. The application decides whether the password
        /// grants expert mode, and the controller then reads the flag back and returns it as
        /// "success".
        /// </summary>
        private JToken toggleExpertMode(IJIWebSocketProtocol wsp)
        {
            JObject json = JObject.Parse(wsp.Data);
            if (json == null)
            {
                return null;
            }

            string password = json["password"]?.ToString();
            if (string.IsNullOrEmpty(password))
            {
                return null; // Mot de passe vide
            }

            // Déléguer le traitement du mot de passe à l'application
            ControllerServices.getInstance().getApplication()
                .setExpert(password);

            _isExpertMode = ControllerServices.getInstance().getApplication().isExpert();

            refreshState();


            return new JObject
            {
                ["success"] = _isExpertMode
            };
        }

        /// <summary>
        /// Cancelling is offered only while some device is Pending; once a device is InProgress it
        /// is no longer offered.
        /// </summary>
        private bool canCancelUpdate() => getDevicesPending().Any();

        #endregion

        /// <summary>
        /// OpenFileDialog needs an STA thread, so the dialog runs on a new STA thread and Join
        /// blocks the caller until it closes. The result comes back through the captured variable
        /// and is null when the dialog is cancelled.
        /// </summary>
        public FirmwareInfo selectFirmwarefile()
        {
            FirmwareInfo firmwareInfo = null;

            Thread thread = new Thread(() =>
            {
                OpenFileDialog dlg = new OpenFileDialog()
                {
                    CheckFileExists = true,
                    CheckPathExists = true,
                    DefaultExt = "bin",
                };
                dlg.InitialDirectory = Settings.Instance.FirmwaresPath;
                var sensorType = getSensorType();
                // The translated firmware filter gets the sensor type inserted and is joined by
                // "|" to the filter for all firmware.
                dlg.Filter = string.Format(TranslationManager.Default.t("Base_Filter_Firmware"), sensorType) + "|" + TranslationManager.Default.t("Base_Filter_FirmwareAll");
                dlg.Multiselect = false;

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    var selectedFileName = dlg.FileName;
                    firmwareInfo = new FirmwareInfo(selectedFileName);
                }

            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();

            return firmwareInfo;
        }

        /// <summary>
        /// Returns empty when the single device is null or its serial has fewer than 7 characters,
        /// and "T200*" when the serial does not start with "IJ". Otherwise it returns the five
        /// characters after "IJ", so a serial "IJABCDE123" gives "ABCDE".
        /// </summary>
        public string getSensorType()
        {
            if (getDevices().Count() == 1 && (getDevices()[0] == null || getDevices()[0].Sn.Length < 7)) return string.Empty;

            if (!getDevices()[0].Sn.StartsWith("IJ")) return "T200*";

            return getDevices()[0].Sn.Substring(2, 5);
        }

        /// <summary>
        /// Replaces the tree and clears the inherited initialized flag, marking the controller to
        /// be initialized again with the new elements.
        /// </summary>
        public void setElements(List<Element> elements)
        {
            _elements = elements;
            initialized = false;
        }


        #region Send Files

        /// <summary>
        /// For each ToUpdate device, sends cmd.sh and then startup.first to the command path. A
        /// failed send or a missing connection returns false at once, so the devices that follow
        /// are not handled, while earlier devices are already Pending. On success, the target
        /// revision and the name "FW Updating - &lt;timestamp&gt;" are saved into the device's
        /// config, and the device becomes Pending.
        /// </summary>
        public bool sendCmdSHFileToFtp()
        {
            try
            {
                var devices = _deviceUpdateInfos.FindAll(d => d.Status == DeviceUpdateStatus.ToUpdate);

                foreach (var device in devices)
                {
                    // Must equal the name used in sendNeededFWToRemoteServer, since the script
                    // downloads this file or its ".i" chunks.
                    string ftpFileName = "fw4update.bin";
                    var content = device.FwInfo.GetFirmwareContent();
                    // The script must request as many chunks as DecomposeFirmware produced; both
                    // use ceil(size / chunk size), and both give 1 for FTP.
                    int chunksCount = getChunksCount(content.Length);
                    byte[] cmdFileContent = getCmdFileContent(ftpFileName, device.Sn, chunksCount);

                    var remoteConnection = RemoteConnectionFactory.CreateProtocolWithGlobalSetting(device.Sn);
                    if (remoteConnection == null)
                    {
                        System.Diagnostics.Trace.TraceError("Impossible de créer la connexion pour " + device.Sn);
                        return false;
                    }
                    string remotePath = remoteConnection.GetCommandPath();


                    // Envoi des scripts
                    if (!remoteConnection.SendFile(cmdFileContent, CMD_SH_FILE_NAME, remotePath))
                    {
                        System.Diagnostics.Trace.TraceError("Échec de l'envoi du script cmd.sh pour " + device.Sn);
                        remoteConnection.Dispose();
                        return false;
                    }
                    byte[] startupContent = getStartupFileContent(device.TargetFwVersion.Value);

                    if (!remoteConnection.SendFile(startupContent, STARTUP_FILE_NAME, remotePath))
                    {
                        System.Diagnostics.Trace.TraceError("Échec de l'envoi du script startup.first pour " + device.Sn);
                        remoteConnection.Dispose();
                        return false;
                    }

                    // save firmware update status in config param
                    device.SavedInfo.getDeviceConfig(false).getDeviceState().setFirmwareRevision(device.TargetFwVersion.Value);
                    device.SavedInfo.getDeviceConfig(false).getCurrentParams().setConfigName("FW Updating - " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
                    SavedFilesManager.DEFAULT.saveConfig(device.SavedInfo.getDeviceConfig(false), DateTime.Now, false, true);

                    // Pending devices are the ones refresh polls and cancelUpdate can cancel.
                    device.Status = DeviceUpdateStatus.Pending;

                    System.Diagnostics.Trace.TraceInformation("Scripts de mise à jour envoyés avec succès pour " + device.Sn + " via " + remoteConnection.ProtocolName);

                    remoteConnection.Dispose();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Erreur dans sendCmdSHFileToFtp: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The script is sent as UTF-8 bytes.
        /// </summary>
        private byte[] getCmdFileContent(string ftpFileName, string deviceSn, int chunkCount)
        {
            string cmdFileContent = getCmdFileString(ftpFileName, deviceSn, chunkCount);
            return Encoding.UTF8.GetBytes(cmdFileContent);
        }

        /// <summary>
        /// Builds cmd.sh. In order, it logs the start, pushes the logs, fetches startup.first,
        /// fetches and flashes the firmware with cp --firmware, pushes the logs again and stops the
        /// network. It then moves the current startup.sh to /TMP/startup.wait, installs
        /// startup.first as /system/startup.sh and reboots. $ID, $LOGDATE and $error_flag are left
        /// for the device shell to expand.
        /// </summary>
        private string getCmdFileString(string ftpFileName, string deviceSn, int chunkCount)
        {
            string ftpDirectory = Settings.Instance.FtpDirectory;
            string firmwareFilePath;
            string strGetFirmware;
            string strStartupFile;
            string strLogFile;
            switch (_globalProtocol.ToUpper())
            {
                case "MQTT":
                    strGetFirmware = getMQTTStrCommandCmdSH(ftpFileName, chunkCount);
                    strStartupFile = $"mqtt subscribe -d {STARTUP_FILE_NAME} {getErrorTestCmd($"MQTT subscribe -d {STARTUP_FILE_NAME}")}";
                    strLogFile = $"mqtt publish /LOG/* {getErrorTestCmd("MQTT publish logs")}";
                    break;
                case "HTTP":
                    strGetFirmware = getHTTPStrCommandCmdSH(ftpFileName, chunkCount);
                    strStartupFile = $"http get -d {STARTUP_FILE_NAME} /TMP/{STARTUP_FILE_NAME} {getErrorTestCmd($"HTTP get {STARTUP_FILE_NAME}")}";
                    strLogFile = $"http post /LOG/* {getErrorTestCmd("HTTP post logs")}";
                    break;
                default: // FTP
                    // FTP downloads the firmware as one unsplit file from the device's own
                    // firmware folder.
                    strGetFirmware = $"ftp get /$ID/firmware/{ftpFileName} /TMP/fw.bin " + getErrorTestCmd("FTP get firmware");
                    // A configured FTP directory is put before the device path: a setting
                    // "updates" gives "updates/$ID/startup.first", and no setting gives
                    // "/$ID/startup.first".
                    if (!String.IsNullOrEmpty(ftpDirectory))
                        firmwareFilePath = ftpDirectory + "/$ID/" + STARTUP_FILE_NAME;
                    else
                        firmwareFilePath = "/$ID/" + STARTUP_FILE_NAME;

                    var startupFilePath = firmwareFilePath;

                    string remoteLogPath = String.IsNullOrEmpty(ftpDirectory)
                                        ? "/$ID/LOG/"
                                        : ftpDirectory + "/$ID/LOG/";

                    strStartupFile = $"ftp get -d {startupFilePath} /TMP/{STARTUP_FILE_NAME} {getErrorTestCmd("FTP get startup.first")}";

                    // Appends the device's /LOG files to the device's LOG folder on the server,
                    // under the same optional directory prefix.
                    strLogFile = $"ftp append -md /LOG/* {remoteLogPath} {getErrorTestCmd($"ftp append -md /LOG/* {remoteLogPath}")}";
                    break;
            }

            // Each step line ends with an error-test suffix that supplies its own newline, so the
            // template lines that follow a suffix start right after it with no line break of their
            // own.
            return $@"{getLogCmd("cmd.sh started")}
{strLogFile}rm /TMP/startup.first
{strStartupFile}rm /TMP/fw.bin
{strGetFirmware}cp --firmware /tmp/fw.bin {getErrorTestCmd("cp --firmware /tmp/fw.bin")}rm /TMP/fw.bin
{strLogFile}net stop
rm /TMP/cmd.sh
mv /system/startup.sh /TMP/startup.wait
mv /TMP/startup.first /system/startup.sh
{getLogCmd("startup.sh replaced, boot now")}
boot";
        }

        // Méthode pour générer la commande HTTP avec chunks data
        private string getHTTPStrCommandCmdSH(string ftpFileName, int chunkCount)
        {
            // The HTTP chunk size is the 100 KB constant, so the chunked branch is the one taken;
            // a zero size would build a single download.
            if (getChunkSizeByProtocol("http") == 0)
            {
                return $"http get -d firmware/{ftpFileName} /TMP/fw.bin " + getErrorTestCmd("HTTP get firmware");
            }
            else
            {
                StringBuilder httpDownloadCommand = new StringBuilder();

                // Removes chunk files left over from an earlier run before downloading.
                httpDownloadCommand.AppendLine($"rm /TMP/fw.bin.*");

                for (int i = 0; i < chunkCount; i++)
                {
                    // Chunk i is downloaded from firmware/fw4update.bin.i into /TMP/fw.bin.i,
                    // matching the "{name}.{i}" names given by DecomposeFirmware.
                    httpDownloadCommand.AppendLine($"http get -d firmware/{ftpFileName}.{i} /TMP/fw.bin.{i} " + getErrorTestCmd($"HTTP get firmware chunk {i}"));

                    // Stops the script when this chunk's download set error_flag.
                    httpDownloadCommand.AppendLine($"test $error_flag -eq 1 && exit");
                }

                // Ajouter la commande de reconstruction du fichier complet
                httpDownloadCommand.AppendLine("# Reconstruction du firmware");
                // fw.bin is cleared first, so that appending chunks 0 to n-1 in index order
                // rebuilds the original bytes. For example, 250 KB gives two 100 KB chunks and a
                // 50 KB chunk.
                httpDownloadCommand.AppendLine("rm /TMP/fw.bin");

                for (int i = 0; i < chunkCount; i++)
                {
                    httpDownloadCommand.AppendLine($"cat /TMP/fw.bin.{i} >> /TMP/fw.bin; rm /TMP/fw.bin.{i}");
                }

                // AppendLine ends the text with a newline, so the template's cp --firmware step
                // starts on its own line.
                httpDownloadCommand.AppendLine($"rm /TMP/fw.bin.*");

                return httpDownloadCommand.ToString();
            }
        }

        // Méthode pour générer la commande MQTT avec chunks data
        private string getMQTTStrCommandCmdSH(string ftpFileName, int chunkCount)
        {
            if (getChunkSizeByProtocol("mqtt") == 0)
            {
                return $"mqtt subscribe -d {ftpFileName} " + getErrorTestCmd("MQTT subscribe firmware");
            }
            else
            {
                // Modifier le préfixe pour MQTT qui utilise "." comme séparateur
                string downloadName = ftpFileName.Replace(".", "__");

                // Dots in the name become "__", so "fw4update.bin" is requested as
                // "fw4update__bin.0", "fw4update__bin.1" and so on.
                StringBuilder mqttDownloadCommand = new StringBuilder();

                // Removes chunk files left over from an earlier run.
                mqttDownloadCommand.AppendLine($"rm /TMP/{downloadName}.*");

                for (int i = 0; i < chunkCount; i++)
                {
                    // Ajouter la commande pour télécharger chaque chunk avec le bon format pour MQTT
                    mqttDownloadCommand.AppendLine($"mqtt subscribe -d {downloadName}.{i} {getErrorTestCmd($"MQTT subscribe firmware chunk {i}")}");

                    mqttDownloadCommand.AppendLine($"test $error_flag -eq 1 && exit");
                }

                // Ajouter la commande de reconstruction du fichier complet
                mqttDownloadCommand.AppendLine($"rm /TMP/fw.bin");

                // Chunks are appended in index order into /TMP/fw.bin, the file the template
                // flashes, and each chunk is removed once copied.
                for (int i = 0; i < chunkCount; i++)
                {
                    mqttDownloadCommand.AppendLine($"cat /TMP/{downloadName}.{i} >> /TMP/fw.bin; rm /TMP/{downloadName}.{i}");
                }

                return mqttDownloadCommand.ToString();
            }
        }

        /// <summary>
        /// Returns a suffix that goes after a command on the same line and sets error_flag to 0 on
        /// success or to 1 on failure. The next line logs "&lt;message&gt; failed" and exits when
        /// the flag is 1; otherwise it logs "&lt;message&gt; successed" and resets the flag. The
        /// "failed" word is what refresh looks for. The text starts with a space and ends with a
        /// newline.
        /// </summary>
        private string getErrorTestCmd(string message)
        {
            return $@" && setenv -o error_flag 0 || setenv -o error_flag 1
test $error_flag -eq 1 && {getLogCmd(message + " failed")} && exit
{getLogCmd(message + " successed")}
setenv -o error_flag 0
";
        }


        /// <summary>
        /// The startup script is sent as UTF-8 bytes.
        /// </summary>
        private byte[] getStartupFileContent(decimal targetFwVersion)
        {
            string startupFileContent = getStartupFileString(targetFwVersion);
            return Encoding.UTF8.GetBytes(startupFileContent);
        }

        /// <summary>
        /// Content of startup.first, which runs at the first start after the reboot. It restores
        /// the original startup.sh from /TMP/startup.wait, appends version -a output to the update
        /// log for refresh to parse, runs /system/xfer.sh and removes the temporary firmware files.
        /// </summary>
        private string getStartupFileString(decimal targetFwVersion)
        {
            return $@"{getLogCmd("startup.sh start")}
rm /system/startup.sh
mv /TMP/startup.wait /system/startup.sh && {getLogCmd("startup.sh restored")}
{getLogCmd("Startup.first finished")}
{getLogCmd("version -a")}
version -a >> /log/{LOG_FILE_NAME}
sh /system/xfer.sh
rm /TMP/fw.bin
rm /TMP/fw.bin.*
rm /TMP/fwr.sh";
        }
        /// <summary>
        /// Builds an echo line that appends a timestamped message to the same /log file that
        /// refresh downloads.
        /// </summary>
        private string getLogCmd(string message)
        {
            return $"echo $LOGDATE Update FW: {message} >> /log/{LOG_FILE_NAME}";
        }

        /// <summary>
        /// Cuts the firmware into consecutive slices of the protocol's chunk size, the last slice
        /// possibly shorter. For 100,000 bytes over MQTT (40,960), the slices start at 0, 40960 and
        /// 81920 and are 40960, 40960 and 18080 bytes long.
        /// </summary>
        private List<FirmwareChunk> DecomposeFirmware(byte[] firmwareContent, string firmwareName, string protocol)
        {
            var chunks = new List<FirmwareChunk>();

            // Déterminer la taille du chunk selon le protocole
            int chunkSize = getChunkSizeByProtocol(protocol);

            // A chunk size of zero (FTP) sends the firmware whole under its own name, without an
            // index suffix.
            if (chunkSize == 0)
            {
                chunks.Add(new FirmwareChunk(firmwareName, firmwareContent));
                return chunks;
            }

            // Calculer le nombre de chunks nécessaires
            int totalChunks = (int)Math.Ceiling((double)firmwareContent.Length / chunkSize);

            for (int i = 0; i < totalChunks; i++)
            {
                int offset = i * chunkSize;
                // Clamps the last slice to the end of the content.
                int length = Math.Min(offset + chunkSize, firmwareContent.Length) - offset;

                byte[] chunkData = new byte[length];
                Array.Copy(firmwareContent, offset, chunkData, 0, length);

                // Générer un nom valide pour tous les protocoles
                string chunkName = $"{firmwareName}.{i}";
                chunks.Add(new FirmwareChunk(chunkName, chunkData));
            }

            System.Diagnostics.Trace.TraceInformation($"Firmware {firmwareName} découpé en {totalChunks} chunks de {chunkSize} bytes");
            return chunks;
        }
        /// <summary>
        /// The protocol is compared in upper case; any value other than HTTP or MQTT is treated as
        /// FTP and gives 0.
        /// </summary>
        private int getChunkSizeByProtocol(string protocol)
        {
            switch (protocol.ToUpper())
            {
                case "HTTP":
                    return HTTP_CHUNK_SIZE;
                case "MQTT":
                    return MQTT_CHUNK_SIZE;
                default: // FTP
                    return FTP_CHUNK_SIZE;
            }
        }

        /// <summary>
        /// Gives the same count as DecomposeFirmware for non-empty content: with MQTT, 40960 bytes
        /// give 1 chunk and 40961 bytes give 2.
        /// </summary>
        private int getChunksCount(int firmwareSize)
        {
            int chunkSize = getChunkSizeByProtocol(_globalProtocol);

            if (chunkSize == 0 || firmwareSize <= chunkSize)
                return 1;

            return (int)Math.Ceiling((double)firmwareSize / chunkSize);
        }



        /// <summary>
        /// For each ToUpdate device, deletes the old remote log first, so refresh does not read a
        /// previous run's result, then sends every chunk to the firmware path. A device without a
        /// connection is skipped and a failed chunk only sets the result to false. An exception
        /// ends the loop and shows a modal naming the protocol.
        /// </summary>
        public bool sendNeededFWToRemoteServer()
        {
            bool result = true;

            try
            {
                var devices = _deviceUpdateInfos.FindAll(d => d.Status == DeviceUpdateStatus.ToUpdate);

                foreach (var device in devices)
                {
                    string ftpFileName = "fw4update.bin";

                    // Obtenir le contenu du firmware
                    var content = device.FwInfo.GetFirmwareContent();

                    // Connexion pour chacun des 3 protocoles possible
                    var remoteConnection = RemoteConnectionFactory.CreateProtocolWithGlobalSetting(device.Sn);

                    if (remoteConnection == null)
                    {
                        System.Diagnostics.Trace.TraceError("Impossible de créer la connexion pour " + device.Sn);
                        result = false;
                        continue;
                    }

                    // Étape 1: Supprimer tout fichier log existant avant de commencer
                    string remoteLogPath = remoteConnection.GetLogPath();
                    try
                    {
                        remoteConnection.DeleteFile(LOG_FILE_NAME, remoteLogPath);
                        System.Diagnostics.Trace.TraceInformation("Ancien log de mise à jour supprimé pour " + device.Sn);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceWarning("Impossible de supprimer l'ancien log pour " + device.Sn + ": " + ex.Message);
                    }

                    // Étape 2: Découper le firmware en chunks
                    List<FirmwareChunk> chunks = DecomposeFirmware(content, ftpFileName, _globalProtocol);

                    // Étape 3: Envoyer chaque chunk individuellement
                    string remoteFilePath = remoteConnection.GetFirmwarePath();

                    // Every chunk is attempted even after one fails, and the connection is
                    // disposed afterwards.
                    foreach (var chunk in chunks)
                    {
                        if (!remoteConnection.SendFile(chunk.ChunkData, chunk.ChunkName, remoteFilePath))
                        {
                            System.Diagnostics.Trace.TraceError("Échec de l'envoi du chunk " + chunk.ChunkName +
                                " pour " + device.Sn + " via " + remoteConnection.ProtocolName);
                            result = false;
                        }
                        else
                        {
                            System.Diagnostics.Trace.TraceInformation("Chunk " + chunk.ChunkName +
                                " pour " + device.Sn + " envoyé avec succès via " + remoteConnection.ProtocolName);
                        }
                    }

                    remoteConnection.Dispose();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Erreur lors de l'envoi des firmwares: " + ex.Message);

                getWebService().SendShowModal(TranslationManager.Default.tf("_.remote.fw.update.notify.sendFailed.message", _globalProtocol ?? TranslationManager.Default.t("_.none")), TranslationManager.Default.t("_.remote.fw.update.notify.sendFailed.title"), "ERROR");

                result = false;
            }

            return result;
        }

        #endregion
    }

}
