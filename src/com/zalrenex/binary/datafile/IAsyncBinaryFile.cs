namespace com.zalrenex.binary.datafile
{
    /// <summary>
    /// A data file whose records are not evenly spaced: the longer and shorter cycles found
    /// between records, in seconds (-1 when unknown).
    /// </summary>
    public interface IAsyncBinaryFile : IBinaryFile
    {
        int getLongerCycle();

        int getShorterCycle();
    }
}
