namespace com.zalrenex.wijilib.objects
{
    /// <summary>
    /// Names of the bridge box data files: main data "m_*.bin", auxiliary data "a_*.bin".
    /// </summary>
    public static class BridgeshortSystemMessages
    {
        public const string BR_SENSOR_FILES_HEADER = "m_";
        public const string DATA_FILES_SUFFIX_SHORT = ".bin";
    }

    public static class BridgeboxSystemMessages
    {
        // The input feature of a bridge box that chooses its input itself.
        public const string INPUT_AUTO = "auto";
    }

    public static class SystemMessages
    {
        public const string CM_DATA_FILES_HEADER = "a_";
    }
}
