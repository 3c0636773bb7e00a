/*
 * Sends a list of named streams to the connected device, deletes the remote file instead when a
 * stream is empty, then optionally runs follow-up commands and returns their replies. internalRun
 * walks the file list in one of two ways. When the current language allows YModem wildcards and
 * several files are named without "*.*", non-config files are collected and sent in one SendFile
 * call. Otherwise each file is sent on its own. The shared _fileContainer field carries the
 * current file into BeforeSendFile and AfterSendFile, so it must be set before each of those
 * calls. Firmware files get a pre-check that can skip the send, and a post-step that resets the
 * device, reconnects and verifies the new revision.
 */
using com.zalrenex.binary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Commands = com.zalrenex.wijilib.Languages.Commands;
using ErrorsMessages = com.zalrenex.wijilib.Languages.ErrorsMessages;

namespace com.zalrenex.wijilib.actions.impl
{
    public class SendFileAction : BaseFileAction
    {
        /// <summary>
        /// When true, each batch is sent twice, once with each flag set, and both timings are
        /// traced and appended to send_performance.csv. The first flag set is restored afterwards.
        /// </summary>
        public static bool TestSendPerformance = false;

        /// <summary>
        /// Current file read by BeforeSendFile, AfterSendFile and the firmware hooks. It is
        /// overwritten for each listed file, and again for each queued file after a batch.
        /// </summary>
        protected FileContainer _fileContainer;
        /// <summary>
        /// Typed view of the parameters from setParameters. internalRun and addSteps both read it
        /// without a null check, so setParameters must run first.
        /// </summary>
        protected BaseSendFile _parameters;

        public SendFileAction() { }

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            // The cast throws InvalidCastException if parameters is not a BaseSendFile.
            _parameters = (BaseSendFile)parameters;
        }

        protected override TimerParameters getTimerParameters()
        {
            return _parameters.TimerParameters;
        }

        /// <summary>
        /// Returns true when the entry should become a delete: an empty name, or a null or
        /// zero-length stream. It is virtual and takes the stream by ref, so an override can decide
        /// differently or hand back a replacement stream, which internalRun then wraps in the
        /// FileContainer.
        /// </summary>
        public virtual bool testDeleteInsteadOfSend(string filename, ref Stream fileContent)
        {
            //0 bytes stream => Delete
            if (string.IsNullOrEmpty(filename))
                return true;
            if (fileContent == null || fileContent.Length == 0)
                return true;
            return false;
        }

