/*
 * Actions that the troubleshoot controller can set or launch; DeleteFilter is the zero value and
 * so the default.
 */
namespace com.zalrenex.welrilio.view
{
    public enum TroubleShootAction
    {
        DeleteFilter,
        Format,
        SendCommand,
        UpdateFirmware,
        GetFile,
        SendFile,
        Reset,
        RetrieveLostSensors,
        RetrieveLostAP,
        DeleteInfo,
        StressTest
    }
}
