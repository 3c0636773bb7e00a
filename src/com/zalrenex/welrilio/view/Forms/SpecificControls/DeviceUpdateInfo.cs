using com.zalrenex.binary;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    /// <summary>
    /// A device of the remote firmware update page: its last saved configuration, the firmware it
    /// runs, the firmware it is to get and how far the update went.
    /// </summary>
    public class DeviceUpdateInfo
    {
        /// <summary>
        /// Without a saved configuration the device cannot be updated (NoConfig); a configuration
        /// saved as "FW Updating" means an update was sent and the device has not reported yet
        /// (Pending); otherwise the device is to update when the firmware list holds a newer firmware.
        /// </summary>
        public DeviceUpdateInfo(string sn, ConfigFileInfo savedInfo)
        {
            Sn = sn;
            SavedInfo = savedInfo;
            if (savedInfo == null)
            {
                Status = DeviceUpdateStatus.NoConfig;
                return;
            }
            IJIDeviceState state = savedInfo.getDeviceConfig(false)?.getDeviceState();
            CurrentFwVersion = state?.getFirmwareRevision();
            if (savedInfo.getConfigName() != null && savedInfo.getConfigName().Contains("FW Updating"))
            {
                Status = DeviceUpdateStatus.Pending;
                return;
            }
            FwInfo = ControllerServices.getInstance().getApplication()?.getFirmwareList().getFirmware(state, true);
            TargetFwVersion = FwInfo?.FirmwareRevision;
            Status = FwInfo != null ? DeviceUpdateStatus.ToUpdate : DeviceUpdateStatus.UpToDate;
        }

        public string Sn { get; set; }

        public ConfigFileInfo SavedInfo { get; set; }

        public DeviceUpdateStatus Status { get; set; }

        public decimal? CurrentFwVersion { get; set; }

        public decimal? TargetFwVersion { get; set; }

        public FirmwareInfo FwInfo { get; set; }

        /// <summary>
        /// The device's update log when the update failed.
        /// </summary>
        public string Log { get; set; }
    }
}
