namespace com.zalrenex.welrilio.view.RemoteConnection
{
    /// <summary>
    /// MQTT broker of the remote configuration; the device's topics are under TopicPrefix/DeviceId.
    /// </summary>
    public class MQTTSettings : IRemoteConnectionSettings
    {
        public string ProtocolName => "MQTT";

        public string DeviceId { get; set; }

        public int Timeout { get; set; } = 15;

        public string Server { get; set; }

        public int Port { get; set; } = 1883;

        public string Username { get; set; }

        public string Password { get; set; }

        public string ClientId { get; set; }

        public string TopicPrefix { get; set; }

        public bool Secure { get; set; }

        public bool IgnoreCertErrors { get; set; }

        /// <summary>
        /// MQTT quality of service, 0 to 2.
        /// </summary>
        public int Qos { get; set; } = 1;

        public bool UseMutualTls { get; set; }

        public string ClientCertificatePath { get; set; }

        public string ClientCertificatePassword { get; set; }

        public bool Validate()
        {
            return !string.IsNullOrEmpty(Server) && Port > 0 && Port < 65536 && !string.IsNullOrEmpty(DeviceId) && Qos >= 0 && Qos <= 2
                && (!UseMutualTls || !string.IsNullOrEmpty(ClientCertificatePath));
        }
    }
}
