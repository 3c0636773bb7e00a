namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// View of the asynchronous measures.
    /// </summary>
    public interface IVAsyncMeasures
    {
    }
}
