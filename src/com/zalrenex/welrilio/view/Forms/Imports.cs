namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Import numbers of the values found in the frames of serial sensors.
    /// </summary>
    public static class Imports
    {
        public enum SerialCommand
        {
            // a speed, in m/s: the Speed data type (DataTypeManager.convertDataType)
            SPEED_OF_SOUND = 24
        }
    }
}
