/*
 * Lists the device commands by name, and each ILanguage implementation turns a member into its own
 * command text through getCommand and its argument overloads. specialTimeOut takes a member to
 * choose a longer timeout. Callers pass members rather than literal strings, so one call site can
 * serve every language.
 */
namespace com.zalrenex.wijilib.Languages
{
    /// <summary>
    /// Backed by ushort (more than 256 members), so the implicit values run from zero in declaration order. Inserting or
    /// reordering members shifts every later value, which breaks any stored or serialized numbers.
    /// Each language maps a member to its device command text through getCommand, so a new member
    /// needs a mapping in every ILanguage implementation.
    /// </summary>
    public enum Commands : ushort { File_ListDirectory, File_ListDirectoryShort, File_ChangeDirectory, File_CreateDirectory, File_CopyDirectory, File_MoveDirectory, File_DeleteDirectory, File_CopyFirmware, File_Copy, File_Move, File_Delete, File_Read, File_Write, File_Crc, File_Crc32, File_SimpleFormat, File_Format, File_FormatHard, File_FormatFirmware, File_DeleteFirmware, File_FormatAll, File_FormatRo, Connect_DoBridge, Connect_DoLink, Connect_CloseLink, Connect_CloseBridge, YModem_GetFile, YModem_PutFile, YModem_PutFirmware, Get_Version_Full, Get_Config, Get_MeasuresConfig, Get_RecConfig, Get_InputConfig, Get_DbVersion, Get_NetConfig, Get_Diag, Get_InputDiag, Get_SmsDiag, Get_Date, Get_Date_Utc, Get_Date_Timezone, Get_IsRecording, Get_Cycle, Get_MemoryUse, Get_ProcessList, Get_Timer, Get_Uid, Get_Features_Input, Get_Features_Output, Get_Features, Get_ConnectedSensors, Get_ModemDiag, Get_GasDiag, Get_ModemSetRAT, Set_Date, Set_Date_Utc, Set_Cycle, Set_Timer, Set_BatteryDate, Set_MeasuresCount, Set_HRSFramesSent, Set_AwakeTime, Set_NetCID, Set_NetAID, Set_NetLID, Set_NetHID, Set_NetLreq, Set_NetPower, Set_NetJMode, Set_NetLease, Set_NetPoolBegin, Set_NetPoolEnd, Set_TempResolution, Set_Fifo, Set_RecOnReboot, Set_EchoOnReboot, Set_Broadcast, Set_NetFrequency, Do_Measure, Do_Reset, Do_Reset_Firmware, Do_Sleep, Do_EchoOn, Do_EchoOff, Do_EchoBin, Do_Kill, Do_KillForce, Do_ProcessStop, Do_Process, Do_ProcessSuspend, Do_ProcessResume, Do_ProcessWait, Do_Periph, Do_PeriphEnable, Do_InitNet, Do_SystemConfig, Do_SystemRfSave, Do_ModemConfig, Do_CrontabConfig, Do_ModemOn, Do_ModemBridge, Do_LoraDiag, Do_LoraOn, Do_LorasigOn, Do_LorasigSleep, Do_LoraConfig, Do_LoraInfo, Do_CronStartStop, Do_Record, Do_BeginRecording, Do_BeginRecordingAt, Get_MountInfo, Do_Echo, Do_PeriphStopAll, Env_Unset, Env_UnsetAll, Env_Set, Do_CreateDiagFile, Do_Reset_Battery_Probe, Do_Reset_Battery_Probe_Done, Do_FlashConfigBackup_RmArchive, Do_FlashConfigBackup_ZipAdd, Do_FlashConfigBackup_Save, Do_FlashConfigBackup_Delete,
        // Appended after the original members so that their values stay as they were.
        ABORT_PROCESSES, APN, ApplyConfig_AddressAllocation, ApplyConfig_DataLogging, ApplyConfig_External_Recording, ApplyConfig_Gain,
        /// <summary>
        /// ApplyConfig_SampleRate is the seventh appended member, so its value is ABORT_PROCESSES +
        /// 6; each name in this block adds one to the value of every name after it.
        /// </summary>
        ApplyConfig_SampleRate, ApplyParameters, authenticateFile, batchStart, batchStop, BOARD_INFOS,
        Board_PowerOffSensor, Board_Reset, Board_RestoreProgram, BUILD_VERSION, BYE, Cache,
        /// <summary>
        /// CONFIG, CONFIG2 and CONFIG3 are three separate members with consecutive values, so each
        /// one needs its own mapping in getCommand.
        /// </summary>
        CalibrationMeasurementList, CancelCommand, CLEAR_ALARMS, CLOCK, CONFIG, CONFIG2,
        /// <summary>
        /// delete here, DELETE_FILE, Delete_File and DelFile on the next line, and File_Delete in
        /// the first block are all distinct members, because C# member names are case-sensitive.
        /// </summary>
        CONFIG3, ConnectDevice, ConnectToSensor, CRC, CRC_ON_FILE, delete,
        DELETE_FILE, Delete_File, DELETE_FILES, DelFile, DELTAHOUR, DIR,
        DIRALL, Disconnect, Do_BatteryDiag, Do_Copy, Do_DiagMode, Do_EnterProtoConfirm,
        Do_EnterProtoEraseAll, Do_EnterProtoEraseLogs, Do_Erase, Do_Get_Measure, Do_Manage_Parameters, Do_Mode_CmdLine,
        Do_Mode_Console, Do_Mount, Do_Reboot, Do_Rename, Do_Unmount, Do_USB_Info,
        ECART_MIN, ECOV_COEF, EnterXmodem, EXIT, EXIT_MULTIPLE, EXTENSIONS_OFFSETS,
        /// <summary>
        /// File_CRC16 and File_CRC32 differ from File_Crc and File_Crc32 only in letter case or
        /// suffix, yet they hold their own values, so mapping one does not cover the other.
        /// </summary>
        File_CRC16, File_CRC32, File_DeleteBackup, File_Exists, File_MD5, File_SendFile,
        File_StartTimer, FileDelete, FileGet, FIRMWARE_VERSION_INFOS, Flash_Config_Save, FlashConfigBackup,
        Format_Update_Firmware, FormatGauge, FullPowerdown, Get_Ambiant_Temperature, Get_CMP_Temperature, Get_DSP_Temperature,
        Get_Port_Rate, Get_Power_Levels, Get_Power_Status, Get_RTC, Get_Runtime_Info, Get_Version_Firmware,
        GetConnected, GetDate, GetDateTest, GetFile, GetModemDiag, GetSensorInfo,
        GetSettings, getStatus1, GetStorageInfo, getVersionShort, HARDWARE_VERSION, KILL,
        KILL_PROCESS, KillFile, KILLFORCE_PROCESS, LeaveXmodem, LORA_COMMAND, LORA_OFF,
        LORA_TEST, LS, maintainFolder, measurement, ModemConfig, ModemPower,
        NetAddressAllocationType, NetDefaultLease, NetStatusOff, P1, preProcessFile, PS,
        /// <summary>
        /// Rec and Rec_Off are separate from Do_Record and SET_RECORDING, so a language that
        /// answers one of them still needs its own entry for each of the others.
        /// </summary>
        QUIT_MULTIPLE, Raw_Send, READ_FILE, reboot, Reboot_LPM900_400, Rec,
        Rec_Off, RECORDING, RecPastAndFuture, RecPastAndFuture2, recvFileXmodem, REFRESH_LORA_STATE,
        RemoteDelete, Remove, RemoveInfo, RenameFile, Reset, RESET_CONFIG,
        RESET_CRONTAB, RESET_MODEM, RESET_TIMEZONE, ResetNetwork, ResetNetwork2, RFPower,
        RfStatusOff, RTC_DISABLE, RTC_ENABLE, RTC_OFFSET, save, SAVE_CONFIG,
        SaveConfig, SaveFileList, SDCONFIG, SDCONFIG_OFF, SEND_MESSAGE, sendCrcfile_C,
        /// <summary>
        /// Set_AwakTime and Set_DateBattery sit apart from Set_AwakeTime and Set_BatteryDate in the
        /// first block; each pair gives two different numbers, so code that switches on a member
        /// has to name the one its language maps.
        /// </summary>
        sendFirmwareCommand, sendXmodem, sendYmodemVsed, SENSITIVITY, Set_AwakTime, Set_DateBattery,
        Set_High_Power_Minimum, Set_Low_Power_Minimum, Set_MeasuresNumber, Set_Port_Rate, SET_RECORDING, Set_RTC,
        Set_RTC_UNIX, SET_TIMEZONE, Set_Usb_Power_Minimum, SetBatteryChangeDate, SetBatteryChangeErase, SetBatteryChangeSave,
        SetDate, SetDateTest, SetFrameDate, SetInvalidVoltageLevelMin, SetMeasureInterval, SetNetRFPower,
        Show_Directory, Show_Directory_Short, SHOW_FILE, Show_Memory_Status, SoftReset, SSID_PASSWORD,
        StartDevice, StartRecord, StartRecordAfter, STAY_CONNECTED, StopDevice, SYSSTAMP,
        TestTCPCOM_Client, TestTCPCOM_Server, thenresponse, Timer, TIMEZONE, Transaction_Assisted_Start,
        /// <summary>
        /// UnknownCommand is an ordinary member here, not the default. The zero value of Commands
        /// is File_ListDirectory, so an uninitialized Commands field or default(Commands) reads as
        /// that command.
        /// </summary>
        Transaction_Assisted_Transfert_Files, Transaction_Timed_Event, Transaction_Timed_Start, Turn_SLEEPOFF, UnknownCommand, Usbcomsize,
        /// <summary>
        /// The appended names run in rough alphabetical order, but a new member still belongs after
        /// XmodemCancelChar. Slotting it in alphabetically would shift the value of every member
        /// after it, just as an insert in the first block would.
        /// </summary>
        Usbcomstart, Usbcomstop, VERSION, VOLTAGE_EXTENSIONS, Write_File, XmodemCancelChar
    }
}
