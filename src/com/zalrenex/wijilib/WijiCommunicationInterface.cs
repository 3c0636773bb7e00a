namespace com.zalrenex.wijilib
{
    /// <summary>
    /// Names of the update files that may be sent to a device (see TempCommunicationTests).
    /// </summary>
    public static class WijiCommunicationInterface
    {
        public const string CF_AppUpdateFileName_V5 = "AppUpdate_V5.bin";
        public const string CF_AppUpdateFileName_V6 = "AppUpdate_V6.bin";
        public const string CF_BLEOptiFileName = "BLEOpti.bin";
    }
}
