namespace com.zalrenex
{
    /// <summary>
    /// Import numbers of data types tested by number (see the default units library).
    /// </summary>
    public static class DataTypeId
    {
        public const int PRESSURE = 37;
        public const int ALTITUDE = 41;
        /// <summary>Frames: the only array data type of the units library (import type "a").</summary>
        public const int ARRAY_LONG = 65;
    }
}
