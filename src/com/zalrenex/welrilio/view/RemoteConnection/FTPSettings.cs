namespace com.zalrenex.welrilio.view.RemoteConnection
{
    /// <summary>
    /// FTP server of the remote configuration: ftp://Server:Port/Directory/DeviceId.
    /// </summary>
    public class FTPSettings : IRemoteConnectionSettings
    {
        public string ProtocolName => "FTP";

        public string DeviceId { get; set; }

        public int Timeout { get; set; } = 30;

        public string Server { get; set; }

        public int Port { get; set; } = 21;

        public string Username { get; set; }

        public string Password { get; set; }

        public string Directory { get; set; }

        public bool Passive { get; set; } = true;

        public bool UseSSL { get; set; }

        public bool IgnoreCertErrors { get; set; }

        public bool UseMutualTls { get; set; }

        public string ClientCertificatePath { get; set; }

        public string ClientCertificatePassword { get; set; }

        public bool Validate()
        {
            return !string.IsNullOrEmpty(Server) && Port > 0 && Port < 65536 && !string.IsNullOrEmpty(DeviceId)
                && (!UseMutualTls || !string.IsNullOrEmpty(ClientCertificatePath));
        }
    }
}
