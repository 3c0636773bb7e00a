namespace com.zalrenex.welrilio.view.RemoteConnection
{
    /// <summary>
    /// HTTP server of the remote configuration, reached as User with ApiKey.
    /// </summary>
    public class HTTPSettings : IRemoteConnectionSettings
    {
        public string ProtocolName => "HTTP";

        public string DeviceId { get; set; }

        public int Timeout { get; set; } = 30;

        public string Server { get; set; }

        public int Port { get; set; } = 443;

        public string User { get; set; }

        public string ApiKey { get; set; }

        public bool Secure { get; set; } = true;

        public bool IgnoreCertErrors { get; set; }

        public bool UseMutualTls { get; set; }

        public string ClientCertificatePath { get; set; }

        public string ClientCertificatePassword { get; set; }

        /// <summary>
        /// Base address of the server, e.g. https://server:443/ (the scheme may be given in Server).
        /// </summary>
        public string BaseUrl
        {
            get
            {
                string server = Server.TrimEnd('/');
                if (!server.Contains("://"))
                {
                    server = (Secure ? "https://" : "http://") + server;
                }
                System.UriBuilder b = new System.UriBuilder(server) { Port = Port };
                return b.Uri.ToString().TrimEnd('/') + "/";
            }
        }

        public bool Validate()
        {
            return !string.IsNullOrEmpty(Server) && Port > 0 && Port < 65536 && !string.IsNullOrEmpty(DeviceId)
                && (!UseMutualTls || !string.IsNullOrEmpty(ClientCertificatePath));
        }
    }
}
