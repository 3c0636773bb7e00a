/*
 * Progress of looking for a device, ending found or not found.
 */
namespace com.zalrenex.welrilio.view
{
    public enum DeviceFoundStatus
    {
        Unknown,
        Searching,
        RetrievingInfo,
        Found,
        NotFound
    }
}
