namespace com.zalrenex.welrilio.view
{
    public class PerUserRemoteConfig
    {
        /// <summary>
        /// Identificativo utente associato.
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// Modalità remota attiva: FTP, HTTP oppure MQTT.
        /// </summary>
        public string RemoteConfigType { get; set; } = "FTP";
        /// <summary>
        /// Indirizzo o host del server FTP.
        /// </summary>
        public string FtpServer { get; set; }
        /// <summary>
        /// Utente FTP.
        /// </summary>
        public string FtpUser { get; set; }
        /// <summary>
        /// Password FTP cifrata.
        /// </summary>
        public string FtpPasswordEncrypted { get; set; }
        /// <summary>
        /// Cartella remota FTP.
        /// </summary>
        public string FtpDirectory { get; set; }
        /// <summary>
        /// Indica se la configurazione FTP è stata testata.
        /// </summary>
        public bool FTPTested { get; set; }
        /// <summary>
        /// Indica se l'FTP deve usare la modalità passiva.
        /// </summary>
        public bool FTPPassive { get; set; } = true;
        /// <summary>
        /// Indica se l'elenco FTP può usare i caratteri wildcard.
        /// </summary>
        public bool FTPAllowListWildcards { get; set; } = true;
        /// <summary>
        /// Porta FTP configurata.
        /// </summary>
        public int FtpPort { get; set; } = 21;
        /// <summary>
        /// Indica se la connessione FTP deve usare FTPS.
        /// </summary>
        public bool FtpSecure { get; set; }
        /// <summary>
        /// Indica se i certificati FTP devono essere ignorati.
        /// </summary>
        public bool FtpIgnoreCertErrors { get; set; }
        /// <summary>
        /// Indica se FTPS usa certificato client.
        /// </summary>
        public bool FtpUseMutualTls { get; set; }
        /// <summary>
        /// Percorso certificato client FTP.
        /// </summary>
        public string FtpClientCertificatePath { get; set; }
        /// <summary>
        /// Password cifrata del certificato client FTP.
        /// </summary>
        public string FtpClientCertificatePasswordEncrypted { get; set; }
        /// <summary>
        /// Indirizzo o URL del servizio HTTP.
        /// </summary>
        public string HttpServer { get; set; }
        /// <summary>
        /// Utente HTTP.
        /// </summary>
        public string HttpUser { get; set; }
        /// <summary>
        /// Chiave API HTTP cifrata.
        /// </summary>
        public string HttpApiKeyEncrypted { get; set; }
        /// <summary>
        /// Indica se HTTP deve usare TLS.
        /// </summary>
        public bool HttpSecure { get; set; } = true;
        /// <summary>
        /// Porta HTTP configurata.
        /// </summary>
        public int HttpPort { get; set; } = 443;
        /// <summary>
        /// Indica se i certificati HTTP devono essere ignorati.
        /// </summary>
        public bool HttpIgnoreCertErrors { get; set; }
        /// <summary>
        /// Indica se HTTP usa certificato client.
        /// </summary>
        public bool HttpUseMutualTls { get; set; }
        /// <summary>
        /// Percorso certificato client HTTP.
        /// </summary>
        public string HttpClientCertificatePath { get; set; }
        /// <summary>
        /// Password cifrata del certificato client HTTP.
        /// </summary>
        public string HttpClientCertificatePasswordEncrypted { get; set; }
        /// <summary>
        /// Indirizzo del server MQTT.
        /// </summary>
        public string MqttServer { get; set; }
        /// <summary>
        /// Prefisso topic MQTT.
        /// </summary>
        public string MqttTopicPrefix { get; set; } = "Zalrenex/Logger";
        /// <summary>
        /// Indica se MQTT deve usare TLS.
        /// </summary>
        public bool MqttSecure { get; set; } = true;
        /// <summary>
        /// Porta MQTT configurata.
        /// </summary>
        public int MqttPort { get; set; } = 8883;
        /// <summary>
        /// Client id MQTT.
        /// </summary>
        public string MqttClientId { get; set; }
        /// <summary>
        /// Timeout MQTT.
        /// </summary>
        public int MqttTimeout { get; set; } = 2;
        /// <summary>
        /// QoS MQTT.
        /// </summary>
        public int MqttQos { get; set; } = 2;
        /// <summary>
        /// Indica se i certificati MQTT devono essere ignorati.
        /// </summary>
        public bool MqttIgnoreCertErrors { get; set; }
        /// <summary>
        /// Utente MQTT.
        /// </summary>
        public string MqttUsername { get; set; }
        /// <summary>
        /// Password MQTT cifrata.
        /// </summary>
        public string MqttPasswordEncrypted { get; set; }
        /// <summary>
        /// Indica se MQTT usa certificato client.
        /// </summary>
        public bool MqttUseMutualTls { get; set; }
        /// <summary>
        /// Percorso certificato client MQTT.
        /// </summary>
        public string MqttClientCertificatePath { get; set; }
        /// <summary>
        /// Password cifrata del certificato client MQTT.
        /// </summary>
        public string MqttClientCertificatePasswordEncrypted { get; set; }
    }
}
