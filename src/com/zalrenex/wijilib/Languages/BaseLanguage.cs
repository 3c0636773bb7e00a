/*
 * Describes, for one device command shell, the text the host sends and the replies it reads. It
 * keeps tables of command templates, reply messages, error texts and data-file name templates,
 * each an array indexed by the value of its enum, and a null slot means the shell has no such
 * item. The base constructor fills the tables through the virtual initMessages, initCommands and
 * initFileNames, so a derived language adjusts them by overriding these. The getters format
 * templates through UnixTimeFormatter and build file names, and isCorrectDataFile matches a listed
 * name against the file names the tables can produce. The interpret methods turn raw shell output
 * (diagnosis, configuration, mount, battery, free space, CRC) into key/value lists, and the two
 * nested interpreters read fixed-column directory listings and ask the language which entries are
 * data files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using com.zalrenex.wijilib.objects;

namespace com.zalrenex.wijilib.Languages
{
    /// <summary>
    /// Every method either reads the tables built during construction or parses text passed to it.
    /// The two lazily cached arrays are built on their first call and never refreshed afterwards.
    /// </summary>
    public abstract class BaseLanguage : ILanguage
    {
        /// <summary>
        /// Returned as is by getLogFilesName. Nothing here assigns it, so it stays null unless a
        /// derived language sets it.
        /// </summary>
        protected string logFilesName;

        /// <summary>
        /// Filled on the first getAvailableInputTypes call. Changes made to dataTypes after that
        /// call are not reflected.
        /// </summary>
        private string[] _availableInputTypes;

        /// <summary>
        /// Cache for getStandardErrors, built on its first call. Because it is protected, a derived
        /// language may preset it, and the preset array is then returned untouched.
        /// </summary>
        protected string[] _standardErrors;

        /// <summary>
        /// Returned by getDirectoryInterpreter. It stays null unless a derived language assigns
        /// one, for example a DirectoryInterpreter or DirectoryInterpreter_Old built with this
        /// language.
        /// </summary>
        protected IDirectoryInterpreter _directoryInterpreter;

        private string[] types = {
            $"DefaultDataFile",
            $"DefaultLogsFile",
            $"DefaultPowerLogsFile",
            $"DefaultConfigFile",
            $"DefaultEventsFile",
            $"SavedDataFileBase",
            $"AutoSavedDataFileBase"
        };

        /// <summary>
        /// Each table has one slot per enum member and is indexed with (int)member, which lines up
        /// only when the enum values run from zero without gaps. fileNames holds format templates
        /// where {0} is the data-file type text, {1} the data type text and {2} the sensor id, as
        /// getFileName fills them.
        /// </summary>
        protected string[] fileNames = new string[Enum.GetValues(typeof(FileNames)).Length];
        /// <summary>
        /// dataTypes holds the text of each data type, used both in file names and in
        /// getAvailableInputTypes. A null slot means the language has no such type.
        /// </summary>
        protected string[] dataTypes = new string[Enum.GetValues(typeof(DataTypes)).Length];
        /// <summary>
        /// Text for each data-file type, placed as {0} in the fileNames templates. A null slot
        /// excludes that type from getFileName and isCorrectDataFile.
        /// </summary>
        protected string[] dataFilesTypes = new string[Enum.GetValues(typeof(DataFileTypes)).Length];
        /// <summary>
        /// commands holds the shell command templates read by the getCommand overloads. messages
        /// and errorMessages hold the reply texts the device prints.
        /// </summary>
        protected string[] commands = new string[Enum.GetValues(typeof(Commands)).Length];
        protected string[] messages = new string[Enum.GetValues(typeof(Messages)).Length];
        protected string[] errorMessages = new string[Enum.GetValues(typeof(ErrorsMessages)).Length];

        /// <summary>
        /// The init methods are virtual and called from this base constructor, so an override runs
        /// before any derived constructor body. It can see derived fields that have initializers,
        /// but not values assigned in the derived constructor. initFileNames runs last, so it can
        /// rely on the message and command tables already being filled.
        /// </summary>
        public BaseLanguage()
        {
            initMessages();
            initCommands();
            initFileNames();
        }

        /// <summary>
        /// The base clears the data type and data-file type tables and leaves every fileNames slot
        /// at its default null. Until a derived language fills all three, getFileName returns null
        /// and isCorrectDataFile returns false.
        /// </summary>
        protected virtual void initFileNames()
        {
            for (int i = 0; i < dataFilesTypes.Length; i++)
            {
                dataFilesTypes[i] = null;
            }

            for (int i = 0; i < dataTypes.Length; i++)
            {
                dataTypes[i] = null;
            }
        }

        #region Parameters getters

        /// <summary>
        /// Capability defaults. A derived language overrides the ones its device differs on.
        /// </summary>
        public virtual bool limitYModemTo128()
        {
            return false;
        }

        public virtual bool canUseWildCard()
        {
            return true;
        }

        public virtual bool canUseYModemWildCard()
        {
            return false;
        }

        /// <summary>
        /// A null or empty result makes getFileName return the bare formatted name, with no
        /// directory prefix.
        /// </summary>
        public virtual String getDataDirectory(String sensorId)
        {
            return null;
        }
        #endregion

        #region Languages strings

        /// <summary>
        /// Any member not listed in the switch gives null, which getAvailableInputTypes treats as
        /// not offered.
        /// </summary>
        public String getInputTypeFromDataType(DataTypes dt)
        {
            switch (dt)
            {
                case DataTypes.Linear:
                    return InputTypes.LINEAR;
                case DataTypes.Graph:
                    return InputTypes.GRAPH;
                case DataTypes.GraphLog:
                    return InputTypes.GRAPH_LOG;
                case DataTypes.Rotary:
                    return InputTypes.ROTARY;
                case DataTypes.XYZ:
                    return InputTypes.XYZ;
                case DataTypes.Generic:
                    return InputTypes.GENERIC;
                case DataTypes.Bearing:
                    return InputTypes.BEARING;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Lists the language's own text (dataTypes[i]) for each data type that has a text and also
        /// maps to an InputTypes constant, in enum order. The constant only filters and is not
        /// returned. The loop starts at 1, so the member with value 0 is never listed. With the
        /// base tables, where every slot is null, the result is an empty array, and that empty
        /// array is cached.
        /// </summary>
        public String[] getAvailableInputTypes()
        {
            if (_availableInputTypes == null)
            {
                var list = new List<String>();
                for (int i = 1; i < dataTypes.Length; i++)
                {
                    if (dataTypes[i] == null)
                        continue;
                    var type = getInputTypeFromDataType((DataTypes)i);
                    if (type == null)
                        continue;
                    list.Add(dataTypes[i]);
                }
                _availableInputTypes = list.ToArray();
            }
            return _availableInputTypes;
        }


        /// <summary>
        /// Hook run before the table search. Returning false rejects the name without searching;
        /// the base accepts everything.
        /// </summary>
        protected virtual bool isCorrectDataFilePre(string sensorName, string dataFile,
            FilesTypeInfos filesInfos)
        {
            return true;
        }

        /// <summary>
        /// Accepts a name that equals, ignoring case, the DefaultDataFile name built for some
        /// allowed pair of data type and data-file type, or that starts with the SavedDataFileBase
        /// or AutoSavedDataFileBase name for such a pair. filesInfos must not be null, and a null
        /// array inside it means no restriction on that dimension. Because getFileName adds the
        /// data directory, dataFile must carry the same directory prefix to match.
        /// </summary>
        public bool isCorrectDataFile(string sensorName, string dataFile,
            FilesTypeInfos filesInfos)
        {
            if (string.IsNullOrEmpty(dataFile))
                return false;
            if (!isCorrectDataFilePre(sensorName, dataFile, filesInfos))
                return false;
            // These locals shadow the fields of the same names. The locals are the caller's
            // filters, while this.fileNames, this.dataTypes and this.dataFilesTypes are the
            // language's tables.
            var fileNames = filesInfos.getFileNames();
            var dataFileTypes = filesInfos.getDataFileTypes();
            var dataTypes = filesInfos.getDataTypes();
            // The outer loop runs over data types and the inner loops over data-file types. The
            // first match returns true, so the order of the three patterns does not change the
            // result.
            for (int iDataType = 0; iDataType < this.dataTypes.Length; iDataType++)
            {
                // A data type is skipped when the language has no text for it or the caller's
                // filter excludes it.
                if (this.dataTypes[iDataType] == null ||
                    (dataTypes != null && Array.IndexOf(dataTypes, (DataTypes)iDataType) < 0))
                    continue;
                // Recherche le match avec les noms de fichiers typiques
                if (this.fileNames[(int)FileNames.DefaultDataFile] != null)
                {
                    if (fileNames == null ||
                        Array.IndexOf(fileNames, FileNames.DefaultDataFile) >= 0)
                    {
                        for (int iFileType = 0; iFileType < this.dataFilesTypes.Length; iFileType++)
                        {
                            if (this.dataFilesTypes[iFileType] == null)
                                continue;
                            if (dataFileTypes != null && Array.IndexOf(dataFileTypes, (DataFileTypes)iFileType) < 0)
                                continue;
                            // The type, file-type and template slots were each checked for null
                            // above, so getFileName returns a string here and the comparison has a
                            // real operand.
                            if (dataFile.Equals(
                                getFileName(
                                    sensorName, FileNames.DefaultDataFile, (DataTypes)iDataType,
                                    (DataFileTypes)iFileType)
                                , StringComparison.OrdinalIgnoreCase))
                            {
                                return true;
                            }
                        }
                    }
                }
                if (this.fileNames[(int)FileNames.SavedDataFileBase] != null)
                {
                    if (fileNames == null ||
                        Array.IndexOf(fileNames, FileNames.SavedDataFileBase) >= 0)
                    {
                        for (int iFileType = 0; iFileType < this.dataFilesTypes.Length; iFileType++)
                        {
                            if (this.dataFilesTypes[iFileType] == null)
                                continue;
                            if (dataFileTypes != null && Array.IndexOf(dataFileTypes, (DataFileTypes)iFileType) < 0)
                                continue;
                            // Saved files only need to start with the base name, so any suffix
                            // after it is accepted. Unlike the exact match above, this StartsWith
                            // uses the default comparison, which is case-sensitive and uses the
                            // current culture.
                            if (dataFile.StartsWith(
                                getFileName(
                                    sensorName, FileNames.SavedDataFileBase, (DataTypes)iDataType,
                                    (DataFileTypes)iFileType)))
                            {
                                return true;
                            }
                        }
                    }
                }
                // The same prefix test for auto-saved files, with the template check and the
                // filter check merged into one condition.
                if (this.fileNames[(int)FileNames.AutoSavedDataFileBase] != null &&
                    (fileNames == null ||
                     Array.IndexOf(fileNames, FileNames.AutoSavedDataFileBase) >= 0))
                {
                    for (int iFileType = 0; iFileType < this.dataFilesTypes.Length; iFileType++)
                    {
                        if (this.dataFilesTypes[iFileType] == null)
                            continue;
                        if (dataFileTypes != null && Array.IndexOf(dataFileTypes, (DataFileTypes)iFileType) < 0)
                            continue;
                        if (dataFile.StartsWith(
                            getFileName(
                                sensorName, FileNames.AutoSavedDataFileBase, (DataTypes)iDataType,
                                (DataFileTypes)iFileType)))
                        {
                            return true;
                        }
                    }
                }
            }
            // Also reached when every table slot or filter excludes all pairs, as with the base
            // language's null tables.
            return false;
        }

        protected virtual void initMessages()
        {
            // Replies of the device shell (see WijiCom.Terminal_*); a derived language replaces or
            // removes (null) the ones its device does not give.
            messages[(int)Messages.LinkReady] = "CONNECT";
            messages[(int)Messages.YModemGetBegin] = WijiCom.Terminal_Ok_Ymodem;
            messages[(int)Messages.YModemPutBegin] = WijiCom.Terminal_Ok_YModemSend;
            messages[(int)Messages.FirmwareCopy] = WijiCom.Terminal_Firmware_Copy;
            // getStandardErrors picks slots 0 to 2 of this table by number. The ErrorsMessages
            // values of these members therefore decide which texts it returns.
            errorMessages[(int)ErrorsMessages.Arguments] = "argument";
            errorMessages[(int)ErrorsMessages.IncorrectCommand] = WijiCom.Terminal_Err_Cmd2;
            // The reply constant is stripped of trailing CR and LF characters before storing, so
            // the stored text has no line ending.
            errorMessages[(int)ErrorsMessages.ExecutionError] = WijiCom.Terminal_Err_Cmd.TrimEnd('\r', '\n');
            errorMessages[(int)ErrorsMessages.FileNotFound] = WijiCom.Terminal_Err_File;
            // The restart and register cases share the same text.
            messages[(int)Messages.SensorAlreadyExistRestart] = $"Sensor address already taken!";
            messages[(int)Messages.SensorAlreadyExistRegister] = $"Sensor address already taken!";
            messages[(int)Messages.UnableToTakeSensorBack] = $"Unable to take back sensor address";
            messages[(int)Messages.UnableToStopDataStreaming] = $"Unable to stop data streaming";
            messages[(int)Messages.SomeFilesNotSavedSensorOffline] = $"Some files could not be backed up. Sensor Off-Line";
            messages[(int)Messages.SomeFilesNotSavedSensorOnline] = $"Some files could not be backed up. Sensor On-Line";
            messages[(int)Messages.UnableToHaveUniqueSensors] = $"Unable to find unique addresses for sensors";
            errorMessages[(int)ErrorsMessages.SocketErrorCommandLine] = $"Error in socket communication\nCommand line";
            errorMessages[(int)ErrorsMessages.ParameterizingEmuWithEmu] = $"Can't set EMU parameters from an EMU";
            errorMessages[(int)ErrorsMessages.CommandLineTimedOut] = $"WiJi didn't respond in time to the command line";
            errorMessages[(int)ErrorsMessages.SocketErrorGetData] = $"Error in socket communication\n Get data";
            errorMessages[(int)ErrorsMessages.CommandLineTimedOutGettingData] = $"WiJi didn't respond in time to the command line\nin the process of getting data";
            errorMessages[(int)ErrorsMessages.NotInCmdLineMode] = $"WiJi is not in command line mode";
        }

        /// <summary>
        /// Templates use composite-format placeholders that the getCommand overloads fill through
        /// UnixTimeFormatter. A null slot marks a command the shell lacks, and getCommand then
        /// returns null for it.
        /// </summary>
        protected virtual void initCommands()
        {
            commands[(int)Commands.Get_RTC] = $"date";
            // {0:dd/MM/yyyy HH:mm:ss} writes a DateTime argument day first, with a 24-hour clock
            // and seconds.
            commands[(int)Commands.Set_RTC] = "setdate {0:dd/MM/yyyy HH:mm:ss}";
            commands[(int)Commands.Show_Directory] = $"ls";
            commands[(int)Commands.Show_Directory_Short] = $"dir";
            commands[(int)Commands.Show_Memory_Status] = $"free";
            commands[(int)Commands.Do_Mount] = $"mount -p0";
            commands[(int)Commands.Do_Unmount] = $"mount";
            commands[(int)Commands.Do_Erase] = $"append -op";
            // The InputTypes.PARAM_* constants are interpolated once, here, so the stored template
            // holds their text literally. getCommand fills no {n} placeholder for them.
            commands[(int)Commands.Do_Rename] = $"move -op0 -n1 \"{InputTypes.PARAM_OLDNAME}\"";
            commands[(int)Commands.Do_Copy] = $"move -op0 -n2 \"{InputTypes.PARAM_OLDNAME}\"";
            commands[(int)Commands.Do_Manage_Parameters] = $"mode {Modes.COMMAND_LINE}";
            commands[(int)Commands.Do_Reboot] = $"reboot";
            commands[(int)Commands.Do_Reset] = $"reboot -p";
            commands[(int)Commands.Do_DiagMode] = $"mode diag";
            commands[(int)Commands.Do_EnterProtoConfirm] = null;
            commands[(int)Commands.Do_EnterProtoEraseAll] = null;
            commands[(int)Commands.Do_EnterProtoEraseLogs] = null;
            commands[(int)Commands.Do_Mode_Console] = $"mode console";
            commands[(int)Commands.Do_Mode_CmdLine] = null;
            commands[(int)Commands.Do_USB_Info] = $"urc";
            commands[(int)Commands.Do_BatteryDiag] = $"power";
            commands[(int)Commands.Do_Get_Measure] = $"read";
            commands[(int)Commands.Get_Port_Rate] = null;
            commands[(int)Commands.Set_Port_Rate] = null;
            // The nested interpolation only yields the constant's text inside quotes.
            commands[(int)Commands.Set_RTC_UNIX] = $"setdate \"{$"{InputTypes.PARAM_UNIXTIME}"}\"";
            commands[(int)Commands.Turn_SLEEPOFF] = $"sleepoff";
            commands[(int)Commands.File_Exists] = $"if exists \"{InputTypes.PARAM_FILENAMES}\" echo 1";
            commands[(int)Commands.File_MD5] = $"md5";
            commands[(int)Commands.File_CRC32] = null;
            commands[(int)Commands.File_CRC16] = null;
            commands[(int)Commands.Get_Version_Firmware] = null;
            commands[(int)Commands.Get_Runtime_Info] = null;
            commands[(int)Commands.Usbcomstart] = $"usbcom start";
            commands[(int)Commands.Usbcomstop] = $"usbcom stop";
            // [path] is plain text, not a format placeholder, so it passes through getCommand
            // unchanged.
            commands[(int)Commands.Usbcomsize] = $"exists -size [path]";
            commands[(int)Commands.Transaction_Assisted_Start] = null;
            commands[(int)Commands.Transaction_Timed_Start] = null;
            commands[(int)Commands.Transaction_Assisted_Transfert_Files] = null;
            commands[(int)Commands.Transaction_Timed_Event] = null;
            commands[(int)Commands.Get_Power_Status] = $"power";
            commands[(int)Commands.Get_Power_Levels] = null;
            commands[(int)Commands.Set_Low_Power_Minimum] = null;
            commands[(int)Commands.Set_High_Power_Minimum] = null;
            commands[(int)Commands.Set_Usb_Power_Minimum] = null;
            commands[(int)Commands.Get_Ambiant_Temperature] = null;
            commands[(int)Commands.Get_DSP_Temperature] = null;
            commands[(int)Commands.Get_CMP_Temperature] = null;
            commands[(int)Commands.TestTCPCOM_Client] = null;
            commands[(int)Commands.TestTCPCOM_Server] = null;
            commands[(int)Commands.ApplyConfig_DataLogging] = null;
            commands[(int)Commands.ApplyConfig_External_Recording] = null;
            commands[(int)Commands.ApplyConfig_AddressAllocation] = null;
            commands[(int)Commands.ApplyConfig_Gain] = null;
            commands[(int)Commands.ApplyConfig_SampleRate] = null;
            commands[(int)Commands.File_SendFile] = null;
            commands[(int)Commands.UnknownCommand] = null;
            // Access point (register commands take " <value>" appended by the caller).
            // The language's own version reply is read for the board table (BaseAction.GetSensorState).
            commands[(int)Commands.VERSION] = "GET VERSION DB";
            commands[(int)Commands.getVersionShort] = "GET VERSION";
            commands[(int)Commands.getStatus1] = "GET STATUS";
            commands[(int)Commands.CONFIG] = "GET CONFIG";
            commands[(int)Commands.CONFIG2] = "GET CONFIG 2";
            commands[(int)Commands.CONFIG3] = "GET CONFIG 3";
            commands[(int)Commands.HARDWARE_VERSION] = "GET VERSION HW";
            commands[(int)Commands.BOARD_INFOS] = "GET VERSION DB";
            commands[(int)Commands.BUILD_VERSION] = "GET VERSION BUILD";
            commands[(int)Commands.GetConnected] = "GET CONNECTED";
            commands[(int)Commands.GetStorageInfo] = "GET DISKFREE";
            commands[(int)Commands.GetModemDiag] = "GET DIAG MODEM";
            // getCommand(ConnectToSensor, null) turns the null into an empty string and gives
            // "CONNECT " with a trailing space.
            commands[(int)Commands.ConnectToSensor] = "CONNECT {0}";
            commands[(int)Commands.CancelCommand] = "CANCEL";
            commands[(int)Commands.NetStatusOff] = "NETSTATUS OFF";
            commands[(int)Commands.RfStatusOff] = "RFSTATUS OFF";
            commands[(int)Commands.ResetNetwork] = "NETRESET";
            commands[(int)Commands.ResetNetwork2] = "NETRESET FULL";
            commands[(int)Commands.NetAddressAllocationType] = "NETMODE";
            commands[(int)Commands.NetDefaultLease] = "NETLEASE";
            commands[(int)Commands.RFPower] = "NETPOWER";
            commands[(int)Commands.SaveConfig] = "SAVE";
            commands[(int)Commands.FullPowerdown] = "POWERDOWN";
            commands[(int)Commands.STAY_CONNECTED] = "STAY {0}";
            // State queries (replies read through devicestate.interpretdatas).
            commands[(int)Commands.CLOCK] = "date";
            commands[(int)Commands.DELTAHOUR] = "date -d";
            commands[(int)Commands.TIMEZONE] = "timezone";
            commands[(int)Commands.GetDate] = "date";
            commands[(int)Commands.GetDateTest] = "date -u";
            commands[(int)Commands.SSID_PASSWORD] = "conf wifi";
            commands[(int)Commands.FIRMWARE_VERSION_INFOS] = "firmware info";
            commands[(int)Commands.VOLTAGE_EXTENSIONS] = "conf value";
            commands[(int)Commands.EXTENSIONS_OFFSETS] = "conf offsets";
            commands[(int)Commands.ECOV_COEF] = "conf ecov";
            commands[(int)Commands.SENSITIVITY] = "conf sensitivity";
            commands[(int)Commands.ECART_MIN] = "ecart {0}";
            commands[(int)Commands.RECORDING] = "rec";
            commands[(int)Commands.APN] = "modem apn";
            commands[(int)Commands.GetSensorInfo] = "sensor info";
            commands[(int)Commands.GetSettings] = "settings";
            commands[(int)Commands.PS] = "ps";
            commands[(int)Commands.measurement] = "read";
            commands[(int)Commands.CalibrationMeasurementList] = "calib list";
            commands[(int)Commands.P1] = "p1";
            // Files.
            commands[(int)Commands.DIR] = "ls {0}";
            commands[(int)Commands.DIRALL] = "dir {0}";
            commands[(int)Commands.LS] = "ls {0}";
            commands[(int)Commands.GetFile] = "cat {0}";
            commands[(int)Commands.READ_FILE] = "cat {0}";
            commands[(int)Commands.SHOW_FILE] = "cat {0}";
            commands[(int)Commands.FileGet] = "get {0}";
            commands[(int)Commands.CRC] = "crc {0}";
            commands[(int)Commands.CRC_ON_FILE] = "crc -f {0}";
            commands[(int)Commands.delete] = "rm {0}";
            commands[(int)Commands.Delete_File] = "rm {0}";
            commands[(int)Commands.DELETE_FILE] = "rm {0}";
            commands[(int)Commands.DELETE_FILES] = "rm {0}";
            commands[(int)Commands.DelFile] = "rm {0}";
            commands[(int)Commands.FileDelete] = "rm {0}";
            commands[(int)Commands.KillFile] = "rm -f {0}";
            commands[(int)Commands.Remove] = "rm {0}";
            commands[(int)Commands.RemoveInfo] = "rm {0}";
            commands[(int)Commands.RemoteDelete] = "rm {0}";
            commands[(int)Commands.File_DeleteBackup] = "rm /backup/*";
            // This template uses two placeholders. The one-argument getCommand fills {1} with an
            // empty string, so getCommand(RenameFile, "a") gives "mv a " and a rename needs the
            // two-argument overload.
            commands[(int)Commands.RenameFile] = "mv {0} {1}";
            commands[(int)Commands.maintainFolder] = "mkdir {0}";
            commands[(int)Commands.Write_File] = "sync";
            commands[(int)Commands.Cache] = "cache";
            commands[(int)Commands.SaveFileList] = "save list";
            commands[(int)Commands.authenticateFile] = "auth {0}";
            commands[(int)Commands.preProcessFile] = "preprocess {0}";
            commands[(int)Commands.batchStart] = "batch start";
            commands[(int)Commands.batchStop] = "batch stop";
            commands[(int)Commands.thenresponse] = "OK";
            commands[(int)Commands.sendCrcfile_C] = "crc -c {0}";
            commands[(int)Commands.sendFirmwareCommand] = "firmware {0}";
            commands[(int)Commands.sendYmodemVsed] = "ry -v";
            commands[(int)Commands.sendXmodem] = "rx {0}";
            commands[(int)Commands.recvFileXmodem] = "sx {0}";
            commands[(int)Commands.EnterXmodem] = "xmodem on";
            commands[(int)Commands.LeaveXmodem] = "xmodem off";
            commands[(int)Commands.XmodemCancelChar] = "xmodem cancel";
            commands[(int)Commands.Format_Update_Firmware] = "format firmware";
            commands[(int)Commands.FlashConfigBackup] = "flashcfg backup";
            commands[(int)Commands.Flash_Config_Save] = "flashcfg save";
            // Device control.
            commands[(int)Commands.ConnectDevice] = "connect";
            commands[(int)Commands.Disconnect] = "disconnect";
            commands[(int)Commands.BYE] = "bye";
            commands[(int)Commands.EXIT] = "exit";
            commands[(int)Commands.EXIT_MULTIPLE] = "exit {0}";
            commands[(int)Commands.QUIT_MULTIPLE] = "quit";
            commands[(int)Commands.reboot] = "reboot";
            commands[(int)Commands.Reset] = "reboot";
            commands[(int)Commands.SoftReset] = "reboot -s";
            commands[(int)Commands.Reboot_LPM900_400] = "reboot lpm";
            commands[(int)Commands.Board_PowerOffSensor] = "poweroff sensor";
            commands[(int)Commands.Board_Reset] = "reset board";
            commands[(int)Commands.Board_RestoreProgram] = "restore program";
            commands[(int)Commands.StartDevice] = "start";
            commands[(int)Commands.StopDevice] = "stop";
            commands[(int)Commands.ApplyParameters] = "apply";
            // The argument becomes the whole command, so any text can be sent through the same
            // formatting path.
            commands[(int)Commands.Raw_Send] = "{0}";
            commands[(int)Commands.KILL] = "kill {0}";
            commands[(int)Commands.KILL_PROCESS] = "kill {0}";
            commands[(int)Commands.KILLFORCE_PROCESS] = "kill -9 {0}";
            commands[(int)Commands.ABORT_PROCESSES] = "abort {0}";
            commands[(int)Commands.RESET_CONFIG] = "reset config";
            commands[(int)Commands.RESET_CRONTAB] = "reset crontab";
            commands[(int)Commands.RESET_MODEM] = "reset modem";
            commands[(int)Commands.RESET_TIMEZONE] = "reset timezone";
            commands[(int)Commands.SAVE_CONFIG] = "save config";
            commands[(int)Commands.save] = "save";
            commands[(int)Commands.CLEAR_ALARMS] = "alarms clear";
            commands[(int)Commands.SDCONFIG] = "sdconfig";
            commands[(int)Commands.SDCONFIG_OFF] = "sdconfig off";
            commands[(int)Commands.SEND_MESSAGE] = "sms send {0}";
            commands[(int)Commands.ModemConfig] = "modem config";
            commands[(int)Commands.ModemPower] = "modem power {0}";
            commands[(int)Commands.LORA_COMMAND] = "lora {0}";
            commands[(int)Commands.LORA_OFF] = "lora off";
            commands[(int)Commands.LORA_TEST] = "lora test {0}";
            commands[(int)Commands.REFRESH_LORA_STATE] = "lora state";
            commands[(int)Commands.RTC_ENABLE] = "rtc on {0}";
            commands[(int)Commands.RTC_DISABLE] = "rtc off";
            commands[(int)Commands.RTC_OFFSET] = "rtc offset {0}";
            // Settings.
            commands[(int)Commands.SetDate] = "setdate {0:dd/MM/yyyy HH:mm:ss}";
            commands[(int)Commands.SetDateTest] = "setdate -u {0:dd/MM/yyyy HH:mm:ss}";
            commands[(int)Commands.SetFrameDate] = "framedate {0:dd/MM/yyyy HH:mm:ss}";
            commands[(int)Commands.SET_TIMEZONE] = "timezone {0:dd/MM/yyyy HH:mm:ss}";
            // Format strings such as timestamp and on;off are handed to UnixTimeFormatter together
            // with the argument, so their output depends on that formatter.
            commands[(int)Commands.SYSSTAMP] = "sysstamp {0:timestamp}";
            commands[(int)Commands.SetMeasureInterval] = "interval {0}";
            commands[(int)Commands.Timer] = "timer {0}";
            commands[(int)Commands.File_StartTimer] = "timer start {0}";
            commands[(int)Commands.StartRecord] = "rec {0:on;off}";
            commands[(int)Commands.StartRecordAfter] = "rec after {0}";
            commands[(int)Commands.Rec] = "rec {0:on;off}";
            commands[(int)Commands.Rec_Off] = "rec {0:on;off}";
            commands[(int)Commands.SET_RECORDING] = "rec {0:on;off}";
            commands[(int)Commands.RecPastAndFuture] = "rec past {0}";
            commands[(int)Commands.RecPastAndFuture2] = "rec future {0}";
            commands[(int)Commands.Set_AwakTime] = "set awaketime {0}";
            commands[(int)Commands.Set_DateBattery] = "set batterydate {0:dd/MM/yyyy}";
            commands[(int)Commands.Set_MeasuresNumber] = "set measures {0}";
            commands[(int)Commands.SetBatteryChangeDate] = "battery date {0:dd/MM/yyyy HH:mm:ss}";
            commands[(int)Commands.SetBatteryChangeErase] = "battery erase {0}";
            commands[(int)Commands.SetBatteryChangeSave] = "battery save {0}";
            commands[(int)Commands.FormatGauge] = "gauge format {0}";
            commands[(int)Commands.SetNetRFPower] = "rfpower {0}";
            // Only the name after set is filled in; the 0 is part of the template.
            commands[(int)Commands.SetInvalidVoltageLevelMin] = "set {0} 0";
        }

        /// <summary>
        /// Returns the raw template with its placeholders still in it, or null when the command is
        /// unsupported.
        /// </summary>
        public String getCommand(Commands cmd)
        {
            return commands[(int)cmd];
        }

        /// <summary>
        /// Formats with the argument as {0} and an empty string as {1}, so one-placeholder
        /// templates and two-placeholder ones like RenameFile both format without error. A template
        /// using {2} would throw FormatException. A null argument becomes an empty string.
        /// </summary>
        public String getCommand(Commands cmd, Object arg)
        {
            String s = commands[(int)cmd];
            if (s == null)
                return null;
            if (arg == null)
            {
                arg = string.Empty;
            }
            return String.Format(UnixTimeFormatter.instance, commands[(int)cmd], arg, string.Empty);
        }

        /// <summary>
        /// Both null arguments become empty strings before formatting.
        /// </summary>
        public String getCommand(Commands cmd, Object arg1, Object arg2)
        {
            String s = commands[(int)cmd];
            if (s == null)
                return null;
            if (arg1 == null)
            {
                arg1 = string.Empty;
            }
            if (arg2 == null)
            {
                arg2 = string.Empty;
            }
            return String.Format(UnixTimeFormatter.instance, commands[(int)cmd], arg1, arg2);
        }

        /// <summary>
        /// A null or empty argument array returns the raw template, placeholders and all. Otherwise
        /// String.Format needs more arguments than the highest placeholder index, or it throws
        /// FormatException.
        /// </summary>
        public String getCommandArgs(Commands cmd, Object[] args)
        {
            String s = commands[(int)cmd];
            if (s == null)
                return null;
            if (args == null || args.Length == 0)
            {
                return commands[(int)cmd];
            }
            return String.Format(UnixTimeFormatter.instance, commands[(int)cmd], args);
        }

        /// <summary>
        /// Only the save command decides this; Do_Mode_Console and Do_Erase may still be null.
        /// </summary>
        public bool hasFlashConfigBackupCommands()
        {
            return getCommand(Commands.Flash_Config_Save) != null;
        }

        /// <summary>
        /// Appends the flash-save sequence in this order: console mode, erase, flash save, console
        /// mode again. Any step whose command is null is skipped. With the base templates this adds
        /// four lines: "mode console", "append -op", "flashcfg save", "mode console". Nothing is
        /// added for a null list or when Flash_Config_Save is unsupported.
        /// </summary>
        public void appendFlashConfigBackupSaveCommands(IList<string> target)
        {
            if (target == null)
                return;
            if (!hasFlashConfigBackupCommands())
                return;
            string setModeConsole = getCommand(Commands.Do_Mode_Console);
            string doErase = getCommand(Commands.Do_Erase);
            string flashConfigBackupSave = getCommand(Commands.Flash_Config_Save);
            if (setModeConsole != null)
                target.Add(setModeConsole);
            if (doErase != null)
                target.Add(doErase);
            if (flashConfigBackupSave != null)
                target.Add(flashConfigBackupSave);
            if (setModeConsole != null)
                target.Add(setModeConsole);
        }

        /// <summary>
        /// Do_Reset gets 0, and every other command keeps the caller's timeout. args is not read
        /// here and is left for overrides.
        /// </summary>
        public virtual int specialTimeOut(Commands command, int normalTimeout, params Object[] args)
        {
            return command == Commands.Do_Reset ? 0 : normalTimeout;
        }

        #region Get Material Local Information

        /// <summary>
        /// Null for a slot the language left empty.
        /// </summary>
        public String getError(ErrorsMessages msg)
        {
            return errorMessages[(int)msg];
        }

        public String getMessage(Messages msg)
        {
            return messages[(int)msg];
        }

        public String getLogFilesName()
        {
            return logFilesName;
        }

        /// <summary>
        /// Returns null when the data type, data-file type or template slot is null. Otherwise it
        /// formats the template and prefixes the data directory and a '/'. Example: template
        /// "{2}_{1}{0}", type texts "lin" and ".csv", sensor "S1" and directory "data" give
        /// "data/S1_lin.csv"; with no directory the result is "S1_lin.csv".
        /// </summary>
        public String getFileName(String sensorid, FileNames file, DataTypes dataType,
            DataFileTypes fileType)
        {
            if (dataTypes[(int)dataType] == null)
                return null;
            if (dataFilesTypes[(int)fileType] == null)
                return null;
            if (fileNames[(int)file] == null)
                return null;

            var s = String.Format(fileNames[(int)file], dataFilesTypes[(int)fileType], dataTypes[(int)dataType], sensorid);
            var dataDir = getDataDirectory(sensorid);
            if (!String.IsNullOrEmpty(dataDir))
            {
                return dataDir + "/" + s;
            }
            return s;
        }

        /// <summary>
        /// Picks errorMessages slots 2, 1 and 0 by number, in that order, and caches the array on
        /// the first call, so later table changes do not show.
        /// </summary>
        public String[] getStandardErrors()
        {
            if (_standardErrors == null)
            {
                _standardErrors = new[] { errorMessages[2], errorMessages[1], errorMessages[0] };
            }

            return _standardErrors;
        }

        /// <summary>
        /// Returns the live table, so a caller who changes it also changes what getError returns.
        /// </summary>
        public String[] getAllErrors()
        {
            return errorMessages;
        }

        public virtual IDirectoryInterpreter getDirectoryInterpreter()
        {
            return _directoryInterpreter;
        }


        /// <summary>
        /// Each line is split at its first colon only, so a value such as a time keeps its own
        /// colons. Lines without a colon are dropped, and both parts are trimmed. Unknown keys and
        /// unparseable values add nothing, and a result with no entries comes back as null rather
        /// than empty. lines must not be null.
        /// </summary>
        public virtual List<KeyValuePair<string, object>> interpretDiag(string lines, string command)
        {
            var ret = new List<KeyValuePair<string, object>>();
            foreach (
                var line in
                    lines.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(line => line.Split(new[] { ':' }, 2))
                        .Where(line => line.Length == 2))
            {
                line[0] = line[0].Trim();
                line[1] = line[1].Trim();
                TreatDiagLine(ret, line[0], line[1], command);
            }

            if (ret.Count == 0)
                return null;
            return ret;
        }

        /// <summary>
        /// Returns false and adds nothing when the text does not parse. A null key parses without
        /// adding, which lets a caller just test a value. The nullable result is boxed, so the
        /// stored object is a plain int.
        /// </summary>
        protected bool AddIntValue(List<KeyValuePair<string, object>> l, string key, string value)
        {
            var i = Utilities.getIntValue(value);
            if (!i.HasValue)
                return false;
            if (key != null)
                l.Add(new KeyValuePair<string, object>(key, i));
            return true;
        }

        /// <summary>
        /// The same rules as AddIntValue, for a long.
        /// </summary>
        protected bool AddLongValue(List<KeyValuePair<string, object>> l, string key, string value)
        {
            var i = Utilities.getLongValue(value);
            if (!i.HasValue)
                return false;
            if (key != null)
                l.Add(new KeyValuePair<string, object>(key, i));
            return true;
        }

        /// <summary>
        /// The same rules as AddIntValue, for a decimal.
        /// </summary>
        protected bool AddDecimalValue(List<KeyValuePair<string, object>> l, string key, string value)
        {
            var d = Utilities.getDecimalValue(value);
            if (!d.HasValue)
                return false;
            if (key != null)
                l.Add(new KeyValuePair<string, object>(key, d));
            return true;
        }

        /// <summary>
        /// The first key gets Utilities.getIntValue of the whole text, and the second key gets the
        /// number after the first separator. If the first read fails, nothing is added and the
        /// method returns false. A separator that is missing or at index 0 stores null for the
        /// second key. Example with '-': for "9600-0", n is 4 and the second number is read from
        /// index 5 on.
        /// </summary>
        protected bool AddTwoIntValue(List<KeyValuePair<string, object>> l, char separator, string key1,
            string key2, string value)
        {
            var i = Utilities.getIntValue(value);
            if (!i.HasValue)
                return false;
            if (key1 != null)
                l.Add(new KeyValuePair<string, object>(key1, i));
            if (key2 != null)
            {
                var n = value.IndexOf(separator);
                if (n > 0)
                    l.Add(new KeyValuePair<string, object>(key2, Utilities.getIntValue(value, n + 1, value.Length)));
                else
                    l.Add(new KeyValuePair<string, object>(key2, null));
            }
            return true;
        }

        /// <summary>
        /// Keys match by case-insensitive prefix for the battery and UART lines, and by exact text
        /// or case-sensitive prefix for the SMS and modem keys. Returns false only for a key it
        /// does not recognize. A recognized key whose value fails to parse still returns true with
        /// nothing added, and interpretDiag ignores the result anyway.
        /// </summary>
        protected virtual bool TreatDiagLine(List<KeyValuePair<string, object>> l, string key, string value,
            string command)
        {
            // The French and English battery keys are stored under their own names rather than
            // merged.
            if (key.IndexOf("Batterie", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddDecimalValue(l, "Batterie", value);
            }
            else if (key.IndexOf("Battery", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddDecimalValue(l, "Battery", value);
            }
            else
            {
                if (key.IndexOf("Parametres UART", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    AddTwoIntValue(l, '-', "Bitrate", "Parity", value);
                }
                // The box's SMS and modem diagnoses give the bridge box state's own keys
                // (BridgeBoxState.KEY_SMS_*, KEY_MODEM_*, WijiSystemMessages.KEY_MODST / KEY_MODRSSI),
                // typed as its treatValue casts them: counts as int, the sent dates as dates, the
                // modem state as a TaskState, the RSSI as a number, the rest as text.
                else if (key.StartsWith("Sms", StringComparison.Ordinal) && key.EndsWith("Count", StringComparison.Ordinal))
                    AddIntValue(l, key, value);
                else if (key.StartsWith("Sms", StringComparison.Ordinal))
                {
                    // Parsed with the invariant culture. A date in any other form is dropped
                    // without an entry.
                    DateTime sent;
                    if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out sent))
                        l.Add(new KeyValuePair<string, object>(key, sent));
                }
                else if (key == WijiSystemMessages.KEY_MODST)
                {
                    // Case-insensitive enum parse. Enum.TryParse also accepts a numeric string,
                    // which yields that value even when no TaskState member has it. This branch is
                    // tested before the generic Modem prefix branch, so this key is typed rather
                    // than kept as text.
                    TaskState modemState;
                    if (Enum.TryParse(value, true, out modemState))
                        l.Add(new KeyValuePair<string, object>(key, modemState));
                }
                else if (key == WijiSystemMessages.KEY_MODRSSI)
                    AddDecimalValue(l, key, value);
                else if (key.StartsWith("Modem", StringComparison.Ordinal))
                    l.Add(new KeyValuePair<string, object>(key, value));
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The base default of 0; an override returns its own count.
        /// </summary>
        public virtual int interpretDiagLineCount()
        {
            return 0;
        }

        /// <summary>
        /// Uses the same line splitting and the same null-for-empty rule as interpretDiag, with
        /// TreatConfigLine deciding each key.
        /// </summary>
        public virtual List<KeyValuePair<string, object>> interpretConfig(string lines, string command)
        {
            var ret = new List<KeyValuePair<string, object>>();
            foreach (
                var line in
                    lines.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(line => line.Split(new[] { ':' }, 2))
                        .Where(line => line.Length == 2))
            {
                line[0] = line[0].Trim();
                line[1] = line[1].Trim();
                TreatConfigLine(ret, line[0], line[1], command);
            }

            if (ret.Count == 0)
                return null;
            return ret;
        }

        /// <summary>
        /// Keys match by case-insensitive prefix and are stored under the matched prefix, not the
        /// full key, so "Sample rate (Hz)" is stored as "Sample rate". The French and English
        /// labels are kept as separate keys. Returns false only for an unrecognized key.
        /// </summary>
        protected virtual bool TreatConfigLine(List<KeyValuePair<string, object>> l, string key, string value,
            String command)
        {
            if (key.IndexOf("Taux d'échantillonnage", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(l, "Taux d'échantillonnage", value);
            }
            else if (key.IndexOf("Sample rate", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(l, "Sample rate", value);
            }
            else if (key.IndexOf("Gain d'entrée", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(l, "Gain d'entrée", value);
            }
            else if (key.IndexOf("Input gain", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(l, "Input gain", value);
            }
            else if (key.IndexOf("Intervalle de temps", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Splits a "first-second" value into the two keys named here, through
                // AddTwoIntValue.
                AddTwoIntValue(l, '-', "Intervalle de temps", "Temps d'enregistrement", value);
            }
            else if (key.IndexOf("Allocation", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Defaults to Dynamic. The value is searched case-sensitively, and "fix" wins over
                // "stat" when both appear. An entry is always added, even for empty text.
                var a = AddressAllocationType.Dynamic;
                if (value.IndexOf("fix", StringComparison.Ordinal) >= 0)
                {
                    a = AddressAllocationType.Fixed;
                }
                else if (value.IndexOf("stat", StringComparison.Ordinal) >= 0)
                {
                    a = AddressAllocationType.Auto;
                }
                l.Add(new KeyValuePair<string, object>("Allocation", a));
            }
            else if (key.IndexOf("Fichier de trace", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(l, "Fichier de trace", value);
            }
            else if (key.IndexOf("Log file", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(l, "Log file", value);
            }
            else if (key.IndexOf("Adresse", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(l, "Adresse", value);
            }
            else if (key.IndexOf("Address", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(l, "Address", value);
            }
            else if (key.IndexOf("Rotary", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(l, "Rotary", value);
            }
            else
                return false;
            return true;
        }

        public virtual int interpretConfigLineCount()
        {
            return 0;
        }

        /// <summary>
        /// The base has no measure parsing and returns null.
        /// </summary>
        public virtual double[] interpretMeasure(String lines)
        {
            return null;
        }

        /// <summary>
        /// Returns an empty list, not null, for empty input. Otherwise it holds one
        /// MSD_usb_connected flag, which is true when "U20" appears anywhere in the text.
        /// </summary>
        public List<KeyValuePair<string, object>> interpretMount(string lines)
        {
            var ret = new List<KeyValuePair<string, object>>();
            if (string.IsNullOrEmpty(lines))
                return ret;
            if (lines.Contains("U20"))
            {
                ret.Add(new KeyValuePair<string, object>("MSD_usb_connected", true));
            }
            else
            {
                ret.Add(new KeyValuePair<string, object>("MSD_usb_connected", false));
            }
            return ret;
        }

        /// <summary>
        /// Collects every line containing "Battery Percentage" or "Duty" as a "Batterie" double, so
        /// several matching lines give several entries. text must not be null.
        /// </summary>
        public List<KeyValuePair<string, object>> interpretBatteryPercentage(string text)
        {
            var l = new List<KeyValuePair<string, object>>();

            var lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                if (line.Contains("Battery Percentage") || line.Contains("Duty"))
                {
                    try
                    {
                        // Splits at every colon and reads only the second piece. Example: "Battery
                        // Percentage: 87 %" gives " 87 %", which becomes " 87 " after removing
                        // '%', is trimmed to "87" and parses as 87.0.
                        var power = line.Split(':');
                        if (power.Length > 1)
                        {
                            var pval = double.Parse(power[1].Replace("%", "").Trim(), CultureInfo.InvariantCulture);
                            l.Add(new KeyValuePair<string, object>("Batterie", pval));
                        }
                        else throw new FormatException("Unsupported power format");
                    }
                    catch (FormatException e)
                    {
                        // Both a line with no colon and a value that double.Parse rejects end up
                        // here. The line is logged to the console and skipped, so one bad line
                        // does not stop the rest.
                        Console.WriteLine($"Battery percentage not found on line {i}: {e.Message}");
                    }
                }
            }

            return l;
        }

        /// <summary>
        /// Reads the first data row of a space- or tab-separated table. A row whose first field is
        /// not a number is taken as a header and sets the column indexes by name prefix, and rows
        /// with two or fewer fields are ignored. Returns null if no data row with usable indexes is
        /// found.
        /// </summary>
        public List<KeyValuePair<string, object>> interpretDiskFree(string lines)
        {
            var ret = new List<KeyValuePair<string, object>>();
            // Defaults for output without a header: column 0 is read as available and column 2 as
            // used. -1 for the byte column means there is none.
            int iUsedBlocks = 2, iAvailBlocks = 0, iAvailBytes = -1;

            foreach (var line in lines.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var ss = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (ss.Length > 2)
                {
                    if (Utilities.getIntValue(ss[0]) == null)
                    {
                        // A header resets both block columns to -1, so when it names neither,
                        // every later data row is skipped. iAvailBytes keeps any value set
                        // earlier.
                        iUsedBlocks = iAvailBlocks = -1;
                        for (int i = 0; i < ss.Length; i++)
                        {
                            // A word starting with "navailable" does not start with "available",
                            // so the two tests never claim the same column.
                            if (ss[i].StartsWith("used", StringComparison.OrdinalIgnoreCase))
                                iUsedBlocks = i;
                            else if (ss[i].StartsWith("available", StringComparison.OrdinalIgnoreCase))
                                iAvailBlocks = i;
                            else if (ss[i].StartsWith("navailable", StringComparison.OrdinalIgnoreCase))
                                iAvailBytes = i;
                        }
                        continue;
                    }

                    if (iUsedBlocks < 0 || iAvailBlocks < 0)
                        continue;

                    // DiskSpaceTotal is the available column minus the navailable column, and
                    // DiskSpaceFree is the used column minus that column, floored at 0. Example
                    // with no header and the row "100 50 30": available is 100, used is 30 and
                    // there is no byte column, giving 100 and 30.
                    var dUsed = 0;
                    var dAvail = Utilities.getIntValue(ss[iAvailBlocks]);
                    if (iAvailBytes != -1)
                        dUsed = Utilities.getIntValue(ss[iAvailBytes]) ?? 0;
                    if (dAvail != null)
                        ret.Add(new KeyValuePair<string, object>("DiskSpaceTotal", dAvail - dUsed));

                    int? dFree = Utilities.getIntValue(ss[iUsedBlocks]);
                    if (dFree != null)
                    {
                        ret.Add(new KeyValuePair<string, object>("DiskSpaceFree", Math.Max(0, dFree.Value - dUsed)));
                    }

                    // Stops at the first data row, so later rows are never read.
                    return ret;
                }
            }

            return null;
        }

        /// <summary>
        /// The base reports background execution, redirection and chaining as unsupported, and each
        /// matching builder returns null, consistent with the false from its can* method.
        /// </summary>
        public virtual bool canDoBackgroundExecution()
        {
            return false;
        }

        public virtual String getWithBackground(string command)
        {
            return null;
        }

        public virtual bool canDoRedirectOut()
        {
            return false;
        }

        public virtual String getWithRedirectOut(string command, bool append, int type, string redirection)
        {
            return null;
        }

        public virtual bool canDoRedirectIn()
        {
            return false;
        }

        public virtual String getWithRedirectIn(string command, string redirection)
        {
            return null;
        }

        public virtual bool canDoChainingCommands(ChainingCommandType type)
        {
            return false;
        }

        public virtual String geWithChaining(ChainingCommandType type, string command1, string command2)
        {
            return null;
        }

        public virtual String geWithChaining(ChainingCommandType type, params string[] commands)
        {
            return null;
        }

        /// <summary>
        /// Null means this language defines no firmware file name.
        /// </summary>
        public virtual String getFirmwareFileName()
        {
            return null;
        }

        /// <summary>
        /// Reads pairs of lines: a line starting with "CRC " names a file, taken from its sixth
        /// character on and trimmed, and the next line holds the value. The value follows '$' when
        /// the digit-count text comes before it; otherwise it starts at "0x". An unparseable value
        /// is stored as -1. A "CRC " line followed by neither form makes the whole result null, and
        /// a repeated name overwrites the earlier entry.
        /// </summary>
        public Dictionary<string, long> interpretCrcs(string result, bool crc32)
        {
            String separatorText = crc32 ? "8 digits" : "4 digits";
            var ret = new Dictionary<string, long>();
            var lines = result.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < lines.Length; i++)
            {
                // A "CRC " line with no following line is skipped.
                if (lines[i].StartsWith("CRC ") && lines.Length > (i + 1))
                {
                    int n1 = lines[i + 1].IndexOf(separatorText);
                    int n2 = lines[i + 1].IndexOf('$');
                    if (n1 >= 0 && n2 > n1)
                    {
                        string s = lines[i + 1].Substring(n2 + 1).Trim();
                        // A leading 0x is skipped by starting the hex parse at index 2.
                        if (s.StartsWith("0x"))
                        {
                            ret[lines[i].Substring(5).Trim()] = StringUtilities.parseHexValue(s, 2, s.Length) ?? -1;
                        }
                        else
                        {
                            ret[lines[i].Substring(5).Trim()] = StringUtilities.parseHexValue(s) ?? -1;
                        }
                        // Skips the value line just used, so it is not tested as a CRC header.
                        i++;
                        continue;
                    }

                    if (lines[i + 1].Contains("0x"))
                    {
                        string s = lines[i + 1].Substring(lines[i + 1].IndexOf("0x")).Trim();
                        ret[lines[i].Substring(5).Trim()] = StringUtilities.parseHexValue(s, 2, 8) ?? -1;
                        i++;
                        continue;

                    }
                    return null;
                }
            }
            return ret;
        }

        /// <summary>
        /// Looks for the value whose key carries the digit-count text among the pairs
        /// Utilities.treatCommandResult gives for the reply. If the text is absent or no key
        /// carries it, the whole reply is parsed as hex from index 2, and -1 is returned when that
        /// also fails. A matching key with bad hex gives -1 at once, without the fallback parse.
        /// </summary>
        public long interpretCrc(string result, bool crc32)
        {
            String separatorText = crc32 ? "8 digits" : "4 digits";
            long? ret = null;
            if (result.Contains(separatorText))
            {
                // treatCommandResult is called with "md5" whatever the digit count is.
                var l = Utilities.treatCommandResult("md5", result);
                for (var i = 0; i < l.Count; i++)
                {
                    if (l[i].Key.Contains(separatorText))
                    {
                        if (l[i].Value.StartsWith("0x"))
                        {
                            ret = StringUtilities.parseHexValue(l[i].Value, 2, l[i].Value.Length) ?? -1;
                            break;
                        }
                        ret = StringUtilities.parseHexValue(l[i].Value) ?? -1;
                        break;
                    }
                }
            }

            if (ret == null)
            {
                ret = StringUtilities.parseHexValue(result, 2, 100) ?? -1;
            }

            return ret.Value;
        }

        #endregion

        #endregion

        /// <summary>
        /// Reads a listing where each line, dir.dirLine from begin to the exclusive end, has fixed
        /// columns. From begin: year at +1, '/' at +5, month at +6, '/' at +8, day at +9, hour at
        /// +12, ':' at +14, minute at +15, ':' at +17, second at +18, an 8-character size at +21
        /// and the name from +30. A short listing instead has a space at begin followed by the
        /// name.
        /// </summary>
        public class DirectoryInterpreter : IDirectoryInterpreter
        {
            protected ILanguage _language;

            public DirectoryInterpreter(ILanguage language)
            {
                _language = language;
            }

            /// <summary>
            /// In short mode, a space followed by a letter or '/' is enough. Otherwise, and also in
            /// short mode when that test fails, the line must be at least 30 characters long with
            /// both date slashes and both time colons at their columns. The short test reads
            /// begin+1, so dirLine needs a character there.
            /// </summary>
            public bool isFileLine(bool shortDir, DirStruct dir, int begin, int end)
            {
                if (shortDir)
                {
                    if (dir.dirLine[begin] == ' ' &&
                        (Char.IsLetter(dir.dirLine[begin + 1]) || dir.dirLine[begin + 1] == '/'))
                        return true;
                }
                if ((end - begin) < 30)
                    return false;
                if (dir.dirLine[begin + 5] != '/')
                    return false;
                if (dir.dirLine[begin + 8] != '/')
                    return false;
                if (dir.dirLine[begin + 14] != ':')
                    return false;
                if (dir.dirLine[begin + 17] != ':')
                    return false;
                return true;
            }

            /// <summary>
            /// Needs a file line whose last character before end is '/'.
            /// </summary>
            public bool isDir(bool shortDir, DirStruct dir, int begin, int end)
            {
                if (!isFileLine(shortDir, dir, begin, end))
                    return false;
                if (dir.dirLine[end - 1] == '/')
                    return true;
                return false;
            }

            /// <summary>
            /// Short listings carry no size, so the result is -1. A line that fails the layout, or
            /// a size field that does not parse, also gives -1.
            /// </summary>
            public int getSize(bool shortDir, DirStruct dir, int begin, int end)
            {
                if (shortDir)
                    return -1;
                if (!isFileLine(shortDir, dir, begin, end))
                    return -1;
                var v = Utilities.getIntValue(dir.dirLine, begin + 21, 8);
                if (!v.HasValue)
                    return -1;
                return v.Value;
            }

            /// <summary>
            /// DateTime.MinValue marks no date. Digits that parse but form no valid date, such as
            /// month 13, make the DateTime constructor throw ArgumentOutOfRangeException.
            /// </summary>
            public DateTime getDate(bool shortDir, DirStruct dir, int begin, int end)
            {
                if (shortDir)
                    return DateTime.MinValue;
                if (!isFileLine(shortDir, dir, begin, end))
                    return DateTime.MinValue;
                var year = Utilities.getIntValue(dir.dirLine, begin + 1, 4);
                var month = Utilities.getIntValue(dir.dirLine, begin + 6, 2);
                var day = Utilities.getIntValue(dir.dirLine, begin + 9, 2);
                var hour = Utilities.getIntValue(dir.dirLine, begin + 12, 2);
                var minute = Utilities.getIntValue(dir.dirLine, begin + 15, 2);
                var second = Utilities.getIntValue(dir.dirLine, begin + 18, 2);
                if (year == null || month == null || day == null || hour == null || minute == null || second == null)
                    return DateTime.MinValue;
                return new DateTime(year.Value, month.Value, day.Value, hour.Value, minute.Value, second.Value);
            }

            /// <summary>
            /// In short mode the name is everything after the leading space; otherwise it is
            /// everything from column 30, so a directory keeps its trailing '/'. A short-mode line
            /// that passes only the long layout test is still cut at begin+1.
            /// </summary>
            public string getName(bool shortDir, DirStruct dir, int begin, int end)
            {
                if (!isFileLine(shortDir, dir, begin, end))
                    return null;
                if (shortDir)
                    return dir.dirLine.Substring(begin + 1, end - begin - 1);
                return dir.dirLine.Substring(begin + 30, end - begin - 30);
            }

            /// <summary>
            /// Directories never count. The language's own name tables decide first; failing that,
            /// a few name prefixes, compared ignoring case, still mark the entry as a data file.
            /// </summary>
            public virtual bool isDataFile(DirStruct dir, int begin, int end, string sensorName)
            {
                if (isDir(dir.isShortDir, dir, begin, end))
                    return false;
                var name = getName(dir.isShortDir, dir, begin, end);
                // getName returns null for a line that isn't a file line, and such a line is not
                // a data file.
                if (name == null)
                    return false;
                if (_language != null && _language.isCorrectDataFile(sensorName, name, FilesTypeInfos.Everything))
                {
                    return true;
                }
                if (name.StartsWith("wij_", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (name.StartsWith("current", StringComparison.OrdinalIgnoreCase))
                    return true;
                if (name.StartsWith("logs.", StringComparison.OrdinalIgnoreCase))
                    return true;
                return false;
            }

            public bool hasFileSystem()
            {
                return true;
            }

            /// <summary>
            /// The base reports no folder support, and the method is virtual so a subclass can
            /// change that.
            /// </summary>
            public virtual bool hasDirectories()
            {
                return false;
            }
        }

        /// <summary>
        /// Reads an older fixed-column layout. From begin: a 'd' at +1 marks a directory, an
        /// 8-character size sits at +3, then year at +12, '-' at +16, month at +17, '-' at +19, day
        /// at +20, hour at +23, ':' at +25, minute at +26, ':' at +28, second at +29, and the name
        /// from +32.
        /// </summary>
        public class DirectoryInterpreter_Old : IDirectoryInterpreter
        {
            protected ILanguage _language;

            public DirectoryInterpreter_Old(ILanguage language)
            {
                _language = language;
            }

            /// <summary>
            /// Ignores shortDir and tests only the long layout: at least 32 characters, with the
            /// two dashes and the two colons at their columns.
            /// </summary>
            public bool isFileLine(bool shortDir, DirStruct dir, int begin, int end)
            {
                int l = end - begin;
                if (l < 32)
                    return false;
                if (dir.dirLine[begin + 16] != '-')
                    return false;
                if (dir.dirLine[begin + 19] != '-')
                    return false;
                if (dir.dirLine[begin + 25] != ':')
                    return false;
                if (dir.dirLine[begin + 28] != ':')
                    return false;
                return true;
            }

            public bool isDir(bool shortDir, DirStruct dir, int begin, int end)
            {
                if (!isFileLine(shortDir, dir, begin, end))
                    return false;
                if (dir.dirLine[begin + 1] == 'd')
                    return true;
                return false;
            }

            /// <summary>
            /// Follows the same -1 rules as DirectoryInterpreter.getSize, reading the size from
            /// column 3.
            /// </summary>
            public int getSize(bool shortDir, DirStruct dir, int begin, int end)
            {
                if (shortDir)
                    return -1;
                if (!isFileLine(shortDir, dir, begin, end))
                    return -1;
                var v = Utilities.getIntValue(dir.dirLine, begin + 3, 8);
                if (!v.HasValue)
                    return -1;
                return v.Value;
            }

            /// <summary>
            /// Short mode and lines failing the layout give DateTime.MinValue. Digits that form no
            /// valid date make the constructor throw.
            /// </summary>
            public DateTime getDate(bool shortDir, DirStruct dir, int begin, int end)
            {
                if (shortDir)
                    return DateTime.MinValue;
                if (!isFileLine(shortDir, dir, begin, end))
                    return DateTime.MinValue;
                var year = Utilities.getIntValue(dir.dirLine, begin + 12, 4);
                var month = Utilities.getIntValue(dir.dirLine, begin + 17, 2);
                var day = Utilities.getIntValue(dir.dirLine, begin + 20, 2);
                var hour = Utilities.getIntValue(dir.dirLine, begin + 23, 2);
                var minute = Utilities.getIntValue(dir.dirLine, begin + 26, 2);
                var second = Utilities.getIntValue(dir.dirLine, begin + 29, 2);
                if (year == null || month == null || day == null || hour == null || minute == null || second == null)
                    return DateTime.MinValue;
                return new DateTime(year.Value, month.Value, day.Value, hour.Value, minute.Value, second.Value);
            }

            /// <summary>
            /// The short-mode branch only runs for lines that passed the long layout test, and it
            /// then cuts at begin+1.
            /// </summary>
            public string getName(bool shortDir, DirStruct dir, int begin, int end)
            {
                if (!isFileLine(shortDir, dir, begin, end))
                    return null;
                if (shortDir)
                    return dir.dirLine.Substring(begin + 1, end - begin - 1);
                return dir.dirLine.Substring(begin + 32, end - begin - 32);
            }

            public bool hasFileSystem()
            {
                return true;
            }

            /// <summary>
            /// Not virtual here, unlike in DirectoryInterpreter.
            /// </summary>
            public bool hasDirectories()
            {
                return false;
            }

            /// <summary>
            /// Works as in DirectoryInterpreter, but the only fallback prefix is "current".
            /// </summary>
            public virtual bool isDataFile(DirStruct dir, int begin, int end, string sensorName)
            {
                if (isDir(dir.isShortDir, dir, begin, end))
                    return false;
                var name = getName(dir.isShortDir, dir, begin, end);
                if (name == null)
                    return false;
                if (_language != null && _language.isCorrectDataFile(sensorName, name, FilesTypeInfos.Everything))
                {
                    return true;
                }
                if (name.StartsWith("current", StringComparison.OrdinalIgnoreCase))
                    return true;
                return false;
            }
        }
    }
}
