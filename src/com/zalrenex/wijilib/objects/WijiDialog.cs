namespace com.zalrenex.wijilib.objects
{
    /// <summary>
    /// Registers and values of the configuration lines of a device, e.g. "NETHI 027".
    /// </summary>
    public static class WijiDialog
    {
        public const string CONFIG_NETLO = "NETLO";
        public const string CONFIG_NETHI = "NETHI";
        public const string CONFIG_NETLEASE = "NETLEASE";
        public const string CONFIG_NETRANGEA = "NETARANGE";
        public const string CONFIG_NETMODE = "NETMODE";
        public const string CONFIG_NET_VALUE_DYN = "dyn";
        public const string CONFIG_NET_VALUE_MAC = "mac";
        public const string CONFIG_NET_VALUE_MAN = "man";
        public const string CONFIG_CYCLE = "CYCLE";
        public const string CONFIG_TIMER = "TIMER";
        public const string CONFIG_RECORD = "RECORD";
        public const string CONFIG_ON = "ON";
    }
}
