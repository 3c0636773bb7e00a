namespace com.zalrenex.binary.datafile
{
    /// <summary>
    /// A record descriptor followed by its value (formats 6 and 8): getDataInfosSize covers the
    /// descriptor and the value, getDataSize the value alone.
    /// </summary>
    public interface IDataInfosValue : BinaryFileType5.IDataInfos
    {
    }
}
