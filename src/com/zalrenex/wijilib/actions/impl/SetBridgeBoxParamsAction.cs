/*
 * Pushes parameter files to a device and then runs the shell and command steps those files call
 * for, such as zipping, flash backup, timezone, crontab, system and modem resets, a launch script
 * and a reboot. BeforeSendFiles prepares the device: it deletes V2 data files, probes for a modem
 * ini, optionally deletes recorded data, clears alarms, saves the config and retargets crontab
 * file names. AfterSendFiles then runs the follow-up steps in a fixed order, each gated by a need…
 * predicate that scans the parameter file names. addSteps registers matching progress steps from
 * the same predicates. The hasModemIni field carries the modem probe result from BeforeSendFiles
 * into needToDoModemConfig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.zalrenex.wijilib.Languages;
using System.IO.Compression;

using ICSharpCode.SharpZipLib.Zip;

namespace com.zalrenex.wijilib.actions.impl
{
    /// <summary>
    /// Most checks match on suffixes or substrings of the parameter file names, and some read the
    /// content at the same index of getContents as a parallel array.
    /// </summary>
    public class SetBridgeBoxParamsAction : SendFileAction
    {
        /// <summary>
        /// Set by BeforeSendFiles when SHOW_FILE on the device's mtd-modem.ini returns
        /// MessageNumber 0. While it is true, needToDoModemConfig returns false.
        /// </summary>
        protected bool hasModemIni;
        
		/// <summary>
		/// When the base asks for a delete, the bridge-box ini script is exempted. The caller gets
		/// false and an empty stream in place of the content, rather than true.
		/// </summary>
		public override bool testDeleteInsteadOfSend(string filename, ref Stream fileContent)
        {
			bool result = base.testDeleteInsteadOfSend (filename, ref fileContent);
            if (result)
            {
                if (DEVUT.SysFileEquals("mtd-bridge-box.ini.sh", filename, null))
                {
                    fileContent = new MemoryStream();
                    return false;
                }
                return true;
            }
            return false;
        }
        
		/// <summary>
		/// Device-state checks come first inside a try. An exception skips them and falls through
		/// to the file check, so a failing state lookup does not block modem config.
		/// </summary>
		protected bool needToDoModemConfig()
        {
            try
            {
                DeviceState dvc = _wijiCom.getSensorInfoState(_sensorName);
                if ((dvc != null) && (dvc.InnerState is BridgeBoxState))
                {
                    // A bridge box without a modem never needs modem config, and neither does one
                    // at firmware 18.01 or above.
                    if (((BridgeBoxState)dvc.InnerState).HasModem == false)
                    {
                        return false;
                    }
                    if (dvc.FirmwareRevision >= 18.01M)
                    {
                        return false;
                    }
                }
            }
            catch { }

            var fns = _parameters.getFileNames();
            // A modem ini found on the device by BeforeSendFiles suppresses modem config, whatever
            // the parameter files hold.
            if (hasModemIni)
            {
                return false;
            }
            for (int i = 0; i < fns.Length; i++)
            {
                string fn = fns[i];
                // Only a non-empty mtd-modem.ini parameter counts, so a null or zero-length
                // content does not trigger modem config.
                if (!string.IsNullOrEmpty(fn) && fn.EndsWith("mtd-modem.ini") && _parameters.getContents()[i] != null && _parameters.getContents()[i].Length > 0)
                {
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// The checks run in order: an explicit createZip of false, then a non-V3 device, then a
		/// bridge box below firmware 19. Any exception in them skips the rest and returns true, as
		/// does a device that passes all of them.
		/// </summary>
		protected bool needToDoZipConfig()
        {
            try
            {
                var sbbp = _parameters as SetBridgeBoxParams;
                if ((sbbp != null) && (((SetBridgeBoxParams)_parameters).getCreateZip() == false))
                {
                    return false;
                }
                if (!DeviceInformations.isV3(_sensorName))
                {
                    return false;
                }
                DeviceState dvc = _wijiCom.getSensorInfoState(_sensorName);
                if ((dvc != null) && (dvc.InnerState is BridgeBoxState))
                {
                    if (dvc.FirmwareRevision < 19M)
                    {
                        return false;
                    }
                }
            }
            catch { }
            return true;
        }

		/// <summary>
		/// Needs both a FlashConfigBackup command in the current language and a device state. A
		/// missing state or any exception gives false.
		/// </summary>
		protected bool needToDoFlashConfigBackup()
        {
            try
            {
                var configBackupCommand = getCurrentLanguage().getCommand(Commands.FlashConfigBackup);
                if (configBackupCommand == null)
                {
                    return false;
                }
                var dvc = _wijiCom.getSensorInfoState(_sensorName);
				if (dvc != null) {
					return DeviceInformations.supportsFlashConfigBackup (_sensorName, dvc);
				}
            }
            catch
            { }
            return false;
        }

		/// <summary>
		/// Uses a substring match rather than a suffix, so any cron.d-derived file name, including
		/// a sound file, turns the crontab step on.
		/// </summary>
		protected bool needToDoCrontabConfig()
        {
            foreach (var fn in _parameters.getFileNames())
            {
                if (!string.IsNullOrEmpty(fn) && fn.Contains("_etc_cron.d_cron"))
                {
                    return true;
                }
            }
            return false;
        }

		protected bool needToDoTimezoneConfig()
        {
            foreach (var fn in _parameters.getFileNames())
            {
                if (!string.IsNullOrEmpty(fn) && fn.EndsWith("_etc_timezone"))
                {
                    return true;
                }
            }
            return false;
        }

		protected bool hasToDeleteTimezone()
        {
            var fns = _parameters.getFileNames();
            for (int i = 0; i < fns.Length; i++)
            {
                var fn = fns[i];
                if (!string.IsNullOrEmpty(fn) && fn.EndsWith("_etc_timezone"))
                {
                    // An empty timezone file means the timezone is to be removed; the first
                    // matching name decides. A null content also means removal.
                    return _parameters.getContents()[i] == null || _parameters.getContents()[i].Length == 0;
                }
            }
            return false;
        }

		/// <summary>
		/// Needs the underscore before mtd-bridge-box.ini.sh. needTochangeRecording matches the
		/// same name without the underscore, so it also fires for a bare mtd-bridge-box.ini.sh.
		/// </summary>
		protected bool needToDoSystemConfig()
        {
            foreach (var fn in _parameters.getFileNames())
            {
                if (!string.IsNullOrEmpty(fn) && fn.EndsWith("_mtd-bridge-box.ini.sh"))
                {
                    return true;
                }
            }
            return false;
        }

		protected bool needToDoReboot()
        {
            var sbbp = _parameters as SetBridgeBoxParams;
            if (sbbp != null)
            {
                if (((SetBridgeBoxParams) _parameters).getNeedReboot())
                {
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Returns the first matching file name, which AfterSendFiles runs with "sh ", or null when
		/// there is none.
		/// </summary>
		protected string needToLaunchScript()
        {
            foreach (string s in _parameters.getFileNames())
            {
                if (!string.IsNullOrEmpty(s)
                    && s.EndsWith("_mtd-launch-script.ini.sh"))
                {
                    return s;
                }
            }
            return null;
        }

		/// <summary>
		/// Any device that DeviceInformations does not report as a bridge box takes the V2 paths.
		/// </summary>
		protected bool isV2Config()
        {
            return !DeviceInformations.isBridgeBox(_sensorName);
        }
        
		/// <summary>
		/// True only when the parameter commands contain the exact string DELETE_ALL_DATA. A null
		/// command array gives false.
		/// </summary>
		public bool needToDeleteDatas()
        {
            var cmds = _parameters.getCommands();
            if ((cmds != null) && (Array.IndexOf(_parameters.getCommands(), "DELETE_ALL_DATA") >= 0))
            {
                return true;
            }
            return false;
        }

		public bool needTochangeRecording()
        {
            foreach (var fn in _parameters.getFileNames())
            {
                if (!string.IsNullOrEmpty(fn) && fn.EndsWith("mtd-bridge-box.ini.sh"))
                {
                    return true;
                }
            }
            return false;
        }
       
		/// <summary>
		/// The finally block closes the session on non-V2 devices even when the base run throws. An
		/// exception raised inside finally would replace the original one.
		/// </summary>
		public override object internalRun()
        {
            try
            {
                return base.internalRun();
            }
            finally
            {
                if (!isV2Config())
                {
                    if (!string.IsNullOrEmpty(getCurrentLanguage().getCommand(Commands.BYE)))
                    {
                        // BYE is sent only after a successful reconnect, but "exit" is sent either
                        // way.
                        if (_wijiCom.connectToSensor(_sensorName, ConnectTimeOut))
                        {
                            _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.BYE), _wijiCom.ComTimeout, true);        
                        }
                        _wijiCom.SendAndGetResult("exit", _wijiCom.ComTimeout, true);
                    }
                }
            }
        }

		/// <summary>
		/// All the need flags and the launch script are computed before base.AfterSendFiles runs,
		/// so later changes to the parameters do not affect which steps run.
		/// </summary>
		protected override object AfterSendFiles()
        {
            var fns = _parameters.getFileNames();
            bool modemConfig = needToDoModemConfig();
            bool systemConfig = needToDoSystemConfig();
            bool crontabConfig = needToDoCrontabConfig();
            bool timezoneConfig = needToDoTimezoneConfig();
            bool rebootWanted = needToDoReboot();
            string launchScript = needToLaunchScript();
            // Only the error strings that the language defines are added, in a fixed order. An
            // entry's index therefore depends on which earlier ones exist, and the modem checks
            // below look indexes up with Array.IndexOf for that reason.
            var lstErr = new List<string>();
            if (getCurrentLanguage().getError(ErrorsMessages.Arguments) != null)
            {
                lstErr.Add(getCurrentLanguage().getError(ErrorsMessages.Arguments));
            }
            if (getCurrentLanguage().getError(ErrorsMessages.ExecutionError) != null)
            {
                lstErr.Add(getCurrentLanguage().getError(ErrorsMessages.ExecutionError));
            }
            if (getCurrentLanguage().getError(ErrorsMessages.IncorrectCommand) != null)
            {
                lstErr.Add(getCurrentLanguage().getError(ErrorsMessages.IncorrectCommand));
            }
            if (getCurrentLanguage().getError(ErrorsMessages.ModemCommunicationError) != null)
            {
                lstErr.Add(getCurrentLanguage().getError(ErrorsMessages.ModemCommunicationError));
            }
            if (getCurrentLanguage().getError(ErrorsMessages.ModemSimCardError) != null)
            {
                lstErr.Add(getCurrentLanguage().getError(ErrorsMessages.ModemSimCardError));
            }
            string[] errors = lstErr.ToArray();
            bool bChangeRecording = needTochangeRecording();

            CommandResult result;

            base.AfterSendFiles();

			#region Compress newly updated files
			if (needToDoZipConfig ()) {
				StartStep ("Zip firmwares");
				try {
					// Zip failures are swallowed, so a failed or timed-out zip never aborts the
					// remaining steps.
					_wijiCom.SendAndGetResult ("cd /writable/ubi0/wijis", _wijiCom.ComTimeout, true, 1, errors); // Execute in fast mode
                    bool CRCmode = false;
                    var dvc = _wijiCom.getSensorInfoState(_sensorName);
                    if ((dvc != null) && (dvc.InnerState is BridgeBoxState))
                    {
                        // CRC mode applies only to bridge boxes at firmware 20.02 or above. The
                        // script is then run with -crc and a 300 ms timeout instead of 30000 ms.
                        if (dvc.FirmwareRevision >= 20.02m)
                        {
                            CRCmode = true;
                        }
                    }
					_wijiCom.SendAndGetResult ("sh ../scripts/wijizip.sh" + (CRCmode?" -crc":""), CRCmode?300:30000, true, 0, errors /*Allows timeout, don't wait*/);
				} catch {}
			}
			#endregion

			#region Flash configuration backup (aka savelog)
			if (needToDoFlashConfigBackup ()) {
				StartStep ("Flash config backup");
                try
                {
					// Backup commands are only gathered when the language is a BaseLanguage. They
					// are sent one by one, and any failure is swallowed.
					var lang = getCurrentLanguage() as BaseLanguage;
					if (lang != null)
					{
						var commands = new List<string>();
						lang.appendFlashConfigBackupSaveCommands(commands);
						foreach (var s in commands)
						{
							_wijiCom.SendAndGetResult(s, _wijiCom.ComTimeout, true, 1, errors);
						}
					}
                }
                catch { }
			}
			#endregion

			#region Timezone
			if (timezoneConfig && getCurrentLanguage().getCommand(Commands.RESET_TIMEZONE) != null)
            {
                StartStep("Timezone");
                // The reset result is overwritten by the next command, so only the second
                // command's MessageNumber decides success.
                result = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.RESET_TIMEZONE), WijiCom.ComTimeout, true, errors);
                // Deleting the timezone sends SYSSTAMP with local time. Setting it sends
                // SET_TIMEZONE with the current UTC time.
                if(hasToDeleteTimezone())
                {
                    result = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.SYSSTAMP, DateTime.Now), WijiCom.ComTimeout, true, errors);
                }
                else
                {
                    result = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.SET_TIMEZONE, DateTime.Now.ToUniversalTime()), WijiCom.ComTimeout, true, errors);
                }
                if (result.MessageNumber != 0)
                {
                    throw _wijiCom.ExceptionFactory.getCommandException("Timezone");
                }
            }
            #endregion
            #region Crontab
            if (crontabConfig && getCurrentLanguage().getCommand(Commands.RESET_CRONTAB) != null)
            {
                StartStep("Crontab");
                // Crontab and system resets use fixed 2000 ms and 20000 ms timeouts, and any
                // nonzero MessageNumber throws, which skips all later steps.
                result = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.RESET_CRONTAB), 2000, true, errors);
                if (result.MessageNumber != 0)
                {
                    throw _wijiCom.ExceptionFactory.getCommandException("Crontab");
                }
            }
            #endregion
            #region System config
            if (systemConfig && getCurrentLanguage().getCommand(Commands.RESET_CONFIG) != null)
            {
                StartStep("System");
                result = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.RESET_CONFIG), 20000, true, errors);
                if (result.MessageNumber != 0)
                {
                    throw _wijiCom.ExceptionFactory.getCommandException("System");
                }
            }
