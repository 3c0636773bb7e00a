/*
 * Read-only view of a device's firmware identity: card version as text and as an integer, software
 * type, revision with extra text and date, device type.
 */
using System;

namespace com.zalrenex.wijilib
{
    public interface IFirmwareState
    {
        string FirmwareCardVersion { get; }
        int FirmwareCardVersionInt { get; }
        int FirmwareSoftwareType { get; }
        decimal FirmwareRevision { get; }
        string FirmwareRevisionExtra { get; }
        DateTime FirmwareRevisionDate { get; }
        string DeviceType { get; }
        string FirmwareSpecific { get; }
    }
}
