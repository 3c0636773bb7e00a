namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// View of the measures of a sensor, driven by CMeasures.
    /// </summary>
    public interface IVSensorMeasures
    {
    }
}
