/*
 * Builds and launches device actions: command lists, file transfers, state reads and the
 * composites that chain them, each run through CommunicationManager against a serial number and,
 * when asked, a given WijiCom link. A single instance caches the active access-point link,
 * switches the current link when a device is loaded, and points the shared simple waiting box at
 * each launched action. It works out which firmware upgrade to offer a device and runs the upgrade
 * in a modal staged progress dialog, optionally from a background thread. As a state listener it
 * saves a recent good configuration path when a firmware update starts, so the dialog can offer to
 * restore it afterwards. When actions finish, it copies the reported device states into the
 * matching CDevice objects on the main form's thread.
 */
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using static com.zalrenex.welrilio.view.Forms.SpecificControls.VProgress;
using com.zalrenex.binary;
using com.zalrenex.Encryption;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.objects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view
{
    public partial class CommunicationServices : IStateChangeListener
    {
        /// <summary>
        /// The single instance is built when the class is first used, so the listener registrations
        /// made in the private constructor happen exactly once.
        /// </summary>
        private static CommunicationServices _instance = new CommunicationServices();
        /// <summary>
        /// Cached access-point link. getCurrentAccessPoint checks it on each call and replaces it
        /// whenever it is null or no longer active.
        /// </summary>
        private WijiCom _currentAccessPoint;

        public static CommunicationServices getInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Set both on the inner command list and on the outer composite returned by
        /// GetAction_RestoreReadWrite.
        /// </summary>
        public static readonly string TAG_RestoreReadWrite = "RestoreReadWrite";
        /// <summary>
        /// Used as the name of every SetBridgeBoxParams action and as its tag when all changed
        /// files are written.
        /// </summary>
        public static readonly string TAG_SetBridgeBoxParams = "SetParams";
        /// <summary>
        /// Tag used instead of TAG_SetBridgeBoxParams when the write is limited to an explicit list
        /// of files (infiles not null).
        /// </summary>
        public static readonly string TAG_SetBridgeBoxParamsPartial = "SetParamsPartial";

        /// <summary>
        /// Registers this instance for state changes, and the shared simple waiting box for both
        /// progress and state changes, so that box follows every action launched through
        /// CommunicationManager.
        /// </summary>
        private CommunicationServices()
        {
            CommunicationManager.Instance.addStateChangeListener(this);
            CommunicationManager.Instance.addProgressChangeListener(ControllerServices.getInstance().GetSimpleWaitingBox());
            CommunicationManager.Instance.addStateChangeListener(ControllerServices.getInstance().GetSimpleWaitingBox());
        }

        /// <summary>
        /// A cached link that is still active is returned at once. Otherwise the first active link
        /// whose access-point serial is recognised as an access point replaces it.
        /// </summary>
        public WijiCom getCurrentAccessPoint()
        {
            if (_currentAccessPoint == null || !_currentAccessPoint.IsActive)
            {
                foreach (WijiCom com in WijiManager.Instance.getCommunications())
                {
                    if (com.IsActive && DeviceInformations.isAccessPoint(com.GetCurrentAccessPointState().SerialNumber))
                    {
                        _currentAccessPoint = com;
                        break;
                    }
                }
                // When the scan finds no candidate, the old inactive link would still be cached,
                // so it is cleared and null is returned.
                if (_currentAccessPoint != null && !_currentAccessPoint.IsActive)
                    _currentAccessPoint = null;
            }
            return _currentAccessPoint;
        }

        /// <summary>
        /// Returns null when no active access-point link can be found.
        /// </summary>
        public string getCurrentAccessPointSn()
        {
            WijiCom com = getCurrentAccessPoint();
            if (com != null)
                return com.getAccessPointSn();
            return null;
        }

        /// <summary>
        /// Same test as the scan in getCurrentAccessPoint, but it leaves the cached link untouched.
        /// </summary>
        public bool hasAccessPoint()
        {
            foreach (WijiCom com in WijiManager.Instance.getCommunications())
            {
                if (com.IsActive && DeviceInformations.isAccessPoint(com.GetCurrentAccessPointState().SerialNumber))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The result may be null or inactive; in that case the next getCurrentAccessPoint call
        /// scans for another link.
        /// </summary>
        public WijiCom setCurrentAccessPoint(string sn)
        {
            _currentAccessPoint = CommunicationManager.Instance.getWijiComFromSerialNumber(sn);
            return _currentAccessPoint;
        }

        //BridgeBoxOnly
        public void LoadDevice()
        {
            // The caller's current link is remembered only when it differs from the access point.
            // The access point is then made current for the firmware check and the sensor choice.
            // When both are the same, curCom is nulled so there is nothing to restore at the end.
            var curCom = CommunicationManager.Instance.getCurrentWijiCom();
            if (curCom == getCurrentAccessPoint())
                curCom = null;
            else
                CommunicationManager.Instance.setCurrentWijiCom(getCurrentAccessPoint());
            // The access point's firmware is checked first. AskUpdateFirmware may open its upgrade
            // dialog modally before the sensor choice is shown.
            AskUpdateFirmware(getCurrentAccessPoint().GetCurrentAccessPointState());
            // A non-empty choice loads that sensor and closes the other open devices; the earlier
            // link is then not restored, because the chosen device owns the current link from then
            // on.
            string fromLaunchChoice = LaunchChoiceSensor();
            if (fromLaunchChoice != null && fromLaunchChoice.Length > 0)
            {
                LoadDevice(fromLaunchChoice, true);
                return;
            }
            if (curCom != null)
                CommunicationManager.Instance.setCurrentWijiCom(curCom);

        }

        /// <summary>
        /// Loads one device and starts its connection sequence on the current link. With
        /// removeOther, all other open devices are closed first. Any exception ends the load
        /// without reaching the caller.
        /// </summary>
        public void LoadDevice(String sn, bool removeOther)
        {
            try
            {
                bool fromLocalAp = false;
                // Each leading "//" pair is stripped, and any such prefix marks the device as
                // reached through the local access point. For example "//AB12" becomes "AB12" with
                // fromLocalAp true, and "////AB12" gives the same result.
                while (sn.StartsWith("//"))
                {
                    sn = sn.Substring(2);
                    fromLocalAp = true;
                }
                if (removeOther)
                { ControllerServices.getInstance().clearOpenDevices(true); };
                // The serial leaves the available list before getDevice(sn, true) returns the
                // device object that is configured below.
                ControllerServices.getInstance().removeAvailableDevice(sn);
                CDevice device = ControllerServices.getInstance().getDevice(sn, true);
                device.setShowOnlyAfterDeviceLoaded(true);
                device.getDeviceModel().setOrigin(fromLocalAp ? DeviceOrigin.LocalAccessPoint : DeviceOrigin.RF);
                device.setWillReloadConfig();
                // For a local access point, the device's own link (looked up by serial) becomes
                // current. Otherwise the existing link is kept, and only when there is none does
                // the access-point link take its place.
                if (fromLocalAp)
                    CommunicationManager.Instance.setCurrentWijiCom(sn);
                if (CommunicationManager.Instance.getCurrentWijiCom() == null)
                    CommunicationManager.Instance.setCurrentWijiCom(getCurrentAccessPoint());
                if (CommunicationManager.Instance.getCurrentWijiCom() != null)
                {
                    // Any command still running on the link is cancelled before the connection
                    // sequence is queued. The stay-connected time is taken from the settings.
                    CommunicationManager.Instance.getCurrentWijiCom().CancelCurrentCommand();
                    CommunicationManager.Instance.getCurrentWijiCom().StayConnectedTime = Settings.Instance.StayConnectedToBridgeBox;
                }
                // The device becomes a state listener so that it receives the results of the
                // actions launched for it.
                CommunicationManager.Instance.addStateChangeListener(device);
                CompositeActionParameters parameters = new CompositeActionParameters();
                // After a cancelled or failed login, the passwords stored under the serial and
                // under the link's interface name are both removed before connecting again.
                if (DevicePasswordManager.IsLoginCanceled(sn) || DevicePasswordManager.IsLoginError(sn))
                {
                    DevicePasswordManager.RemovePassword(sn);
                    DevicePasswordManager.RemovePassword(CommunicationManager.Instance.getCurrentWijiCom().CommunicationInterface.ToString());
                }
                // Connection sequence, in order: full state read, first-load configuration read,
                // EPMF file read, a stall test for bridge boxes only, then a date set with a small
                // allowed difference.
                parameters.setTag("connect1").setName("connect to " + sn);
                parameters.addActionParameters(GetAction_ReadState());
                parameters.addActionParameters(GetAction_GetWijiBoxParams(true));
                parameters.addActionParameters(GetAction_ReadEpmf());
                if (DeviceInformations.isBridgeBox(sn))
                    parameters.addActionParameters(TestV3Stalled.instance);
                parameters.addActionParameters(SetDate.instanceSmallDiff);
                LaunchAction(parameters, sn);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// May return null or an empty string; LoadDevice treats both as no choice.
        /// </summary>
        protected string LaunchChoiceSensor()
        {
            return ControllerServices.getInstance().GetSensorChoice().ChooseSensor();
        }

        public IActionParameters GetAction_Activate4DI()
        {
            return new Activate4DI().setName("Activate4DI");
        }

        /// <summary>
        /// Returns null for a null device. Otherwise it nests state, info file and configuration
        /// reads (not first-load) ahead of the data files, then a date set and the stall test. The
        /// data files are the main ones when main is set and the auxiliary ones otherwise, limited
        /// to the small data types.
        /// </summary>
        public CompositeActionParameters getRetrieveDataAction(IJIDevice device, bool main)
        {
            if (device != null)
            {
                var parameters1 = new CompositeActionParameters(
                    GetAction_ReadState(),
                    GetAction_ReadInfos(),
                    GetAction_GetWijiBoxParams(false)
                );
                CompositeActionParameters parameters = new CompositeActionParameters(
                    parameters1,
                    GetAction_RetrieveDataFiles(device, main, !main,true),
                    GetAction_SetDate(),
                    TestV3Stalled.instance
                );
                if (parameters != null)
                    parameters.setName("GetMeasures");
                return parameters;
            }
            return null;
        }

        /// <summary>
        /// V3 devices get a path pattern for GetFile, and every other device falls through to the
        /// RetrieveFiles form. The pattern is "?_*" for both kinds, "a_*" for auxiliary only and
        /// "m_*" for main only. When smallDataTypes is false, the pattern becomes "m_echo*"
        /// whatever main and aux say.
        /// </summary>
        public IActionParameters GetAction_RetrieveDataFiles(IJIDevice dev, bool main, bool aux, bool? smallDataTypes)
        {
            if (DeviceInformations.isV3(dev.getDeviceId()))
            {
                IActionParameters returnParameters = null;
                string typesToFilter = "?_*";
                if (aux && !main)
                    typesToFilter = "a_*";
                else if (!aux && main)
                    typesToFilter = "m_*";
                if (smallDataTypes != null && !smallDataTypes.Value)
                    typesToFilter = "m_echo*";
                string filter = "/DATA/" + typesToFilter;
                string basefilter = "/DATA/" + typesToFilter + ".bin";
                // Below firmware revision 19, files live in a folder per device and the pattern
                // has no ".bin". For example, id X with aux only gives "/DATA/X/a_*", while
                // revision 19 or above gives "/DATA/a_*.bin".
                if (dev.getDeviceState().getFirmwareRevision() < 19)
                {
                    filter = "/DATA/" + dev.getDeviceId() + "/" + typesToFilter;
                }
                else
                {
                    filter = filter + ".bin";
                }
                String[] overFilters = null;
                // For small data types, the two echo name fragments are passed as GetFile's second
                // argument, next to the path patterns.
                if (smallDataTypes != null && smallDataTypes.Value)
                {
                    overFilters = new string[] { "_echo.bin", "_echo_" };
                }
                // Revision 0 satisfies the below-19 test, so it gets the folder pattern. The flat
                // ".bin" pattern is then added as a second path, so both layouts are requested.
                if (dev.getDeviceState().getFirmwareRevision() == 0)
                    returnParameters = new GetFile(new string[] { filter, basefilter }, overFilters, false).setName("GetMeasures");
                else
                    returnParameters = new GetFile(new string[] { filter }, overFilters, false).setName("GetMeasures");

                // The "echo" tag marks a samples-only retrieval, the same as in
                // getRetrieveDataFiles.
                if (smallDataTypes != null && !smallDataTypes.Value)
                    returnParameters.setTag("echo");
                return returnParameters;
            }
            // Non-V3 devices never request diagnostics from this path.
            return getRetrieveDataFiles(main, aux, smallDataTypes, false);
        }

        /// <summary>
        /// Data files of the other devices, chosen by the language: main gives the measure files,
        /// aux the auxiliary ones. smallDataTypes true keeps the small data types (no echo samples),
        /// false only the echo samples, null everything.
        /// </summary>
        private IActionParameters getRetrieveDataFiles(bool main, bool aux, bool? smallDataTypes, bool retrieveDiag)
        {
            // Measure is added before Auxiliary. With main and aux both false, the type array is
            // empty.
            List<DataFileTypes> fileTypes = new List<DataFileTypes>();
            if (main)
                fileTypes.Add(DataFileTypes.Measure);
            if (aux)
                fileTypes.Add(DataFileTypes.Auxiliary);
            List<DataTypes> dataTypes = null;
            if (smallDataTypes != null)
            {
                dataTypes = new List<DataTypes>();
                if (smallDataTypes.Value)
                {
                    // Null entries in FilesTypeInfos.smallDataTypes are skipped, so only concrete
                    // types reach the filter.
                    foreach (DataTypes? type in FilesTypeInfos.smallDataTypes)
                        if (type != null)
                            dataTypes.Add(type.Value);
                }
                else
                    dataTypes.Add(DataTypes.SAMPLE);
            }
            // The FilesTypeInfos name argument is null. The data-type array stays null when
            // smallDataTypes is null.
            IActionParameters returnParameters = new RetrieveFiles(new FilesTypeInfos(null, fileTypes.ToArray(), dataTypes == null ? null : dataTypes.ToArray()), false, retrieveDiag).setName("GetMeasures");
            if (smallDataTypes != null && !smallDataTypes.Value)
                returnParameters.setTag("echo");
            return returnParameters;
        }

        /// <summary>
        /// When there is no current link, or it is inactive, the first active link is made current
        /// if its access-point serial starts with "IJT" and its language has a GetSettings command.
        /// The result is then whether the current link has an access-point state.
        /// </summary>
        public bool IsWijiConnected()
        {
            if (CommunicationManager.Instance.getCurrentWijiCom() == null || !CommunicationManager.Instance.getCurrentWijiCom().IsActive)
            {
                foreach (WijiCom com in WijiManager.Instance.getCommunications())
                {
                    if (com.IsActive && com.GetCurrentAccessPointState() != null
                        && com.GetCurrentAccessPointState().SerialNumber.StartsWith("IJT")
                        && com.GetCurrentAccessPointState().Language != null && com.GetCurrentAccessPointState().Language.getCommand(Commands.GetSettings) != null)
                    {
                        CommunicationManager.Instance.setCurrentWijiCom(com);
                        break;
                    }
                }
                // Only a missing link returns false here. An inactive current link is kept when no
                // candidate is found, and the answer then depends only on its state.
                if (CommunicationManager.Instance.getCurrentWijiCom() == null)
                    return false;
            }
            return CommunicationManager.Instance.getCurrentWijiCom().GetCurrentAccessPointState() != null;
        }

        /// <summary>
        /// Sends SetInvalidVoltageLevelMin with "VMIN" and then "SAFEMODE", twice over, each
        /// followed by an empty command. It then sends a start, a stop and a delay command with a
        /// 2500 timeout. The outer composite puts a file-system Initialize in front when format is
        /// set and ends with a Reset (timeout 500). The state is read again afterwards.
        /// </summary>
        public IActionParameters GetAction_RestoreReadWrite(bool format)
        {
            IActionParameters restPart = new SendCommands(
                new WijiCommand(Commands.SetInvalidVoltageLevelMin, "VMIN"), new WijiCommand(""),
                new WijiCommand(Commands.SetInvalidVoltageLevelMin, "SAFEMODE"), new WijiCommand(""),

                new WijiCommand(Commands.SetInvalidVoltageLevelMin, "VMIN"), new WijiCommand(""),
                new WijiCommand(Commands.SetInvalidVoltageLevelMin, "SAFEMODE"), new WijiCommand(""),
                new WijiCommand(Commands.StartDevice), new WijiCommand(""),
                new WijiCommand(Commands.StopDevice), new WijiCommand(""),
                new WijiCommand("delay 2000", 2500, true))
            .setTag(TAG_RestoreReadWrite);
            IActionParameters res = format ? new CompositeActionParameters(false, true, Initialize.instanceFileSystem, restPart, new SendCommands(new WijiCommand(Commands.Reset, 500, true)))
                : new CompositeActionParameters(false, true, restPart, new SendCommands(new WijiCommand(Commands.Reset, 500, true)));
            res.setTag(TAG_RestoreReadWrite).setRetreiveState(true);
            return res;
        }

        /// <summary>
        /// Sends "EXTP_BAD" twice, each followed by the delay command, then a Reset. The state is
        /// read again once the sequence ends.
        /// </summary>
        public IActionParameters GetAction_RestoreExtBat()
        {
            SendCommands res = new SendCommands(
                new WijiCommand(Commands.SetInvalidVoltageLevelMin, "EXTP_BAD"), new WijiCommand("delay 2000", 2500, true),
                new WijiCommand(Commands.SetInvalidVoltageLevelMin, "EXTP_BAD"), new WijiCommand("delay 2000", 2500, true),
                new WijiCommand(Commands.Reset, 500, true));
            res.setRetreiveState(true);
            return res;
        }

        /// <summary>
        /// Shared instance, so the tag and name checks in listeners see the same object each time.
        /// </summary>
        public GetSensorState GetAction_ReadState()
        {
            return GetSensorState.full;
        }

        /// <summary>
        /// Both results are shared static instances chosen by the flag.
        /// </summary>
        public TestHomeRider GetAction_TestHomeRider(bool isTest)
        {
            if (isTest)
                return TestHomeRider.testInstance;
            else
                return TestHomeRider.dataInstance;
        }

        public GetFile GetAction_ReadFiles(string[] files)
        {
            return new GetFile(files, false);
        }

        public SendFile GetAction_SendFiles(string fileName, byte[] content)
        {
            return new SendFile(fileName, content);
        }

        public SendCommands GetAction_SendCommands(string commands)
        {
            return new SendCommands(commands);
        }

        /// <summary>
        /// Bridge boxes use the shared StopDevice restart or stop instance. Other devices get a
        /// composite: the Rec command, then, when starting, deletion of all measure files. A
        /// partial state read and the simple V2 configuration read follow. Both forms are named
        /// "RecOn" or "RecOff".
        /// </summary>
        public IActionParameters GetAction_Rec(bool rec, string sn)
        {
            if (DeviceInformations.isBridgeBox(sn))
                return (rec ? StopDevice.DoRestart : StopDevice.DoStop).setName("Rec" + (rec ? "On" : "Off"));
            else
            {
                CompositeActionParameters parameters = new CompositeActionParameters();
                parameters.addActionParameters(new SendCommands(new WijiCommand(Commands.Rec, rec)));
                if (rec)
                    parameters.addActionParameters(new DeleteFiles(FilesTypeInfos.AllMeasures, false, false));
                parameters.addActionParameters(new GetSensorState(true, false, false, false, true, false, false));
                parameters.addActionParameters(V3GetConfig.instanceV2Simple);
                return parameters.setName("Rec" + (rec ? "On" : "Off"));
            }
        }

        public SendCommands GetAction_SendCommands(string[] commands, int[] timeouts, bool[] waitSharps)
        {
            return new SendCommands(commands, timeouts, waitSharps);
        }

        /// <summary>
        /// Picks the quick or full shared Initialize instance. With reloadParams, a composite
        /// tagged with sensor runs it, followed by a full state read, the info file and a
        /// first-load configuration read. Without it, the shared instance itself receives the tag.
        /// </summary>
        public IActionParameters GetAction_Format(bool reloadParams, string sensor, bool quick)
        {
            IActionParameters res = (quick) ? Initialize.instanceQuick : Initialize.instance;
            if (reloadParams)
            {
                CompositeActionParameters parameters = new CompositeActionParameters();
                parameters.setTag(sensor);
                parameters.addActionParameters(res);
                parameters.addActionParameters(GetSensorState.full);
                parameters.addActionParameters(GetAction_ReadInfos());
                parameters.addActionParameters(GetAction_GetWijiBoxParams(true));
                return parameters;
            }
            res.setTag(sensor);
            return res;
        }

        /// <summary>
        /// Ten console commands run in order: schedulers and processes are stopped, /var, /data and
        /// /log are emptied, and the scanner, processes and cron are started again.
        /// </summary>
        public IActionParameters GetAction_Reinit(string sensor)
        {
            return new SendCommands(
                new string[] { "cron --stop", "process --wait", "process --suspend", "scanner stop", "rm /var/*", "rm /data/*", "rm /log/*", "scanner start", "process --resume", "cron --start" },
                new int[] { 500, 5000, 500, 5000, 5000, 5000, 500, 500 },
                new bool[] { true });
        }

        /// <summary>
        /// The name "updateFirmware" is what StateChanged matches to record the configuration
        /// before an update.
        /// </summary>
        public SendFirmwareFile GetAction_UpdateFirmware(FirmwareInfo firmware, bool full)
        {
            return (SendFirmwareFile)new SendFirmwareFile(firmware, full).setName("updateFirmware");
        }

        /// <summary>
        /// Shared info-file reader, also used in the connection and retrieval composites.
        /// </summary>
        public GetFile GetAction_ReadInfos()
        {
            return GetFile.getInfoFile;
        }

        public GetEpmfFile GetAction_ReadEpmf()
        {
            return new GetEpmfFile(); 
        }

        /// <summary>
        /// firstLoad selects the first-load instance; every other call shares the plain instance.
        /// </summary>
        public V3GetConfig GetAction_GetWijiBoxParameters(bool firstLoad)
        {
            if (!firstLoad)
                return V3GetConfig.instance;
            return V3GetConfig.instanceFirstLoad;
        }

        /// <summary>
        /// Same result as GetAction_GetWijiBoxParameters.
        /// </summary>
        public V3GetConfig GetAction_GetWijiBoxParams(bool firstLoad)
        {
            return GetAction_GetWijiBoxParameters(firstLoad);
        }

        /// <summary>
        /// Every character except digits and '+' is removed, so "+1 (23) 4" becomes "+1234". A null
        /// number stays null and concatenates as empty text, giving "modem sms-test ".
        /// </summary>
        public IActionParameters GetAction_WijiBoxSendSmsTest(String phoneNumber)
        {
            String safeNumber = phoneNumber == null ? null : Regex.Replace(phoneNumber, "[^0-9+]", "");
            return new SendModemCommands(new string[] { "modem sms-test " + safeNumber }, new int[] { 5000 }, new bool[] { true, true }, null).setTag("TestSms");
        }

        /// <summary>
        /// Devices with a UI version above 0 get the SMS script. Otherwise generations above 1 get
        /// the retrieve script. Both are rewritten by updateCommandToSend. The timer script is sent
        /// unchanged, and each case waits up to 40000.
        /// </summary>
        public IActionParameters GetAction_WijiBoxTestRetrieve(IJIDevice model)
        {
            String command = "sh /SCRIPTS/timer.sh";
            if (model.getUiVersion() > 0)
                command = model.updateCommandToSend("sh /SYSTEM/send-sms.sh");
            else if (model.getDeviceGeneration() > 1)
            { command = model.updateCommandToSend("sh /SYSTEM/retrieve.sh"); }
            return GetAction_WijiBoxTestRetrieve(command, 40000);
        }

        /// <summary>
        /// The command text is split into WijiCommands by WijiCommand.getWijiCommands and sent as
        /// modem commands tagged "TestRetrieve".
        /// </summary>
        public IActionParameters GetAction_WijiBoxTestRetrieve(String command, int timeout)
        {
            return new SendModemCommands(WijiCommand.getWijiCommands(command, true, -1, timeout, 0).ToArray()).setTag("TestRetrieve");
        }

        /// <summary>
        /// One GetModemDiag modem command, with "[reg" passed as its last argument; the action is
        /// named "ModemDiag".
        /// </summary>
        public IActionParameters GetAction_GetWijiBoxModemDiag()
        {
            return new SendModemCommands(new WijiCommand(Commands.GetModemDiag, null, 1500, 10, 3000, true, new string[] { "[reg" })).setName("ModemDiag");
        }

        /// <summary>
        /// "rf traffic" followed by two empty commands, named and tagged "GetSensors".
        /// </summary>
        public IActionParameters GetAction_GetWijiBoxVisibleSensors()
        {
            return new SendCommands(new string[] { "rf traffic", "", "" }, new int[] { -15000, 500, 500 }, new bool[] { false, true }).setName("GetSensors").setTag("GetSensors");
        }

        public IActionParameters GetAction_WijiBoxDeleteSMS(CDevice bb)
        {
            string filter = "/SMS/*";
            string filter2 = "/TMP/*.blk";
            if (bb.getDeviceModel().getDeviceState().getFirmwareRevision() >= 19)
            { filter = "/TMP/*.sms"; }
            IActionParameters returnParameters = new SendCommands(new WijiCommand(Commands.RemoteDelete, filter, 1000, true),
                new WijiCommand(Commands.RemoteDelete, filter2, 1000, true)).setName("DeleteSMS").setTag("DeleteSMS");
            returnParameters.setRetreiveState(true);
            return returnParameters;
        }

        public IActionParameters GetAction_WijiBoxEmptySMSAndData(CDevice bb)
        {
            // A null box yields no action, so callers must handle null.
            if (bb == null) return null;


            string filter = "/SMS/*";
            string filter2 = "/TMP/*.blk";
            string filter3 = "/TMP/*.lrwn";
            string filter4 = "/DATA/" + bb.getDeviceId() + "/a_*";
            if (bb.getDeviceModel().getDeviceState().getFirmwareRevision() >= 19)
            {
                filter = "/TMP/*.sms";
                filter4 = "/DATA/a_*";
            }
            // Deletion order: auxiliary data, .blk, .lrwn and SMS files in /TMP, everything in
            // /TRASH, then the .bak logs. The state is read again at the end.
            IActionParameters returnParameters = new SendCommands(new WijiCommand(Commands.RemoteDelete, filter4, 1000, true),
                new WijiCommand(Commands.RemoteDelete, filter2, 1000, true),
                new WijiCommand(Commands.RemoteDelete, filter3, 1000, true),
                new WijiCommand(Commands.RemoteDelete, filter, 1000, true),
                new WijiCommand(Commands.RemoteDelete, "/TRASH/*", 1000, true),
                new WijiCommand(Commands.RemoteDelete, "/LOG/*.bak", 1000, true)).setName("EmptySMSAndData").setTag("EmptySMSAndData");
            returnParameters.setRetreiveState(true);
            return returnParameters;
        }

        /// <summary>
        /// A full write: no file list, so the post commands and the reset settings described in the
        /// four-argument overload apply.
        /// </summary>
        public BaseSendFile GetAction_SetWijiBoxParams(bool force, IJIDevice device)
        {
            return GetAction_SetWijiBoxParams(force, device, null, true);
        }

        /// <summary>
        /// Limited to the files named by the capabilities. apply becomes the createZip argument.
        /// </summary>
        public BaseSendFile GetAction_WijiBoxUpdateUs(USCapabilities _params, bool apply)
        {
            return GetAction_SetWijiBoxParams(false, _params.getDevice(), _params.getFilesToUpdate(), apply);
        }

        /**
         * @param force true si on n'a pas  besoin de regarder les fichiers qui ont chang, on sauvegardera tout
         */
        public BaseSendFile GetAction_SetWijiBoxParams(bool force, IJIDevice model, String[] infiles, bool createZip)
        {
            // willUzip is passed unchanged as SetBridgeBoxParams' last argument. forples becomes
            // its fourth argument and is set later from a trailing "reset" or from the forceReset
            // setting.
            bool willUzip = createZip;
            bool forples = false;

            MemoryFile[] changedFiles;
            if (force)
                changedFiles = model.getCurrentParams().toFiles();
            else
            {
                // Without force, only the files the model reports as changed are sent. Their names
                // are logged in TemplateReadingInfo: the list size is taken first, one entry is
                // added per file, and all entries from that index are grouped under a header. For
                // example, with 5 existing entries and 3 changed files, entries 5 to 7 form the
                // group.
                changedFiles = model.changedFiles();
                if (changedFiles.Length != 0)
                {
                    int groupCount = TemplateReadingInfo.LIST.Count;
                    foreach (MemoryFile f in changedFiles)
                    {
                        TemplateReadingInfo.AddInfo("Diff Files", f.getFullName(), f.getFullName());
                    }
                    TemplateReadingInfo.GroupFrom(groupCount, 0, TemplateReadingInfo.AddInfo("SetParams Diff Files", "", "Files differents"));

                }
            }
            // With a file list, only changed files whose absolute name equals an entry (invariant
            // culture, case-insensitive) are kept, in their original order. Listed names that did
            // not change are not added. When every file matches, the original array is kept.
            if (infiles != null && changedFiles.Length != 0)
            {
                List<MemoryFile> found = new List<MemoryFile>();
                for (int i = 0; i < changedFiles.Length; i++)
                {
                    bool isOk = false;
                    for (int j = 0; j < infiles.Length && !isOk; j++)
                    {
                        if (infiles[j].Equals(changedFiles[i].getAbsoluteName(), StringComparison.InvariantCultureIgnoreCase))
                            isOk = true;
                    }
                    if (isOk)
                        found.Add(changedFiles[i]);
                }
                if (found.Count != changedFiles.Length)
                    changedFiles = found.ToArray();
            }

            // Nothing to write returns null instead of an action.
            if (changedFiles.Length == 0)
                return null;

            // Names and contents are taken from what GetFilesToWrite returns, not from the
            // selection above.
            changedFiles = CryptoUtilities.GetFilesToWrite(changedFiles, model, true);
            String[] filenames = new String[changedFiles.Length];
            byte[][] contents = new byte[changedFiles.Length][];
            for (int j = 0; j < changedFiles.Length; j++)
            {
                filenames[j] = changedFiles[j].getAbsoluteName();
                contents[j] = changedFiles[j].getContent();
            }

            String[] postCommands = null;
            // For templated parameters, the model can return post commands and a list of files to
            // delete. A trailing "reset" command is blanked and replaced by the forples flag, so
            // {"a","reset"} becomes {"a",""} with forples true.
            if (model.getCurrentParams().isTemplated())
            {
                List<string> todeletepostfiles = new List<string>();
                postCommands = model.getCommandsToDoAfterFilesChange(filenames, contents, todeletepostfiles, true);
                if (postCommands != null && postCommands.Length > 0 && postCommands[postCommands.Length-1] == "reset")
                {
                    postCommands[postCommands.Length - 1] = "";
                    forples = true;
                }
                // Files to delete are appended after the written files with empty contents. For
                // example, 2 files plus 1 deletion give 3 names, the last with a 0-byte content.
                if (todeletepostfiles.Count > 0)
                {
                    String[] filenamesnew = new String[filenames.Length + todeletepostfiles.Count];
                    byte[][] contentsnew = new byte[contents.Length + todeletepostfiles.Count][];

                    System.Array.Copy(filenames, filenamesnew, filenames.Length);
                    System.Array.Copy(contents, contentsnew, contents.Length);
                    for (int i = 0; i < todeletepostfiles.Count; i++)
                    {
                        filenamesnew[i + filenames.Length] = todeletepostfiles[i];
                        contentsnew[i + contents.Length] = new byte[0];
                    }
                    filenames = filenamesnew;
                    contents = contentsnew;
                }
            }
            // For a forced-off model, every name, including the appended deletions, is mapped
            // through fileNameToSend.
            if (model.getIsForcedOff())
            {
                for (int i = 0; i < filenames.Length; i++)
                {
                    filenames[i] = model.fileNameToSend(filenames[i]);
                }
            }

            // Only full writes, and only when the noSoftReset setting is not "1", get the
            // peripheral shutdown and the startup script. These two commands go ahead of any model
            // post commands: {"x"} becomes {"periph --off --disable","sh /system/startup.sh","x"}.
            if (infiles == null && Settings.Instance.getConfigValue("noSoftReset") != "1")
            {
                if (postCommands == null || postCommands.Length == 0)
                    postCommands = new string[] { "periph --off --disable", "sh /system/startup.sh" };
                else
                {
                    String[] postCommands2 = new String[postCommands.Length + 2];
                    Array.ConstrainedCopy(postCommands, 0, postCommands2, 2, postCommands.Length);
                    postCommands2[0] = "periph --off --disable";
                    postCommands2[1] = "sh /system/startup.sh";
                    postCommands = postCommands2;
                }
            }

            // The forceReset setting forces the reset flag for full writes only; partial writes
            // ignore it.
            if (infiles == null && Settings.Instance.getConfigValue("forceReset") == "1")
                forples = true;


            // The tag separates partial writes (TAG_SetBridgeBoxParamsPartial) from full ones. The
            // name is TAG_SetBridgeBoxParams either way.
            BaseSendFile actionToLaunch = (BaseSendFile)new SetBridgeBoxParams(filenames, contents, postCommands, forples, willUzip).setName(TAG_SetBridgeBoxParams).setTag(infiles != null ? TAG_SetBridgeBoxParamsPartial : TAG_SetBridgeBoxParams);
            // Non-V3 devices also read their state again after the write.
            if (!DeviceInformations.isV3(model.getDeviceId()))
                actionToLaunch.setRetreiveState(true);

            return actionToLaunch;

        }

        /// <summary>
        /// Uses the active device's id and firmware revision. Returns null when no device is
        /// active.
        /// </summary>
        public DeleteFiles LaunchDeleteMeasuresAction(bool deleteFrames, bool main, bool aux)
        {
            CDevice dev = ControllerServices.getInstance().getActiveDevice();
            if (dev != null)
                return LaunchDeleteMeasuresAction(dev.getDeviceId(), dev.getDeviceModel().getDeviceState().getFirmwareRevision(), deleteFrames, main, aux);
            return null;
        }
        /// <summary>
        /// Deletes the measure files of a device: main the measure files, aux the auxiliary ones.
        /// V3 devices take the same data folder patterns as the retrieval (a per-device folder
        /// below firmware 19); the others the data files their language names, the saved frames
        /// too with deleteFrames.
        /// </summary>
        public DeleteFiles LaunchDeleteMeasuresAction(string deviceId, decimal firmwareRevision, bool deleteFrames, bool main, bool aux)
        {
            DeleteFiles res;
            if (DeviceInformations.isV3(deviceId))
            {
                // Same pattern choice as retrieval: "?_*" for both kinds, "a_*" for aux only,
                // "m_*" for main only.
                string typesToFilter = "?_*";
                if (aux && !main)
                    typesToFilter = "a_*";
                else if (!aux && main)
                    typesToFilter = "m_*";
                // For example, aux only at revision 12 with id X gives "/DATA/X/a_*", and at
                // revision 19 gives "/DATA/a_*.bin".
                string filter = firmwareRevision < 19 ? "/DATA/" + deviceId + "/" + typesToFilter : "/DATA/" + typesToFilter + ".bin";
                res = new DeleteFiles(null, true, true, filter);
            }
            else
            {
                // Main and aux together map to DataFileTypes.Empty, main alone to Measure, and
                // anything else to Auxiliary, so both flags false also gives Auxiliary.
                DataFileTypes fileType = main && aux ? DataFileTypes.Empty : (main ? DataFileTypes.Measure : DataFileTypes.Auxiliary);
                res = new DeleteFiles(new FilesTypeInfos(deleteFrames ? FileNames.All : FileNames.Current, fileType, DataTypes.ALL), false, true);
            }
            res.setName("DeleteMeasures");
            return res;
        }

        /// <summary>
        /// Each plain name is passed as a filter together with its DEVUT.SysPath form; the SysPath
        /// pair appears twice.
        /// </summary>
        public DeleteFiles GetAction_DeleteFilter()
        {
            return new DeleteFiles(null, false, true, "echo", "fakeecho", DEVUT.SysPath("echo"), DEVUT.SysPath("fakeecho"), DEVUT.SysPath("echo"), DEVUT.SysPath("fakeecho"));
        }


        /// <summary>
        /// For a V3 active device, echo files are removed with one RemoteDelete of
        /// /DATA/m_echo*.bin (timeout 5000), and that action is left unnamed. Other devices get a
        /// frames DeleteFiles named "DeleteFrames".
        /// </summary>
        public IActionParameters LaunchDeleteFramesAction()
        {
            if (DeviceInformations.isV3(ControllerServices.getInstance().getActiveDeviceSn()))
                return new SendCommands(new WijiCommand(Commands.RemoteDelete, "/DATA/m_echo*.bin", 5000, true));
            return new DeleteFiles(FilesTypeInfos.Frames, false, true).setName("DeleteFrames");
        }

        public GetEcho GetAction_GetEcho(IUsCapabilities usInfos, bool autoPower)
        {
            // isRadar is false when there are no capabilities, so it is never null here.
            bool? isRadar = usInfos != null && usInfos.isRadar();
            String usFileName = usInfos != null ? usInfos.getUsFileName() : null;
            // Without an ultrasound file name, a shared instance is used: auto power first, then
            // radar, then the plain one. With a file name, a new GetEcho carries the name, the
            // radar flag and the auto-power flag.
            if (usFileName == null)
            {
                if (autoPower)
                    return GetEcho.instanceAutoPower;
                if (isRadar == true)
                    return GetEcho.instanceRadar;
                return GetEcho.instance;
            }
            else
                return new GetEcho(isRadar, usFileName, autoPower);
        }

        /// <summary>
        /// StateChanged compares against GetSensorState.date, so state results from this date read
        /// are never copied into the device.
        /// </summary>
        public GetSensorState GetAction_GetDate()
        {
            return (GetSensorState)GetSensorState.date.setName("GetDate");
        }

        public SetDate GetAction_SetDate()
        {
            return SetDate.instance;
        }

        /// <summary>
        /// Writes the ultrasound files with apply false, then takes an echo, both in one composite
        /// named "SetParamsAndGetEcho".
        /// </summary>
        public CompositeActionParameters GetAction_WriteParamsActionAndGetEcho(IUsCapabilities usCap,
                 bool echoFilter, bool autoPower)
        {
            CompositeActionParameters returned = new CompositeActionParameters();
            returned.setName("SetParamsAndGetEcho");
            returned.addActionParameters(LaunchWriteUsParamsAction(usCap, echoFilter, false));
            returned.addActionParameters(GetAction_GetEcho(usCap, autoPower));
            return returned;
        }

        /// <summary>
        /// Maps each value to a power step: -20 or above gives 2, below -70 gives -1, and below
        /// -100 gives -4. Values in between get a null entry, so the output lines up with the
        /// input. For example, {-10, -50, -80, -120} gives {2, null, -1, -4}.
        /// </summary>
        public SetRFPower[] GetAction_BridgeBoxUpdateSensorsRfPower(float[] rfValues)
        {
            List<SetRFPower> returned = new List<SetRFPower>();
            for (int i = 0; i < rfValues.Length; i++)
            {
                int power = 0;
                if (rfValues[i] >= -20)
                    power = 2;
                else if (rfValues[i] < -70)
                    power = -1;
                if (rfValues[i] < -100)
                    power = -4;
                if (power != 0)
                    returned.Add(new SetRFPower(power, true));
                else
                    returned.Add(null);
            }
            return returned.ToArray();
        }

        /// <summary>
        /// Only a USCapabilities object with a device produces an action; any other case returns
        /// null. apply is passed on as the createZip argument.
        /// </summary>
        public IActionParameters LaunchWriteUsParamsAction(IUsCapabilities usCap, bool echoFilter, bool apply)
        {
            IJIDevice jd = usCap.getDevice();
            if (jd != null)
            {
                if (usCap is USCapabilities)
                    return GetAction_WijiBoxUpdateUs((USCapabilities)usCap, apply);                    
            }
            return null;
        }
        
        /// <summary>
        /// Puts a parameter write in front of the action when the model has changed files, and
        /// returns the action alone otherwise. A null doSave writes every changed file. An empty
        /// doSave skips the write.
        /// </summary>
        public IActionParameters GetActionWithSaveIfNeeded(IJIDevice model, IActionParameters action, String[] doSave)
        {
            MemoryFile[] changedFiles = model.changedFiles();
            if (changedFiles == null || changedFiles.Length == 0)
            {
                return action;
            }
            String[] filesToWrite = null;
            bool forceAll = false;
            bool cleanOtherFiles = false;

            if (doSave != null)
            {
                if (doSave.Length == 0)
                    return action;

                List<string> finalFiles = new List<string>();
                List<MemoryFile> finalMemories = new List<MemoryFile>();
                // Keeps the changed files named in doSave (ordinal, case-insensitive) and records
                // their names.
                foreach (MemoryFile f in changedFiles)
                {
                    foreach (string s in doSave)
                    {
                        if (f.getAbsoluteName().Equals(s, StringComparison.OrdinalIgnoreCase))
                        {
                            finalMemories.Add(f);
                            finalFiles.Add(s);
                            break;
                        }
                    }
                }
                // The createZip argument is true only when at least one named file matched a
                // changed file.
                cleanOtherFiles = finalFiles.Count > 0;
                // A /TMP/ name in doSave that did not change is still added to the write list and
                // sets forceAll. Because forceAll is reassigned for each /TMP/ entry, it ends with
                // the result of the last one.
                foreach (string s in doSave)
                {
                    if (s.StartsWith("/TMP/", StringComparison.OrdinalIgnoreCase))
                    {
                        bool yes = false;
                        foreach (MemoryFile f in changedFiles)
                        {
                            if (f.getAbsoluteName().Equals(s, StringComparison.OrdinalIgnoreCase))
                            {
                                yes = true;
                                break;
                            }
                        }
                        forceAll = !yes;
                        if (!yes)
                        {
                            finalFiles.Add(s);
                        }
                    }
                }
                changedFiles = finalMemories.ToArray();
                filesToWrite = finalFiles.ToArray();
            }
            // When nothing matched and no /TMP/ name was added, the action runs alone.
            if (filesToWrite != null && filesToWrite.Length == 0)
                return action;

            // The composite takes the action's name and tag, so the waiting-box title and the
            // listeners that match names and tags see it as the original action.
            Object tag = action.getTag();
            CompositeActionParameters cp = new CompositeActionParameters(
                                          (doSave == null) ? getInstance().GetAction_SetWijiBoxParams(false, model)
                                          : getInstance().GetAction_SetWijiBoxParams(forceAll, model, filesToWrite, cleanOtherFiles),
                                          action
                                  );
            cp.setName(action.getName()).setTag(tag);
            return cp;
        }

        /// <summary>
        /// Returns the firmware to offer, or null when there is none or the state is null. isSensor
        /// covers level sensors and data loggers and is only tested when the type is not an access
        /// point.
        /// </summary>
        public FirmwareInfo getFirmwareUpgrade(IFirmwareState state, bool testAutoUpdateMinMax)
        {
            FirmwareInfo fw = null;
            if (state != null)
            {
                bool isSensor = false;
                bool isAccessPoint = false;
                bool isBridgeBox = false;

                if (state.DeviceType != null)
                {
                    isAccessPoint = DeviceInformations.isAccessPoint(state.DeviceType);
                    if (!isAccessPoint)
                    {
                        isSensor = DeviceInformations.isLevelSensor(state.DeviceType)
                          || DeviceInformations.isDataLogger(state.DeviceType);
                        if (!isSensor)
                            isBridgeBox = DeviceInformations.isBridgeBox(state.DeviceType);
                    }
                }
                String sn = null;
                if (state is IState)
                    sn = ((IState)state).SerialNumber;
                else if (state is IJIDeviceState)
                    sn = ((IJIDeviceState)state).SerialNumber;


                // A device on software type 1, with type-2 firmware available, may switch types.
                // Access points take it directly. Other devices take it only when the current
                // access point already runs type 2, and sensors then also need revision 6 or
                // above.
                if (state.FirmwareSoftwareType == 1)
                {
                    if (ControllerServices.getInstance().getApplication().getFirmwareList().hasFirmwareSoftware(state, 2))
                    {
                        if (state.DeviceType != null && DeviceInformations.isAccessPoint(state.DeviceType))
                            fw = ControllerServices.getInstance().getApplication().getFirmwareList().getFirmware(state, 2, -1, testAutoUpdateMinMax);
                        else if(getCurrentAccessPoint().GetCurrentAccessPointState().FirmwareSoftwareType==2)
                        {
                            if (!isSensor || state.FirmwareRevision >= 6 )
                                fw = ControllerServices.getInstance().getApplication().getFirmwareList().getFirmware(state, 2, -1, testAutoUpdateMinMax);

                        }
                    }
                }
                // Only this fallback lookup discards a result equal to the current revision.
                if (fw == null)
                {
                    fw = ControllerServices.getInstance().getApplication().getFirmwareList().getFirmware(state, testAutoUpdateMinMax);
                    if (fw != null && fw.FirmwareRevision == state.FirmwareRevision)
                        fw = null;
                }
                // Further rules for sensors, tested in order, so the first matching range wins. A
                // type-1 sensor below 7 offered type 2 at 10 or above is re-queried with arguments
                // 2, 2. For type 2, the next three branches handle revisions below 6, below 11 and
                // below 18.
                if (fw!=null && isSensor)
                {
                    if (fw.FirmwareSoftwareType == 2 && fw.FirmwareRevision >= 10 && state.FirmwareSoftwareType == 1 && state.FirmwareRevision < 7)
                    {
                        if (state.FirmwareSoftwareType == 1 && state.FirmwareRevision < 7)
                            fw = ControllerServices.getInstance().getApplication().getFirmwareList().getFirmware(state, 2, 2, testAutoUpdateMinMax);
                    }
                    else if (state.FirmwareSoftwareType == 2 && fw.FirmwareSoftwareType == 2 && fw.FirmwareRevision >= 8 && state.FirmwareRevision < 6)
                    {
                        fw = ControllerServices.getInstance().getApplication().getFirmwareList().getFirmware(state, 2, 7, testAutoUpdateMinMax);
                        if (fw != null && (fw.FirmwareRevision == state.FirmwareRevision || fw.FirmwareRevision < 6))
                            fw = null;
                    }
                    else if (state.FirmwareSoftwareType == 2 && fw.FirmwareSoftwareType == 2 && fw.FirmwareRevision >= 16 && state.FirmwareRevision < 11)
                    {
                        fw = ControllerServices.getInstance().getApplication().getFirmwareList().getFirmware(state, 2, 11, testAutoUpdateMinMax);
                        if (fw != null && (fw.FirmwareRevision == state.FirmwareRevision || fw.FirmwareRevision < 11))
                            fw = null;
                    }
                    else if (state.FirmwareSoftwareType == 2 && fw.FirmwareSoftwareType == 2 && fw.FirmwareRevision > 18 && state.FirmwareRevision < 18)
                    {
                        fw = null;
                    }
                    else if (state.FirmwareSoftwareType == 1)
                    {
                        if (fw.FirmwareSoftwareType == 2)
                        {
                            fw = ControllerServices.getInstance().getApplication().getFirmwareList().getFirmware(state, 2, 2, testAutoUpdateMinMax);
                        }
                    }
                }
            }
            return fw;
        }

        /// <summary>
        /// Returns false at once when no upgrade applies. Otherwise the dialog runs on a background
        /// thread while the caller polls every 100 ms. The poll stops when the thread ends or the
        /// shared holder's Value becomes non-null, and the holder's Key is returned.
        /// </summary>
        public bool AskUpdateFirmwareAsync(IFirmwareState state)
        {
            FirmwareInfo fw = getFirmwareUpgrade(state, true);
            if (fw != null)
            {
                Doublet<bool, String> result = new Doublet<bool, string>();
                Thread th = new Thread(new ParameterizedThreadStart(AskUpdateFirmwareThread));
                th.IsBackground = true;
                th.Name = "AskUpdateFirmwareAsync";
                th.Start(new Object[] { state, fw, result });
                while (th.IsAlive)
                {
                    Thread.Sleep(100);
                    if (result.Value != null)
                        break;
                }
                return result.Key;
            }
            else
                return false;
        }

        /// <summary>
        /// Unpacks the array in the order built by AskUpdateFirmwareAsync: state, firmware, result
        /// holder.
        /// </summary>
        protected void AskUpdateFirmwareThread(Object o)
        {
            IFirmwareState state = ((Object[])o)[0] as IFirmwareState;
            FirmwareInfo fw = ((Object[])o)[1] as FirmwareInfo;
            Doublet<bool, String> result = ((Object[])o)[2] as Doublet<bool, String>;
            AskUpdateFirmware(state, fw, result);
        }

        /// <summary>
        /// No result holder is passed, so the dialog path creates its own.
        /// </summary>
        public bool AskUpdateFirmware(IFirmwareState state, bool testAutoUpdateMinMax)
        {
            return AskUpdateFirmware(state, getFirmwareUpgrade(state, testAutoUpdateMinMax), null);
        }

        /// <summary>
        /// Runs the check with testAutoUpdateMinMax set.
        /// </summary>
        public bool AskUpdateFirmware(IFirmwareState state)
        {
            return AskUpdateFirmware(state, true);
        }

        /// <summary>
        /// Off the main form's thread, the call is re-run there through Invoke and its bool is
        /// returned. A null firmware or state returns false without a dialog.
        /// </summary>
        public bool AskUpdateFirmware(IFirmwareState state, FirmwareInfo firmware, Doublet<bool, String> asyncResult)
        {
            if (ViewServices.getMainForm().InvokeRequired)
            {
                return (Boolean)ViewServices.getMainForm().Invoke(new Fun<IFirmwareState, FirmwareInfo, Doublet<bool, String>, bool>(this.AskUpdateFirmware), state, firmware, asyncResult);
            }
            else
            {
                if (firmware != null && state != null)
                {
                    // A local holder is created when none is given, so its Key can be returned
                    // after the dialog closes.
                    if (asyncResult == null)
                        asyncResult = new Doublet<bool, string>();
                    bool isSensor = false;
                    bool isAccessPoint = false;
                    bool isBridgeBox = false;
                    bool isBridgeBoxIsAccessPoint = false;
                    string sn = null;

                    if (state == null)
                        return false;
                    // A device counts as a bridge box only when it is neither an access point, a
                    // level sensor nor a data logger.
                    if (state.DeviceType != null)
                    {
                        isAccessPoint = DeviceInformations.isAccessPoint(state.DeviceType);
                        if (!isAccessPoint)
                        {
                            if (!DeviceInformations.isLevelSensor(state.DeviceType)
                              && !DeviceInformations.isDataLogger(state.DeviceType))
                                isBridgeBox = DeviceInformations.isBridgeBox(state.DeviceType);
                        }
                    }
                    if (state is IState)
                        sn = ((IState)state).SerialNumber;
                    else if (state is IJIDeviceState)
                        sn = ((IJIDeviceState)state).SerialNumber;

                    String messageForButton = String.Empty;
                    if (isBridgeBox)
                        messageForButton = TranslationManager.Default.t("Base_AskUpdateFirmware_QuestionBridgeBox");
                    else if (isAccessPoint)
                        messageForButton = TranslationManager.Default.t("Base_AskUpdateFirmware_QuestionAccessPoint");
                    else
                        messageForButton = TranslationManager.Default.t("Base_AskUpdateFirmware_QuestionSensor");
                    // The bridge box is also the access point when the best link's access-point
                    // serial equals its own. This shortens the announced wait by one.
                    if (isBridgeBox)
                    {
                        com.zalrenex.wijilib.WijiCom wijicom = CommunicationManager.Instance.getBestWijiCom(sn);
                        isBridgeBoxIsAccessPoint = wijicom != null && wijicom.getAccessPointSn() == sn;
                    }

                    // Both versions use "0.00" with the invariant culture, so 12 gives "12.00".
                    // When the software types differ, each is prefixed with its type, for example
                    // "2-12.00" against "1-6.00".
                    String pDistVersion = firmware.FirmwareRevision.ToString("0.00", CultureInfo.InvariantCulture);
                    String pCurVersion = state.FirmwareRevision.ToString("0.00", CultureInfo.InvariantCulture);

                    if (state.FirmwareSoftwareType != firmware.FirmwareSoftwareType)
                    {
                        pDistVersion = firmware.FirmwareSoftwareType + "-" + pDistVersion;
                        pCurVersion = state.FirmwareSoftwareType + "-" + pCurVersion;
                    }
                    messageForButton =
                            "<div style='margin:10px;background-color:#FEFEFE'>"
                            + "<div style='font-weight:bold'>" + messageForButton + " : v" + pDistVersion + "</div>"
                            + "<div>" + String.Format(TranslationManager.Default.t("AskUpdateFirmware_Infos_CurrentVersion"), pCurVersion) + "</div>"
                            + "<div>";

                    // The meta information is optional. When present, its major texts become list
                    // items, and its before and after commands for the current revision become
                    // extra stages with translated labels.
                    FirmwareList.FirmwareMetaInfo majorInfo = ControllerServices.getInstance().getApplication().getFirmwareList().getMetaInfoForUpgrade(state, firmware);

                    if (majorInfo != null && majorInfo.getMajorTexts(false).Count > 0)
                    {
                        messageForButton += "<div>" + TranslationManager.Default.t("AskUpdateFirmware_Infos_newsTitle") + "</div>"
                            + "<div style='margin:10px; padding: 10px;border:1px dotted black'>"
                            + "<ul style='margin:0px;padding:0px'>";
                        foreach (string s in majorInfo.getMajorTexts(true))
                        {
                            messageForButton += "<li>" + s + "</li>";
                        }
                        messageForButton += "</ul></div>";
                    }

                    IActionParameters afterAction = null;
                    String afterActionText = "";

                    IActionParameters beforeAction = null;
                    String beforeActionText = "";


                    if (majorInfo != null)
                    {
                        String command = majorInfo.getBeforeAction(state.FirmwareRevision);
                        if (command != null)
                            beforeAction = new SendCommands(command);
                        beforeActionText = majorInfo.translate("before");
                    }
                    if (majorInfo != null)
                    {
                        String command = majorInfo.getAfterAction(state.FirmwareRevision);
                        if (command != null)
                            afterAction = new SendCommands(command);
                        afterActionText = majorInfo.translate("after");
                    }

                    IActionParameters updateFirmwareAction = GetAction_UpdateFirmware(firmware, true);
                    IActionParameters stopRecAction = GetAction_Rec(false, sn);
                    IActionParameters startRecAction = GetAction_Rec(true, sn);
                    GetSensorState getVersionAction = GetSensorState.version;

                    List<ProgressInfos> infos = new List<ProgressInfos>();
                    // The device reconfigured and stopped or restarted afterwards is the active
                    // device, unless the update targets an access point.
                    CDevice deviceToReAffect = isAccessPoint ? null : ControllerServices.getInstance().getActiveDevice();
                    int wait = 0;

                    // The announced wait is 600 for a bridge box (599 when it is the access
                    // point), 180 for an access point and 240 otherwise. The before and after
                    // countdowns are added on top. The total is divided by 60 and rounded for
                    // display, so 599 shows 10 and 180 shows 3.
                    if (isBridgeBox)
                        wait = 600 + (isBridgeBoxIsAccessPoint ? -1 : 0);
                    else if (isAccessPoint)
                        wait = 180;
                    else
                        wait = 240;

                    // The version check comes first. Its end hook can finish the sequence when the
                    // device already reports the target firmware.
                    infos.Add(new ProgressInfos(getVersionAction, null, false, new AskUpdateFirmwareOnVerifyVersion(firmware)).addElement(TranslationManager.Default.t("AskUpdateFirmware_Stages_Verify"), false, false, "*"));
                    if (deviceToReAffect != null && !deviceToReAffect.getDeviceModel().getIsForcedOff())
                        infos.Add(new ProgressInfos(stopRecAction, null, false, null).addElement(TranslationManager.Default.t("AskUpdateFirmware_Stages_StopMeasurements"), false, false, "*"));

                    if (beforeAction != null)
                    {
                        ProgressInfos addBefore = new ProgressInfos(beforeAction, null, false, null)
                            .addElement(beforeActionText, true, false, "*");
                        infos.Add(addBefore);
                        wait += addBefore.getElements()[0].getCountDownValue();
                    }
                    // The firmware stage has five elements keyed by step-name patterns: prepare,
                    // send, send retry, the upgrade wait after "reset", and its retry after
                    // "reset2".
                    infos.Add(new ProgressInfos(updateFirmwareAction, null, false, null)
                           .addElement(TranslationManager.Default.t("AskUpdateFirmware_Stages_PrepareDevice"), false, true, "verifyVersion", "formatFirmware")
                           .addElement(TranslationManager.Default.t("AskUpdateFirmware_Stages_SendFirmware"), false, false, "ask*", "send*")
                           .addElement(TranslationManager.Default.t("AskUpdateFirmware_Stages_SendFirmwareRetry"), false, true, "ask*", "send*")
                           .addElement(TranslationManager.Default.t("AskUpdateFirmware_Stages_WaitDeviceIsUpgrading"), true, false, "reset")
                           .addElement(TranslationManager.Default.t("AskUpdateFirmware_Stages_WaitDeviceIsUpgradingRetry"), true, true, "reset2"));
                    if (afterAction != null)
                    {
                        ProgressInfos addAfter = new ProgressInfos(afterAction, null, false, null)
                            .addElement(afterActionText, true, false, "*");
                        infos.Add(addAfter);
                        wait += addAfter.getElements()[0].getCountDownValue();
                    }
                    // Reconfiguration is added only when the active device is the one being
                    // upgraded and is not a loaded device. It uses an action getter built for the
                    // target revision instead of a fixed action.
                    if (deviceToReAffect != null && deviceToReAffect.getDeviceId() == sn && !deviceToReAffect.isLoadedDevice())
                    {
                        infos.Add(new ProgressInfos(null, new ActionParametersForFirmware(deviceToReAffect, firmware.FirmwareRevision).getActionParametersGetter(), false, null)
                           .addElement(TranslationManager.Default.t("AskUpdateFirmware_Stages_ReconfigureDevice"), false, false, "*"));
                    }
                    if (deviceToReAffect != null && !deviceToReAffect.getDeviceModel().getIsForcedOff())
                        infos.Add(new ProgressInfos(startRecAction, null, false, null).addElement(TranslationManager.Default.t("AskUpdateFirmware_Stages_RestartMeasurements"), false, false, "*"));

                    String messageAfterFinished = TranslationManager.Default.t("AskUpdateFirmware_Success");
                    messageForButton += "<div style='padding-top:10px' >" + String.Format(TranslationManager.Default.t("AskUpdateFirmware_Infos_time"), Math.Round((double)wait / 60.0)) + "</div>";
                    // The format warning appears when there is no meta information or its
                    // FormatTime is above 0.
                    if (majorInfo == null || majorInfo.FormatTime > 0)
                    {
                        messageForButton += "<div style='padding-top:20px' color='red'>" + TranslationManager.Default.t("AskUpdateFirmware_Infos_Format") + "</div>";
                    }
                    String buttonText = TranslationManager.Default.t("AskUpdateFirmware_LaunchButton");

                    // When a bridge box state has less free memory than the firmware size plus 200
                    // KiB, an error is shown and the button text becomes null. For example, a
                    // 1,000,000-byte firmware needs 1,204,800 bytes free.
                    if (state is IJIDeviceState && firmware != null && firmware.GetFirmwareContent() != null)
                    {
                        BridgeBoxState ws = ((IJIDeviceState)state).getWijiState() as BridgeBoxState;
                        if (ws != null && ws.FreeMemory<(firmware.GetFirmwareContent().Length + 1024*200))
                        {
                            messageForButton += "<div style='padding-top:20px;font:bold' color='red'>" + TranslationManager.Default.getTranslation("upgrade.diskfree.error") + "</div>" +
                                "<div style='padding-right:20px'>" + TranslationManager.Default.getTranslation("upgrade.diskfree.advice").Replace("\n","<br />") + "</div>";
                            buttonText = null;
                        }
                    }




                    // The dialog is modal, so the code below runs only after it closes. It is
                    // given the holder whose Key is returned.
                    new VProgress().setValues(sn, TranslationManager.Default.t("AskUpdateFirmware_Title"), messageForButton,
                         buttonText, messageAfterFinished, infos).setAsyncResult(asyncResult).ShowDialog(ViewServices.getMainForm());

                    // Falls back to looking the device up by serial when the active device has
                    // another name.
                    CDevice db = ControllerServices.getInstance().getActiveDevice();
                    if(db==null || db.getDeviceName()!=sn)
                    {
                        db=ControllerServices.getInstance().getDevice(sn,false);
                    }
                    if (db != null && db.getDeviceModel() != null)
                    {
                        // A device with fewer than two loaded files can restore a configuration.
                        // This applies when an upgrade.txt for the serial passes the one-day
                        // cutoff and the path it holds exists. StateChanged writes that file when
                        // the update starts.
                        if (db.getDeviceModel().getLoadedFiles().Count < 2)
                        {    
                            if (SavedFilesManager.DEFAULT.hasFile("upgrade.txt", sn,DateTime.Now.AddDays(-1)))
                            {
                                String cfg = SavedFilesManager.DEFAULT.readFileText("upgrade.txt", sn);
                                if (!string.IsNullOrEmpty(cfg) && System.IO.File.Exists(cfg))
                                {
                                    if (db != null)
                                    {
                                        IJIDevice dv = DeviceUtilities.ReadDevice(sn, cfg, null, false);
                                        if (dv != null && db != null)
                                        {
                                            // Only after the user agrees is the current
                                            // configuration cleared and refilled from the device
                                            // read from that file.
                                            if(ViewServices.getInstance().AskQuestion(TranslationManager.Default.t("AskUpgradeFirmware_EmptyConfig_Title"),
                                                TranslationManager.Default.t("AskUpgradeFirmware_EmptyConfig_Text")))
                                            {
                                                db.getDeviceModel().getCurrentParams().clearConfiguration(false);
                                                db.getDeviceModel().getCurrentParams().fromFiles(null,dv.getCurrentParams(),false);
                                            }
                                        }
                                    }
                                }
                            }
                            
                        }

                    }

                    // The holder's Key as left by the progress dialog.
                    return asyncResult.Key;
                }


            }
            return false;
        }

        /// <summary>
        /// Takes the firmware as the target state. A returned DeviceState ends the sequence with a
        /// success message once both its revision and its software type reach the target. For
        /// example, target 2/12.00 stops at 2/12.00, while 2/11.00 returns false and the sequence
        /// goes on.
        /// </summary>
        protected class AskUpdateFirmwareOnVerifyVersion : ProgressInfosOnEnd
        {
            protected IFirmwareState waitedVersion;
            public AskUpdateFirmwareOnVerifyVersion(IFirmwareState firmware)
            {
                waitedVersion = firmware;
            }
            public Triplet<bool, String, ProgressInfos> stopOrBranchOnActionEnd(Object result, ProgressInfos action)
            {
                DeviceState ds = result as DeviceState;
                if (ds != null && ds.FirmwareRevision >= waitedVersion.FirmwareRevision && ((DeviceState)result).FirmwareSoftwareType >= waitedVersion.FirmwareSoftwareType)
                {
                    return new Triplet<bool, String, ProgressInfos>(true,
                            "<div color=green style='font-weight:bold;background-color:#FEFEFE' >Firmware was sucessfully updated </div>", null);
                }
                return new Triplet<bool, String, ProgressInfos>(false, null, null);
            }
        }

        /// <summary>
        /// Targets the active device's serial.
        /// </summary>
        public void LaunchAction(IActionParameters action)
        {
            LaunchAction(action, ControllerServices.getInstance().getActiveDeviceSn());
        }

        /// <summary>
        /// Set after the launch, so this value replaces the type-based close flag that LaunchAction
        /// has just set.
        /// </summary>
        public void LaunchAction(IActionParameters action, bool closeOnFinished)
        {
            LaunchAction(action, ControllerServices.getInstance().getActiveDeviceSn());
            ControllerServices.getInstance().GetSimpleWaitingBox().setCloseOnFinished(closeOnFinished);
        }

        /// <summary>
        /// After launching, the waiting box follows the action. Its title comes from the
        /// translation of "ComActions_Title_" plus the action name, or the bare name when there is
        /// none. For example, "GetMeasures" looks up "ComActions_Title_GetMeasures". The box closes
        /// by itself only for GetEcho and composite actions.
        /// </summary>
        public void LaunchAction(IActionParameters action, String sensorName)
        {
            CommunicationManager.Instance.launchAction(sensorName, action);
            ControllerServices.getInstance().GetSimpleWaitingBox().setAction(action);
            ControllerServices.getInstance().GetSimpleWaitingBox().setTitle(StringManager.getTranslation("ComActions_Title_" + action.getName()) ?? action.getName());
            ControllerServices.getInstance().GetSimpleWaitingBox().setCloseOnFinished((action is GetEcho || action is CompositeActionParameters));
        }

        /// <summary>
        /// Same as the two-argument overload, but the waiting box is updated only when asked.
        /// </summary>
        public void LaunchAction(IActionParameters action, String sensorName, bool useSimpleWaitingBox)
        {
            CommunicationManager.Instance.launchAction(sensorName, action);
            if (useSimpleWaitingBox)
            {
                ControllerServices.getInstance().GetSimpleWaitingBox().setAction(action);
                ControllerServices.getInstance().GetSimpleWaitingBox().setTitle(StringManager.getTranslation("ComActions_Title_" + action.getName()) ?? action.getName());
                ControllerServices.getInstance().GetSimpleWaitingBox().setCloseOnFinished((action is GetEcho || action is CompositeActionParameters));
            }
        }

        /// <summary>
        /// Launches through the given link, and updates the waiting box only when asked.
        /// </summary>
        public void LaunchAction(IActionParameters action, String sensorName, bool useSimpleWaitingBox, WijiCom wijicom)
        {
            CommunicationManager.Instance.launchAction(sensorName, action, wijicom);
            if (useSimpleWaitingBox)
            {
                ControllerServices.getInstance().GetSimpleWaitingBox().setAction(action);
                ControllerServices.getInstance().GetSimpleWaitingBox().setTitle(StringManager.getTranslation("ComActions_Title_" + action.getName()) ?? action.getName());
                ControllerServices.getInstance().GetSimpleWaitingBox().setCloseOnFinished((action is GetEcho || action is CompositeActionParameters));
            }
        }

        /// <summary>
        /// Launches through the given link and always updates the waiting box.
        /// </summary>
        public void LaunchAction(IActionParameters action, String sensorName, WijiCom wijicom)
        {
            CommunicationManager.Instance.launchAction(sensorName, action, wijicom);
            ControllerServices.getInstance().GetSimpleWaitingBox().setAction(action);
            ControllerServices.getInstance().GetSimpleWaitingBox().setTitle(StringManager.getTranslation("ComActions_Title_" + action.getName()) ?? action.getName());
            ControllerServices.getInstance().GetSimpleWaitingBox().setCloseOnFinished((action is GetEcho || action is CompositeActionParameters));
        }

        /// <summary>
        /// Serial of the device whose "updateFirmware" action last reached state 15. A repeated
        /// notification for the same device saves nothing again, and any state above 15 clears it.
        /// </summary>
        public static String _updateFirmwareSn = null;

        /// <summary>
        /// On the first state-15 notification of an "updateFirmware" action for a device, the path
        /// of its last good configuration file is stored as upgrade.txt. This happens only when no
        /// upgrade.txt within a day exists and a good file passes the same one-day cutoff. Errors
        /// in this bookkeeping are ignored.
        /// </summary>
        public void StateChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object result)
        {
            try
            {
                if((int)state>=15 && action.getName()=="updateFirmware")
                {
                    if((int)state==15 && sensor!=null && sensor.SensorName!=_updateFirmwareSn )
                    {
                        _updateFirmwareSn = sensor.SensorName;
                        if (!SavedFilesManager.DEFAULT.hasFile("upgrade.txt", _updateFirmwareSn, DateTime.Now.AddDays(-1)))
                        {
                            ConfigFileInfo ci = SavedFilesManager.DEFAULT.getLastGoodConfigFile(_updateFirmwareSn, DateTime.Now.AddDays(-1));
                            if ( ci!= null)
                            {
                                SavedFilesManager.DEFAULT.saveFile("upgrade.txt", ci.getFilePath(), _updateFirmwareSn);
                            }
                        }
                    }
                    else if((int)state>15)
                        _updateFirmwareSn=null;
                }
            }
            catch(Exception)
            {

            }
            // Only Finished events are moved to the main form's thread. The method then runs again
            // there, so the bookkeeping above also runs twice for them.
            if (ViewServices.getMainForm().InvokeRequired && state == ActionState.Finished)
            {
                ViewServices.getMainForm().Invoke(new Act<WijiCom, ISensorLinkInfo, IActionParameters, ActionState, object>(this.StateChanged), com, sensor, action, state, result);
            }
            else
            {
                try
                {
                    if (state == ActionState.Finished)
                    {
                        // Results of state reads, except the date read, are DeviceState objects.
                        // When the inner state is an RF state, it is copied into the device with
                        // that serial, together with the read-only flag and, for bridge boxes,
                        // SafeMode as the error-stopped flag.
                        if (action is GetSensorState && action != GetSensorState.date)
                        {
                            DeviceState ds = (DeviceState)result;
                            if (ds.InnerState is BaseRFState)
                            {
                                CDevice fd = ControllerServices.getInstance().getDevice(ds.SerialNumber, false);
                                if (fd != null)
                                {
                                    fd.getDeviceModel().getDeviceState().fromWijilibState(ds.InnerState);
                                    CDeviceState.Instance.updateProperties();
                                    fd.setIsReadOnlyFs(ds.InnerState.IsReadOnly);
                                    if (ds.InnerState is BridgeBoxState)
                                        fd.setIsErrorStopped(((BridgeBoxState)ds.InnerState).SafeMode);
                                    fd.refreshStateView();
                                }
                            }
                        }
                        else if (sensor != null
                            && sensor is SensorLinkInfo
                            && ((SensorLinkInfo)sensor).CurrentState != null)
                        {
                            BaseState ds = ((SensorLinkInfo)sensor).CurrentState.InnerState;
                            CDevice fd = ControllerServices.getInstance().getDevice(ds.SerialNumber, false);
                            if (fd != null)
                            {
                                fd.getDeviceModel().getDeviceState().fromWijilibState(ds);
                                CDeviceState.Instance.updateProperties();
                                fd.setIsReadOnlyFs(ds.IsReadOnly);
                                if (ds is BridgeBoxState)
                                    fd.setIsErrorStopped(((BridgeBoxState)ds).SafeMode);
                                else if (ds is BaseSensorState)
                                    fd.getDeviceModel().setIsForcedOff(!((BaseSensorState)ds).IsRecording);
                                fd.refreshStateView();
                            }
                        }
                        else if (sensor == null && com.GetCurrentAccessPointState() is BridgeBoxState)
                        {
                            BaseRFState ds = com.GetCurrentAccessPointState() as BaseRFState;
                            CDevice fd = ControllerServices.getInstance().getDevice(ds.SerialNumber, false);
                            if (fd != null)
                            {
                                fd.getDeviceModel().getDeviceState().fromWijilibState(ds);
                                CDeviceState.Instance.updateProperties();
                                fd.setIsReadOnlyFs(ds.IsReadOnly);
                                if (ds is BridgeBoxState)
                                    fd.setIsErrorStopped(((BridgeBoxState)ds).SafeMode);
                                fd.refreshStateView();
                            }
                        }
                        // Composite results that arrive as an object array are passed, with this
                        // listener, to CommunicationManager.retreatCompositeParametersState.
                        if (action is CompositeActionParameters && result is Object[])
                        {
                            CommunicationManager.retreatCompositeParametersState(com, sensor, action, state, result, this);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors while applying finished states are written to the console and do not
                    // reach the caller.
                    Console.WriteLine("CommunicationServices Error : " + ex.Message + "\n" + ex.StackTrace);
                }
            }
        }
    }
}
