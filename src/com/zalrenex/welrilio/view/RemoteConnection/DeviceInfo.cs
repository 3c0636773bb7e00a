using System;
using System.Collections.Generic;

namespace com.zalrenex.welrilio.view.RemoteConnection
{
    /// <summary>
    /// What the server knows of a device: activity, hash of its last configuration, other properties.
    /// </summary>
    public class DeviceInfo
    {
        public DeviceInfo(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; private set; }

        public bool IsOnline { get; set; }

        public DateTime? LastSeen { get; set; }

        public string ConfigHash { get; set; }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }
}
