namespace com.zalrenex.wijilib.objects
{
    /// <summary>
    /// Keys of the values that the languages read from the device replies (see the states'
    /// treatValue).
    /// </summary>
    public static class WijiSystemMessages
    {
        public const string KEY_NETLO = "NetLo";
        public const string KEY_NETHI = "NetHi";
        public const string KEY_NETLEASE = "NetLease";
        public const string KEY_NETARANGES = "NetARangeStart";
        public const string KEY_NETARANGEE = "NetARangeEnd";
        public const string KEY_NETMODE = "NetMode";
        public const string KEY_ADVTIME = "AdvTime";
        public const string KEY_ACYCLE = "ACycle";
        public const string KEY_TIMER = "Timer";
        public const string KEY_BGAUGE = "BGauge";
        public const string KEY_MODST = "ModemState";
        public const string KEY_MODRSSI = "ModemRSSI";
    }
}