        public override object internalRun()
        {
            // A false from BeforeSendFiles makes the run return false before any file or command
            // is touched.
            if (!BeforeSendFiles())
                return false;

            // Batch mode needs at least two names and no "*.*" entry. With one file or a wildcard
            // entry, the per-file branch below is used.
            if (getCurrentLanguage().canUseYModemWildCard() && _parameters.getFileNames().Length > 1 && Array.IndexOf(_parameters.getFileNames(), "*.*") < 0)
            {
                //Step 1 : send config files
                //Step 2 : send other files
                List<FileContainer> l1 = new List<FileContainer>();
                for (int i = 0; i < _parameters.getFileNames().Length; ++i)
                {
                    // Null or empty names are skipped, so testDeleteInsteadOfSend only decides on
                    // a missing or empty stream here.
                    if (string.IsNullOrEmpty(_parameters.getFileNames()[i]))
                        continue;
                    string fileName = _parameters.getFileNames()[i];
                    Stream openStream = _parameters.getContents()[i];
                    if (!testDeleteInsteadOfSend(fileName, ref openStream))
                    {
                        _fileContainer = new FileContainer(fileName, openStream);
                        // BeforeSendFile returns false for a null stream, or for firmware already
                        // at the requested revision, so such entries are neither queued nor sent.
                        if (BeforeSendFile())
                        {
                            // If sendV2Config does not report the file as handled, it is queued
                            // for the batch and finished by the loop after the send.
                            if (!sendV2Config(_fileContainer))
                                l1.Add(_fileContainer);
                        }
                    }
                    else
                    {
                        _fileContainer = new FileContainer(fileName, openStream);
                        // A null stream makes BeforeSendFile return false, so only a non-null
                        // stream of length zero reaches DeleteFile. Its success result is not
                        // checked.
                        if (BeforeSendFile())
                        {
                            DeleteFile(_fileContainer.Filename);
                            AfterSendFile();
                        }
                    }
                }
                if (l1.Count > 0)
                {
                    // SendFile gets a fresh copy each time, leaving l1 as the list used for the
                    // second timed send and for the AfterSendFile loop.
                    List<FileContainer> l2 = new List<FileContainer>(l1);

                    if (TestSendPerformance)
                    {
                        // Total payload is summed from getArray, skipping containers with no
                        // array. It feeds the log line here and the mode choice in the other
                        // branch.
                        int totalBytes = 0;
                        for (int i = 0; i < l1.Count; ++i)
                        {
                            if (l1[i].getArray() != null)
                                totalBytes += l1[i].getArray().Length;
                        }

                        l2 = new List<FileContainer>(l1);

                        doVsed = true;
                        trySendZipYmodem = false;
                        tryWithcrcIncluded = true;
                        SendFile(l2);
                        // lastTimeSendFiles is read right after each SendFile to capture that
                        // run's timing.
                        int time1 = BaseFileAction.lastTimeSendFiles;

                        doVsed = false;
                        trySendZipYmodem = true;
                        tryWithcrcIncluded = false;
                        l2 = new List<FileContainer>(l1);
                        SendFile(l2);
                        int time2 = BaseFileAction.lastTimeSendFiles;

                        Trace.WriteLine($"{l1.Count} files - {totalBytes} bytes. VSED CRC {time1}, SmallZIP+CRC16 {time2}");
                        using (StreamWriter sw = File.AppendText(Path.Combine(LocalDirectory.UserAppDataPath, "send_performance.csv")))
                        {
                            sw.WriteLine(l1.Count + "," + totalBytes + "," + time1 + "," + time2);
                        }

                        // Restores the first flag set so later sends in this action use it.
                        doVsed = true;
                        trySendZipYmodem = false;
                        tryWithcrcIncluded = true;
                    }
                    else
                    {
                        int totalBytes = 0;
                        for (int i = 0; i < l1.Count; ++i)
                        {
                            if (l1[i].getArray() != null)
                                totalBytes += l1[i].getArray().Length;
                        }
                        // More than 16 files or more than 4500 bytes selects the second flag set,
                        // otherwise the first. Example: 10 files totaling 5000 bytes clears doVsed
                        // and sets trySendZipYmodem. 20 files of 100 bytes each switch on count
                        // alone. 5 files of 900 bytes stay on the first set.
                        if ((l1.Count > 16) || (totalBytes > (1500 * 3)))
                        {
                            doVsed = false;
                            trySendZipYmodem = true;
                            tryWithcrcIncluded = false;
                        }
                        else
                        {
                            doVsed = true;
                            trySendZipYmodem = false;
                            tryWithcrcIncluded = true;
                        }

                        l2 = new List<FileContainer>(l1);

                        // Logged before sending: count, bytes, lastTimeSendFiles as it stands at
                        // this point, the labels of the flags that are set, and "AP" when no
                        // sensor is named or the sensor is the access point itself.
                        using (StreamWriter sw = File.AppendText(Path.Combine(LocalDirectory.UserAppDataPath, "send_performance.csv")))
                        {
                            sw.WriteLine(l1.Count + "," + totalBytes + "," + BaseFileAction.lastTimeSendFiles + ","
                                + (doVsed ? "Vsed " : "") + (trySendZipYmodem ? "2a " : "") + (tryWithcrcIncluded ? "2b " : "")
                                + "," + ((_sensorName == null) || (_sensorName == _wijiCom.getAccessPointSn()) ? "AP" : ""));
                        }

                        SendFile(l2);
                    }
                }
                // Each queued file gets its AfterSendFile after the batch. _fileContainer is
                // reassigned first because AfterSendFile reads it.
                for (int i = 0; i < l1.Count; ++i)
                {
                    _fileContainer = l1[i];
                    AfterSendFile();
                }
            }
            else
            {
                // Per-file path: each file is sent and finished before the next one starts.
                for (int i = 0; i < _parameters.getFileNames().Length; ++i)
                {
                    if (string.IsNullOrEmpty(_parameters.getFileNames()[i]))
                        continue;
                    string fileName = _parameters.getFileNames()[i];
                    Stream openStream = _parameters.getContents()[i];
                    if (!testDeleteInsteadOfSend(fileName, ref openStream))
                    {
                        _fileContainer = new FileContainer(fileName, openStream);
                        if (BeforeSendFile())
                        {
                            // Here AfterSendFile runs whether the file went through sendV2Config
                            // or SendFile.
                            if (!sendV2Config(_fileContainer))
                                SendFile(_fileContainer);
                            AfterSendFile();
                        }
                    }
                    else
                    {
                        _fileContainer = new FileContainer(fileName, openStream);
                        if (BeforeSendFile())
                        {
                            DeleteFile(_fileContainer.Filename);
                            AfterSendFile();
                        }
                    }
                }
            }

            // The outcome of the follow-up commands becomes the action result.
            return AfterSendFiles();
        }

