namespace com.zalrenex.units
{
    /// <summary>
    /// Gives the time zone used when a device has none of its own.
    /// </summary>
    public interface ITimezoneProvider
    {
        string getDefaultTimezone();
    }
}
