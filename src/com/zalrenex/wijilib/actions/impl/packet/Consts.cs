namespace com.zalrenex.wijilib.actions.impl.packet
{
    /// <summary>
    /// Device commands sent as they are, and the command names under which a reply is read by
    /// DeviceState.interpretDatas (which chooses its parser by their beginning: "GET VERSION
    /// INFO", "GET CONFIG", "GET VERSION", "conf", "date", "temp", "vbat", ...), and the keys
    /// of single values given to treatValue. All distinct.
    /// </summary>
    public static class Consts
    {
        public const string COMMAND_VERSION = "GET VERSION INFO";
        public const string COMMAND_CONFIGURATION = "GET CONFIG";
        public const string COMMAND_CONFIGURATION2 = "GET CONFIG 2";
        public const string COMMAND_CONFIGURATION3 = "GET CONFIG 3";
        public const string COMMAND_WIFI_PASSWORD = "conf wifi";
        public const string COMMAND_FIRMWARE_VERSION_INFOS = "firmware info";
        public const string COMMAND_BOARD_INFOS = "GET VERSION DB";
        public const string COMMAND_BOARD_INFOS_SN = "GET VERSION DB SN";
        public const string COMMAND_VALUE = "conf value";
        public const string COMMAND_EXTENSIONS_OFFSETS = "conf offsets";
        public const string COMMAND_ECOV_COEF = "conf ecov";
        public const string COMMAND_LEVEL_ISGW = "isgw";
        public const string COMMAND_SENSITIVITY = "conf sensitivity";
        public const string COMMAND_VOLTAGE = "vbat";
        public const string COMMAND_TEMPERATURE = "temp";
        public const string COMMAND_TEMPERATURE_RAM = "temp ram";
        public const string COMMAND_DATE = "date";
        public const string COMMAND_TIMEZONE = "timezone";
        public const string COMMAND_DIR_RIGHTS = "dir: ";
        public const string COMMAND_RECORDING = "rec";
        public const string VALUE_ISGW = "IsGW";
        public const string VALUE_ENABLEDFLAG = "EnabledFlag";
        public const string VALUE_MINIMUMDEVIATION = "MinimumDeviation";
        public const string VALUE_RECORDING = "Recording";
    }
}