        /// <summary>
        /// Returns true when no commands are set. Otherwise it returns a string array with the
        /// reply to each command, or null where a command failed. Only error messages the language
        /// defines go into errors, and executionErrorIndex records where ExecutionError landed,
        /// staying -1 if it is absent.
        /// </summary>
        protected virtual object AfterSendFiles()
        {
            if (_parameters.getCommands() != null)
            {
                List<string> msgs = new List<string>();
                int executionErrorIndex = -1;
                if (getCurrentLanguage().getError(ErrorsMessages.Arguments) != null)
                    msgs.Add(getCurrentLanguage().getError(ErrorsMessages.Arguments));
                if (getCurrentLanguage().getError(ErrorsMessages.ExecutionError) != null)
                {
                    msgs.Add(getCurrentLanguage().getError(ErrorsMessages.ExecutionError));
                    executionErrorIndex = msgs.Count - 1;
                }
                if (getCurrentLanguage().getError(ErrorsMessages.IncorrectCommand) != null)
                    msgs.Add(getCurrentLanguage().getError(ErrorsMessages.IncorrectCommand));
                string[] errors = msgs.ToArray();

                int totalcmds = _parameters.getCommands().Length;
                string[] result = new string[totalcmds];
                for (int i = 0; i < totalcmds; i++)
                {
                    string cmd = _parameters.getCommands()[i];
                    StartStep(cmd);
                    CommandResult cr = _wijiCom.SendAndGetResult(cmd, 10000, true, errors);
                    // A nonzero MessageNumber other than executionErrorIndex + 1 triggers one
                    // retry after an empty line is sent. This treats MessageNumber as a position
                    // in errors counted from 1. Example: with all three messages defined,
                    // ExecutionError sits at index 1, so MessageNumber 2 is not retried while 1 or
                    // 3 is. Without ExecutionError, no retry happens.
                    if (cr.MessageNumber != 0 && executionErrorIndex >= 0 && cr.MessageNumber != executionErrorIndex + 1)
                    {
                        StartStep(cmd);
                        _wijiCom.SendAndGetResult("", 10000, true, errors);
                        cr = _wijiCom.SendAndGetResult(cmd, 10000, true, errors);
                    }
                    // Only a zero MessageNumber yields the reply text. Any failure, retried or
                    // not, leaves null in that slot.
                    if (cr.MessageNumber == 0)
                    {
                        result[i] = cr.ReceivedMessage;
                    }
                    else
                    {
                        result[i] = null;
                    }
                }
                return result;
            }
            else
                return true;
        }

