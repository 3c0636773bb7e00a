namespace com.zalrenex.wijilib.objects
{
    /// <summary>
    /// Keys of the sensor values read from the device replies (see BaseSensorState.treatValue).
    /// </summary>
    public static class BiiutSystemMessages
    {
        public const string CONFIG_RECORD_KEY = "ConfigRecord";
        public const string BATTERY_KEY = "Battery";
        public const string SENSOR_KEY = "Sensor";
        public const string MEASURE_COUNT_KEY = "MeasureCount";
        public const string MEMORY_SIZE_KEY = "MemorySize";
    }
}
