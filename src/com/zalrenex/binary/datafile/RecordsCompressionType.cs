namespace com.zalrenex.binary.datafile
{
    /// <summary>
    /// How records read from a file are fitted to a wanted end date (BinaryFiles.readBinaryFile):
    /// not at all, by spreading their times, or by dropping records.
    /// </summary>
    public enum RecordsCompressionType
    {
        None = 0,
        NONE = None,
        ChangeRecordsTime,
        DropRecords
    }
}
