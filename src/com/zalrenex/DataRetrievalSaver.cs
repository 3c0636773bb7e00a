namespace com.zalrenex
{
    /// <summary>
    /// Allows incremental file retrieval saving during retrievals to save memory.
    /// When a saver is installed, the library saves each file batch as it is retrieved
    /// rather than accumulating all files in memory.
    /// </summary>
    public static class DataRetrievalSaver
    {
        /// <summary>
        /// Global saver instance. Set this before starting retrievals to enable incremental saving.
        /// Set to null to disable incremental saving.
        /// </summary>
        public static IDataRetrievalSaver Instance { get; set; }
    }
}
