namespace com.zalrenex.wijilib.actions.steps
{
    /// <summary>
    /// Peripheral types of the boards that name the echo command of their sensor.
    /// </summary>
    public static class DeviceBoardsInfos
    {
        public const string TYPE_RADAR = "radar";
        public const string TYPE_US = "us";
    }
}
