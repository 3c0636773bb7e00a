/*
 * Update state of a device, including missing configuration and error.
 */
namespace com.zalrenex.welrilio.view
{
    public enum DeviceUpdateStatus
    {
        ToUpdate,
        Pending,
        InProgress,
        UpToDate,
        NoConfig,
        Error
    }
}
