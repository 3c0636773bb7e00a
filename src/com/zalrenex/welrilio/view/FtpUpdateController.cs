/*
 * Builds a per-device snapshot of firmware update state from a saved config file and turns it into
 * display text. The constructor reads the device using the config's serial and path, then sets the
 * status. A config whose name contains the updating prefix becomes Pending, with the device's own
 * revision as the target. Any other config is checked against the application's firmware list:
 * ToUpdate if a firmware is returned, UpToDate if not. A null config gives NoConfig and a thrown
 * exception gives Error. FirmwareChunk only pairs a name with a byte array.
 */
using System;
using System.Diagnostics;
using System.Linq;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using FluentFTP;

namespace com.zalrenex.welrilio.view
{
    internal class FtpFirmwareUpdateDevice
    {
        /// <summary>
        /// Matched as a case-sensitive substring anywhere in the config name.
        /// </summary>
        public const string UPDATING_FW_FILE_PREFIX = "FW Updating";
        public string DeviceName { get; }
        public IJIDevice Device { get; }
        public ConfigFileInfo ConfigFile { get; }

        public DeviceUpdateStatus? Status { get; set; }
        public com.zalrenex.binary.FirmwareInfo Firmware { get; internal set; }
        public decimal? CurrentFirmwareRevision { get; internal set; }
        public decimal? TargetFirmwareRevision { get; internal set; }
        public string Message { get; internal set; }

        public FtpFirmwareUpdateDevice(string deviceName, ConfigFileInfo configFile)
        {
            DeviceName = deviceName;
            // On this early return ConfigFile, Device, Firmware and both revisions stay null.
            if (configFile == null)
            {
                Status = DeviceUpdateStatus.NoConfig;
                return;
            }
            
            ConfigFile = configFile;
            try
            {
                Device = DeviceUtilities.ReadDevice(configFile.getDeviceSn(), configFile.getFilePath(), null, true, true);

                if (configFile.getConfigName() != null && configFile.getConfigName().Contains(UPDATING_FW_FILE_PREFIX))
                {
                    // If the device read returns null, the null-conditional chain leaves the
                    // target revision null while the status is still Pending.
                    TargetFirmwareRevision = Device?.getDeviceState()?.getFirmwareRevision();
                    Status = DeviceUpdateStatus.Pending;
                }
                else
                {
                    CurrentFirmwareRevision = Device?.getDeviceState()?.getFirmwareRevision();
                    Firmware = ControllerServices.getInstance()?.getApplication()?.getFirmwareList()?.getFirmware(Device?.getDeviceState(), true);
                    TargetFirmwareRevision = Firmware?.FirmwareRevision;
                    // A null result from getFirmware is read as no newer firmware available.
                    Status = Firmware != null ? DeviceUpdateStatus.ToUpdate : DeviceUpdateStatus.UpToDate;
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError("Error on FTPUpdateFWController for {0}: {1}\n{2}", deviceName, e, e.StackTrace);
                // Any properties assigned before the exception keep their values.
                Status = DeviceUpdateStatus.Error;
            }
        }

        public override string ToString()
        {
            switch (Status)
            {
                case DeviceUpdateStatus.InProgress:
                    return $"{DeviceName} update in progress to {TargetFirmwareRevision}";
                case DeviceUpdateStatus.UpToDate:
                    return $"{DeviceName} up to date at {CurrentFirmwareRevision}";
                case DeviceUpdateStatus.ToUpdate:
                    return $"{DeviceName} to be updated from {CurrentFirmwareRevision} to {TargetFirmwareRevision}";
                case DeviceUpdateStatus.NoConfig:
                    return DeviceName + " has no config found";
                case DeviceUpdateStatus.Error:
                    return DeviceName + " in error";
            }
            // Pending, null and any other status not listed above all fall through to "-".
            return "-";
        }
    }

    public class FirmwareChunk
    {
        public string ChunkName { get; }
        public byte[] ChunkData { get; }

        public FirmwareChunk(string chunkName, byte[] chunkData)
        {
            ChunkName = chunkName;
            ChunkData = chunkData;
        }
    }
}