#endregion
            #region Modem config
            // BYE and the SEND_MESSAGE(true) command are sent whenever the language defines them,
            // whether or not modem config runs.
            if (!string.IsNullOrEmpty(getCurrentLanguage().getCommand(Commands.BYE)))
            {
                _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.BYE), _wijiCom.ComTimeout, true);
            }
            if (!string.IsNullOrEmpty(getCurrentLanguage().getCommand(Commands.SEND_MESSAGE)))
            {
                ComLogger.log(_wijiCom.CommunicationInterface.ToString(), "Exiting multiple");
                result = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.SEND_MESSAGE, true), _wijiCom.ComTimeout, true);
            }
            if (modemConfig && getCurrentLanguage().getCommand(Commands.RESET_MODEM) != null)
            {
                StartStep("Modem");
                // A MessageNumber of exactly 2 skips the whole modem sequence. Any other value
                // proceeds to exit multiple mode and reset the modem.
                result = _wijiCom.SendAndGetResult("AT+System_detection", 500, true, getCurrentLanguage().getError(ErrorsMessages.Arguments), getCurrentLanguage().getError(ErrorsMessages.ExecutionError));
                if (result.MessageNumber != 2)
                {
                    result = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.EXIT_MULTIPLE, true), 1000, true);
                    if (result.MessageNumber != 0)
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException("Communication error : Exiting multiple");
                    }
                    string shellResult = string.Empty;
                    // All output is collected into shellResult so that error strings can be
                    // matched in text that arrived before the final reply.
                    result = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.RESET_MODEM), 30000, true, 0 /*Allows timeout, don't wait*/, errors);
                    if (!string.IsNullOrEmpty(result.ReceivedMessage))
                    {
                        shellResult += result.ReceivedMessage;
                    }
                    // Polls with empty sends of up to 10 s each while the result is still
                    // negative, for at most 4 minutes. This is 240000 ms, the same figure addSteps
                    // gives the modem step.
                    int maxTime = Environment.TickCount + (60 * 4 * 1000);
                    for (; (maxTime >= Environment.TickCount) && (result.MessageNumber < 0);)
                    {
                        result = _wijiCom.SendAndGetResult(string.Empty, 10000, true, 1 /*Allows timeout, don't wait*/, errors);
                        if (!string.IsNullOrEmpty(result.ReceivedMessage))
                        {
                            shellResult += result.ReceivedMessage;
                        }
                    }
                    string e = getCurrentLanguage().getError(ErrorsMessages.ModemCommunicationError);
                    if (!string.IsNullOrEmpty(e))
                    {
                        // An error counts if it was the matched reply, through its index in
                        // errors, or if its text appears anywhere in the collected output. A
                        // communication error is checked before a SIM card error.
                        if ((result.MessageNumber == Array.IndexOf(errors, e)) ||
                            (shellResult.Contains(e)))
                        {
                            throw _wijiCom.ExceptionFactory.getCommandException("Modem config Communication error");
                        }
                    }
                    e = getCurrentLanguage().getError(ErrorsMessages.ModemSimCardError);
                    if (!string.IsNullOrEmpty(e))
                    {
                        if ((result.MessageNumber == Array.IndexOf(errors, e)) ||
                            (shellResult.Contains(e)))
                        {
                            throw _wijiCom.ExceptionFactory.getCommandException("SIM card error");
                        }
                    }
                    // Any other nonzero final result, including one still negative when polling
                    // stops, throws a generic modem error.
                    if (result.MessageNumber != 0)
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException("Modem");
                    }
                }
            }
            #endregion
            #region Launch new script
            if (launchScript != null)
            {
                StartStep("Exec script");
                // The script must answer with MessageNumber 0 within 5000 ms, or the step throws.
                result = _wijiCom.SendAndGetResult("sh " + launchScript, 5000, true);
                if (result.MessageNumber != 0)
                {
                    throw _wijiCom.ExceptionFactory.getCommandException("Exec script");
                }
            }
            #endregion
            #region Exit
            if (rebootWanted && getCurrentLanguage().getCommand(Commands.EXIT) != null)
            {
                StartStep("Exit");
                bool wait = false;
                // Waiting applies when no sensor name is given or the sensor is the connected
                // access point itself. Otherwise the exit is fire-and-forget with a 500 ms
                // timeout.
                if ((_sensorName == null) || (_wijiCom.GetCurrentAccessPointState().SerialNumber == _sensorName))
                {
                    wait = true;
                }
                if (!string.IsNullOrEmpty(getCurrentLanguage().getCommand(Commands.QUIT_MULTIPLE)))
                {
                    result = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.QUIT_MULTIPLE), 500, true);
                }
                // The shutdown banner is the only expected reply. The link is disconnected right
                // after, whatever the result.
                result = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.EXIT), wait ? 5000 : 500, false, new string[] { "The system is going down" });
                _wijiCom.DisconnectAccessPoint(true);
                // When waiting and the result is not 1, an empty send must return 0, or the reboot
                // is treated as failed.
                if (wait && (result.MessageNumber != 1))
                {
                    result = _wijiCom.SendAndGetResult("", 1000, true);
                    if (result.MessageNumber != 0)
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException("Exit reboot");
                    }
                }
                // When not waiting, only a MessageNumber of -1 is accepted. Any other reply
                // throws.
                if (!wait && (result.MessageNumber != -1))
                {
                    throw _wijiCom.ExceptionFactory.getCommandException("Exit reboot");
                }
            }
           #endregion
            return true;
        }

