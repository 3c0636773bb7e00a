/*
 * Reinitializes a device in a fixed order: stop recording, kill processes, read counters from
 * level sensors and data loggers, format storage according to the Initialize type, write those
 * counters back, restart the timer and power the sensor off. Each phase is announced with
 * StartStep so progress lines up with the estimates built in addSteps. Commands are looked up in
 * the current language, and a phase is skipped when the language has no command for it. Format
 * commands whose special timeout is zero or less go through sendCommandWithReconnect, which
 * expects the link to drop and then reconnects.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.wijilib.Languages;

namespace com.zalrenex.wijilib.actions.impl
{
    public class InitializeAction : TimerAction
    {
        /// <summary>
        /// Typed copy of the parameters set in setParameters; Format reads the Initialize type and
        /// the reset flag from it.
        /// </summary>
        Initialize _parameters;

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (Initialize)parameters;
        }

        /// <summary>
        /// Gives TimerAction the timer settings carried by the Initialize parameters.
        /// </summary>
        protected override TimerParameters getTimerParameters()
        {
            return _parameters.TimerParameters;
        }

        public override object internalRun()
        {
            // Stays null for other device types, or when the returned inner state is not a
            // LevelSensorState, and in that case the counters are not written back.
            LevelSensorState minState = null;
            string command;

            StartStep(STOP_RECORDING);
            // A null command means the language has no stop-recording command, so RecOff is
            // skipped.
            command = getCurrentLanguage().getCommand(Commands.Rec_Off, false);
            if (command != null)
                RecOff();
            killProcesses();

            if (isLevelSensor() || isDataLogger())
            {
                StartStep(ASKING_FOR_CURENT_DATE);
                
                // Only the second flag, configuration, is requested. The read happens before
                // Format so the counter values can be restored after the format clears the device.
                minState = GetSensorState(false, true, false, false, false, false, false).InnerState as LevelSensorState;
            }

            StartStep(FORMATING);
            this.Format();

            // Counters are restored only after Format and only if the earlier read produced a
            // state.
            if ((isLevelSensor() || isDataLogger()) && minState != null)
            {
                StartStep(UPDATE_COUNTERS);
                UpdateCounters(minState);
            }
            
            StartStep(STARTING_TIMER_STEP);
            // The lookup only checks that the language supports starting the timer; Timer(false)
            // does the actual send.
            command = getCurrentLanguage().getCommand(Commands.File_StartTimer, 1);
            if (command != null)
                Timer(false);

            StartStep(POWER_OFF);
            command = getCurrentLanguage().getCommand(Commands.Board_PowerOffSensor);
            if (command != null)
            {
                // A negative result from Send means the power-off command failed, which aborts the
                // action.
                if (_wijiCom.Send(getCurrentLanguage().getCommand(Commands.Board_PowerOffSensor), true, getCurrentLanguage().getStandardErrors()) < 0)
                {
                    throw _wijiCom.ExceptionFactory.getCommandException(POWER_OFF);
                }
            }

            StopSteps();

            return true;
        }

        /// <summary>
        /// Nothing is written unless AwakeTime is positive. Each counter is then sent only when its
        /// own value is positive, with a 2000 ms timeout, in this order: battery date, measures
        /// count, awake time, HRS frames. The first failure throws, so later counters are not sent.
        /// Example: AwakeTime 30 and MeasuresCount 0 send the battery date (if its epoch is
        /// positive) and the awake time, and skip the measures count.
        /// </summary>
        protected void UpdateCounters(LevelSensorState conf)
        {
            if (conf.AwakeTime > 0)
            {
                if (conf.DateBatteryEpoch > 0)
                {
                    String command = getCurrentLanguage().getCommand(Commands.Set_DateBattery, conf.DateBattery);
                    if (command != null && _wijiCom.Send(
                            getCurrentLanguage().getCommand(Commands.Set_DateBattery, conf.DateBattery), 2000, true, getCurrentLanguage().getStandardErrors()) < 0)
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(LEVEL_SENSOR_BATTERY_ERROR);
                    }
                }

                if (conf.MeasuresCount > 0)
                {
                    String command = getCurrentLanguage().getCommand(Commands.Set_MeasuresNumber, conf.MeasuresCount);
                    if (command != null && _wijiCom.Send(
                            getCurrentLanguage().getCommand(Commands.Set_MeasuresNumber, conf.MeasuresCount), 2000, true, getCurrentLanguage().getStandardErrors()) < 0)
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(LEVEL_SENSOR_MEASURES_NUMBER_ERROR);
                    }
                }

                if (conf.AwakeTime > 0)
                {
                    String command = getCurrentLanguage().getCommand(Commands.Set_AwakTime, conf.AwakeTime);
                    if (command != null && _wijiCom.Send(
                            getCurrentLanguage().getCommand(Commands.Set_AwakTime, conf.AwakeTime), 2000, true, getCurrentLanguage().getStandardErrors()) < 0)
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(LEVEL_SENSOR_AWAKETIME_ERROR);
                    }
                }

                if (conf.HRSFramesSent > 0)
                {
                    String command = getCurrentLanguage().getCommand(Commands.Set_HRSFramesSent, conf.HRSFramesSent);
                    if (command != null && _wijiCom.Send(
                            getCurrentLanguage().getCommand(Commands.Set_HRSFramesSent, conf.HRSFramesSent), 2000, true, getCurrentLanguage().getStandardErrors()) < 0)
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(LEVEL_SENSOR_HRS_ERROR);
                    }
                }
            }
        }

        /// <summary>
        /// Used for commands that drop the connection. The command is sent with a 1000 ms timeout;
        /// a non-negative result means the device still answered, so it is sent once more. If it
        /// answers again, the command counts as failed. Otherwise the access point is disconnected.
        /// With no sensor name, or when the access point serial matches it, the code waits up to 75
        /// s for CONNECT, waits 75 s more when that returns a positive message number, and requires
        /// a final 5 s exchange to return 0. Otherwise connectToSensor is tried twice, 45 s each.
        /// </summary>
        protected void sendCommandWithReconnect(string command, string errorOnCommand, string errorOnReconnect)
        {
            //no need to wait the answer, the command will fail
            CommandResult cr = _wijiCom.SendAndGetResult(command, 1000, true, 0, getCurrentLanguage().getStandardErrors());

            if (cr.MessageNumber >= 0)
                cr = _wijiCom.SendAndGetResult(command, 1000, true, 0, getCurrentLanguage().getStandardErrors());

            if (cr.MessageNumber >= 0)
                throw _wijiCom.ExceptionFactory.getCommandException(errorOnCommand);

            _wijiCom.DisconnectAccessPoint(true);
            if (_sensorName == null || _sensorName == _wijiCom.GetCurrentAccessPointState().SerialNumber)
            {
                //reconnect, since the AP is probably disconnected
                cr = _wijiCom.SendAndGetResult(null, 75000, true, 1, "CONNECT");
                if (cr.MessageNumber > 0)
                    cr = _wijiCom.SendAndGetResult("", 75000, true, 1, null);

                cr = _wijiCom.SendAndGetResult("", 5000, true, 6, null);
                if (cr.MessageNumber != 0)
                    throw _wijiCom.ExceptionFactory.getCommandException(errorOnReconnect);
            }
            else if (!_wijiCom.connectToSensor(_sensorName, 45000, true) && !_wijiCom.connectToSensor(_sensorName, 45000, true))
            {
                throw _wijiCom.ExceptionFactory.getCommandException(errorOnReconnect);
            }
        }

        internal void Format()
        {
            bool needReconnect = false;
            string command;

            Commands cmd = Commands.File_Format;
            // The backup delete runs first, with a 100 ms timeout and its result ignored.
            command = getCurrentLanguage().getCommand(Commands.File_DeleteBackup);
            if (!String.IsNullOrEmpty(command))
            {
                _wijiCom.SendAndGetResult(command, 100, true, 0, getCurrentLanguage().getStandardErrors());
            }

            try
            {
                command = getCurrentLanguage().getCommand(Commands.Board_RestoreProgram);
                var state = _wijiCom.getSensorInfoState(_sensorName);
                // Restoring the program is attempted only when the language has the command, the
                // sensor info state is known and the device supports flash configuration backup.
                if (!String.IsNullOrEmpty(command) && state != null && DeviceInformations.supportsFlashConfigBackup(_sensorName, state)) 
                {
                    StartStep(CONFIG_RESTORE);
                    _wijiCom.SendAndGetResult(command, 5000, true, 0, getCurrentLanguage().getStandardErrors());
                }
            }
            catch { /* we don't want this to stop/crash the initialisation */ }

            // Full mode sends power-off twice with 100 ms timeouts and ignores both results before
            // formatting.
            if (_parameters.getType() == Initialize.InitializeType.Full)
            {
                command = getCurrentLanguage().getCommand(Commands.Board_PowerOffSensor);
                if (!String.IsNullOrEmpty(command))
                {
                    _wijiCom.SendAndGetResult(command, 100, true, 0, getCurrentLanguage().getStandardErrors());
                    _wijiCom.SendAndGetResult(command, 100, true, 0, getCurrentLanguage().getStandardErrors());
                }

                StartStep(FAT32_FORMAT);

                command = getCurrentLanguage().getCommand(Commands.File_Format);
                // Falls back to File_SimpleFormat when the language has no File_Format command.
                cmd = command != null ? Commands.File_Format : Commands.File_SimpleFormat;
                command = getCurrentLanguage().getCommand(cmd);
                // A special timeout of zero or less marks a command that drops the link. Otherwise
                // the command gets 120 s, and if that fails an empty read waits another 120 s; the
                // step throws only when both fail.
                if (getCurrentLanguage().specialTimeOut(cmd, _wijiCom.ComTimeout) <= 0L)
                {
                    sendCommandWithReconnect(command, FAT32_FORMAT_ERROR, RECONNECT_ERROR);
                    needReconnect = true;
                }
                else if (_wijiCom.SendAndGetResult(command, 120000, true, 0, getCurrentLanguage().getStandardErrors()).MessageNumber < 0 &&
                    _wijiCom.SendAndGetResult("", 120000, true, getCurrentLanguage().getStandardErrors()).MessageNumber < 0)
                {
                    throw _wijiCom.ExceptionFactory.getCommandException(FAT32_FORMAT_ERROR);
                }
                // Cleared right after the FAT32 step, so only the firmware and read-only format
                // steps decide whether the final reset is skipped.
                needReconnect = false;

                command = getCurrentLanguage().getCommand(Commands.File_FormatFirmware);
                if (command != null)
                {
                    StartStep(FIRMWARE_FORMAT);
                    if (getCurrentLanguage().specialTimeOut(Commands.File_FormatFirmware, _wijiCom.ComTimeout) <= 0L)
                    {
                        sendCommandWithReconnect(command, FAT32_FORMAT_ERROR, RECONNECT_ERROR);
                        needReconnect = true;
                    }
                    else if (_wijiCom.SendAndGetResult(command, 60000, true, 0, getCurrentLanguage().getStandardErrors()).MessageNumber < 0 &&
                        _wijiCom.SendAndGetResult("", 30000, true, getCurrentLanguage().getStandardErrors()).MessageNumber < 0)
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(FAT32_FORMAT_ERROR);
                    }
                }
            }
            else if (_parameters.getType() == Initialize.InitializeType.Quick)
            {
                // Quick mode only runs the simple format. A reconnect here is not cleared later,
                // because the read-only format block below does not run for Quick.
                needReconnect = false;
                //Simple mode
                StartStep(FAT32_FORMAT);
                command = getCurrentLanguage().getCommand(Commands.File_SimpleFormat);
                if (!String.IsNullOrEmpty(command))
                {
                    if (getCurrentLanguage().specialTimeOut(Commands.File_SimpleFormat, _wijiCom.ComTimeout) <= 0L)
                    {
                        sendCommandWithReconnect(command, FAT32_FORMAT_ERROR, RECONNECT_ERROR);
                        needReconnect = true;
                    }
                    else if (_wijiCom.SendAndGetResult(command, 60000, true, 0, getCurrentLanguage().getStandardErrors()).MessageNumber < 0 &&
                        _wijiCom.SendAndGetResult("", 30000, true, getCurrentLanguage().getStandardErrors()).MessageNumber < 0)
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(FAT32_FORMAT_ERROR);
                    }
                }
            }

            // FileSystem and Full both format the read-only area, allowing up to 180 s.
            // needReconnect is cleared first, so only this step's outcome counts.
            if (_parameters.getType() == Initialize.InitializeType.FileSystem ||
                _parameters.getType() == Initialize.InitializeType.Full)
            {
                needReconnect = false;
                StartStep(FAT32_RO_FORMAT);
                command = getCurrentLanguage().getCommand(Commands.File_FormatRo);
                if (!String.IsNullOrEmpty(command))
                {
                    if (getCurrentLanguage().specialTimeOut(Commands.File_FormatRo, _wijiCom.ComTimeout) <= 0L)
                    {
                        sendCommandWithReconnect(command, FAT32_FORMAT_ERROR, RECONNECT_ERROR);
                        needReconnect = true;
                    }
                    else if (_wijiCom.SendAndGetResult(command, 180000, true, 0, getCurrentLanguage().getStandardErrors()).MessageNumber < 0 &&
                        _wijiCom.SendAndGetResult("", 30000, true, getCurrentLanguage().getStandardErrors()).MessageNumber < 0)
                    {
                        throw _wijiCom.ExceptionFactory.getCommandException(FAT32_FORMAT_ERROR);
                    }
                }
            }

            // The reset is skipped when the last format step already went through a disconnect and
            // reconnect. It uses sendCommandWithReconnect because a reset drops the link.
            if (_parameters.doReset() && !needReconnect)
            {
                command = getCurrentLanguage().getCommand(Commands.Board_Reset);
                if (!String.IsNullOrEmpty(command))
                {
                    StartStep(BOARD_RESET);
                    sendCommandWithReconnect(command, RESET_ERROR, RECONNECT_ERROR);
                }
            }
        }

        /// <summary>
        /// Estimates are in milliseconds, and retries counts attempts. Example: Retries 2 gives 3
        /// attempts, so the first FAT32 step is 360000 and the firmware step is 60000 + 90000 =
        /// 150000.
        /// </summary>
        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            int retries = _wijiCom.Retries + 1;

            steps.Add(new StepInfos(bto, STARTING_TIMER_STEP));
            if (isLevelSensor() || isDataLogger())
            {
                steps.Add(new StepInfos(bto * 2, ASKING_FOR_CURENT_DATE));
            }
            steps.Add(new StepInfos(5000, UPDATE_COUNTERS));
            steps.Add(new StepInfos(120000 * retries, FAT32_FORMAT));
            steps.Add(new StepInfos(60000 + 30000 * retries, FIRMWARE_FORMAT));//Full mode
            steps.Add(new StepInfos(60000 + 30000 * retries, FAT32_FORMAT));//reformat FAT32 fs if FIRMWARE_FORMAT failed
            steps.Add(new StepInfos(180000, FAT32_RO_FORMAT));
            if (isLevelSensor() || isDataLogger())
                steps.Add(new StepInfos(bto * 3, SET_SENSOR_CONFIGURATION));
            steps.Add(new StepInfos(60000, BOARD_RESET));

            return steps;
        }
    }
}
