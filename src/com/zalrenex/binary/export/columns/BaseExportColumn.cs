namespace com.zalrenex.binary.export.columns
{
    /// <summary>
    /// Defaults shared by the export columns.
    /// </summary>
    public static class BaseExportColumn
    {
        /// <summary>
        /// Name of the time column, the first cell of a header line.
        /// </summary>
        public const string DEFAULT_SEPARATOR = "Date";
    }
}
