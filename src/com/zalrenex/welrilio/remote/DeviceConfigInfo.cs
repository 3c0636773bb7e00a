using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.welrilio.view;

namespace com.zalrenex.welrilio.remote
{
    /// <summary>
    /// The device a remote configuration is for: its serial number, its model and where its
    /// configuration stands.
    /// </summary>
    public class DeviceConfigInfo
    {
        public string m_sn;
        public IJIDevice m_sensor;
        public ConfigStatus m_loadingStatus;
        /// <summary>Last good configuration saved for the device, or null.</summary>
        public ConfigFileInfo m_configFile;

        public DeviceConfigInfo(string sn, ConfigFileInfo configFile, IJIDevice sensor)
        {
            m_sn = sn;
            m_configFile = configFile;
            m_sensor = sensor;
            m_loadingStatus = ConfigStatus.Ready;
        }
    }
}
