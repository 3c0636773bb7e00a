namespace com.zalrenex.wijilib
{
    /// <summary>
    /// Plug-in of a WijiCom that runs the queued sensor actions when the line is idle.
    /// </summary>
    public interface IAsyncWijiCom
    {
        void AsyncWork();
    }
}
