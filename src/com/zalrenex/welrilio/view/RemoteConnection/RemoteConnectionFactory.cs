namespace com.zalrenex.welrilio.view.RemoteConnection
{
    /// <summary>
    /// Creates the remote connection (FTP, HTTP or MQTT) that matches the settings.
    /// </summary>
    public static class RemoteConnectionFactory
    {
        public static IRemoteConnection CreateProtocol(IRemoteConnectionSettings settings)
        {
            if (settings is FTPSettings ftp) return new FTPRemoteConnection(ftp);
            if (settings is HTTPSettings http) return new HTTPRemoteConnection(http);
            if (settings is MQTTSettings mqtt) return new MQTTRemoteConnection(mqtt);
            throw new RemoteConnectionException(RemoteConnectionErrorCodes.CONFIGURATION_ERROR, settings?.ProtocolName, "create_protocol", "Unknown protocol");
        }

        /// <summary>
        /// The connection of the protocol chosen in the application settings, for the device deviceId.
        /// </summary>
        public static IRemoteConnection CreateProtocolWithGlobalSetting(string deviceId)
        {
            return CreateProtocol(Settings.Instance.RemoteConfigType.ToUpper(), deviceId);
        }

        /// <summary>
        /// The connection of the protocol (FTP, HTTP or MQTT) with the application settings, for the device deviceId.
        /// </summary>
        public static IRemoteConnection CreateProtocol(string protocol, string deviceId)
        {
            Settings settings = Settings.Instance;
            switch (protocol)
            {
                case "HTTP":
                    return CreateProtocol(new HTTPSettings
                    {
                        DeviceId = deviceId,
                        Server = settings.HttpServer,
                        Port = settings.HttpPort,
                        User = settings.HttpUser,
                        ApiKey = settings.GetDecryptedHttpApiKey(),
                        Secure = settings.HttpSecure,
                        IgnoreCertErrors = settings.HttpIgnoreCertErrors,
                        UseMutualTls = settings.HttpUseMutualTls,
                        ClientCertificatePath = settings.HttpClientCertificatePath,
                        ClientCertificatePassword = settings.HttpClientCertificatePassword
                    });
                case "MQTT":
                    return CreateProtocol(new MQTTSettings
                    {
                        DeviceId = deviceId,
                        Server = settings.MqttServer,
                        Port = settings.MqttPort,
                        Username = settings.MqttUsername,
                        Password = settings.GetDecryptedMqttPassword(),
                        ClientId = settings.MqttClientId,
                        TopicPrefix = settings.MqttTopicPrefix,
                        Secure = settings.MqttSecure,
                        IgnoreCertErrors = settings.MqttIgnoreCertErrors,
                        Timeout = settings.MqttTimeout,
                        Qos = settings.MqttQos,
                        UseMutualTls = settings.MqttUseMutualTls,
                        ClientCertificatePath = settings.MqttClientCertificatePath,
                        ClientCertificatePassword = settings.MqttClientCertificatePassword
                    });
                case "FTP":
                    return CreateProtocol(new FTPSettings
                    {
                        DeviceId = deviceId,
                        Server = settings.FtpServer,
                        Port = settings.FtpPort,
                        Username = settings.FtpUser,
                        Password = settings.GetDecryptedFtpPassword(),
                        Directory = settings.FtpDirectory,
                        Passive = settings.FTPPassive,
                        UseSSL = settings.FtpSecure,
                        IgnoreCertErrors = settings.FtpIgnoreCertErrors,
                        UseMutualTls = settings.FtpUseMutualTls,
                        ClientCertificatePath = settings.FtpClientCertificatePath,
                        ClientCertificatePassword = settings.GetDecryptedFtpClientCertificatePassword()
                    });
                default:
                    throw new RemoteConnectionException(RemoteConnectionErrorCodes.CONFIGURATION_ERROR, protocol, "create_protocol", "Unknown protocol");
            }
        }
    }
}