/// <summary>
/// Reduces a path to its cron base name. For example, "/etc/cron.d/_etc_cron.d_cron_a" gives
/// "etc_cron.d_cron_a". Null, names under 7 characters, and names without the etc_cron.d_cron
/// prefix (checked ignoring case) give null.
/// </summary>
protected string getCrontabBaseName(string name)
        {
			if (name != null) {
				var l = name.Length;
				if (l >= 7) {
					int pos = name.LastIndexOf ('/');
					// The directory part is stripped only when at least two characters follow the
					// last slash. A one-character file name keeps its path, so the prefix test
					// then fails.
					if (pos >= 0 && pos < name.Length - 2) {
						name = name.Substring (pos + 1);
					}
					if (name.Length > 0) {
						if (name [0] == '_') {
							name = name.Substring (1);
						}
					}
					if (name.StartsWith ("etc_cron.d_cron",
						    StringComparison.InvariantCultureIgnoreCase)) {
						return name;
					}
				}
				return null;
			}
			return null;
        }

	protected override bool BeforeSendFiles()
        {
            // Reset first so that the needToDoModemConfig call below is not suppressed by a probe
            // from an earlier run.
            hasModemIni = false;
            if (isV2Config())
            {
                // V2 devices get their flash_dat_file and SGV data files removed before the
                // upload.
                _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.DELETE_FILES, "/writable/ubi0/wijis/data/~/flash_dat_file*.wijidat"), this.WijiCom.ComTimeout, true);
                _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.DELETE_FILES, "/writable/ubi0/wijis/data/~/SGV*.wijidat"), this.WijiCom.ComTimeout, true);
            }
            if (needToDoModemConfig())
            {
                // The FileNotFound error string is the one alternative reply. Only MessageNumber 0
                // marks the modem ini as present, which then turns modem config off in
                // AfterSendFiles.
                var r = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.SHOW_FILE, DEVUT.SysPath("/mtd-modem.ini")), 4000, true, getCurrentLanguage().getError(ErrorsMessages.FileNotFound));
                if (r.MessageNumber == 0)
                {
                    hasModemIni = true;
                }
            }
            if (needTochangeRecording())
            {
                _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.READ_FILE, false), WijiCom.ComTimeout, true);

                // Data deletion only happens alongside a bridge-box ini change. Each file is
                // deleted with its own DELETE_FILE send, and the results are ignored.
                if (needToDeleteDatas())
                {
                    StartStep("Delete datas");
                    var dir = GetDir(true);
                    StartStep("Listing all datas");
                    var datasToDelete = dir.GetDataFiles(_sensorName);
                    for (int i = 0; i < datasToDelete.Count; i++)
                    {
                        string pathToDelete = datasToDelete[i].getName();
                        var rContent = this.WijiCom.Send(this.getCurrentLanguage().getCommand(Commands.DELETE_FILE, pathToDelete), true, 5);
                    }
                }
            }
            if (!isV2Config())
            {
                string command;

                #region Send message to clear screen
                command = getCurrentLanguage().getCommand(Commands.SEND_MESSAGE);
                if (!string.IsNullOrEmpty(command))
                {
                    ComLogger.log(_wijiCom.CommunicationInterface.ToString(), "Send message");
                    _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.SEND_MESSAGE, false), _wijiCom.ComTimeout, true);
                }
                #endregion
                #region Clear alarms
                command = getCurrentLanguage().getCommand(Commands.CLEAR_ALARMS);
                if (!string.IsNullOrEmpty(command))
                {
                    ComLogger.log(_wijiCom.CommunicationInterface.ToString(), "Clear alarms");
                    _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.CLEAR_ALARMS), 5000, true);
                }
                #endregion
                #region Saving configuration
                command = getCurrentLanguage().getCommand(Commands.SAVE_CONFIG);
                if (!string.IsNullOrEmpty(command))
                {
                    ComLogger.log(_wijiCom.CommunicationInterface.ToString(), "Save config");
                    _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.SAVE_CONFIG), _wijiCom.ComTimeout, true);
                    // SAVE_CONFIG is sent twice in a row. Both results are ignored.
                    _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.SAVE_CONFIG), _wijiCom.ComTimeout, true);
                } 
                #endregion
            }
            if (needToDoCrontabConfig())
            {
               var filesToReplace = new List<KeyValuePair<string,int>>();
	            for (int index = 0; index < _parameters.getFileNames().Length; index++)
                {
                    string fn = _parameters.getFileNames()[index];
                    // Crontab files other than sound files are recorded as pairs of base name and
                    // parameter index. A null base name can never match a device file below.
                    if (!string.IsNullOrEmpty(fn) && fn.Contains("_etc_cron.d_cron") && !fn.EndsWith("wiji-sound.wav"))
                    {
						filesToReplace.Add(new KeyValuePair<string, int>(getCrontabBaseName (fn), index));
                    }
                }
                if (filesToReplace.Count > 0)
                {
                    // Lists /etc/cron.d/ on the device and, for each file with the same base name,
                    // writes its full /etc/cron.d/ path into the parameter file name at the
                    // recorded index.
                    var ds = GetDir(true, "/etc/cron.d/");
                    foreach(var fn in ds.getFiles())
                    {
                        var name=fn.getName();
						if (name.Contains ("_etc_cron.d_cron") && !name.EndsWith ("wiji-sound.wav")) {
							name = getCrontabBaseName (name);
							if (name != null) {
								// The first matching entry wins and the inner loop stops there.
								// Parameter names with no counterpart on the device are left as
								// they were.
								foreach (var filerepl in filesToReplace) {
									if (filerepl.Key == name) {
										name = fn.getName();
										// Device names without the /etc/cron.d/ prefix are rebuilt
										// from their last path segment. For example,
										// "x/_etc_cron.d_cron_a" becomes
										// "/etc/cron.d/_etc_cron.d_cron_a".
										if (!name.StartsWith ("/etc/cron.d/", StringComparison.InvariantCultureIgnoreCase)) {
											if (name.IndexOf ('/') < 0) {
												name = "/etc/cron.d/" + name;
											} else {
												name = "/etc/cron.d/" + name.Substring (name.LastIndexOf ('/') + 1);
											}
										}
										if (name != _parameters.getFileNames () [filerepl.Value]) {
											_parameters.getFileNames () [filerepl.Value] = name;
										}
										break;
									}
								}
							}
						}
                    }
                }
            }
            return base.BeforeSendFiles();
        }

		/// <summary>
		/// Appends steps to the given list in the same order AfterSendFiles runs them, using the
		/// need predicates and fixed time estimates in milliseconds. The launch script has no step
		/// here.
		/// </summary>
		public override List<com.zalrenex.wijilib.actions.steps.StepInfos> addSteps(List<com.zalrenex.wijilib.actions.steps.StepInfos> steps, int bto)
        {
            var l = base.addSteps(steps, bto);
            if (needToDoZipConfig())
            {
                steps.Add(new com.zalrenex.wijilib.actions.steps.StepInfos(31000, "Zip firmwares"));
            }
			if (needToDoFlashConfigBackup())
			{
                steps.Add(new com.zalrenex.wijilib.actions.steps.StepInfos(5000, "Flash config backup"));
            }
            if (needToDoTimezoneConfig())
            {
                // The timezone estimate is twice bto, matching the two commands AfterSendFiles
                // sends for that step.
                steps.Add(new com.zalrenex.wijilib.actions.steps.StepInfos(2*bto, "Timezone"));
            }
            if (needToDoCrontabConfig())
            {
                steps.Add(new com.zalrenex.wijilib.actions.steps.StepInfos(2000, "Crontab"));
            }
            if (needToDoSystemConfig())
            {
                steps.Add(new com.zalrenex.wijilib.actions.steps.StepInfos(20000, "System config"));
            }
            if (needToDoModemConfig())
            {
                steps.Add(new com.zalrenex.wijilib.actions.steps.StepInfos(240000, "Modem config"));
            }
            if (needToDoReboot())
            {
                steps.Add(new com.zalrenex.wijilib.actions.steps.StepInfos(1500, "Reboot"));
            }
            return steps;
        }
	}
}
