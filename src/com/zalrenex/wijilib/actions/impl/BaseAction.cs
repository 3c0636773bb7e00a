/*
 * Queries a device over the command link held in _wijiCom and builds a DeviceState from its
 * replies, and adds helpers that list directories, read CRCs, list and stop remote processes,
 * reconnect after a command and estimate step durations. GetSensorState first probes the version,
 * which picks the device language. It then sends the configuration, recording, voltage,
 * temperature, clock and directory commands that the flags and the language enable. Each reply is
 * interpreted into two states: a fresh one returned to the caller and a per-sensor cached one that
 * is saved back only when none was cached. getCurrentLanguage resolves the language lazily from
 * that cache, and run clears the language and version flag before each run so nothing carries over
 * between runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using com.zalrenex.wijilib.actions.impl.packet;
using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.objects;

namespace com.zalrenex.wijilib.actions.impl
{
    public abstract partial class BaseAction : ExtendedAction
    {
        /// <summary>
        /// Reset to false by run. While it is false, the version loop in GetSensorState keeps going
        /// until a state is parsed or four attempts are spent.
        /// </summary>
        protected bool _hasDoneVersion = false;

        /// <summary>
        /// Set by setParameters. When it is non-null and getRetreiveState is true, run refreshes
        /// the device state afterwards and getSteps adds a step for it.
        /// </summary>
        protected BaseActionParameters _baseParameters;

        /// <summary>
        /// Cache used by getCurrentLanguage. run clears it so each run resolves the language again.
        /// </summary>
        protected ILanguage _language = null;

        public override void setParameters(IActionParameters parameters)
        {
            // The direct cast throws InvalidCastException for any other parameter type. A null
            // argument leaves the field null, which run and getSteps both check before use.
            _baseParameters = (BaseActionParameters)parameters;
        }

        protected DeviceState GetSensorState(bool rec, bool config, bool vbat, bool temp, bool version, bool dir, bool date)
        {
            // Targets the current _sensorName; a null name is passed through unchanged to the
            // cache lookup and the final store.
            return GetSensorState(_sensorName, rec, config, vbat, temp, version, dir, date);
        }

        /// <summary>
        /// Obtenir l'état du capteur
        /// </summary>
        protected DeviceState GetSensorState(string forSensor, bool rec, bool config, bool vbat, bool temp, bool version, bool dir, bool date)
        {
            string result;
            // state is new on every call and is what the caller gets back; sensorInfos is the
            // cached state for forSensor, or a new one on a cache miss. Every reply below is
            // interpreted into both, so the cache stays in step with the returned state.
            DeviceState state = new DeviceState();
            DeviceState sensorInfos = _wijiCom.getSensorInfoState(forSensor);
            // Records a cache miss. Only in that case is sensorInfos stored at the end; an already
            // cached object is updated in place rather than replaced.
            bool storeInfos = sensorInfos == null;
            if (sensorInfos == null)
            {
                sensorInfos = new DeviceState();
            }

            // Each pass sends an empty line and then the version command, stopping as soon as the
            // fresh state has an InnerState. iSend is incremented per pass and the loop breaks
            // once it exceeds 3, so there are at most four passes; with no replies at all, iSend
            // ends at 4.
            int iSend = 0;
            while ((!_hasDoneVersion || storeInfos || state.InnerState == null))
            {
                // The reply to this empty line is discarded; only the version command's reply
                // below is interpreted.
                _wijiCom.SendAndGetResult("", _wijiCom.ComTimeout, true);
                result = _wijiCom.SendAndGetResult(Consts.COMMAND_VERSION, _wijiCom.ComTimeout, true).ReceivedMessage;
                if (!String.IsNullOrEmpty(result))
                {
                    state.interpretDatas(Consts.COMMAND_VERSION, result);
                    sensorInfos.interpretDatas(Consts.COMMAND_VERSION, result);
                    if (state.InnerState != null) {
                        break;
                    }
                }
                iSend++;
                if (iSend > 3)
                {
                    break;
                }
            }



            // The version reply has just set the language. If that language defines its own
            // version command, it is sent as well; here an empty reply is an error, and the text
            // is parsed under the same version key.
            if (!String.IsNullOrEmpty(sensorInfos.Language.getCommand(Commands.VERSION)))
            {
                result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.VERSION), _wijiCom.ComTimeout, true).ReceivedMessage;
                if (String.IsNullOrEmpty(result))
                {
                    throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_VERSION);
                }
                state.interpretDatas(Consts.COMMAND_VERSION, result);
                sensorInfos.interpretDatas(Consts.COMMAND_VERSION, result);
            }
            // The cached state must have an InnerState by now. Otherwise the error key carries the
            // attempt count, for example the version key followed by "_4" after four silent
            // passes.
            if (sensorInfos.InnerState == null) {
                throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_VERSION + "_" + iSend.ToString());
            }
            // When only the cached state parsed a version, the fresh state is passed to the cached
            // state's setVersionInformations before any later step reads state.SerialNumber or
            // state.FirmwareRevision.
            if (state.InnerState == null) {
                sensorInfos.setVersionInformations(state);
            }

            // Called here and again just before returning. It only ever raises the fresh state's
            // password flag to true from the cached one, never clears it.
            CopyBridgeBoxPasswordProtection(sensorInfos, state);

            if (config)
            {
                // Only V3 serials with firmware below 20 go through ResolveV3Stalled before any
                // configuration command is sent.
                if (DeviceInformations.isV3(state.SerialNumber) && state.FirmwareRevision < 20M) {
                    ResolveV3Stalled();
                }

                if (sensorInfos.Language.getCommand(Commands.CONFIG) != null)
                {
                    result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.CONFIG), _wijiCom.ComTimeout, true).ReceivedMessage;
                    if (!String.IsNullOrEmpty(result))
                    {
                        state.interpretDatas(Consts.COMMAND_CONFIGURATION, result);
                        sensorInfos.interpretDatas(Consts.COMMAND_CONFIGURATION, result);
                    }
                    else
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_CONFIGURATION);
                    }
                }
                // CONFIG2 and CONFIG3 are skipped when the language maps them to the same text as
                // an earlier configuration command, so no command is sent twice. An empty reply to
                // any of them is reported under the first configuration key.
                if (sensorInfos.Language.getCommand(Commands.CONFIG2) != null && sensorInfos.Language.getCommand(Commands.CONFIG) != sensorInfos.Language.getCommand(Commands.CONFIG2))
                {
                    result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.CONFIG2), _wijiCom.ComTimeout, true).ReceivedMessage;
                    if (!String.IsNullOrEmpty(result))
                    {
                        state.interpretDatas(Consts.COMMAND_CONFIGURATION2, result);
                        sensorInfos.interpretDatas(Consts.COMMAND_CONFIGURATION2, result);
                    }
                    else
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_CONFIGURATION);
                    }

                }
                if (sensorInfos.Language.getCommand(Commands.CONFIG3) != null && sensorInfos.Language.getCommand(Commands.CONFIG) != sensorInfos.Language.getCommand(Commands.CONFIG3) && sensorInfos.Language.getCommand(Commands.CONFIG2) != sensorInfos.Language.getCommand(Commands.CONFIG3))
                {
                    result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.CONFIG3), _wijiCom.ComTimeout, true).ReceivedMessage;
                    if (!String.IsNullOrEmpty(result))
                    {
                        state.interpretDatas(Consts.COMMAND_CONFIGURATION3, result);
                        sensorInfos.interpretDatas(Consts.COMMAND_CONFIGURATION3, result);
                    }
                    else
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_CONFIGURATION);
                    }

                }
                // The hardware version reply is parsed under the configuration key, so it feeds
                // the same interpreter as CONFIG.
                if (sensorInfos.Language.getCommand(Commands.HARDWARE_VERSION) != null && sensorInfos.Language.getCommand(Commands.CONFIG) != sensorInfos.Language.getCommand(Commands.HARDWARE_VERSION))
                {
                    result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.HARDWARE_VERSION), _wijiCom.ComTimeout, true).ReceivedMessage;
                    if (!String.IsNullOrEmpty(result))
                    {
                        state.interpretDatas(Consts.COMMAND_CONFIGURATION, result);
                        sensorInfos.interpretDatas(Consts.COMMAND_CONFIGURATION, result);
                    }
                    else
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_CONFIGURATION);
                    }
                }

                // Applies to V3 serials whose language has a version command. HasModem is set
                // separately on each state from its own board infos. Because bb is reused, the
                // password block below runs only when the cached InnerState is a BridgeBoxState.
                if (!String.IsNullOrEmpty(sensorInfos.Language.getCommand(Commands.VERSION)) && DeviceInformations.isV3(state.SerialNumber)) {
                    BridgeBoxState bb = state.InnerState as BridgeBoxState;
                    if (bb != null) {
                        bb.HasModem = state.getBoardInfos().getPeriphIds("modem", null, null).Length > 0;
                    }
                    bb = sensorInfos.InnerState as BridgeBoxState;
                    if (bb != null)
                    {
                        bb.HasModem = sensorInfos.getBoardInfos().getPeriphIds("modem", null, null).Length > 0;
                    }
                    if (bb != null) {
                        // If no password is stored for the serial, the box configuration is
                        // printed. A reply mentioning "wifipassword" removes the stored passwords
                        // for both the serial and _com's text, sends the reset, and marks the box
                        // protected. The resulting flag is then written to the cached state and,
                        // when it is a box, to the fresh one.
                        bool isPasswordProtected = com.zalrenex.DevicePasswordManager.IsPasswordSet(sensorInfos.SerialNumber);
                        if (!isPasswordProtected)
                        {
                            result = _wijiCom.SendAndGetResult(" set -sh=0; cd /userdata/;wijibox_conf print", _wijiCom.ComTimeout, true).ReceivedMessage;
                            if (!String.IsNullOrEmpty(result) && result.Contains("wifipassword"))
                            {
                                com.zalrenex.DevicePasswordManager.RemovePassword(sensorInfos.SerialNumber);
                                com.zalrenex.DevicePasswordManager.RemovePassword(_com.ToString());
                                _wijiCom.Send("wlconf connect reset_ini_conf!", _wijiCom.ComTimeout, false);
                                isPasswordProtected = true;
                            }
                        }
                        bb.IsPasswordProtected = isPasswordProtected;
                        bb = state.InnerState as BridgeBoxState;
                        if (bb != null) {
                            bb.IsPasswordProtected = isPasswordProtected;
                        }
                    }
                }

                if (!String.IsNullOrEmpty(sensorInfos.Language.getCommand(Commands.SSID_PASSWORD)))
                {
                    // The 1 s pause applies only to null or "S-1" names whose firmware is below 8,
                    // or exactly 8 with "S-1" in the revision text. For example, 7.5 pauses, while
                    // 8 with text lacking "S-1" does not.
                    if (_sensorName == null || _sensorName.StartsWith("S-1")) {
                        if (state.FirmwareRevision < 8M || (state.FirmwareRevision == 8M && state.FirmwareRevisionText != null && state.FirmwareRevisionText.Contains("S-1")))
                        {
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.SSID_PASSWORD), _wijiCom.ComTimeout, true).ReceivedMessage;
                    if (!String.IsNullOrEmpty(result))
                    {
                        state.interpretDatas(Consts.COMMAND_WIFI_PASSWORD, result);
                        sensorInfos.interpretDatas(Consts.COMMAND_WIFI_PASSWORD, result);

                        //Si aucun PeriphIds trouver, il por essayer encore
                        if (state.getInputTypes().Length == 0)
                        {
                            // A single retry follows when the first reply yields no input types,
                            // with a 500 ms pause for the same names as above. An empty second
                            // reply leaves both states as they were and does not throw.
                            if (_sensorName == null || _sensorName.StartsWith("S-1"))
                            {
                                System.Threading.Thread.Sleep(500);
                            }

                            result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.SSID_PASSWORD), _wijiCom.ComTimeout, true).ReceivedMessage;
                            if (!String.IsNullOrEmpty(result))
                            {
                                state.interpretDatas(Consts.COMMAND_WIFI_PASSWORD, result);
                                sensorInfos.interpretDatas(Consts.COMMAND_WIFI_PASSWORD, result);
                            }

                        }

                    }
                    else
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_WIFI_PASSWORD);
                    }
                }

                if (!String.IsNullOrEmpty(sensorInfos.Language.getCommand(Commands.FIRMWARE_VERSION_INFOS)))
                {
                    // Uses a fixed 1000 ms timeout instead of ComTimeout, and an empty reply is an
                    // error.
                    result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.FIRMWARE_VERSION_INFOS), 1000, true).ReceivedMessage;
                    if (!String.IsNullOrEmpty(result))
                    {
                        state.interpretDatas(Consts.COMMAND_FIRMWARE_VERSION_INFOS, result);
                        sensorInfos.interpretDatas(Consts.COMMAND_FIRMWARE_VERSION_INFOS, result);
                    }
                    else
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_FIRMWARE_VERSION_INFOS);
                    }
                }


                if (!String.IsNullOrEmpty(sensorInfos.Language.getCommand(Commands.BUILD_VERSION)))
                {
                    // Optional step: an empty reply, or one without "BUILDINFO", is ignored
                    // without error. A matching reply is parsed under the version key.
                    result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.BUILD_VERSION), 1000, true).ReceivedMessage;
                    if (!String.IsNullOrEmpty(result))
                    {
                        if (result.Contains("BUILDINFO"))
                        {
                            state.interpretDatas(Consts.COMMAND_VERSION, result);
                            sensorInfos.interpretDatas(Consts.COMMAND_VERSION, result);
                        }
                    }
                }

                if (!String.IsNullOrEmpty(sensorInfos.Language.getCommand(Commands.BOARD_INFOS)))
                {
                    // Required, with a 3000 ms timeout. The extension blocks below test
                    // peripherals read from the board infos parsed here, so they depend on this
                    // reply.
                    result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.BOARD_INFOS), 3000, true).ReceivedMessage;
                    if (!String.IsNullOrEmpty(result))
                    {
                        state.interpretDatas(Consts.COMMAND_BOARD_INFOS, result);
                        sensorInfos.interpretDatas(Consts.COMMAND_BOARD_INFOS, result);
                    }
                    else
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_BOARD_INFOS);
                    }

                    //Extensions
                    if (DeviceInformations.isBridgeBox(state.DeviceType) && state.FirmwareRevision >= 18.01M)
                    {
                        // Needs a bridge box at firmware 18.01 or above with a "modem" peripheral;
                        // for example, 18.01 with a modem sends the command and 18.00 skips it. An
                        // empty reply throws.
                        if (state.getBoardInfos().getPeriphIds("modem", null, null).Length > 0)
                        {
                            result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.VOLTAGE_EXTENSIONS), 1000, true).ReceivedMessage;
                            if (!String.IsNullOrEmpty(result))
                            {
                                state.interpretDatas(Consts.COMMAND_VALUE, result);
                                sensorInfos.interpretDatas(Consts.COMMAND_VALUE, result);
                            }
                            else
                            {
                                throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_VALUE);
                            }
                        }

                    }

                    //Offsets extensions
                    if (DeviceInformations.isBridgeBox(state.DeviceType) && state.FirmwareRevision >= 20.05M)
                    {
                        // Offsets are read only for bridge boxes at firmware 20.05 or above whose
                        // board infos list an "sht" peripheral.
                        if (state.getBoardInfos().getPeriphIds("sht", null, null).Length > 0)
                        {
                            result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.EXTENSIONS_OFFSETS), 1000, true).ReceivedMessage;
                            if (!String.IsNullOrEmpty(result))
                            {
                                state.interpretDatas(Consts.COMMAND_EXTENSIONS_OFFSETS, result);
                                sensorInfos.interpretDatas(Consts.COMMAND_EXTENSIONS_OFFSETS, result);
                            }
                            else
                            {
                                throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_EXTENSIONS_OFFSETS);
                            }
                        }
                    }

                    //ECO V
                    if (DeviceInformations.isBridgeBox(state.DeviceType) && state.FirmwareRevision >= 21.01M)
                    {
                        if (state.getBoardInfos().getPeriphIds("modem", null, null).Length > 0)
                        {
                            result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.ECOV_COEF), 1000, true).ReceivedMessage;
                            // Optional: an empty reply, or one that contains "ECOVcoefficient", is
                            // ignored without error.
                            if (!String.IsNullOrEmpty(result) && !result.Contains("ECOVcoefficient"))
                            {
                                state.interpretDatas(Consts.COMMAND_ECOV_COEF, result);
                                sensorInfos.interpretDatas(Consts.COMMAND_ECOV_COEF, result);
                            }
                        }
                    }

                    //RTC Offset
                    if (DeviceInformations.isBridgeBox(state.DeviceType) && state.FirmwareRevision >= 21.06M)
                    {
                        if (state.getBoardInfos().getPeriphIds("rtc", null, null).Length > 0)
                        {
                            // RTC is enabled, the offset is read with up to 60 s to wait, then RTC
                            // is disabled. The reply is interpreted under the command text itself
                            // rather than a Consts key, and it is passed on without an emptiness
                            // check.
                            _wijiCom.Send(sensorInfos.Language.getCommand(Commands.RTC_ENABLE, true), 10000, true);
                            string result_RTC_Offset = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.RTC_OFFSET), 60000, true).ReceivedMessage;
                            _wijiCom.Send(sensorInfos.Language.getCommand(Commands.RTC_DISABLE), 1000, true);

                            state.interpretDatas(sensorInfos.Language.getCommand(Commands.RTC_OFFSET), result_RTC_Offset);
                            sensorInfos.interpretDatas(sensorInfos.Language.getCommand(Commands.RTC_OFFSET), result_RTC_Offset);
                        }
                    }

                    // Data loggers below firmware 3 read board infos through the serial-number
                    // command instead. Otherwise, level sensors that are M12 or data loggers query
                    // ISGW: a result number of 1 stores true, any higher number stores false, and
                    // 0 stores nothing.
                    if (DeviceInformations.isDataLogger(state.DeviceType) && state.FirmwareRevision < 3M)
                    {
                        result = _wijiCom.SendAndGetResult(Consts.COMMAND_BOARD_INFOS_SN, 1000, true).ReceivedMessage;
                        if (!String.IsNullOrEmpty(result))
                        {
                            state.interpretDatas(Consts.COMMAND_BOARD_INFOS, result);
                            sensorInfos.interpretDatas(Consts.COMMAND_BOARD_INFOS, result);
                        }
                        else
                        {
                            throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_BOARD_INFOS);
                        }

                    }

                    else if (state.InnerState is LevelSensorState)
                    {
                        if ((DeviceInformations.isLevelSensorM12(state.DeviceType) || DeviceInformations.isDataLogger(state.DeviceType)))
                        {
                            CommandResult cr = _wijiCom.SendAndGetResult(Consts.COMMAND_LEVEL_ISGW, 1000, true, Languages.Wiji.ErrorFileNotFound, Languages.Wiji.Help);
                            if (cr.MessageNumber > 0)
                            {
                                state.InnerState.treatValue(new KeyValuePair<string, object>(Consts.VALUE_ISGW, cr.MessageNumber == 1));
                                sensorInfos.InnerState.treatValue(new KeyValuePair<string, object>(Consts.VALUE_ISGW, cr.MessageNumber == 1));
                            }

                        }
                    }


                }
                // The box's free disk space (BridgeBoxState.FreeMemory), which the firmware update
                // weighs against the firmware's size; its queued SMS (SMSQueueCount, which enables
                // Actions > delete SMS) and its modem diagnosis (the information page, the modem
                // diagnosis window).
                foreach (Commands info in new[] { Commands.GetStorageInfo, Commands.Get_SmsDiag, Commands.GetModemDiag })
                {
                    // Runs only for bridge boxes whose language defines the command, with a 3500
                    // ms timeout. The reply is keyed by the command text, and an empty reply is
                    // skipped rather than treated as an error.
                    if (DeviceInformations.isBridgeBox(state.DeviceType) && !String.IsNullOrEmpty(sensorInfos.Language.getCommand(info)))
                    {
                        result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(info), 3500, true).ReceivedMessage;
                        if (!String.IsNullOrEmpty(result))
                        {
                            state.interpretDatas(sensorInfos.Language.getCommand(info), result);
                            sensorInfos.interpretDatas(sensorInfos.Language.getCommand(info), result);
                        }
                    }
                }
                if (!String.IsNullOrEmpty(sensorInfos.Language.getCommand(Commands.SENSITIVITY)))
                {
                    // Required, with a 4000 ms timeout; an empty reply throws.
                    result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.SENSITIVITY), 4000, true).ReceivedMessage;
                    if (!String.IsNullOrEmpty(result))
                    {
                        state.interpretDatas(Consts.COMMAND_SENSITIVITY, result);
                        sensorInfos.interpretDatas(Consts.COMMAND_SENSITIVITY, result);
                    }
                    else
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_SENSITIVITY);
                    }
                }

                if (!String.IsNullOrEmpty(sensorInfos.Language.getCommand(Commands.ECART_MIN)))
                {
                    // The ECART_MIN command is sent twice, once per value name. Only a null reply
                    // throws; an unparsable flag becomes -1 and an unparsable deviation becomes 0,
                    // and both are pushed straight into each InnerState.
                    result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.ECART_MIN, Consts.VALUE_ENABLEDFLAG), 1000, true).ReceivedMessage;
                    if (result != null)
                    {
                        int? flag = StringUtilities.getIntValue(result.Trim());
                        if (flag == null)
                        {
                            flag = -1;
                        }

                        state.InnerState.treatValue(new KeyValuePair<string, object>(Consts.VALUE_ENABLEDFLAG, flag.Value));
                        sensorInfos.InnerState.treatValue(new KeyValuePair<string, object>(Consts.VALUE_ENABLEDFLAG, flag.Value));
                    }
                    else
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(Consts.VALUE_ENABLEDFLAG);
                    }
                    result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.ECART_MIN, Consts.VALUE_MINIMUMDEVIATION), 1000, true).ReceivedMessage;
                    if (result != null)
                    {
                        int? sensibility = StringUtilities.getIntValue(result.Trim());
                        if (sensibility == null)
                        {
                            sensibility = 0;
                        }
                        state.InnerState.treatValue(new KeyValuePair<string, object>(Consts.VALUE_MINIMUMDEVIATION, sensibility.Value));
                        sensorInfos.InnerState.treatValue(new KeyValuePair<string, object>(Consts.VALUE_MINIMUMDEVIATION, sensibility.Value));
                    }
                    else
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(Languages.Wiji.Eunknown);
                    }
                }



                if (!String.IsNullOrEmpty(sensorInfos.Language.getDataDirectory(forSensor)) && state.InnerState is BridgeBoxState)
                {

                    // The directory name is looked up with the cached serial number, and the same
                    // DirStruct instance is set on both states.
                    DirStruct Dirdata = GetDir(true, sensorInfos.Language.getDataDirectory(sensorInfos.SerialNumber));
                    ((BridgeBoxState)state.InnerState).setDataFilesDirectory(Dirdata);
                    ((BridgeBoxState)sensorInfos.InnerState).setDataFilesDirectory(Dirdata);
                }


                if (!String.IsNullOrEmpty(sensorInfos.Language.getCommand(Commands.APN)))
                {
                    // APN needs a "modem" peripheral and allows up to 30 s. Its reply is parsed
                    // under the board-infos key.
                    if (state.getBoardInfos() != null && state.getBoardInfos().getPeriphIds("modem", null, null).Length > 0)
                    {
                        result = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.APN), 30000, true).ReceivedMessage;
                        if (!String.IsNullOrEmpty(result))
                        {
                            state.interpretDatas(Consts.COMMAND_BOARD_INFOS, result);
                            sensorInfos.interpretDatas(Consts.COMMAND_BOARD_INFOS, result);
                        }
                        else
                        {
                            throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_BOARD_INFOS);
                        }
                    }
                }
                if (!String.IsNullOrEmpty(sensorInfos.Language.getLogFilesName()))
                {
                    // Log files are listed in long form (shortDir false), and the same DirStruct
                    // is shared by both states.
                    DirStruct logDir = GetDir(false, sensorInfos.Language.getLogFilesName());
                    state.setLogFiles(logDir);
                    sensorInfos.setLogFiles(logDir);
                }
            }

            if (rec && state.InnerState is BaseSensorState)
            {
                
                // The recording query expects one of two messages, giving result number 1
                // (recording) or 2 (not recording). Any other outcome throws.
                CommandResult cr = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.RECORDING)
                    , _wijiCom.ComTimeout, true, Languages.Wiji.ErrorFileNotFound, Languages.Wiji.Help);
                // An unmatched reply whose first '/' comes before its first ':' counts as
                // recording; for example "12/03 10:00" has '/' at 2 and ':' at 8. A reply without
                // ':' fails this test.
                if (cr.MessageNumber == 0 && cr.ReceivedMessage.IndexOf('/') >= 0 && cr.ReceivedMessage.IndexOf('/') < cr.ReceivedMessage.IndexOf(':'))
                {
                    //there is no 'arguments' message for brideboxes 16xx.
                    cr.MessageNumber = 1;
                }
                if (cr.MessageNumber == 1 || cr.MessageNumber == 2)
                {
                    ((BaseSensorState)state.InnerState).IsRecording = (cr.MessageNumber == 1);
                    ((BaseSensorState)sensorInfos.InnerState).IsRecording = (cr.MessageNumber == 1);
                }
                else
                {
                    throw _wijiCom.ExceptionFactory.getCommandException(Consts.VALUE_RECORDING);
                }


            }


            // Battery voltage and temperature are read only for first-generation temperature
            // sensors.
            if (vbat && DeviceInformations.isTempSensor(state.SerialNumber) && DeviceInformations.getDeviceGeneration(state.SerialNumber, state) == 1)
            {
                result = _wijiCom.SendAndGetResult(Consts.COMMAND_VOLTAGE, _wijiCom.ComTimeout, true).ReceivedMessage;
                if (!String.IsNullOrEmpty(result))
                {
                    state.interpretDatas(Consts.COMMAND_VOLTAGE, result);
                    sensorInfos.interpretDatas(Consts.COMMAND_VOLTAGE, result);
                }
                else
                {
                    throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_VOLTAGE);
                }

            }
            if (temp && DeviceInformations.isTempSensor(state.SerialNumber) && DeviceInformations.getDeviceGeneration(state.SerialNumber, state) == 1)
            {
                result = _wijiCom.SendAndGetResult(Consts.COMMAND_TEMPERATURE, 1000, true).ReceivedMessage;
                // If the arguments error text is found at an index above 0, the RAM variant is
                // sent with 1500 ms. Either reply is parsed under the RAM key.
                if (result.IndexOf(sensorInfos.Language.getError(ErrorsMessages.Arguments)) > 0)
                {
                    result = _wijiCom.SendAndGetResult(Consts.COMMAND_TEMPERATURE_RAM, 1500, true).ReceivedMessage;
                }
                if (!string.IsNullOrEmpty(result))
                {
                    state.interpretDatas(Consts.COMMAND_TEMPERATURE_RAM, result);
                    sensorInfos.interpretDatas(Consts.COMMAND_TEMPERATURE_RAM, result);
                }
                else
                {
                    throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_TEMPERATURE_RAM);
                }

            }

            if (date && sensorInfos.Language.getCommand(Commands.CLOCK) != null)
            {
                DateTime computerDate = DateTime.Now;

                // Delta mode is chosen when the language defines DELTAHOUR, and it is kept only if
                // the "newtime -l" probe returns result number 1.
                bool isV3DeltaClock = !String.IsNullOrEmpty(sensorInfos.Language.getCommand(Commands.DELTAHOUR));

                if (isV3DeltaClock)
                {
                    // ResolveV3Stalled is called here only when config is false, since the config
                    // branch may already have handled V3 devices.
                    if (!config && DeviceInformations.isV3(state.SerialNumber))
                    {
                        this.ResolveV3Stalled();
                    }

                    CommandResult crNewTime = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.DIRALL, "newtime -l"), 4000, true, "newtime -l", sensorInfos.Language.getError(ErrorsMessages.FileNotFound));
                    if (crNewTime.MessageNumber != 1)
                    {
                        isV3DeltaClock = false;
                    }
                }

                string sClockCommand = sensorInfos.Language.getCommand(Commands.CLOCK);
                if (isV3DeltaClock)
                {
                    sClockCommand = sensorInfos.Language.getCommand(Commands.DELTAHOUR);
                }

                CommandResult cr = _wijiCom.SendAndGetResult(sClockCommand, _wijiCom.ComTimeout, true);

                // Resent once when a result number above 0 comes with an empty message. The
                // interpreter key gets "_delta" in delta mode.
                if (cr.MessageNumber > 0 && String.IsNullOrEmpty(cr.ReceivedMessage))
                {
                    cr = _wijiCom.SendAndGetResult(sClockCommand, _wijiCom.ComTimeout, true);
                }
                if (!String.IsNullOrEmpty(cr.ReceivedMessage))
                {
                    state.interpretDatas(Consts.COMMAND_DATE + (isV3DeltaClock ? "_delta" : ""), cr.ReceivedMessage);
                    sensorInfos.interpretDatas(Consts.COMMAND_DATE + (isV3DeltaClock ? "_delta" : ""), cr.ReceivedMessage);
                    // Stamps the host time at the midpoint of the round trip: sent at 10:00:00.000
                    // with a reply at 10:00:00.400 stores 10:00:00.200. The cache shares the same
                    // value.
                    state.InnerState._computerDate = computerDate.AddMilliseconds((DateTime.Now - computerDate).TotalMilliseconds / 2.0);
                    sensorInfos.InnerState._computerDate = state.InnerState._computerDate;

                    if (sensorInfos.Language.getCommand(Commands.TIMEZONE) != null)
                    {
                        // The timezone reply is interpreted without an emptiness check.
                        cr = _wijiCom.SendAndGetResult(sensorInfos.Language.getCommand(Commands.TIMEZONE), _wijiCom.ComTimeout, true);
                        state.interpretDatas(Consts.COMMAND_TIMEZONE, cr.ReceivedMessage);
                        sensorInfos.interpretDatas(Consts.COMMAND_TIMEZONE, cr.ReceivedMessage);
                    }
                }
                else
                {
                    throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_DATE);
                }
            }

            if (dir)
            {
                // V3 stall handling runs here only when neither config nor date was requested.
                if (!config && !date && DeviceInformations.isV3(state.SerialNumber))
                {
                    this.ResolveV3Stalled();
                }
                DirStruct root = GetDir(false);
                state.interpretDir(root);
                sensorInfos.interpretDir(root);

                // With config on a V3, a "recData" entry at an index above 0 makes the box send
                // the configuration command that sets is_gps_taking_time_off to 0.
                if (DeviceInformations.isV3(state.SerialNumber) && config && root.IndexOfFile("recData") > 0)
                {
                    _wijiCom.SendAndGetResult("wijibox_conf set is_gps_taking_time_off 0", 500, true, 1);
                }
            }

            if (storeInfos)
            {
                // Saved only on a cache miss, so later calls and getCurrentLanguage reuse this
                // object.
                _wijiCom.setSensorInfoState(forSensor, sensorInfos);
            }

            // Runs once more after every step, so a flag raised in the cache during the config
            // pass also reaches the returned state.
            CopyBridgeBoxPasswordProtection(sensorInfos, state);

          
            return state;

        }

        private static void CopyBridgeBoxPasswordProtection(DeviceState from, DeviceState to)
        {
            // One-way and raising only: nothing happens when either side is null or not a
            // BridgeBoxState, or when the target is already protected.
            if (from == null) { return; }
            if (to == null) { return; }
            BridgeBoxState fromState = from.InnerState as BridgeBoxState;
            BridgeBoxState toState = to.InnerState as BridgeBoxState;
            if (fromState == null) { return; }
            if (toState == null) { return; }
            if(toState.IsPasswordProtected) { return; }
            if (fromState.IsPasswordProtected)
            {
                toState.IsPasswordProtected = true;
            }
        }

        /// <summary>
        /// Teste la présence du bug Caldate sur la V3
        /// </summary>
        public List<string> TestTime()
        {
            // Sends the PS command and, for any result number other than 1, reads the reply as
            // 3-column rows under a "UTC time" header. It returns the first row whose third column
            // starts with "{EPOCH_BUG}", or null when there is none, PS is undefined, or anything
            // throws.
            try
            {
                string command = getCurrentLanguage().getCommand(Commands.PS);
                if (command != null)
                {
                    CommandResult cr = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.PS), _wijiCom.ComTimeout, true);
                    if (cr.MessageNumber != 1)
                    {
                        foreach (List<string> mess in StringUtilities.interpretList(cr.ReceivedMessage, 3, "UTC time", false))
                        {
                            if (mess.Count > 2 && mess[2].StartsWith("{EPOCH_BUG}"))
                            {
                                return mess;
                            }
                        }
                    }
                }
            }
            catch { }
            return null;
        }


        /// <summary>
        /// Résondre le bug Caldate de la V3
        /// </summary>
        public TimeSpan ResolveV3Stalled()
        {
            // If TestTime finds a bug row whose second column parses to more than 2 s (5 s
            // qualifies, 1.5 s does not), the event is logged to trace, console and an appended
            // file in the application data path. The process whose id is in the first column is
            // then killed and the time re-measured. Any failure, or no bug row, returns
            // TimeSpan.Zero.
            StartStep("ResolveV3Stalled");
            try
            {
                List<string> messBug = this.TestTime();
                if (messBug != null && messBug.Count >= 3)
                {
                    TimeSpan? spBug = StringUtilities.parseTime(messBug[1]);
                    if (spBug != null)
                    {
                        if (spBug.Value.TotalSeconds > 2)
                        {
                            Trace.TraceError("Fix time V3 " + _sensorName + " " + DateTime.Now.ToString() + " : " + spBug.ToString());
                            Console.WriteLine("Fix time V3 " + _sensorName + " " + DateTime.Now.ToString() + " : " + spBug.ToString());
                            try
                            {
                                // Failure to write the log file is ignored so the kill still
                                // happens.
                                File.AppendAllText(Path.Combine(com.zalrenex.LocalDirectory.getApplicationDataPath(), "v3stalled.txt"), "Fix time V3 " + _sensorName + " " + DateTime.Now.ToString() + " : " + spBug.ToString());
                            }
                            catch { }

                            StartStep("fixTime");
                            _wijiCom.SendAndGetResult(this.getCurrentLanguage().getCommand(Commands.KILL, messBug[0]),
                                    _wijiCom.ComTimeout, true);

                            StartStep("CheckFixedTime");
                            // If the re-test finds no bug row, spBug keeps the earlier value, so
                            // the pre-kill span is returned.
                            messBug = this.TestTime();
                            if (messBug != null)
                            {
                                spBug = StringUtilities.parseTime(messBug[1]);
                            }
                        }
                    }
                    if (spBug != null)
                    {
                        return spBug.Value;
                    }
                }
            }
            catch { }
            return TimeSpan.Zero;
        }

        protected DirStruct GetDir(bool shortDir)
        {
            // These overloads default to the root directory and directory-style (not file-only)
            // handling.
            return GetDir(shortDir, BaseProtocol.DEFAULT_ROOT_DIRECTORY);
        }

        protected DirStruct GetDir(bool shortDir, string directory)
        {
            return GetDir(shortDir, directory, false);
        }

        protected DirStruct GetDir(bool shortDir, string directory, bool fileOnly)
        {
            // Path normalization: null becomes the root. A name not ending in "/" gets "/" when it
            // ends with the separators string, or gets the root appended when it has no "/" at
            // all; fileOnly skips both.
            if (directory == null)
            {
                directory = BaseProtocol.DEFAULT_ROOT_DIRECTORY;
            }
            else if (!directory.EndsWith("/") && !fileOnly)
            {
                if (directory.EndsWith(BaseProtocol.DIRECTORY_SEPARATORS))
                {
                    directory += "/";
                }
                else if(!directory.Contains("/"))
                {
                    directory += BaseProtocol.DEFAULT_ROOT_DIRECTORY;
                }
            }

            // DIR is used by default. shortDir, or a missing DIR, switches to DIRALL, falling back
            // to DIR when DIRALL is also undefined.
            string command = getCurrentLanguage().getCommand(Commands.DIR, directory);
            if (shortDir || String.IsNullOrEmpty(command))
            {
                command = getCurrentLanguage().getCommand(Commands.DIRALL, directory);
                if (String.IsNullOrEmpty(command))
                {
                    command = getCurrentLanguage().getCommand(Commands.DIR, directory);
                }
            }
            if (String.IsNullOrEmpty(command))
            {
                // With no directory command in the language, an empty DirStruct is returned rather
                // than an error.
                return new DirStruct();
            }

            // 1.5 s normally, 25 s for V3 names.
            int timeout = 1500;
            if (DeviceInformations.isV3(_sensorName))
            {
                timeout = 25000;
            }

            // A result number of 0 is treated as success below.
            CommandResult cr = _wijiCom.SendAndGetResult(command, timeout, true, 1, getCurrentLanguage().getError(ErrorsMessages.FileNotFound), getCurrentLanguage().getError(ErrorsMessages.ExecutionError));


            // On failure, a long listing retries once with DIRALL and switches shortDir to true so
            // the parser matches that format; a short listing retries the same command once. A
            // second failure throws with the rights key plus the reply text.
            if (cr.MessageNumber != 0 && !shortDir && !String.IsNullOrEmpty(getCurrentLanguage().getCommand(Commands.DIRALL, directory)))
            {
                cr = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.DIRALL, directory), timeout, true, 1, getCurrentLanguage().getError(ErrorsMessages.FileNotFound), getCurrentLanguage().getError(ErrorsMessages.ExecutionError));
                shortDir = true;
            }
            else if (cr.MessageNumber != 0 && shortDir)
            {
                cr = _wijiCom.SendAndGetResult(command, timeout, true, 1, getCurrentLanguage().getError(ErrorsMessages.FileNotFound), getCurrentLanguage().getError(ErrorsMessages.ExecutionError));
            }
            if (cr.MessageNumber == 0 && !String.IsNullOrEmpty(cr.ReceivedMessage))
            {
                return new DirStruct(directory, cr.ReceivedMessage, shortDir, getCurrentLanguage().getDirectoryInterpreter());
            }
            throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_DIR_RIGHTS + cr.ReceivedMessage);
        }



        /// <summary>
        /// Obtenir les crc
        /// </summary>
        public MemoryFile getFileCrc(string file, bool crc32)
        {
            // getCurrentLanguage, called first, fills _language before _language.interpretCrc
            // reads the reply. A negative CRC or a non-zero result returns null; otherwise the
            // value is cast to uint and stamped with the current time.
            CommandResult cr = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.CRC, file), 1000, true, getCurrentLanguage().getError(ErrorsMessages.FileNotFound));
            if (cr.MessageNumber == 0)
            {
                long lCrc = this._language.interpretCrc(cr.ReceivedMessage, true);
                if (lCrc >= 0)
                {
                    return new MemoryFile(file, (uint)lCrc, this._sensorName, DateTime.Now, null, null);
                }
            }
            return null;
        }

        public MemoryFile[] getDirectoryCrc(string dir, bool crc32)
        {
            MemoryFile[] files = null;
            int nbError = 0;

            // Up to three attempts of up to 25 s each. files stays null if every attempt fails or
            // the interpreter returns null.
            while (nbError < 3)
            {

                CommandResult cr = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.CRC, dir), 25000, true, 0, getCurrentLanguage().getError(ErrorsMessages.FileNotFound));
                if (cr.MessageNumber == 0)
                {
                    Dictionary<string, long> crcs = this._language.interpretCrcs(cr.ReceivedMessage, crc32);

                    if (crcs != null)
                    {
                        // Entries follow the dictionary's enumeration order and all share the
                        // current time and _sensorName.
                        files = new MemoryFile[crcs.Count];
                        int i = 0;
                        foreach (KeyValuePair<string, long> crc in crcs)
                        {
                            files[i++] = new MemoryFile(crc.Key, (uint)crc.Value, this._sensorName, DateTime.Now, null, null);
                        }
                        break;
                    }
                }
                nbError++;
            }
            return files;
        }

        internal void RecOff()
        {
            // A non-zero result from turning recording off throws before anything else.
            if (WijiCom.Send(getCurrentLanguage().getCommand(Commands.SET_RECORDING, false), true, getCurrentLanguage().getStandardErrors()) != 0)
            {
                throw _wijiCom.ExceptionFactory.getCommandException(Consts.COMMAND_RECORDING);
            }


            try
            {
                // Only when the connected sensor's last known state says it is recording, a CRC is
                // run on record.txt, inside the data directory when one is defined. Any error in
                // this part is swallowed.
                if (_wijiCom.CurrentConnectedSensor != null && _wijiCom.CurrentConnectedSensor.CurrentState != null && _wijiCom.CurrentConnectedSensor.CurrentState.InnerState is IBaseSensorState && ((IBaseSensorState)_wijiCom.CurrentConnectedSensor.CurrentState.InnerState).IsRecording)
                {
                    if (getCurrentLanguage().getCommand(Commands.CRC_ON_FILE) != null)
                    {
                        string file = "record.txt";
                        if (!String.IsNullOrEmpty(getCurrentLanguage().getDataDirectory(_sensorName)))
                        {
                            file = Path.Combine(getCurrentLanguage().getDataDirectory(_sensorName), file);
                        }

                        _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.CRC_ON_FILE, file), 1500, true, getCurrentLanguage().getError(ErrorsMessages.IncorrectCommand), getCurrentLanguage().getError(ErrorsMessages.Arguments));

                    }
                }
            }
            catch { }
        }

        public ProcessInfo[] getProcess()
        {
            string command = getCurrentLanguage().getCommand(Commands.PS);
            // The loop runs at most once. Result number 1 yields null; otherwise the parsed list
            // is returned, which itself may be null.
            while (command != null)
            {
                CommandResult cr = _wijiCom.SendAndGetResult(command, _wijiCom.ComTimeout, true);
                if (cr.MessageNumber == 1)
                {
                    break;
                }
                return ProcessInfo.getProcessInfos(cr.ReceivedMessage);
            }
            return null;
        }


        public bool waitProcess(int maxTime, ProcessInfo.PROCESS_TYPE type, string contains)
        {
            // Polls until no process of the given type and name fragment remains, with maxTime in
            // seconds (10 gives 10000 ms) and 500 ms between polls. Cancelling or timing out
            // throws; a null listing is polled again without sleeping.
            int timeBefore = Environment.TickCount;
            do
            {
                ProcessInfo[] pss = getProcess();
                if (pss != null)
                {
                    int[] pids = ProcessInfo.getPids(pss, type, contains);
                    if (pids != null && pids.Length == 0)
                    {
                        return true;
                    }
                    if (_cancel)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(500);
                }
            }
            while (timeBefore + maxTime * 1000 >= Environment.TickCount);

            throw _wijiCom.ExceptionFactory.getCommandException("waitProcess(maxTime," + type.ToString() + ", " + contains);
        }

        public int killProcesses()
        {
            // Sends KILL for every non-core process without waiting, and returns how many commands
            // were sent. It returns -1 when the language has no KILL and throws when the listing
            // fails.
            string command = getCurrentLanguage().getCommand(Commands.KILL);
            while (command != null)
            {
                ProcessInfo[] pss = getProcess();
                if (pss == null)
                {
                    throw _wijiCom.ExceptionFactory.getCommandException("killProcesses");
                }
                int iKilled = 0;
                foreach (ProcessInfo pi in pss)
                {
                    if (!pi.isCore())
                    {
                        _wijiCom.Send(getCurrentLanguage().getCommand(Commands.KILL, pi.Pid), true);
                        iKilled++;
                    }
                }
                return iKilled;
            }
            return -1;
        }


        public int softKillProcesses(string filter, bool notCoreProcess, params ProcessInfo.PROCESS_TYPE[] processTypes)
        {
            string command = getCurrentLanguage().getCommand(Commands.KILL);
            while (command != null)
            {

                ProcessInfo[] pss = getProcess();
                if (pss == null)
                {
                    throw _wijiCom.ExceptionFactory.getCommandException("softKillProcesses");
                }
                int iKilled = 0;
                foreach (ProcessInfo pi in pss)
                {
                    // A null filter or an empty type list matches everything. With notCoreProcess
                    // true, core processes are spared. PROCESS-type entries use KILL_PROCESS when
                    // it is defined.
                    if ((filter == null || pi.Name.Contains(filter)) && (processTypes == null || processTypes.Length == 0 || Array.IndexOf(processTypes, pi.getProcessType()) >= 0))
                    {
                        if (!notCoreProcess || !pi.isCore())
                        {
                            if (pi.getProcessType() == ProcessInfo.PROCESS_TYPE.PROCESS && getCurrentLanguage().getCommand(Commands.KILL_PROCESS) != null)
                            {
                                _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.KILL_PROCESS, pi.Pid), 1000, true);
                                iKilled++;
                            }
                            else
                            {
                                _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.KILL, pi.Pid), 1000, true);
                                iKilled++;
                            }
                        }
                    }
                }

                // Nothing matched, so no polling is needed.
                if (iKilled == 0)
                {
                    return 0;
                }

                int iProcRest = 0;
                // Up to seven re-checks, 600 ms apart. On the sixth and seventh passes (iWhile 5
                // and 6), survivors get KILLFORCE_PROCESS, or KILL when that is undefined. The
                // return value is the survivor count from the last pass, 0 once all are gone.
                for (int iWhile = 0; iWhile < 7; iWhile++)
                {
                    _wijiCom.Sleep(600);
                    ProcessInfo[] psRest = getProcess();
                    if (psRest == null)
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException("softKillProcesses");
                    }
                    iProcRest = 0;
                    foreach (ProcessInfo pi in psRest)
                    {
                        if ((filter == null || pi.Name.Contains(filter)) && (processTypes == null || processTypes.Length == 0 || Array.IndexOf(processTypes, pi.getProcessType()) >= 0))
                        {
                            if (!notCoreProcess || !pi.isCore())
                            {
                                if (iWhile > 4)
                                {
                                    if (getCurrentLanguage().getCommand(Commands.KILLFORCE_PROCESS) != null)
                                    {
                                        _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.KILLFORCE_PROCESS, pi.Pid), 1000, true);
                                    }
                                    else
                                    {
                                        _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.KILL, pi.Pid), 1000, true);
                                    }
                                }
                                iProcRest++;
                            }
                        }
                    }
                    if (iProcRest > iKilled)
                    {
                        iKilled = iProcRest;
                    }
                    if (iProcRest == 0)
                    {
                        break;
                    }
                }

                return iProcRest;

            }
            return 0;
        }




        /// <summary>
        /// Envoie du message /n/n avec gestion de la reconnection
        /// </summary>
        protected void sendCommandWithReconnect(string command, string errorOnCommand, string errorOnReconnect)
        {
            CommandResult cr;
            if (!String.IsNullOrEmpty(command))
            {
                // A result number of 0 or more triggers one resend, and a second such result
                // throws errorOnCommand. A null or empty command skips straight to the reconnect
                // step.
                cr = _wijiCom.SendAndGetResult(command, 1000, true, 0, getCurrentLanguage().getStandardErrors());
                if (cr.MessageNumber >= 0)
                {
                    cr = _wijiCom.SendAndGetResult(command, 1000, true, 0, getCurrentLanguage().getStandardErrors());
                    if (cr.MessageNumber >= 0)
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(errorOnCommand);
                    }
                }
            }

            // For the access point itself (null name or matching serial), it waits up to 75 s for
            // a "# " or "$ " prompt, nudges with empty lines, and needs a final result of 0.
            // Otherwise the access point is disconnected and two 45 s connection attempts are
            // made.
            if (_sensorName == null || _sensorName == _wijiCom.GetCurrentAccessPointState().SerialNumber)
            {
                cr = _wijiCom.SendAndGetResult(null, 75000, true, 1, "# ", "$ ");
                if (cr.MessageNumber > 0)
                {
                    cr = _wijiCom.SendAndGetResult("", 4000, true, 1, null);
                }
                if (cr.MessageNumber != 0)
                {
                    cr = _wijiCom.SendAndGetResult("", 4000, true, 1, null);
                }

                cr = _wijiCom.SendAndGetResult("", 5000, true, 6, null);
                if (cr.MessageNumber == 0)
                {
                    return;
                }
                throw _wijiCom.ExceptionFactory.getCommandException(errorOnReconnect);
            }

            _wijiCom.DisconnectAccessPoint(true);
            if (_wijiCom.connectToSensor(_sensorName, 45000, true))
            {
                return;
            }
            else if (_wijiCom.connectToSensor(_sensorName, 45000, true))
            {
                return;
            }
            throw _wijiCom.ExceptionFactory.getCommandException(errorOnReconnect);
        }

        public bool isAccessPoint()
        {
            return DeviceInformations.isAccessPoint(_sensorName);
        }

        public bool isSensor()
        {
            return isTempSensor() || isLevelSensor() || isDataLogger();
        }

        public bool isTempSensor()
        {
            return DeviceInformations.isTempSensor(_sensorName);
        }

        public bool isLevelSensor()
        {
            return DeviceInformations.isLevelSensor(_sensorName);
        }

        public bool isDataLogger()
        {
            return DeviceInformations.isDataLogger(_sensorName);
        }

        public bool isWijiBox()
        {
            // With no sensor name, the connected access point's serial decides.
            return ((_sensorName == null && DeviceInformations.isBridgeBox(WijiCom.GetAccessPointState().SerialNumber)) || DeviceInformations.isBridgeBox(_sensorName));
        }

        /// <summary>
        /// Renvoyer le langage utilisé
        /// </summary>
        public ILanguage getCurrentLanguage()
        {
            // Returns null without a link. On a cache miss it runs a version-only GetSensorState,
            // which stores the cache. Those flags keep it away from ResolveV3Stalled and GetDir,
            // which call this method themselves.
            if (_wijiCom != null)
            {
                if (_language == null)
                {
                    DeviceState sensorInfos = _wijiCom.getSensorInfoState(_sensorName);
                    if (sensorInfos == null)
                    {
                        sensorInfos = GetSensorState(false, false, false, false, true, false, false);
                    }

                    _language = sensorInfos.Language;
                }
                return _language;
            }
            return null;
        }

        public override object run(string sensor, bool connect, bool sleep)
        {
            // Cleared before each run so a language and version state from a previous sensor are
            // not reused.
            _language = null;
            _hasDoneVersion = false;
            initProgress(sensor, connect, sleep);

            object retour = base.run(sensor, connect, sleep);
            if (_baseParameters != null && _baseParameters.getRetreiveState())
            {                
                // The refresh (rec, config, version, date) runs only when a sensor is connected or
                // the target is the access point. Its errors are swallowed so the base result is
                // still returned.
                if (_wijiCom.IsSensorConnected || _wijiCom.getAccessPointSn() == sensor)
                {
                    StartStep("RetreiveState");
                    try
                    {
                        GetSensorState(true, true, false, false, true, false, true);
                    }
                    catch { }
                }
            }
            return retour;
        }

        protected StepInfos getStateStep(bool config, bool rec, bool vbat, bool temp, bool version, bool dir, bool date)
        {
            // Example: ComTimeout 2000 and Retries 2 give 6000. With config, a level sensor gets
            // 12000. Without config, rec, version and date on a temperature sensor sum to 18000,
            // and temp adds 1500 × 3 = 4500.
            int normalTimeStep = _wijiCom.ComTimeout * (_wijiCom.Retries + 1);
            int time;
            if (config)
            {
                if (isAccessPoint() || isTempSensor())
                {
                    time = normalTimeStep;
                }
                else
                {
                    time = normalTimeStep * 2;
                }
            }
            else
            {
                time = (rec && !isAccessPoint() ? normalTimeStep : 0)
                + (vbat && isTempSensor() ? normalTimeStep : 0) + (temp && isTempSensor() ? 1500 * (_wijiCom.Retries + 1) : 0)
                + (version ? normalTimeStep : 0) + (dir ? normalTimeStep : 0) + (date ? normalTimeStep : 0);
            }
            StepInfos step = new StepInfos(time, "retreivestate");
            return step;
        }

        public StepsManager getStepsManager()
        {
            return _stepsManager;
        }

        public override List<StepInfos> getSteps()
        {
            List<StepInfos> tab = new List<StepInfos>();
            // The subclass steps come first, then the optional retrieve step sized for the same
            // flags run passes to GetSensorState; note that config comes first in getStateStep's
            // parameter order.
            int normalTimeStep = _wijiCom.ComTimeout * (_wijiCom.Retries + 1);

            addSteps(tab, normalTimeStep);
            if (_baseParameters != null && _baseParameters.getRetreiveState())
            {
                tab.Add(getStateStep(true, true, false, false, true, false, true));
            }


            return tab;
        }

        /// <summary>
        /// Implemented by each concrete action to append its own steps, given the per-command time
        /// budget.
        /// </summary>
        public abstract List<StepInfos> addSteps(List<StepInfos> steps, int normalTime);

        /// <summary>
        /// Infos sur les processus du système
        /// </summary>
        public struct ProcessInfo
        {
            public string Name;
            /// <summary>
            /// Elapsed time in seconds, as computed by parseProcessTime.
            /// </summary>
            public int Time;
            public int Pid;

            /// <summary>
            /// Renvoyer les pids à partir des infos des processus, le type de processus, le contenu dans le nom du processus
            /// </summary>
            public static int[] getPids(ProcessInfo[] ps, PROCESS_TYPE type, string contains)
            {
                // Returns an empty array, never null, even for null input; the type must match
                // exactly.
                List<int> pids = new List<int>();
                if (ps != null)
                {
                    foreach (ProcessInfo p in ps)
                    {
                        if (p.getProcessType() == type && (contains == null || p.Name.Contains(contains)))
                        {
                            pids.Add(p.Pid);
                        }
                    }
                }
                return pids.ToArray();
            }

            /// <summary>
            /// Renvoyer les infos sur les processus
            /// </summary>
            public static ProcessInfo[] getProcessInfos(string psResult)
            {
                // Rows come from 3-column parsing under a "pid" header; rows that fail
                // getOneProcessInfo are skipped. It returns null when no rows are found.
                List<List<string>> lignes = StringUtilities.interpretList(psResult, 3, "pid", false);
                if (lignes != null && lignes.Count > 0)
                {
                    List<ProcessInfo> pisOut = new List<ProcessInfo>();
                    foreach (List<string> ligne in lignes)
                    {
                        ProcessInfo? p = getOneProcessInfo(ligne);
                        if (p == null)
                        {
                            continue;
                        }
                        pisOut.Add(p.Value);
                    }
                    return pisOut.ToArray();
                }
                return null;
            }

            /// <summary>
            /// Extraire le temps d'un processus à partir d'un string
            /// </summary>
            public static int parseProcessTime(string time)
            {
                // Converts "h:m:s" to seconds, so "1:02:03" gives 3723. It returns -1 without a
                // colon or when any part fails to parse.
                int iPB1 = time.IndexOf(':');
                if (iPB1 >= 0)
                {
                    int iPB2 = time.IndexOf(':', iPB1 + 1);
                    int? h = StringUtilities.getIntValue(time, 0, iPB1);
                    int? min = StringUtilities.getIntValue(time, iPB1 + 1, iPB2 - iPB1 - 1);
                    int? s = StringUtilities.getIntValue(time, iPB2 + 1, time.Length);

                    if (h != null)
                    {
                        if (min != null)
                        {
                            if (s != null)
                            {
                                return h.Value * 60 * 60 + min.Value * 60 + s.Value;
                            }
                        }
                    }
                }
                return -1;
            }

            /// <summary>
            /// Renvoyer une info sur un processus à partir d'une ligne de ps venant du sensor
            /// </summary>
            public static ProcessInfo? getOneProcessInfo(List<string> l)
            {
                // Column 0 must parse as the pid, column 1 as a time, and column 2 must be
                // non-empty after trimming; for example ["123", "0:00:07", " sh "] gives Pid 123,
                // Time 7, Name "sh". Any failure returns null.
                ProcessInfo pi = new ProcessInfo();
                if (int.TryParse(l[0], out pi.Pid))
                {
                    int i = parseProcessTime(l[1]);
                    if (i >= 0)
                    {
                        string name = l[2].Trim();
                        pi.Time = i;
                        if (name.Length > 0)
                        {
                            pi.Name = name;
                            return pi;
                        }
                    }
                }
                return null;
            }


            /// <summary>
            /// Processus centrale
            /// </summary>
            public bool isCore()
            {
                // Core means an exact, case-sensitive match in CORE_PROCESS_NAMES or a name
                // starting with the prefix tested here.
                return Array.IndexOf(CORE_PROCESS_NAMES, Name) >= 0 || Name.StartsWith("wiji_");
            }


            /// <summary>
            /// Exact names treated as core by isCore, and so spared by killProcesses and by
            /// softKillProcesses when notCoreProcess is set.
            /// </summary>
            public static string[] CORE_PROCESS_NAMES = new string[]{
                "systemd" ,
                "systemd-journal" ,
                "systemd-udevd" ,
                "systemd-network" ,
                "systemd-logind" ,
                "systemd-timesyn" ,
                "dbus-daemon" ,
                "ttymcu" ,
                "FolderDriverFun"
            };

            /// <summary>
            /// Assigned only by getProcessType, and used by waitProcess and softKillProcesses to
            /// select processes.
            /// </summary>
            public enum PROCESS_TYPE
            {
                CORE,
                PROCESS,
                SCRIPT,
                COMMAND,
                OTHER
            }

            public PROCESS_TYPE getProcessType()
            {
                // Checked in order, so core wins: a core name starting with "run" is CORE.
                // "runner" is COMMAND, the exact name "sh" is SCRIPT, and anything else unmatched
                // is OTHER.
                if (isCore())
                {
                    return PROCESS_TYPE.CORE;
                }
                else if (Name.StartsWith("run"))
                {
                    return PROCESS_TYPE.COMMAND;
                }
                else if (Name.StartsWith("userProgram"))
                {
                    return PROCESS_TYPE.PROCESS;
                }
                else if (Name.Equals("sh"))
                {
                    return PROCESS_TYPE.SCRIPT;
                }
                return PROCESS_TYPE.OTHER;
            }

        }

    }
}