        /// <summary>
        /// Sends the language's delete command for filename, with the standard errors and the
        /// connection's default timeout. Returns true only on MessageNumber 0.
        /// </summary>
        protected bool DeleteFile(string filename)
        {
            StartStep("remove");
            CommandResult cr = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.Delete_File, filename),
                _wijiCom.ComTimeout, true, getCurrentLanguage().getStandardErrors());

            if (cr.MessageNumber != 0)
                return false;

            return true;
        }

        /// <summary>
        /// Hook for subclasses. Returning false makes internalRun return false at once.
        /// </summary>
        protected virtual bool BeforeSendFiles()
        {
            return true;
        }

        /// <summary>
        /// Reads _fileContainer, and a null stream vetoes the file. The firmware file, matched by
        /// name ignoring case, defers to BeforeSendFirmware. It passes the firmware info and verify
        /// flag when the parameters are SendFirmwareFile, or null and true otherwise. Any other
        /// file is allowed.
        /// </summary>
        protected virtual bool BeforeSendFile()
        {
            if (_fileContainer.Stream != null)
            {
                if (_fileContainer.Filename.Equals(FirmwareFilename, StringComparison.OrdinalIgnoreCase))
                {
                    return BeforeSendFirmware(((_parameters is SendFirmwareFile) ? ((SendFirmwareFile)_parameters).getFirmwareInfo() : null), ((_parameters is SendFirmwareFile) ? ((SendFirmwareFile)_parameters).getVerify() : true));
                }
            }
            else
                return false;
            return true;
        }

        /// <summary>
        /// Dispatches on _fileContainer's name, ignoring case. Firmware goes to AfterSendFirmware
        /// with the same arguments BeforeSendFile used. Either general info file goes to
        /// AfterSendInfoFile, and any other name does nothing.
        /// </summary>
        protected virtual void AfterSendFile()
        {
            if (_fileContainer.Filename.Equals(FirmwareFilename, StringComparison.OrdinalIgnoreCase))
                AfterSendFirmware(((_parameters is SendFirmwareFile) ? ((SendFirmwareFile)_parameters).getFirmwareInfo() : null), ((_parameters is SendFirmwareFile) ? ((SendFirmwareFile)_parameters).getVerify() : true));
            else if (_fileContainer.Filename.Equals(GeneralInfoFilename, StringComparison.OrdinalIgnoreCase) || _fileContainer.Filename.Equals(GeneralInfo2Filename, StringComparison.OrdinalIgnoreCase))
            {
                AfterSendInfoFile();
            }
        }

        /// <summary>
        /// Returns false, skipping the send, only when verify is set, firmware info is known, a
        /// state could be read, and both revision and software type already match. In every other
        /// case the firmware is sent.
        /// </summary>
        protected bool BeforeSendFirmware(FirmwareInfo firmware, bool verify)
        {
            StartStep("firmware");

            DeviceState state = GetSensorState(false, false, false, false, true, false, false);

            if (state != null && firmware != null && verify)
            {
                if (state.FirmwareRevision == firmware.FirmwareRevision &&
                    state.FirmwareSoftwareType == firmware.FirmwareSoftwareType)
                {
                    //No need to update
                    return false;
                }
            }

            return true;
        }

        protected void AfterSendFirmware(FirmwareInfo firmware, bool verify)
        {
            cleanupFirmwareStagingFilesOnDevice();

            // The access point is the target when no sensor is named or the name equals its
            // serial. For software type 1 below revision 4, it gets an extra command before the
            // reset.
            if (_sensorName == null || _sensorName == _wijiCom.GetCurrentAccessPointState().SerialNumber)
            {
                if (_wijiCom.GetCurrentAccessPointState().FirmwareSoftwareType == 1)
                {
                    if (_wijiCom.GetCurrentAccessPointState().FirmwareRevision < 4)
                    {
                        _wijiCom.Send("AT#$REC ON", _wijiCom.ComTimeout, true);
                    }
                }
            }

            StartStep("reset");

            // Software type 2, revision 17 on a level sensor takes a separate path: recording off,
            // then a storage query. It then sends SaveFileList twice if that command exists and
            // File_Format has no special timeout, or a reboot command otherwise.
            if ((firmware != null && firmware.FirmwareSoftwareType == 2 && firmware.FirmwareRevision == 17 &&
                DeviceInformations.isLevelSensor(_sensorName)))
            {
                RecOff();

                CommandResult cr = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.GetStorageInfo), 3500, true, 1);

                if ((getCurrentLanguage().getCommand(Commands.SaveFileList) != null) && (getCurrentLanguage().specialTimeOut(Commands.File_Format, _wijiCom.ComTimeout) == 0))
                {
                    cr = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.SaveFileList), _wijiCom.ComTimeout, true);

                    // The second SaveFileList is sent only when the first returned MessageNumber
                    // 0.
                    if (cr.MessageNumber == 0)
                        cr = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.SaveFileList), _wijiCom.ComTimeout, true);
                }
                else
                {
                    cr = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.Reboot_LPM900_400), _wijiCom.ComTimeout, true);
                    // When the reboot command is acknowledged, it is sent once more without
                    // waiting for a reply.
                    if (cr.MessageNumber == 0)
                        _wijiCom.Send(getCurrentLanguage().getCommand(Commands.Reboot_LPM900_400));
                }
            }
            else
            {
                if (DeviceInformations.isLevelSensor(_sensorName))
                    _wijiCom.Sleep(1500);//Attente avant de démarrer le premier essai de reboot

                // nFoisEssai counts the sends of Format_Update_Firmware, from 1 to 3, and is only
                // used in the trace.
                int nFoisEssai = 1;
                CommandResult cr = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.Format_Update_Firmware), _wijiCom.ComTimeout, true);
                if (cr.MessageNumber == 0)
                {
                    nFoisEssai = nFoisEssai + 1;
                    _wijiCom.Send(getCurrentLanguage().getCommand(Commands.Format_Update_Firmware));
                }

                // An empty line is sent and its reply checked. A zero MessageNumber triggers one
                // more send of the command.
                cr = _wijiCom.SendAndGetResult("", _wijiCom.ComTimeout, true, 2);
                if (cr.MessageNumber == 0)
                {
                    nFoisEssai = nFoisEssai + 1;

                    _wijiCom.Send(getCurrentLanguage().getCommand(Commands.Format_Update_Firmware));
                }
                Trace.TraceInformation("Firmware_Update: Format_Update_Firmware, Check Timeout, Essai old reboot:" + nFoisEssai.ToString());
            }

            // The link is dropped here, and both branches below reconnect within the timeouts
            // computed next.
            _wijiCom.DisconnectAccessPoint(true);

            // finalTimeout defaults to 195000 ms, or else is the meta reset and format times
            // multiplied by 1000. reconnectTimeout is capped at 75000 ms, or is half of
            // finalTimeout when that is 75000 or less. The second wait uses what is left. Example:
            // 195000 gives 75000 then 120000, while meta times 30 and 20 give 50000, split 25000
            // and 25000.
            int finalTimeout = 195000;
            if (firmware != null && firmware.MetaInfos != null)
            {
                finalTimeout = (firmware.MetaInfos.ResetTime + firmware.MetaInfos.FormatTime) * (1000);
            }
            int reconnectTimeout = (finalTimeout > 75000) ? 75000 : (finalTimeout / 2);

            if (_sensorName == null || _sensorName == _wijiCom.GetCurrentAccessPointState().SerialNumber)
            {
                // First waits up to reconnectTimeout for the version text. A nonzero result leads
                // to a second wait for the remaining time.
                CommandResult cr = _wijiCom.SendAndGetResult(null, reconnectTimeout, true, 1, "AT Command version");
                Trace.TraceInformation("FirmwareUpdate - Retry = 0, " + cr.MessageNumber.ToString());
                if (cr.MessageNumber > 0)
                {
                    cr = _wijiCom.SendAndGetResult("", finalTimeout - reconnectTimeout, true, 1, null);
                    Trace.TraceInformation("FirmwareUpdate - Retry2 = 0, " + cr.MessageNumber.ToString());
                }
                objects.IState state = null;
                // A final 5-second probe must return MessageNumber 0 or an exception is thrown. On
                // success the access point state is refreshed for the revision check.
                cr = _wijiCom.SendAndGetResult("", 5000, true, 6, null);
                Trace.TraceInformation("FirmwareUpdate - Retry_STRM = 0, " + cr.MessageNumber.ToString());
                if (cr.MessageNumber == 0)
                {
                    state = _wijiCom.GetAccessPointState(true);
                }
                else
                {
                    throw _wijiCom.ExceptionFactory.getCommandException(Res.rcCouldNotCommunicateStrm);
                }

                // With firmware info, a revision or software type that differs from the target
                // throws.
                if (firmware != null)
                {
                    if (state.FirmwareRevision != firmware.FirmwareRevision ||
                        state.FirmwareSoftwareType != firmware.FirmwareSoftwareType)
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(Res.rcErrorOccurred);
                    }
                }

                Trace.TraceInformation("FirmwareUpdate - State updated ");
            }
            else if (verify)
            {
                // A sensor target is only reconnected and checked when verify is set. Without it,
                // the method ends after the disconnect.
                Trace.TraceInformation("FirmwareUpdate - Waiting for STRM");
                _wijiCom.InitializeAccessPoint();
                // The connection gets two tries, first within reconnectTimeout and then within the
                // remaining time. Both failing throws.
                if (!_wijiCom.connectToSensor(_sensorName, reconnectTimeout, true))
                {
                    Trace.TraceInformation("FirmwareUpdate - Retry ");
                    if (!_wijiCom.connectToSensor(_sensorName, finalTimeout - reconnectTimeout, true))
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(Res.rcCouldNotCommunicateWithSensorAtLeastOnce);
                    }
                }

                Trace.TraceInformation("FirmwareUpdate - Retry done ");
                DeviceState state = GetSensorState(false, false, false, false, true, false, false);

                if (state != null && firmware != null)
                {
                    // If the sensor reports a different version, the update command sequence is
                    // repeated once. A disconnect follows, then a two-try reconnect and a final
                    // check that throws on mismatch.
                    if (state.FirmwareRevision != firmware.FirmwareRevision ||
                        state.FirmwareSoftwareType != firmware.FirmwareSoftwareType)
                    {
                        Trace.TraceInformation("FirmwareUpdate - Retry2");
                        StartStep("confifg");

                        CommandResult cr = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.Format_Update_Firmware), _wijiCom.ComTimeout, true);
                        Trace.TraceInformation("FirmwareUpdate: Format_Update_Firmware, Check Timeout, Retry2:" + cr.MessageNumber.ToString());
                        if (cr.MessageNumber == 0)
                        {
                            _wijiCom.Send(getCurrentLanguage().getCommand(Commands.Format_Update_Firmware));
                            Trace.TraceInformation("FirmwareUpdate: Timeout 2");
                        }
                        cr = _wijiCom.SendAndGetResult("", _wijiCom.ComTimeout, true, 2);
                        Trace.TraceInformation("FirmwareUpdate: Check Timeout, Retry3:" + cr.MessageNumber.ToString());
                        if (cr.MessageNumber == 0)
                        {
                            _wijiCom.Send(getCurrentLanguage().getCommand(Commands.Format_Update_Firmware));
                        }
                        Trace.TraceInformation("FirmwareUpdate: Check Timeout done, Retry3:" + cr.MessageNumber.ToString());

                        _wijiCom.DisconnectAccessPoint(true);

                        if (!_wijiCom.connectToSensor(_sensorName, reconnectTimeout, true))
                        {
                            Trace.TraceInformation("FirmwareUpdate - Retry4: " + cr.MessageNumber.ToString());
                            if (!_wijiCom.connectToSensor(_sensorName, finalTimeout - reconnectTimeout, true))
                            {
                                throw _wijiCom.ExceptionFactory.getCommandException(Res.rcCouldNotCommunicateStrm);
                            }
                        }


                        Trace.TraceInformation("FirmwareUpdate - Retry4.5 done: " + cr.MessageNumber.ToString());
                        state = GetSensorState(false, false, false, false, true, false, false);
                        if (state != null && firmware != null)
                        {
                            Trace.TraceInformation("FirmwareUpdate - Retry5: " + cr.MessageNumber.ToString());
                            if (state.FirmwareRevision != firmware.FirmwareRevision ||
                                state.FirmwareSoftwareType != firmware.FirmwareSoftwareType)
                            {
                                throw _wijiCom.ExceptionFactory.getCommandException(Res.rcErrorOccurred);
                            }
                        }
                    }                   
                }
            }
        }

        /// <summary>
        /// Runs only for a sensor, not the access point, with FastTimer above 1. It reads the
        /// sensor state and calls Timer(true) when the sensor is not recording.
        /// </summary>
        protected void AfterSendInfoFile()
        {
            if (!base.isAccessPoint() && getTimerParameters().FastTimer > 1)
            {
                StartStep("state");

                if (!(GetSensorState(true, false, false, false, false, false, false).InnerState as BaseSensorState).IsRecording)
                {
                    Timer(true);
                }
            }
        }

        /// <summary>
        /// Builds the progress steps for internalRun: one group per named file, plus one step per
        /// command. Weights are divided by nFiles, which counts empty names too, and by the retry
        /// count where a group repeats.
        /// </summary>
        public override List<actions.steps.StepInfos> addSteps(List<actions.steps.StepInfos> steps, int bto)
        {
            int nAllRetries = _wijiCom.Retries + 1;
            int nFiles = _parameters.getFileNames().Length;
            for (int i = 0; i < nFiles; ++i)
            {
                if (string.IsNullOrEmpty(_parameters.getFileNames()[i]))
                    continue;

                if (_parameters.getFileNames()[i].Equals(FirmwareFilename, StringComparison.OrdinalIgnoreCase))
                {
                    // Firmware gets two passes of firmware, yModem and reset steps, each weight
                    // halved. Example: one firmware file gives 2.5, 15 and 10 per pass, totaling
                    // 5, 30 and 20. With multi-part sending, the reset share splits into 5 for
                    // multi_timeout and 15 for reset.
                    const int reboot = 2;
                    steps.Add(new actions.steps.StepInfos(_wijiCom.ComTimeout * reboot, 1, "remove"));
                    for (int r = 0; r < reboot; ++r)
                    {
                        steps.Add(new actions.steps.StepInfos(_wijiCom.ComTimeout, 5d / reboot / nFiles, "firmware"));
                        steps.Add(new actions.steps.StepInfos(_wijiCom.YModem, 30d / reboot / nFiles, "yModem"));
                        if (firmwareSendMultiPart > 0)
                        {
                            steps.Add(new actions.steps.StepInfos(120 * 1000, 5d / reboot / nFiles, "multi_timeout"));
                            steps.Add(new actions.steps.StepInfos(210 * 1000, 15d / reboot / nFiles, "reset"));
                        }
                        else
                        {
                            steps.Add(new actions.steps.StepInfos(210 * 1000, 20d / reboot / nFiles, "reset"));
                        }
                    }
                    // reset2 and format are added unless the parameters are SendFirmwareFile with
                    // verify off. They use the same finalTimeout rule as AfterSendFirmware.
                    if (!(_parameters is SendFirmwareFile) || ((SendFirmwareFile)_parameters).getVerify())
                    {
                        int finalTimeout = 195000;
                        FirmwareInfo firmware = (_parameters is SendFirmwareFile) ? ((SendFirmwareFile)_parameters).getFirmwareInfo() : null;
                        if (firmware != null && firmware.MetaInfos != null)
                        {
                            finalTimeout = (firmware.MetaInfos.ResetTime + firmware.MetaInfos.FormatTime) * (1000);
                        }
                        steps.Add(new actions.steps.StepInfos(finalTimeout, 30, "reset2"));
                        steps.Add(new actions.steps.StepInfos(finalTimeout, 10, "format"));
                    }
                }
                else if (_parameters.getFileNames()[i].Equals(GeneralInfoFilename, StringComparison.OrdinalIgnoreCase) || _parameters.getFileNames()[i].Equals(GeneralInfo2Filename, StringComparison.OrdinalIgnoreCase))
                {
                    // nAllRetries is Retries + 1, so each try has its own firmware and yModem
                    // steps. Example: Retries 2 and one file gives three pairs weighted about 3.33
                    // and 26.67.
                    for (int j = 0; j < nAllRetries; ++j)
                    {
                        steps.Add(new actions.steps.StepInfos(_wijiCom.ComTimeout, 10d / nAllRetries / nFiles, "firmware"));
                        steps.Add(new actions.steps.StepInfos(_wijiCom.YModem, 80d / nAllRetries / nFiles, "yModem"));
                    }
                    steps.Add(new actions.steps.StepInfos(bto * (2), 10, "state"));
                }
                else
                {
                    for (int j = 0; j < nAllRetries; ++j)
                        steps.Add(new actions.steps.StepInfos(2500, 10d / nAllRetries / nFiles, "remove " + _parameters.getFileNames()[i]));

                    for (int j = 0; j < nAllRetries; ++j)
                    {
                        steps.Add(new actions.steps.StepInfos(_wijiCom.ComTimeout, 10d / nAllRetries / nFiles, "firmware"));
                        steps.Add(new actions.steps.StepInfos(_wijiCom.YModem, 90d / nAllRetries / nFiles, "yModem"));
                    }
                }
            }
            if (_parameters.getCommands() != null)
            {
                for (int i = 0; i < _parameters.getCommands().Length; ++i)
                {
                    // Each command gets a step named by its own text, matching StartStep(cmd) in
                    // AfterSendFiles.
                    steps.Add(new actions.steps.StepInfos(bto * (2), 10, _parameters.getCommands()[i]));
                }
            }

            return steps;
        }
    }
}
