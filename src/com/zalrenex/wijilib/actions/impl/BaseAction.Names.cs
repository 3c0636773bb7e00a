namespace com.zalrenex.wijilib.actions.impl
{
    /// <summary>
    /// Names shared by the actions: progress steps, error texts, device files and commands.
    /// </summary>
    public abstract partial class BaseAction
    {
        #region Steps
        public const string ST_ENTERING = "Entering command mode";
        public const string ST_EXITING = "Exiting command mode";
        public const string ST_GETTINGDIRS = "Getting directories";
        public const string ST_GETTINGID = "Getting identifier";
        public const string ST_GETTINGSTATUS = "Getting status";
        public const string ST_GETTINGTIME = "Getting time";
        public const string ST_GETTINGDATAINFO = "Getting data information";
        public const string ST_GETTINGFILE = "Getting file";
        public const string ST_SWITCHTOSTORAGE = "Switching to storage mode";
        public const string ST_SWITCHTOOFF = "Switching off";
        public const string ST_SWITCHING_TOOFF = "Switching to off mode";
        public const string ST_DELDATA = "Deleting data";
        public const string ST_DELETINGDATA = "Deleting data files";
        public const string ST_PROGRAMMING = "Programming";
        public const string ST_SETTINGUP_DATE = "Setting up date";
        public const string ST_SETTINGUP_INTERVAL = "Setting up interval";
        public const string ST_SETTINGUP_RECORDING = "Setting up recording";
        public const string ST_SETTIMER = "Setting timer";
        public const string ST_INITIALIZATION = "Initialization";
        public const string ST_RESTART = "Restarting";
        public const string ST_REWRITING = "Rewriting file";
        public const string ST_SENDING = "Sending file";
        public const string ST_WRITING = "Writing file";
        public const string STOP_RECORDING = "Stopping recording";
        public const string FORMATING = "Formatting";
        public const string FAT32_FORMAT = "Formatting FAT32 file system";
        public const string FAT32_RO_FORMAT = "Formatting read-only file system";
        public const string FIRMWARE_FORMAT = "Formatting firmware memory";
        public const string BOARD_RESET = "Resetting board";
        public const string POWER_OFF = "Powering off sensor";
        public const string ASKING_FOR_CURENT_DATE = "Asking for current date";
        public const string UPDATE_COUNTERS = "Updating counters";
        public const string STARTING_TIMER_STEP = "Starting timer";
        public const string CONFIG_RESTORE = "Restoring configuration";
        public const string SET_SENSOR_CONFIGURATION = "Setting sensor configuration";
        public const string READ_SENSOR_DATAS = "Reading sensor data";
        public const string GETTING_SENSOR_DATAS = "Getting sensor data";
        public const string CLOSING_GSM_CONNECTION = "Closing GSM connection";
        #endregion

        #region Errors
        public const string FAT32_FORMAT_ERROR = "FAT32 format failed";
        public const string RESET_ERROR = "Reset failed";
        public const string RECONNECT_ERROR = "Reconnection failed";
        public const string RESPONSE_FINISHED_TIMEOUT = "No end of response before timeout";
        public const string RESPONSE_FINISHED_TIMEOUT_2 = "No end of response before timeout (retries)";
        public const string LEVEL_SENSOR_BATTERY_ERROR = "Could not set the battery date";
        public const string LEVEL_SENSOR_MEASURES_NUMBER_ERROR = "Could not set the measures number";
        public const string LEVEL_SENSOR_AWAKETIME_ERROR = "Could not set the awake time";
        public const string LEVEL_SENSOR_HRS_ERROR = "Could not set the HRS frames sent";
        public const string ERROR_TIMEOUT = "Request timed out";
        #endregion

        #region Device files and commands
        public const string FirmwareFilename = "/firmware.bin";
        public const string GeneralInfoFilename = "/SYSTEM/general.ini";
        public const string GeneralInfo2Filename = "/SYSTEM/general2.ini";
        public const string LIST_INI = "/SYSTEM/list.ini";
        public const string SETTINGS_PART = "Settings";
        public const string MASK_KEY = "Mask";
        public const string SENSOR_STATE_CMD = "GET VERSION INFO";
        public const string RESTART_CMD = "reboot";
        #endregion
    }
}
