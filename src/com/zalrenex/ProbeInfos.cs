namespace com.zalrenex
{
    /// <summary>
    /// Data ids written in the data descriptions of binary data files.
    /// </summary>
    public static class ProbeInfos
    {
        /// <summary>
        /// Data ids that have a special meaning in a file (the values are import numbers).
        /// </summary>
        public enum DataIdDefs : byte
        {
            ELEMENT_DATE = 19
        }
    }
}
