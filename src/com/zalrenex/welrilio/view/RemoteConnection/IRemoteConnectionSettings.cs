namespace com.zalrenex.welrilio.view.RemoteConnection
{
    /// <summary>
    /// Interface for protocol-specific settings
    /// </summary>
    public interface IRemoteConnectionSettings
    {
        /// <summary>
        /// Should match the ProtocolName of the connection that uses these settings.
        /// </summary>
        string ProtocolName { get; }
 
        string DeviceId { get; set; }           
        /// <summary>
        /// Timeout value used by the connection.
        /// </summary>
        int Timeout { get; set; }

        /// <summary>
        /// Validates the configuration
        /// </summary>
        bool Validate();
    }

}
