using System;

namespace com.zalrenex.welrilio.remote
{
    /// <summary>
    /// A configuration sent to a device through a remote protocol, and how far the device got with it.
    /// </summary>
    public class RemoteConfigSentInfo
    {
        public RemoteConfigSentInfo()
        {
        }

        public RemoteConfigSentInfo(string deviceId, string protocol, string configHash)
        {
            DeviceId = deviceId;
            Protocol = protocol;
            ConfigHash = configHash;
            SentDate = DateTime.Now;
            Status = ConfigUpdateStatus.Sent;
        }

        public string DeviceId { get; set; }

        /// <summary>
        /// FTP, HTTP or MQTT.
        /// </summary>
        public string Protocol { get; set; }

        public string ConfigHash { get; set; }

        public DateTime SentDate { get; set; }

        public ConfigUpdateStatus Status { get; set; }

        public string LastMessage { get; set; }

        public DateTime? LastUpdateDate { get; set; }
    }
}
