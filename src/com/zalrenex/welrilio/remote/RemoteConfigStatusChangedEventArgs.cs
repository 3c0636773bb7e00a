using System;

namespace com.zalrenex.welrilio.remote
{
    /// <summary>
    /// The status of a sent configuration changed.
    /// </summary>
    public class RemoteConfigStatusChangedEventArgs : EventArgs
    {
        public RemoteConfigStatusChangedEventArgs(RemoteConfigSentInfo config)
        {
            Config = config;
        }

        public RemoteConfigSentInfo Config { get; private set; }
    }
}
