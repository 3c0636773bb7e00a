namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Import numbers with a meaning of their own on the graphs.
    /// </summary>
    public enum PImportId
    {
        // the distance measured down from the sensor (Distance data type): drawn on a reversed axis
        IMP_Z1D = 36
    }
}
