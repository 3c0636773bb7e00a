using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using System.Text;
using System.Threading;
using System.Linq;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Threading.Tasks;

namespace com.zalrenex.welrilio.view.RemoteConnection
{
    /// <summary>
    /// Implémentation de la connexion distante via MQTT pour les équipements Avelour
    /// Utilise M2Mqtt pour communiquer avec les équipements via un broker MQTT
    /// </summary>
    public class MQTTRemoteConnection : IRemoteConnectionWithCache
    {
        private readonly MQTTSettings _settings;
        private bool _isConnected;
        private readonly object _lockObject = new object();
        private bool _disposed = false;

        private MqttClient _mqttClient;
        private X509Certificate2 _clientCertificate;
        private CancellationTokenSource _cancellationTokenSource;

        // Cache local pour les messages MQTT reçus
        private readonly Dictionary<string, byte[]> _messageCache = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, DateTime> _cacheTimestamps = new Dictionary<string, DateTime>();
        private readonly TimeSpan _cacheValidityDuration = TimeSpan.FromMinutes(5); // Cache valide 5 minutes
        private readonly object _cacheLockObject = new object();

        /// <summary>
        /// Nom du protocole
        /// </summary>
        public string ProtocolName => "MQTT";

        /// <summary>
        /// État de la connexion
        /// </summary>
        public bool IsConnected => _isConnected;

        /// <summary>
        /// Événement déclenché lors du changement d'état de connexion
        /// </summary>
        public event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;

        /// <summary>
        /// Génère un ID client unique basé sur l'utilisateur et la machine locale
        /// </summary>
        /// <returns>ID client unique au format "Avelour_client_[user]_[machine]"</returns>
        public static string GenerateUniqueClientId()
        {
            try
            {
                // Récupérer le nom d'utilisateur actuel
                var username = Environment.UserName ?? "unknown";

                // Récupérer le nom de la machine locale
                var machineName = Environment.MachineName ?? "unknown";

                // Nettoyer les noms pour éviter les caractères invalides dans les topics MQTT
                username = SanitizeForMqttClientId(username);
                machineName = SanitizeForMqttClientId(machineName);

                // Format: Avelour_client_[user]_[machine]
                return $"Avelour_client_{username}_{machineName}";
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"Erreur lors de la génération du ClientId: {ex.Message}");
                // Fallback avec GUID si les noms ne sont pas disponibles
                return $"Avelour_client_{Guid.NewGuid().ToString("N").Substring(0, 8)}";
            }
        }

        /// <summary>
        /// Nettoie une chaîne pour l'utilisation dans un ClientId MQTT
        /// Supprime les caractères spéciaux et limite la longueur
        /// </summary>
        /// <param name="input">Chaîne à nettoyer</param>
        /// <returns>Chaîne nettoyée</returns>
        private static string SanitizeForMqttClientId(string input)
        {
            if (string.IsNullOrEmpty(input))
                return "unknown";

            // Remplacer les caractères non alphanumériques par des underscores
            var sanitized = System.Text.RegularExpressions.Regex.Replace(input, @"[^a-zA-Z0-9]", "_");

            // Limiter la longueur et s'assurer qu'on ne commence pas par un chiffre
            if (sanitized.Length > 20)
                sanitized = sanitized.Substring(0, 20);

            if (char.IsDigit(sanitized[0]))
                sanitized = "A" + sanitized.Substring(1);

            return sanitized;
        }

        /// <summary>
        /// Extrait la date de la dernière ligne non vide d'un message (format "yyMMdd HHmmss")
        /// </summary>
        /// <param name="data">Contenu du message</param>
        /// <returns>Date extraite ou DateTime.MinValue</returns>
        private static DateTime ParseMqttDate(byte[] data)
        {
            if (data == null || data.Length == 0)
                return DateTime.MinValue;

            try
            {
                var lastLine = Encoding.UTF8.GetString(data).Split('\n').LastOrDefault(l => !string.IsNullOrWhiteSpace(l));
                if (string.IsNullOrEmpty(lastLine))
                    return DateTime.MinValue;

                var parts = lastLine.Split(' ');
                if (parts.Length >= 2)
                {
                    var datePart = parts[0];
                    var timePart = parts[1];
                    if (datePart.Length == 6 && timePart.Length == 6)
                    {
                        int year = 2000 + int.Parse(datePart.Substring(0, 2));
                        int month = int.Parse(datePart.Substring(2, 2));
                        int day = int.Parse(datePart.Substring(4, 2));
                        int hour = int.Parse(timePart.Substring(0, 2));
                        int minute = int.Parse(timePart.Substring(2, 2));
                        int second = int.Parse(timePart.Substring(4, 2));

                        return new DateTime(year, month, day, hour, minute, second);
                    }
                }
            }
            catch
            {
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Indique si le nom correspond à une configuration horodatée m_cfg_YYMMDDHHMMss.zip
        /// </summary>
        private static bool IsTimestampedConfig(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            if (!fileName.StartsWith("m_cfg_", StringComparison.OrdinalIgnoreCase))
                return false;

            if (!fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                return false;

            int start = 6;
            int dotIndex = fileName.LastIndexOf(".", StringComparison.OrdinalIgnoreCase);
            if (dotIndex <= start)
                return false;

            var timestampPart = fileName.Substring(start, dotIndex - start);
            if (timestampPart.Length != 12)
                return false;

            return timestampPart.All(char.IsDigit);
        }

        /// <summary>
        /// Indique si le nom correspond à une archive m&lt;alphanumérique&gt;.zip (hors m_cfg_)
        /// </summary>
        private static bool IsValidFirmwareZip(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            if (!fileName.StartsWith("m", StringComparison.OrdinalIgnoreCase))
                return false;

            if (!fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                return false;

            int start = 1;
            int dotIndex = fileName.LastIndexOf(".", StringComparison.OrdinalIgnoreCase);
            if (dotIndex <= start)
                return false;

            var corePart = fileName.Substring(start, dotIndex - start);
            if (corePart.StartsWith("_cfg_", StringComparison.OrdinalIgnoreCase))
                return false;

            if (corePart.Length > 0)
                return corePart.All(char.IsLetterOrDigit);

            return false;
        }

        /// <summary>
        /// Extrait la date des 12 premiers chiffres d'un nom de fichier (YYMMDDHHMMss)
        /// </summary>
        private static DateTime ParseMqttDate(string fileName)
        {
            try
            {
                if (string.IsNullOrEmpty(fileName))
                    return DateTime.MinValue;

                var digits = new string(fileName.Replace("__", ".").TakeWhile(char.IsDigit).ToArray());
                if (digits.Length >= 12)
                {
                    digits = digits.Substring(0, 12);

                    int year = 2000 + int.Parse(digits.Substring(0, 2));
                    int month = int.Parse(digits.Substring(2, 2));
                    int day = int.Parse(digits.Substring(4, 2));
                    int hour = int.Parse(digits.Substring(6, 2));
                    int minute = int.Parse(digits.Substring(8, 2));
                    int second = int.Parse(digits.Substring(10, 2));

                    return new DateTime(year, month, day, hour, minute, second);
                }
            }
            catch
            {
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Extrait la date d'un nom de configuration m_cfg_YYMMDDHHMMss.ext
        /// </summary>
        private static DateTime ParseMqttTimestamp(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return DateTime.MinValue;

            try
            {
                if (fileName.StartsWith("m_cfg_", StringComparison.OrdinalIgnoreCase))
                {
                    int start = 6;
                    int dotIndex = fileName.IndexOf(".", start);
                    if (dotIndex > start)
                    {
                        var timestampPart = fileName.Substring(start, dotIndex - start);
                        if (timestampPart.Length == 12)
                        {
                            int year = 2000 + int.Parse(timestampPart.Substring(0, 2));
                            int month = int.Parse(timestampPart.Substring(2, 2));
                            int day = int.Parse(timestampPart.Substring(4, 2));
                            int hour = int.Parse(timestampPart.Substring(6, 2));
                            int minute = int.Parse(timestampPart.Substring(8, 2));
                            int second = int.Parse(timestampPart.Substring(10, 2));

                            return new DateTime(year, month, day, hour, minute, second);
                        }
                    }
                }
            }
            catch
            {
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="settings">Paramètres de connexion MQTT</param>
        public MQTTRemoteConnection(MQTTSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _isConnected = false;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Invalide le cache pour forcer une nouvelle récupération
        /// </summary>
        public void InvalidateCache()
        {
            lock (_cacheLockObject)
            {
                _messageCache.Clear();
                _cacheTimestamps.Clear();
                Trace.TraceInformation("Cache MQTT invalidé");
            }
        }

        /// <summary>
        /// Teste la connexion au broker et à l'équipement
        /// </summary>
        /// <returns>True si la connexion réussit</returns>
        public bool TestConnection()
        {
            try
            {
                Trace.TraceInformation($"Test de connexion MQTT vers {_settings.Server}:{_settings.Port}");

                MqttClient tempClient = null;
                try
                {
                    // Si mTLS est utilisé, utiliser la méthode mTLS pour le test de connexion
                    if (_settings.UseMutualTls && !string.IsNullOrEmpty(_settings.ClientCertificatePath))
                    {
                        return TestMutualTlsConnection(out tempClient);
                    }

                    // Sinon, utiliser la méthode standard
                    else
                    {
                        return TestStandardConnection(out tempClient);
                    }
                }
                finally
                {
                    // Nettoyer la connexion de test
                    DisconnectTempClient(tempClient);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec du test de connexion MQTT: {ex.Message}");
                throw new RemoteConnectionException("CONNECTION_FAILED", ProtocolName, ex.Message, ex.InnerException?.Message, ex);
            }
        }

        /// <summary>
        /// Teste la connexion MQTT standard avec un timeout géré
        /// </summary>
        /// <param name="tempClient">Client MQTT de test</param>
        /// <returns>True si la connexion réussit</returns>
        private bool TestStandardConnection(out MqttClient tempClient)
        {
            tempClient = null;
            try
            {
                tempClient = new MqttClient(_settings.Server, _settings.Port, _settings.Secure, null, null, MqttSslProtocols.TLSv1_2);

                // Utiliser un ClientId unique pour éviter les conflits
                var clientId = string.IsNullOrEmpty(_settings.ClientId) ? GenerateUniqueClientId() : _settings.ClientId;
                var username = string.IsNullOrEmpty(_settings.Username) ? null : _settings.Username;
                var password = string.IsNullOrEmpty(_settings.Password) ? null : _settings.Password;

                // Connexion avec timeout géré pour éviter les blocages
                var result = ConnectWithTimeout(tempClient, clientId, username, password);

                if (!result.HasValue) // Timeout
                {
                    Trace.TraceError($"Timeout test connexion MQTT {_settings.Server}:{_settings.Port}");
                    return false;
                }

                if (result.Value == uPLibrary.Networking.M2Mqtt.Messages.MqttMsgConnack.CONN_ACCEPTED)
                {
                    Trace.TraceInformation("Test de connexion MQTT standard reussi avec M2Mqtt");
                    return true;
                }

                Trace.TraceError($"Echec de connexion MQTT: {result.Value}");
                return false;
            }
            catch (uPLibrary.Networking.M2Mqtt.Exceptions.MqttCommunicationException mqttEx)
            {
                // Gérer spécifiquement les erreurs de communication MQTT du TestConnection
                Trace.TraceError($"Erreur de communication MQTT: {GetDetailedMqttError(mqttEx)}");
                return false;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Echec du test de connexion MQTT standard: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Exécute la connexion MQTT avec un timeout pour éviter les blocages
        /// </summary>
        /// <param name="client">Client MQTT</param>
        /// <param name="clientId">ID du client</param>
        /// <param name="username">Nom d'utilisateur</param>
        /// <param name="password">Mot de passe</param>
        /// <returns>Code de connexion ou null si timeout</returns>
        private byte? ConnectWithTimeout(MqttClient client, string clientId, string username, string password)
        {
            // Timeout : valeur configurée (30 secondes max) ou 15 secondes par défaut
            int timeoutSec = _settings.Timeout > 0 ? Math.Min(_settings.Timeout, 30) : 15;

            var connectTask = Task.Run(() => client.Connect(clientId, username, password, false, 60));
            if (!connectTask.Wait(TimeSpan.FromSeconds(timeoutSec)))
            {
                Trace.TraceWarning($"Timeout MQTT Connect apres {timeoutSec}s vers {_settings.Server}:{_settings.Port}");
                return null;
            }

            return connectTask.Result;
        }

        /// <summary>
        /// Obtient un message d'erreur détaillé à partir d'une exception de communication MQTT
        /// </summary>
        /// <param name="mqttEx">MqttCommunicationException</param>
        /// <returns>Message d'erreur détaillé</returns>
        private string GetDetailedMqttError(uPLibrary.Networking.M2Mqtt.Exceptions.MqttCommunicationException mqttEx)
        {
            var message = mqttEx.Message;

            // Analyser les types d'erreurs courants
            if (message.Contains("Exception_WasThrown"))
            {
                return $"Impossible de se connecter au broker MQTT {_settings.Server}:{_settings.Port}. Vérifiez que le serveur est accessible et que les paramètres de connexion sont corrects.";
            }
            else if (message.Contains("timeout") || message.Contains("Timeout"))
            {
                return $"Timeout de connexion au broker MQTT {_settings.Server}:{_settings.Port}. Le serveur ne répond pas dans les temps.";
            }
            else if (message.Contains("refused") || message.Contains("Refused"))
            {
                return $"Connexion refusée par le broker MQTT {_settings.Server}:{_settings.Port}. Vérifiez les identifiants et les permissions.";
            }
            else if (message.Contains("certificate") || message.Contains("Certificate"))
            {
                return $"Erreur de certificat SSL/TLS lors de la connexion au broker MQTT {_settings.Server}:{_settings.Port}.";
            }
            else
            {
                return $"Erreur de communication MQTT avec {_settings.Server}:{_settings.Port}: {message}";
            }
        }

        /// <summary>
        /// Teste la connexion MQTT avec mTLS (mutual TLS)
        /// </summary>
        /// <param name="tempClient">Client MQTT de test</param>
        /// <returns>True si la connexion réussit</returns>
        private bool TestMutualTlsConnection(out MqttClient tempClient)
        {
            tempClient = null;
            try
            {
                Trace.TraceInformation("Test de connexion MQTT avec mTLS");

                // Charger le certificat client
                if (!LoadClientCertificate())
                {
                    Trace.TraceError("Impossible de charger le certificat client mTLS");
                    return false;
                }

                // Récupérer le certificat CA racine depuis le store Windows
                var rootCaCertificate = GetRootCaCertificateFromStoreDirect();

                if (rootCaCertificate != null)
                {
                    Trace.TraceInformation($"Certificat CA racine récupéré depuis le store Windows: {rootCaCertificate.Subject}");
                }
                else
                {
                    Trace.TraceWarning("Impossible de récupérer le certificat CA racine depuis le store Windows");
                }

                // Configurer le client MQTT avec mTLS
                tempClient = new MqttClient(_settings.Server, _settings.Port, true, rootCaCertificate, _clientCertificate, MqttSslProtocols.TLSv1_2);

                var testClientId = string.IsNullOrEmpty(_settings.ClientId) ? GenerateUniqueClientId() : _settings.ClientId;
                var testUsername = string.IsNullOrEmpty(_settings.Username) ? null : _settings.Username;
                var testPassword = string.IsNullOrEmpty(_settings.Password) ? null : _settings.Password;

                // Connexion avec timeout géré
                var result = ConnectWithTimeout(tempClient, testClientId, testUsername, testPassword);

                if (!result.HasValue) // Timeout
                {
                    Trace.TraceError($"Timeout test connexion MQTT mTLS {_settings.Server}:{_settings.Port}");
                    return false;
                }

                if (result.Value == uPLibrary.Networking.M2Mqtt.Messages.MqttMsgConnack.CONN_ACCEPTED)
                {
                    Trace.TraceInformation("Test de connexion MQTT mTLS reussi avec M2Mqtt");
                    return true;
                }

                Trace.TraceWarning($"Connexion MQTT mTLS echouee: {result.Value}, tentative avec connexion TLS personnalisee");
                return TestCustomTlsConnection();
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec du test de connexion mTLS: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Test la connexion MQTT avec TLS personnalisée
        /// </summary>
        /// <returns>False : la connexion TLS seule ne donne pas de session MQTT</returns>
        private bool TestCustomTlsConnection()
        {
            try
            {
                Trace.TraceInformation("Tentative de connexion TLS personnalisée");

                // Créer une connexion TCP
                var tcpClient = new TcpClient();
                try
                {
                    var connectTask = tcpClient.ConnectAsync(_settings.Server, _settings.Port);
                    if (!connectTask.Wait(TimeSpan.FromSeconds(_settings.Timeout)))
                    {
                        Trace.TraceError("Timeout de connexion TCP");
                        return false;
                    }

                    if (!tcpClient.Connected)
                    {
                        Trace.TraceError("Impossible de se connecter au serveur TCP");
                        return false;
                    }

                    // Créer un stream SSL/TLS
                    var sslStream = new SslStream(tcpClient.GetStream(), false);
                    try
                    {
                        var sslAuthTask = sslStream.AuthenticateAsClientAsync(
                            _settings.Server,
                            new X509CertificateCollection { _clientCertificate },
                            SslProtocols.Tls12,
                            false);

                        if (!sslAuthTask.Wait(TimeSpan.FromSeconds(_settings.Timeout)))
                        {
                            Trace.TraceError("Timeout d'authentification TLS");
                            return false;
                        }

                        if (sslStream.IsAuthenticated && sslStream.IsEncrypted)
                        {
                            Trace.TraceInformation("Connexion TLS établie");
                            // La session MQTT refusée par le broker n'est pas donnée par cette connexion TLS : on retourne false
                            return false;
                        }

                        Trace.TraceError("Authentification TLS échouée");
                        return false;
                    }
                    finally
                    {
                        sslStream?.Dispose();
                    }
                }
                finally
                {
                    tcpClient?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Erreur TLS: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Charge le certificat client pour mTLS
        /// </summary>
        /// <returns>True si le chargement réussit</returns>
        private bool LoadClientCertificate()
        {
            try
            {
                if (!File.Exists(_settings.ClientCertificatePath))
                {
                    Trace.TraceError($"Certificat client introuvable: {_settings.ClientCertificatePath}");
                    return false;
                }

                // Réutiliser le certificat déjà chargé s'il est encore valide
                if (_clientCertificate != null && _clientCertificate.NotAfter > DateTime.Now)
                {
                    return true;
                }

                X509Certificate2 newCertificate;

                // Utiliser le mot de passe s'il est fourni dans les paramètres
                if (!string.IsNullOrEmpty(_settings.ClientCertificatePassword))
                {
                    newCertificate = new X509Certificate2(_settings.ClientCertificatePath, _settings.ClientCertificatePassword);
                    Trace.TraceInformation($"Certificat client mTLS PFX configuré: {_settings.ClientCertificatePath}");
                }
                else
                {
                    // Certificat PFX sans mot de passe
                    newCertificate = new X509Certificate2(_settings.ClientCertificatePath);
                    Trace.TraceInformation($"Certificat client mTLS configuré sans mot de passe: {_settings.ClientCertificatePath}");
                }

                // Ne libérer l'ancien certificat que s'il n'est pas utilisé par un client MQTT
                if (_mqttClient == null)
                {
                    _clientCertificate?.Dispose();
                }
                _clientCertificate = newCertificate;

                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Erreur lors du chargement du certificat client mTLS: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Récupère le certificat CA racine depuis la chaîne du certificat client
        /// </summary>
        private X509Certificate2 GetRootCaCertificateFromStore()
        {
            try
            {
                // Récupérer le certificat racine depuis la chaîne de certificats du certificat client mTLS
                if (_clientCertificate == null)
                {
                    Trace.TraceWarning("Aucun certificat client chargé pour récupérer le CA racine");
                    return null;
                }

                using (var chain = new X509Chain())
                {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;

                    if (!chain.Build(_clientCertificate))
                    {
                        Trace.TraceWarning("Impossible de construire la chaîne de certificats");
                        return null;
                    }

                    // Le dernier certificat de la chaîne est le CA racine
                    if (chain.ChainElements.Count > 0)
                    {
                        var rootCertificate = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
                        Trace.TraceInformation($"Certificat CA racine trouvé: {rootCertificate.Subject}");
                        Trace.TraceInformation($"Émetteur CA: {rootCertificate.Issuer}");
                        Trace.TraceInformation($"Valide jusqu'au: {rootCertificate.NotAfter}");

                        // Retourner une copie du certificat racine (pour éviter le dispose du certificat original)
                        return new X509Certificate2(rootCertificate);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Erreur lors de la récupération du certificat CA racine: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Récupère le certificat racine directement depuis le store Windows avec son empreinte
        /// </summary>
        private X509Certificate2 GetRootCaCertificateFromStoreDirect()
        {
            try
            {
                // D'abord, obtenir l'empreinte du certificat racine qui a été utilisé
                var rootFromChain = GetRootCaCertificateFromStore();
                if (rootFromChain == null)
                {
                    Trace.TraceWarning("Impossible de récupérer le certificat racine depuis la chaîne");
                    return null;
                }

                var thumbprint = rootFromChain.Thumbprint;
                Trace.TraceInformation($"Recherche du certificat CA racine dans le store Windows avec l'empreinte: {thumbprint}");

                // Chercher le certificat dans le store Windows par empreinte
                using (var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadOnly);

                    var certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                    if (certificates.Count > 0)
                    {
                        var rootCertificate = certificates[0];
                        Trace.TraceInformation($"Certificat CA racine trouvé dans le store Windows: {rootCertificate.Subject}");

                        // Retourner une copie du certificat trouvé
                        return new X509Certificate2(rootCertificate);
                    }
                    else
                    {
                        Trace.TraceWarning($"Certificat CA racine non trouvé dans le store Windows avec l'empreinte: {thumbprint}");

                        // Essayer dans le store utilisateur si pas trouvé dans le système
                        using (var userStore = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                        {
                            userStore.Open(OpenFlags.ReadOnly);
                            var userCertificates = userStore.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);

                            if (userCertificates.Count > 0)
                            {
                                var rootCertificate = userCertificates[0];
                                Trace.TraceInformation($"Certificat CA racine trouvé dans le store utilisateur: {rootCertificate.Subject}");
                                return new X509Certificate2(rootCertificate);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Erreur lors de la récupération du certificat CA racine depuis le store Windows: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Récupère le certificat CA racine depuis le store Windows (méthode publique)
        /// </summary>
        public X509Certificate2 GetRootCaCertificateFromStorePublic()
        {
            return GetRootCaCertificateFromStoreDirect();
        }

        /// <summary>
        /// Récupère le certificat CA racine directement depuis le certificat client (méthode publique)
        /// </summary>
        public X509Certificate2 GetRootCaCertificatePublic()
        {
            return GetRootCaCertificateFromStore();
        }

        /// <summary>
        /// Se connecte au broker
        /// </summary>
        /// <returns>True si la connexion réussit</returns>
        public bool Connect()
        {
            try
            {
                Trace.TraceInformation($"Connexion MQTT vers {_settings.Server}:{_settings.Port}");

                // Si mTLS est utilisé, utiliser la méthode mTLS
                if (_settings.UseMutualTls && !string.IsNullOrEmpty(_settings.ClientCertificatePath))
                {
                    return ConnectWithMutualTls();
                }

                // Sinon, utiliser la méthode standard
                else
                {
                    return ConnectStandard();
                }
            }
            catch (Exception ex)
            {
                _isConnected = false;
                OnConnectionStatusChanged(false, "", ex);
                Trace.TraceError($"Échec de la connexion MQTT: {ex.Message}");
                throw new RemoteConnectionException("CONNECTION_FAILED", ProtocolName, ex.Message, ex.InnerException?.Message, ex);
            }
        }

        /// <summary>
        /// Connexion MQTT standard
        /// </summary>
        private bool ConnectStandard()
        {
            try
            {
                // Assurer la fermeture de l'ancien client et se desabonner de ConnectionClosed
                var oldClient = _mqttClient;
                DisconnectTempClient(oldClient, true);
                _mqttClient = null;
                _isConnected = false;

                _mqttClient = new MqttClient(_settings.Server, _settings.Port, _settings.Secure, null, null, MqttSslProtocols.TLSv1_2);
                _mqttClient.ConnectionClosed += OnMqttConnectionClosed;

                var clientId = string.IsNullOrEmpty(_settings.ClientId) ? GenerateUniqueClientId() : _settings.ClientId;
                var username = string.IsNullOrEmpty(_settings.Username) ? null : _settings.Username;
                var password = string.IsNullOrEmpty(_settings.Password) ? null : _settings.Password;

                var result = ConnectWithTimeout(_mqttClient, clientId, username, password);

                if (!result.HasValue) // Timeout
                {
                    var timedOutClient = _mqttClient;
                    _mqttClient = null;
                    _isConnected = false;
                    DisconnectTempClient(timedOutClient, true);
                    OnConnectionStatusChanged(false, $"Timeout de connexion MQTT {_settings.Server}:{_settings.Port}");
                    return false;
                }

                if (result.Value == uPLibrary.Networking.M2Mqtt.Messages.MqttMsgConnack.CONN_ACCEPTED)
                {
                    _isConnected = true;
                    OnConnectionStatusChanged(true, "");

                    Trace.TraceInformation("Connexion MQTT standard etablie avec succes");
                    return true;
                }
                else
                {
                    _isConnected = false;
                    OnConnectionStatusChanged(false, $"Echec de connexion MQTT: {result.Value}");
                    return false;
                }
            }
            catch (uPLibrary.Networking.M2Mqtt.Exceptions.MqttCommunicationException mqttEx)
            {
                _isConnected = false;
                var errorMessage = GetDetailedMqttError(mqttEx);
                OnConnectionStatusChanged(false, errorMessage, mqttEx);
                Trace.TraceError($"Erreur de communication MQTT: {mqttEx.Message}");
                return false;
            }
            catch (Exception ex)
            {
                _isConnected = false;
                OnConnectionStatusChanged(false, "", ex);
                Trace.TraceError($"Echec de la connexion MQTT standard: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Connexion MQTT avec mTLS (mutual TLS)
        /// </summary>
        private bool ConnectWithMutualTls()
        {
            try
            {
                Trace.TraceInformation("Connexion MQTT avec mTLS");

                // Assurer la fermeture de l'ancien client et se desabonner de ConnectionClosed
                var oldClient = _mqttClient;
                DisconnectTempClient(oldClient, true);
                _mqttClient = null;
                _isConnected = false;

                // Charger le certificat client s'il n'est pas déjà chargé
                if (!LoadClientCertificate())
                {
                    Trace.TraceError("Impossible de charger le certificat client mTLS");
                    return false;
                }

                // Récupérer le certificat CA racine depuis le store Windows
                var rootCaCertificate = GetRootCaCertificateFromStoreDirect();

                if (rootCaCertificate != null)
                {
                    Trace.TraceInformation($"Certificat CA racine récupéré depuis le store Windows: {rootCaCertificate.Subject}");
                }
                else
                {
                    Trace.TraceWarning("Impossible de récupérer le certificat CA racine depuis le store Windows");
                }

                // Configurer le client MQTT avec mTLS
                _mqttClient = new MqttClient(_settings.Server, _settings.Port, true, rootCaCertificate, _clientCertificate, MqttSslProtocols.TLSv1_2);
                _mqttClient.ConnectionClosed += OnMqttConnectionClosed;

                var clientId = string.IsNullOrEmpty(_settings.ClientId) ? GenerateUniqueClientId() : _settings.ClientId;
                var username = string.IsNullOrEmpty(_settings.Username) ? null : _settings.Username;
                var password = string.IsNullOrEmpty(_settings.Password) ? null : _settings.Password;

                // Connexion avec timeout géré
                var result = ConnectWithTimeout(_mqttClient, clientId, username, password);

                if (!result.HasValue) // Timeout
                {
                    var timedOutClient = _mqttClient;
                    _mqttClient = null;
                    _isConnected = false;
                    DisconnectTempClient(timedOutClient, true);
                    OnConnectionStatusChanged(false, $"Timeout de connexion MQTT mTLS {_settings.Server}:{_settings.Port}");
                    return false;
                }

                if (result.Value == uPLibrary.Networking.M2Mqtt.Messages.MqttMsgConnack.CONN_ACCEPTED)
                {
                    _isConnected = true;
                    OnConnectionStatusChanged(true, "");
                    Trace.TraceInformation("Connexion MQTT mTLS etablie avec succes");
                    return true;
                }
                else
                {
                    Trace.TraceWarning($"Connexion MQTT mTLS échouée: {result.Value}, tentative avec connexion TLS personnalisée");
                    DisconnectTempClient(_mqttClient, true);
                    _mqttClient = null;

                    // Essayer avec TLS personnalisé si M2Mqtt échoue
                    return ConnectWithCustomMutualTls();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec de la connexion mTLS: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Connexion MQTT avec mTLS personnalisé
        /// </summary>
        private bool ConnectWithCustomMutualTls()
        {
            try
            {
                Trace.TraceInformation("Tentative de connexion TLS personnalisée pour mTLS");

                // Créer une connexion TCP
                using (var tcpClient = new TcpClient())
                {
                    var connectTask = tcpClient.ConnectAsync(_settings.Server, _settings.Port);
                    connectTask.Wait(TimeSpan.FromSeconds(_settings.Timeout));

                    if (!tcpClient.Connected)
                    {
                        Trace.TraceError("Impossible de se connecter au serveur TCP");
                        return false;
                    }

                    // Créer un stream SSL/TLS avec certificat client mTLS
                    using (var sslStream = new SslStream(tcpClient.GetStream(), false))
                    {
                        // Configurer la validation des certificats serveur
                        Trace.TraceInformation("Validation des certificats serveur configurée pour TLS personnalisé (validation manuelle)");
                        if (_settings.IgnoreCertErrors)
                        {
                            Trace.TraceInformation("Validation des certificats serveur désactivée (IgnoreCertErrors = true)");
                        }
                        else
                        {
                            Trace.TraceWarning("Validation des certificats serveur non disponible dans cette version de .NET");
                        }
                        Trace.TraceInformation("Validation des certificats serveur configurée pour TLS personnalisé");

                        // Authentification TLS avec certificat client
                        var sslAuthTask = sslStream.AuthenticateAsClientAsync(
                            _settings.Server,
                            new X509CertificateCollection { _clientCertificate },
                            SslProtocols.Tls12,
                            false);

                        sslAuthTask.Wait(TimeSpan.FromSeconds(_settings.Timeout));

                        if (sslStream.IsAuthenticated && sslStream.IsEncrypted)
                        {
                            Trace.TraceInformation("Connexion TLS personnalisée mTLS établie avec succès");

                            // M2Mqtt ne peut pas réutiliser cette connexion TLS : on retourne false
                            Trace.TraceWarning("Handshake TLS réussi mais la session MQTT n'est pas disponible");

                            return false;
                        }
                        else
                        {
                            Trace.TraceError("Échec de l'authentification TLS personnalisée");
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec de la connexion TLS personnalisée: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Envoie un fichier de configuration au dispositif
        /// </summary>
        /// <param name="configZip">Archive ZIP contenant la configuration</param>
        /// <param name="cmdScript">Script de commande à exécuter</param>
        /// <param name="configFileName">Nom du fichier de configuration</param>
        /// <returns>True si l'envoi réussit</returns>
        public bool SendConfiguration(byte[] configZip, byte[] cmdScript, string configFileName)
        {
            try
            {
                Trace.TraceInformation($"Envoi de configuration MQTT pour l'équipement {_settings.DeviceId} avec fichier {configFileName}");

                // Envoyer le script de commande en premier
                if (!SendFile(cmdScript, "cmd.sh", GetCommandPath()))
                {
                    throw new RemoteConnectionException("SEND_FAILED", ProtocolName, "send_cmd_script", "Impossible d'envoyer le script de commande");
                }

                // Envoyer l'archive de configuration
                if (!SendFile(configZip, configFileName, GetConfigPath()))
                {
                    throw new RemoteConnectionException("SEND_FAILED", ProtocolName, "send_config_zip", "Impossible d'envoyer l'archive de configuration");
                }

                Trace.TraceInformation("Envoi de configuration MQTT réussi");
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec de l'envoi de configuration MQTT: {ex.Message}");
                throw new RemoteConnectionException("SEND_FAILED", ProtocolName, "send_configuration", null, ex);
            }
        }

        /// <summary>
        /// Récupère la dernière configuration du dispositif
        /// </summary>
        /// <returns>Informations sur la dernière configuration</returns>
        public RemoteFileInfo GetLastConfig()
        {
            try
            {
                var configs = ListConfigs();
                var lastConfig = configs
                    .Where(c => IsTimestampedConfig(c.Name))
                    .OrderByDescending(c => c.Date)
                    .FirstOrDefault();

                return lastConfig;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec de la récupération de la dernière configuration MQTT: {ex.Message}");
                throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "get_last_config", null, ex);
            }
        }

        /// <summary>
        /// Récupère le dernier log du dispositif
        /// </summary>
        /// <returns>Informations sur le dernier log</returns>
        public RemoteFileInfo GetLastLog()
        {
            try
            {
                var logs = ListLogs();
                var lastLog = logs
                    .OrderByDescending(l => l.Date)
                    .FirstOrDefault();

                return lastLog;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec de la récupération du dernier log MQTT: {ex.Message}");
                throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "get_last_log", null, ex);
            }
        }

        /// <summary>
        /// Vérifie si le dispositif existe et est accessible
        /// </summary>
        /// <returns>True si l'équipement existe</returns>
        public bool CheckDeviceExists()
        {
            try
            {
                Trace.TraceInformation($"Vérification de l'existence de l'équipement MQTT {_settings.DeviceId}");

                if (!EnsureConnected())
                {
                    Trace.TraceError("Impossible de se connecter au broker MQTT pour vérifier l'existence de l'équipement");
                    return false;
                }

                // Vérifier s'il existe des fichiers dans le topic de l'équipement
                var fichiers = ListAll();
                if (fichiers.Length > 0)
                {
                    Trace.TraceInformation($"Équipement MQTT {_settings.DeviceId} trouvé");
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Erreur lors de la vérification de l'existence de l'équipement MQTT: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Récupère les informations du dispositif
        /// </summary>
        /// <returns>Informations du dispositif</returns>
        public DeviceInfo GetDeviceInfo()
        {
            var deviceInfo = new DeviceInfo(_settings.DeviceId);

            try
            {
                Trace.TraceInformation($"Récupération des informations MQTT pour l'équipement {_settings.DeviceId}");

                if (!EnsureConnected())
                {
                    deviceInfo.IsOnline = false;
                    deviceInfo.Properties["status"] = "disconnected";
                    deviceInfo.Properties["error"] = "Impossible de se connecter au broker MQTT";
                    return deviceInfo;
                }

                var allFiles = new List<RemoteFileInfo>();
                DateTime? lastActivity = null;
                DateTime? lastConfDate = null;

                // Essayer de récupérer la date de l'info MQTT si elle existe
                try
                {
                    var mqttInfoData = GetFile("mqtt_info", GetCommandPath());
                    if (mqttInfoData != null && mqttInfoData.Length > 0)
                    {
                        var mqttInfo = Encoding.UTF8.GetString(mqttInfoData);
                        if (DateTime.TryParse(mqttInfo.Trim(), out var infoDate))
                        {
                            lastActivity = infoDate;
                            Trace.TraceInformation($"Date de dernière activité MQTT: {lastActivity}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning($"Impossible de récupérer la date de dernière activité: {ex.Message}");
                }

                // Récupérer les logs
                try
                {
                    var logs = ListLogs();
                    if (logs != null && logs.Length > 0)
                    {
                        allFiles.AddRange(logs);
                        deviceInfo.Properties["logFiles"] = logs.Length.ToString();
                        Trace.TraceInformation($"Fichiers de logs MQTT: {logs.Length} trouvés");
                    }
                    else
                    {
                        deviceInfo.Properties["logFiles"] = "0";
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning($"Impossible de récupérer les logs MQTT: {ex.Message}");
                    deviceInfo.Properties["logFiles"] = "error";
                    deviceInfo.Properties["logError"] = ex.Message;
                }

                // Récupérer les configurations
                try
                {
                    var configs = ListConfigs();
                    if (configs != null && configs.Length > 0)
                    {
                        allFiles.AddRange(configs);
                        deviceInfo.Properties["configFiles"] = configs.Length.ToString();

                        // Trouver la dernière configuration
                        var lastConfig = configs
                            .Where(c => IsTimestampedConfig(c.Name))
                            .OrderByDescending(c => c.Date)
                            .FirstOrDefault();

                        if (lastConfig != null)
                        {
                            lastConfDate = lastConfig.Date;
                            deviceInfo.Properties["lastConfDate"] = lastConfDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }
                    else
                    {
                        deviceInfo.Properties["configFiles"] = "0";
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning($"Impossible de récupérer les configurations MQTT: {ex.Message}");
                    deviceInfo.Properties["configFiles"] = "error";
                    deviceInfo.Properties["configError"] = ex.Message;
                }

                // Récupérer les données
                try
                {
                    var data = ListData();
                    if (data != null && data.Length > 0)
                    {
                        allFiles.AddRange(data);
                        deviceInfo.Properties["dataFiles"] = data.Length.ToString();
                        Trace.TraceInformation($"Fichiers de données MQTT: {data.Length} trouvés");
                    }
                    else
                    {
                        deviceInfo.Properties["dataFiles"] = "0";
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning($"Impossible de récupérer les données MQTT: {ex.Message}");
                    deviceInfo.Properties["dataFiles"] = "error";
                    deviceInfo.Properties["dataError"] = ex.Message;
                }

                // Calculer le nombre total de fichiers
                deviceInfo.Properties["totalFiles"] = allFiles.Count.ToString();
                deviceInfo.Properties["totalDataFiles"] = allFiles.Count(f => f.Path == GetDataPath()).ToString();

                // Déterminer si l'équipement est en ligne
                // Un équipement est considéré en ligne s'il a des fichiers récents (moins de 24h)
                if (lastActivity.HasValue && lastActivity.HasValue)
                {
                    deviceInfo.LastSeen = lastActivity.Value;
                    var timeSinceLastActivity = DateTime.Now - lastActivity.Value;
                    deviceInfo.IsOnline = timeSinceLastActivity.TotalHours < 24; // Online si actif dans les 24h
                    deviceInfo.Properties["lastSeen"] = lastActivity.Value.ToString("yyyy-MM-dd HH:mm:ss");
                }
                else if (allFiles.Count > 0)
                {
                    // S'il n'y a pas d'info d'activité, utiliser le fichier le plus récent
                    var latestFile = allFiles.OrderByDescending(f => f.Date).FirstOrDefault();
                    if (latestFile != null)
                    {
                        deviceInfo.LastSeen = latestFile.Date;
                        var timeSinceLastFile = DateTime.Now - latestFile.Date;
                        deviceInfo.IsOnline = timeSinceLastFile.TotalHours < 24;
                        deviceInfo.Properties["lastSeen"] = latestFile.Date.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }
                else
                {
                    deviceInfo.IsOnline = false;
                    deviceInfo.Properties["status"] = "no_files";
                }

                if (deviceInfo.IsOnline)
                {
                    deviceInfo.Properties["status"] = "online";
                }
                else
                {
                    deviceInfo.Properties["status"] = "offline";
                }

                deviceInfo.Properties["protocol"] = ProtocolName;
                deviceInfo.Properties["broker"] = $"{_settings.Server}:{_settings.Port}";

                Trace.TraceInformation($"Informations MQTT récupérées: {allFiles.Count} fichiers, Online: {deviceInfo.IsOnline}, LastSeen: {deviceInfo.LastSeen}");
                return deviceInfo;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Erreur lors de la récupération des informations du dispositif MQTT: {ex.Message}");
                deviceInfo.IsOnline = false;
                deviceInfo.Properties["status"] = "error";
                deviceInfo.Properties["error"] = ex.Message;
                return deviceInfo;
            }
        }

        /// <summary>
        /// Envoie un fichier vers un chemin spécifique
        /// </summary>
        /// <param name="fileData">Données du fichier</param>
        /// <param name="fileName">Nom du fichier</param>
        /// <param name="filePath">Chemin du fichier</param>
        /// <returns>True si l'envoi réussit</returns>
        public bool SendFile(byte[] fileData, string fileName, string filePath)
        {
            try
            {
                // Si filePath est "config" ou si le fichier est cmd.sh, utiliser GetCommandPath()
                string effectivePath;
                if ("config".Equals(filePath) || "cmd.sh".Equals(fileName))
                {
                    effectivePath = GetCommandPath();
                }
                else
                {
                    effectivePath = filePath; // Utiliser le chemin fourni
                }

                Trace.TraceInformation($"Envoi de fichier MQTT: {fileName} dans {effectivePath}");

                if (!EnsureConnected())
                {
                    throw new InvalidOperationException("Impossible de se connecter au broker MQTT");
                }

                // Construire le topic selon la convention MQTT
                var topic = $"{GetBaseTopic()}/{effectivePath}/{fileName.Replace(".", "__")}";
                var qosLevelFile = GetQosLevelValue();
                Trace.TraceInformation($"Publication MQTT QoS={qosLevelFile} sur {topic}");
                // La version précédente du fichier envoyé ne doit plus être lue ni listée depuis le cache
                InvalidateCache();

                // QoS 0: At most once - Fire and forget (pas de handshake)
                if (qosLevelFile == 0)
                {
                    _mqttClient.Publish(topic, fileData, qosLevelFile, true); // retain=true pour les fichiers de config
                    Trace.TraceInformation($"Fichier {fileName} publié (QoS 0) sur le topic {topic}");
                    return true;
                }

                // QoS 1/2: Publier avec confirmation
                bool messagePublished = false;
                ManualResetEvent publishEvent = new ManualResetEvent(false);
                ushort messageId = 0;

                // Créer un gestionnaire d'événement pour la confirmation de publication
                MqttClient.MqttMsgPublishedEventHandler publishedHandler = null;
                publishedHandler = (sender, e) =>
                {
                    // La confirmation peut arriver avant que Publish ait rendu l'identifiant : attendre qu'il soit connu
                    lock (publishEvent)
                    {
                        if (e.MessageId == messageId)
                        {
                            messagePublished = true;
                            publishEvent.Set();
                            _mqttClient.MqttMsgPublished -= publishedHandler;
                        }
                    }
                };

                _mqttClient.MqttMsgPublished += publishedHandler;

                // Publier le message avec confirmation
                lock (publishEvent) messageId = _mqttClient.Publish(topic, fileData, qosLevelFile, true);

                if (messageId > 0)
                {
                    Trace.TraceInformation($"Message MQTT en cours de publication avec ID: {messageId}");

                    // Attendre la confirmation de publication (timeout raisonnable)
                    if (publishEvent.WaitOne(TimeSpan.FromSeconds(_settings.Timeout)))
                    {
                        if (messagePublished)
                        {
                            Trace.TraceInformation($"Fichier {fileName} publié avec succès sur le topic {topic}");
                            return true;
                        }
                        else
                        {
                            Trace.TraceError($"Échec de publication du fichier {fileName}: message non confirmé");
                            return false;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"Timeout lors de la publication du fichier {fileName}");
                        _mqttClient.MqttMsgPublished -= publishedHandler; // Nettoyer le gestionnaire
                        return false;
                    }
                }
                else
                {
                    Trace.TraceError($"Échec de l'ajout du message {fileName} dans la pile de publication: {messageId}");
                    _mqttClient.MqttMsgPublished -= publishedHandler; // Nettoyer le gestionnaire
                    return false;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec de l'envoi du fichier {fileName} via MQTT: {ex.Message}");
                throw new RemoteConnectionException("SEND_FAILED", ProtocolName, "send_file", null, ex);
            }
        }

        /// <summary>
        /// Récupère un fichier depuis un chemin spécifique
        /// </summary>
        /// <param name="fileName">Nom du fichier</param>
        /// <param name="filePath">Chemin du fichier</param>
        /// <returns>Données du fichier</returns>
        public byte[] GetFile(string fileName, string filePath)
        {
            try
            {
                // Si filePath est "config", utiliser GetConfigPath(), et GetCommandPath() pour cmd.sh
                string effectivePath;
                if ("config".Equals(filePath))
                {
                    effectivePath = GetConfigPath();
                }
                else
                {
                    if ("cmd.sh".Equals(fileName))
                    {
                        effectivePath = GetCommandPath();
               
                    } else
                     effectivePath =  filePath;
                }

                if ("LOG".Equals(filePath?.ToUpper()))
                {
                    // Pour les logs, retirer l'extension .log du nom de fichier
                    fileName = fileName.Replace(".log", "");
                }

                Trace.TraceInformation($"Téléchargement de fichier MQTT: {fileName} depuis {effectivePath}");

                // Construire le topic selon la convention MQTT
                var topic = $"{GetBaseTopic()}/{effectivePath}/{fileName.Replace(".", "__")}";

                // Vérifier d'abord le cache
                var cachedData = GetCachedMessage(topic);
                if (cachedData != null)
                {
                    Trace.TraceInformation($"Fichier {fileName} récupéré depuis le cache");
                    return cachedData;
                }

                if (!EnsureConnected())
                {
                    throw new InvalidOperationException("Impossible de se connecter au broker MQTT");
                }

                // Variables pour stocker les résultats
                byte[] receivedData = null;

                // Utiliser la méthode générique WaitForMessage
                return WaitForMessage(
                    topic: topic,
                    messageHandler: (e) =>
                    {
                        if (e.Topic == topic)
                        {
                            Trace.TraceInformation($"Fichier {fileName} reçu avec succès");
                            receivedData = e.Message;

                            if (receivedData != null && receivedData.Length > 0)
                            {
                                // Mettre en cache le message reçu
                                CacheMessage(topic, receivedData);
                            }
                            return true;
                        }
                        return false;
                    },
                    resultExtractor: () =>
                    {
                        if (receivedData == null)
                        {
                            Trace.TraceError($"Timeout lors de la réception du fichier {fileName}");
                            return new byte[0];
                        }
                        return receivedData;
                    }
                );
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec du téléchargement du fichier {fileName}: {ex.Message}");
                throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "get_file", null, ex);
            }
        }

        public bool DeleteFile(string fileName, string filePath)
        {
            try
            {

                // Si filePath est "config", utiliser GetConfigPath(), et GetCommandPath() pour cmd.sh
                string effectivePath;
                if ("config".Equals(filePath))
                {
                    effectivePath = GetConfigPath();
                }
                else
                {
                    if ("cmd.sh".Equals(fileName))
                    {
                        effectivePath = GetCommandPath();

                    }
                    else
                        effectivePath = filePath;
                }


                if ("LOG".Equals(filePath?.ToUpper()))
                {
                    // Pour les logs, retirer l'extension .log du nom de fichier
                    fileName = fileName.Replace(".log", "");
                }

                Trace.TraceInformation($"Suppression de fichier MQTT: {fileName} depuis {effectivePath}");

                if (!EnsureConnected())
                {
                    throw new InvalidOperationException("Impossible de se connecter au broker MQTT");
                }

                // Construire le topic selon la convention MQTT
                var topic = $"{GetBaseTopic()}/{effectivePath}/{fileName.Replace(".", "__")}";
                var qosLevel = GetQosLevelValue();
                // Le fichier supprimé ne doit plus être lu ni listé depuis le cache
                InvalidateCache();

                // QoS 0: At most once - Fire and forget (pas de handshake)
                if (qosLevel == 0)
                {
                    _mqttClient.Publish(topic, new byte[0], qosLevel, true); // Payload vide
                    Trace.TraceInformation($"Message de suppression envoyé (QoS 0) pour {fileName}");
                    return true;
                }

                // QoS 1/2: Publier avec confirmation
                bool messagePublished = false;
                ManualResetEvent publishEvent = new ManualResetEvent(false);
                ushort messageId = 0;

                // Créer un gestionnaire d'événement pour la confirmation de publication
                MqttClient.MqttMsgPublishedEventHandler publishedHandler = (sender, e) =>
                {
                    // La confirmation peut arriver avant que Publish ait rendu l'identifiant : attendre qu'il soit connu
                    lock (publishEvent)
                    {
                        if (e.MessageId == messageId)
                        {
                            messagePublished = true;
                            publishEvent.Set();
                        }
                    }
                };

                _mqttClient.MqttMsgPublished += publishedHandler;

                try
                {
                    // Envoyer un message vide pour "supprimer" le message retenu
                    // Note: Certains brokers MQTT considèrent qu'un message vide avec retain=true supprime le message
                    lock (publishEvent) messageId = _mqttClient.Publish(topic, new byte[0], qosLevel, true); // retain=true pour supprimer

                    // Attendre la confirmation de publication (timeout raisonnable)
                    if (publishEvent.WaitOne(TimeSpan.FromSeconds(_settings.Timeout)))
                    {
                        if (messagePublished)
                        {
                            Trace.TraceInformation($"Message de suppression envoyé avec succès pour {fileName}");
                            return true;
                        }
                        else
                        {
                            Trace.TraceError($"Échec de la confirmation de suppression pour {fileName}");
                            return false;
                        }
                    }
                    else
                    {
                        Trace.TraceError($"Timeout lors de la suppression du fichier {fileName}");
                        return false;
                    }
                }
                finally
                {
                    _mqttClient.MqttMsgPublished -= publishedHandler;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec de la suppression du fichier {fileName} via MQTT: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Liste les fichiers de logs du dispositif
        /// </summary>
        /// <returns>Liste des fichiers de logs</returns>
        public RemoteFileInfo[] ListLogs()
        {
            try
            {
                Trace.TraceInformation($"Liste des logs MQTT pour l'équipement {_settings.DeviceId}");

                var topicPattern = $"{GetBaseTopic()}/LOG/+";

                // Vérifier si le cache contient des données pour ce pattern wildcard
                if (GetCachedMessage(topicPattern) != null)
                {
                    var cachedLogs = ReconstructLogsFromCache(topicPattern);
                    if (cachedLogs.Count > 0)
                    {
                        Trace.TraceInformation($"Liste des logs reconstruite depuis le cache: {cachedLogs.Count} fichiers");
                        return cachedLogs.ToArray();
                    }
                }

                if (!EnsureConnected())
                {
                    throw new InvalidOperationException("Impossible de se connecter au broker MQTT");
                }

                var logs = new List<RemoteFileInfo>();

                // Utiliser la méthode générique WaitForMessage pour collecter tous les logs
                return WaitForMessage(
                    topic: topicPattern,
                    messageHandler: (e) =>
                    {
                        if (e.Topic.StartsWith($"{GetBaseTopic()}/LOG/"))
                        {
                            var fileName = e.Topic.Split('/').Last();
                            var date = ParseMqttDate(e.Message);

                            var logInfo = new RemoteFileInfo(
                                fileName.Replace("__", "."),
                                date,
                                e.Message?.Length ?? 0,
                                "LOG"
                            );

                            logs.Add(logInfo);

                            if (e.Message != null && e.Message.Length > 0)
                            {
                                CacheMessage(e.Topic, e.Message);
                            }

                            return true; // Continuer à collecter
                        }
                        return false;
                    },
                    resultExtractor: () =>
                    {
                        Trace.TraceInformation($"Liste des logs MQTT réussie: {logs.Count} fichiers trouvés");
                        return logs.ToArray();
                    });
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec de la liste des logs MQTT: {ex.Message}");
                throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "list_logs", null, ex);
            }
        }

        public RemoteFileInfo[] ListConfigs()
        {
            try
            {
                Trace.TraceInformation($"Liste des configurations MQTT pour l'équipement {_settings.DeviceId}");

                // Vérifier d'abord le cache pour les topics wildcard
                var topicPattern = $"{GetBaseTopic()}/file/+";

                // Vérifier si le cache contient des données pour ce pattern wildcard
                if (GetCachedMessage(topicPattern) != null)
                {
                    Trace.TraceInformation($"Données en cache trouvées pour le topic wildcard: {topicPattern}");
                    var cachedFiles = ReconstructConfigsFromCache(topicPattern);
                    if (cachedFiles.Count > 0)
                    {
                        Trace.TraceInformation($"Liste des configurations reconstruite depuis le cache: {cachedFiles.Count} fichiers");
                        return cachedFiles.ToArray();
                    }
                }

                if (!EnsureConnected())
                {
                    throw new InvalidOperationException("Impossible de se connecter au broker MQTT");
                }

                var configs = new List<RemoteFileInfo>();

                // Utiliser la méthode générique WaitForMessage pour collecter tous les fichiers
                return WaitForMessage(
                    topic: topicPattern,
                    messageHandler: (e) =>
                    {
                        bool configTraitee = false;
                        if (e.Topic.StartsWith($"{GetBaseTopic()}/file/m_cfg"))
                        {
                            var fileName = e.Topic.Split('/').Last().Replace("__", ".");
                            var date = ParseMqttTimestamp(fileName);

                            var configInfo = new RemoteFileInfo(
                                fileName,
                                date,
                                e.Message?.Length ?? 0,
                                "file"
                            );

                            configs.Add(configInfo);

                            configTraitee = true;
                        }
                        // ZIP m*.zip hors m_cfg : compté comme configuration
                        else if (e.Topic.StartsWith($"{GetBaseTopic()}/file/m") && e.Topic.EndsWith("zip"))
                        {
                            var fileName = e.Topic.Split('/').Last().Replace("__", ".");
                            // Vérifier que c'est bien un fichier m<alphanumérique>.zip (hors m_cfg_)
                            if (IsValidFirmwareZip(fileName))
                            {
                                // Pas de timestamp, utiliser une date par défaut
                                var configInfo = new RemoteFileInfo(
                                    fileName,
                                    DateTime.MinValue,  // Pas de timestamp reconnu
                                    e.Message?.Length ?? 0,
                                    "file"
                                );

                                configs.Add(configInfo);
                                configTraitee = true;
                            }
                        }

                        if (configTraitee && e.Message != null && e.Message.Length > 0)
                        {
                            CacheMessage(e.Topic, e.Message);
                        }

                        return configTraitee; // Continuer à collecter
                    },
                    resultExtractor: () =>
                    {
                        Trace.TraceInformation($"Liste des configurations MQTT : {configs.Count} fichiers trouvés");
                        return configs.ToArray();
                    });
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec de la liste des configurations MQTT: {ex.Message}");
                throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "list_configs", null, ex);
            }
        }

        /// <summary>
        /// Liste les fichiers de données du dispositif
        /// </summary>
        /// <returns>Liste des fichiers de données</returns>
        public RemoteFileInfo[] ListData()
        {
            try
            {
                Trace.TraceInformation($"Liste des données MQTT pour l'équipement {_settings.DeviceId}");

                var wildcardTopic = $"{GetBaseTopic()}/DATA/#";

                // Vérifier d'abord le cache pour les topics wildcard
                if (GetCachedMessageWildcard(wildcardTopic) != null)
                {
                    Trace.TraceInformation($"Données en cache trouvées pour le topic wildcard: {wildcardTopic}");
                    var cachedFiles = ReconstructDataFromCache(wildcardTopic);
                    if (cachedFiles.Count > 0)
                    {
                        Trace.TraceInformation($"Liste des données reconstruite depuis le cache: {cachedFiles.Count} fichiers");
                        return cachedFiles.ToArray();
                    }
                }

                if (!EnsureConnected())
                {
                    throw new InvalidOperationException("Impossible de se connecter au broker MQTT");
                }

                var datas = new List<RemoteFileInfo>();

                return WaitForMessage(
                    topic: wildcardTopic,
                    messageHandler: (e) =>
                    {
                        if (e.Topic.StartsWith($"{GetBaseTopic()}/DATA/"))
                        {
                            // Extraire le chemin relatif au topic de base (DATA/...)
                            var basePrefix = $"{GetBaseTopic()}/";
                            var topicAfterBase = e.Topic.StartsWith(basePrefix) ? e.Topic.Substring(basePrefix.Length) : e.Topic;
                            var parts = topicAfterBase.Split('/');

                            // Le dernier élément est le nom du fichier
                            var fileName = parts.Last();
                            // Le chemin est tout ce qui précède dans le topic
                            var directoryPath = string.Join("/", parts.Take(parts.Length - 1));
                            // Si aucun chemin, utiliser DATA par défaut
                            if (string.IsNullOrEmpty(directoryPath))
                            {
                                directoryPath = GetDataPath();
                            }
                            var date = ParseMqttDate(fileName);

                            var dataInfo = new RemoteFileInfo(
                                fileName.Replace("__", "."),
                                date,
                                e.Message?.Length ?? 0,
                                directoryPath
                            );

                            datas.Add(dataInfo);

                            if (e.Message != null && e.Message.Length > 0)
                            {
                                CacheMessage(e.Topic, e.Message);
                            }
                            return true; // Continuer à collecter
                        }
                        return false;
                    },
                    resultExtractor: () =>
                    {
                        Trace.TraceInformation($"Liste des données MQTT réussie: {datas.Count} fichiers trouvés");
                        return datas.ToArray();
                    }
                );
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec de la liste des données MQTT: {ex.Message}");
                throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "list_data", null, ex);
            }
        }

        /// <summary>
        /// Télécharge tous les fichiers de logs vers un répertoire local
        /// </summary>
        /// <param name="devicePath">Chemin local où télécharger</param>
        /// <returns>Liste des fichiers téléchargés</returns>
        public RemoteFileInfo[] DownloadLogs(string devicePath, DownloadProgressHandler progress = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            try
            {
                Trace.TraceInformation($"Téléchargement des logs MQTT vers {devicePath}");

                var availableLogs = ListLogs();
                var downloadedFiles = new List<RemoteFileInfo>();

                // Le dossier n'est créé que s'il y a des logs
                if (availableLogs.Length > 0)
                {
                    var logDirectoryPath = Path.Combine(devicePath, "logs");
                    if (!Directory.Exists(logDirectoryPath))
                        Directory.CreateDirectory(logDirectoryPath);
                    int total = availableLogs.Length;
                    int done = 0;
                    if (total > 0 && progress != null) progress(0, total);
                    foreach (var log in availableLogs)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var logPath = GetPathInsideFolder(logDirectoryPath, log.Name + ".log");

                        if (logPath == null)
                        {
                            Trace.TraceWarning($"Nom de log ignoré (hors du répertoire cible): {log.Name}");
                        }
                        // Vérifier si une mise à jour est nécessaire
                        else if (!File.Exists(logPath) || File.GetLastWriteTime(logPath) < log.Date)
                        {
                            try
                            {
                                var data = GetFile(log.Name, log.Path);
                                if (data != null && data.Length > 0)
                                {
                                    File.WriteAllBytes(logPath, data);
                                    File.SetLastWriteTime(logPath, log.Date);
                                    downloadedFiles.Add(log);
                                    Trace.TraceInformation($"Log téléchargé: {log.Name}");
                                }
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceError($"Erreur lors du téléchargement de {log.Name}: {ex.Message}");
                            }
                        }
                        // Incrémenter et signaler l'avancement
                        done++;
                        if (progress != null) progress(done, total);
                    }
                }

                Trace.TraceInformation($"Téléchargement de {downloadedFiles.Count} logs MQTT");
                return downloadedFiles.ToArray();
            }
            catch (OperationCanceledException)
            {
                Trace.TraceInformation("Telechargement des logs MQTT annule");
                throw;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec du téléchargement des logs MQTT: {ex.Message}");
                throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "download_logs", null, ex);
            }
        }

        /// <summary>
        /// Télécharge tous les fichiers de configuration vers un répertoire local
        /// </summary>
        /// <param name="devicePath">Chemin local où télécharger</param>
        /// <returns>Liste des fichiers téléchargés</returns>
        public RemoteFileInfo[] DownloadConfigs(string devicePath)
        {
            try
            {
                Trace.TraceInformation($"Téléchargement des configurations MQTT vers {devicePath}");

                var availableConfigs = ListConfigs();
                var downloadedFiles = new List<RemoteFileInfo>();

                foreach (var config in availableConfigs)
                {
                    var configPath = GetPathInsideFolder(devicePath, config.Name);

                    if (configPath == null)
                    {
                        Trace.TraceWarning($"Nom de configuration ignoré (hors du répertoire cible): {config.Name}");
                    }
                    // Vérifier si une mise à jour est nécessaire
                    else if (!File.Exists(configPath) || File.GetLastWriteTime(configPath) < config.Date)
                    {
                        try
                        {
                            var data = GetFile(config.Name, config.Path);
                            if (data != null && data.Length > 0)
                            {
                                File.WriteAllBytes(configPath, data);
                                File.SetLastWriteTime(configPath, config.Date);
                                downloadedFiles.Add(config);
                                Trace.TraceInformation($"Configuration téléchargée: {config.Name}");
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError($"Erreur lors du téléchargement de {config.Name}: {ex.Message}");
                        }
                    }
                }

                Trace.TraceInformation($"Téléchargement de {downloadedFiles.Count} configurations MQTT");
                return downloadedFiles.ToArray();
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec du téléchargement des configurations MQTT: {ex.Message}");
                throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "download_configs", null, ex);
            }
        }

        /// <summary>
        /// Télécharge tous les fichiers de données vers un répertoire local
        /// </summary>
        /// <param name="devicePath">Chemin local où télécharger</param>
        /// <returns>Liste des fichiers téléchargés (vide, récupération désactivée)</returns>
        public RemoteFileInfo[] DownloadData(string devicePath, DownloadProgressHandler progress = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            Trace.TraceInformation("Récupération des données MQTT désactivée (#5369)");
            return Array.Empty<RemoteFileInfo>();
        }

        /// <summary>
        /// Liste les fichiers echo (m_echo_YYMMDDHHMMss.bin) de l'équipement via MQTT
        /// </summary>
        public RemoteFileInfo[] ListEchos()
        {
            try
            {
                Trace.TraceInformation($"Liste des fichiers echo MQTT pour l'équipement {_settings.DeviceId}");

                // Vérifier d'abord le cache pour les topics wildcard
                var rootFileWildcardTopic = $"{GetBaseTopic()}/file/+";
                if (GetCachedMessage(rootFileWildcardTopic) != null)
                {
                    Trace.TraceInformation($"Données en cache trouvées pour le topic wildcard: {rootFileWildcardTopic}");
                    var cachedFiles = ReconstructEchosFromCache(rootFileWildcardTopic);
                    if (cachedFiles.Count > 0)
                    {
                        Trace.TraceInformation($"Liste des fichiers echo reconstruite depuis le cache: {cachedFiles.Count} fichiers");
                        return cachedFiles.ToArray();
                    }
                }

                if (!EnsureConnected())
                {
                    throw new InvalidOperationException("Impossible de se connecter au broker MQTT");
                }

                var echos = new List<RemoteFileInfo>();

                // Souscrire aux fichiers du répertoire file et retenir les fichiers echo m_echo_*.bin
                return WaitForMessage(
                    topic: rootFileWildcardTopic,
                    messageHandler: (e) =>
                    {
                        if (e.Topic.StartsWith($"{GetBaseTopic()}/file/m_echo_"))
                        {
                            if (e.Topic.EndsWith("__bin"))
                            {
                                var fileName = e.Topic.Split('/').Last().Replace("__", ".");

                                // Fichier binaire m_echo_YYMMDDHHMMss.bin - Extraire la date depuis le nom de fichier
                                var date = DateTime.MinValue;
                                try
                                {
                                    var match = System.Text.RegularExpressions.Regex.Match(fileName, @"m_echo_(\d{12})\.bin");
                                    if (match.Success)
                                    {
                                        var timestampPart = match.Groups[1].Value;
                                        if (timestampPart.Length == 12)
                                        {
                                            int year = 2000 + int.Parse(timestampPart.Substring(0, 2));
                                            int month = int.Parse(timestampPart.Substring(2, 2));
                                            int day = int.Parse(timestampPart.Substring(4, 2));
                                            int hour = int.Parse(timestampPart.Substring(6, 2));
                                            int minute = int.Parse(timestampPart.Substring(8, 2));
                                            int second = int.Parse(timestampPart.Substring(10, 2));

                                            date = new DateTime(year, month, day, hour, minute, second);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Trace.TraceWarning($"Impossible d'extraire la date du fichier echo {fileName}: {ex.Message}");
                                }

                                var echoInfo = new RemoteFileInfo(
                                    fileName,
                                    date,
                                    e.Message?.Length ?? 0,
                                    "file"
                                );
                                echos.Add(echoInfo);

                                if (e.Message != null && e.Message.Length > 0)
                                {
                                    CacheMessage(e.Topic, e.Message);
                                }
                                return true; // Continuer à collecter
                            }
                        }
                        return false;
                    },
                    resultExtractor: () =>
                    {
                        Trace.TraceInformation($"Liste des fichiers echo MQTT : {echos.Count} fichiers trouvés");
                        return echos.ToArray();
                    }
                );
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec de la liste des fichiers echo MQTT: {ex.Message}");
                throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "list_echos", null, ex);
            }
        }

        /// <summary>
        /// Télécharge tous les fichiers echo vers un répertoire local
        /// </summary>
        /// <param name="devicePath">Chemin local où télécharger</param>
        /// <returns>Liste des fichiers téléchargés</returns>
        public RemoteFileInfo[] DownloadEcho(string devicePath)
        {
            try
            {
                Trace.TraceInformation($"Téléchargement des nouveaux fichiers echo MQTT pour l'équipement {_settings.DeviceId}");

                var echos = ListEchos();

                if (echos == null || echos.Length == 0)
                {
                    Trace.TraceInformation("Aucun fichier echo disponible pour le téléchargement");
                    return new RemoteFileInfo[0];
                }

                // S'assurer que le répertoire existe
                if (!System.IO.Directory.Exists(devicePath))
                {
                    System.IO.Directory.CreateDirectory(devicePath);
                }

                var downloadedEchos = new List<RemoteFileInfo>();
                foreach (var echo in echos)
                {
                    try
                    {
                        var localPath = GetPathInsideFolder(devicePath, echo.Name);
                        if (localPath == null)
                        {
                            Trace.TraceWarning($"Nom de fichier echo ignoré (hors du répertoire cible): {echo.Name}");
                        }
                        else if (!System.IO.File.Exists(localPath) ||
                            (echo.Date != DateTime.MinValue && System.IO.File.GetLastWriteTime(localPath) < echo.Date))
                        {
                            var data = GetFile(echo.Name, echo.Path);
                            if (data != null && data.Length > 0)
                            {
                                System.IO.File.WriteAllBytes(localPath, data);
                                if (echo.Date != DateTime.MinValue)
                                {
                                    System.IO.File.SetLastWriteTime(localPath, echo.Date);
                                }
                                downloadedEchos.Add(echo);
                                Trace.TraceInformation($"Fichier echo téléchargé: {echo.Name}");
                            }
                        }
                        else
                        {
                            Trace.TraceInformation($"Fichier echo déjà présent: {echo.Name}");
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError($"Erreur lors du téléchargement de {echo.Name}: {ex.Message}");
                    }
                }

                Trace.TraceInformation($"Téléchargement des fichiers echo MQTT terminé: {downloadedEchos.Count} fichiers téléchargés");
                return downloadedEchos.ToArray();
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec du téléchargement des fichiers echo MQTT: {ex.Message}");
                throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "download_echo", null, ex);
            }
        }

        /// <summary>
        /// Combine un répertoire local et un nom de fichier distant, ou retourne null si le chemin obtenu sort du répertoire
        /// </summary>
        private static string GetPathInsideFolder(string folder, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;

            var combined = Path.Combine(folder, fileName);
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;

            var full = Path.GetFullPath(combined);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase) ? combined : null;
        }

        /// <summary>
        /// Reconstruit la liste des fichiers echo depuis le cache
        /// </summary>
        /// <param name="topicPattern">Pattern du topic pour filtrer</param>
        /// <returns>Liste des fichiers echo reconstruits</returns>
        private List<RemoteFileInfo> ReconstructEchosFromCache(string topicPattern)
        {
            var echos = new List<RemoteFileInfo>();

            // Récupérer tous les messages du cache qui correspondent au pattern wildcard
            foreach (var cacheKey in GetCachedTopics(topicPattern))
            {
                if (_messageCache.ContainsKey(cacheKey))
                {
                    // Chercher les fichiers echo m_echo_*.bin
                    if (cacheKey.StartsWith($"{GetBaseTopic()}/file/m_echo_") && cacheKey.EndsWith("__bin"))
                    {
                        var fileName = cacheKey.Split('/').Last().Replace("__", ".");
                        var data = _messageCache[cacheKey];

                        // Extraire la date depuis le nom de fichier m_echo_YYMMDDHHMMss.bin
                        var date = DateTime.MinValue;
                        try
                        {
                            var match = System.Text.RegularExpressions.Regex.Match(fileName, @"m_echo_(\d{12})\.bin");

                            if (match.Success)
                            {
                                var timestampPart = match.Groups[1].Value;
                                if (timestampPart.Length == 12)
                                {
                                    int year = 2000 + int.Parse(timestampPart.Substring(0, 2));
                                    int month = int.Parse(timestampPart.Substring(2, 2));
                                    int day = int.Parse(timestampPart.Substring(4, 2));
                                    int hour = int.Parse(timestampPart.Substring(6, 2));
                                    int minute = int.Parse(timestampPart.Substring(8, 2));
                                    int second = int.Parse(timestampPart.Substring(10, 2));

                                    date = new DateTime(year, month, day, hour, minute, second);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceWarning($"Impossible d'extraire la date du fichier echo {fileName}: {ex.Message}");
                        }

                        var fileInfo = new RemoteFileInfo(
                            fileName,
                            date,
                            data != null ? data.Length : 0,
                            "file"
                        );

                        echos.Add(fileInfo);
                    }
                }
            }

            return echos;
        }

        /// <summary>
        /// Liste tous les fichiers de l'équipement via MQTT (implémentation IRemoteFileSystem)
        /// </summary>
        /// <returns>Liste de tous les fichiers</returns>
        public RemoteFileInfo[] ListAll()
        {
            try
            {
                Trace.TraceInformation($"Liste complète des fichiers MQTT pour l'équipement {_settings.DeviceId}");

                var topicPattern = $"{GetBaseTopic()}/#";
                var listingStart = DateTime.Now;

                // Vérifier si le cache contient des données pour ce pattern wildcard, venues d'une liste complète
                // (les logs ou un fichier lus seuls n'en sont qu'une partie)
                bool listedInCache;
                lock (_cacheLockObject) listedInCache = _cacheTimestamps.TryGetValue(topicPattern, out var listedAt) && listingStart - listedAt <= _cacheValidityDuration;
                if (listedInCache && GetCachedMessage(topicPattern) != null)
                {
                    Trace.TraceInformation($"Données en cache trouvées pour le topic wildcard: {topicPattern}");
                    var cachedFiles = ReconstructAllFilesFromCache(topicPattern);
                    if (cachedFiles.Count > 0)
                    {
                        Trace.TraceInformation($"Liste complète reconstruite depuis le cache: {cachedFiles.Count} fichiers");
                        return cachedFiles.ToArray();
                    }
                }

                if (!EnsureConnected())
                {
                    throw new InvalidOperationException("Impossible de se connecter au broker MQTT");
                }

                var allFiles = new List<RemoteFileInfo>();

                return WaitForMessage(
                    topic: topicPattern,
                    messageHandler: (e) =>
                    {
                        if (e.Topic.StartsWith(GetBaseTopic()))
                        {
                            // Diviser en segments
                            var parts = e.Topic.Split('/');

                            if (parts.Length >= 3) // baseTopic/deviceId/directory/filename ou baseTopic/deviceId/directory/subpath/filename
                            {
                                var directory = parts[parts.Length - 2]; // Dernier segment avant le nom de fichier
                                var fileName = parts[parts.Length - 1];  // Dernier segment = nom de fichier

                                // Extraire la date selon le répertoire
                                DateTime date = DateTime.MinValue;
                                string deviceDirectoryPath = directory;

                                if (directory.Equals("LOG", StringComparison.OrdinalIgnoreCase))
                                {
                                    date = ParseMqttDate(e.Message);
                                    deviceDirectoryPath = GetLogPath();
                                }
                                else if (directory.Equals("DATA", StringComparison.OrdinalIgnoreCase))
                                {
                                    date = DateTime.Now;
                                    deviceDirectoryPath = GetDataPath();
                                }
                                else if (directory.Equals("file", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (fileName.StartsWith("m_cfg_", StringComparison.OrdinalIgnoreCase))
                                    {
                                        date = ParseMqttTimestamp(fileName);
                                    }
                                    else
                                    {
                                        date = DateTime.MinValue;
                                    }
                                    deviceDirectoryPath = "file";  // Normaliser à "file" pour le mapping
                                }
                                else
                                {
                                    // Répertoires inconnus utilisés tels quels
                                    date = DateTime.MinValue;
                                    deviceDirectoryPath = directory;
                                }

                                var fileInfo = new RemoteFileInfo(
                                    fileName.Replace("__", "."), // Pas de traitement spécifique pour les autres répertoires
                                    date,
                                    e.Message?.Length ?? 0,
                                    deviceDirectoryPath
                                );
                                allFiles.Add(fileInfo);

                                if (e.Message != null && e.Message.Length > 0)
                                {
                                    CacheMessage(e.Topic, e.Message);
                                }
                                return true; // Continuer à collecter
                            }
                        }
                        return false;
                    },
                    resultExtractor: () =>
                    {
                        Trace.TraceInformation($"Liste complète MQTT réussie: {allFiles.Count} fichiers trouvés");
                        // La liste complète est en cache depuis son début
                        lock (_cacheLockObject) _cacheTimestamps[topicPattern] = listingStart;
                        return allFiles.ToArray();
                    }
                );
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec de la liste complète MQTT: {ex.Message}");
                throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "list_all", null, ex);
            }
        }

        /// <summary>
        /// Méthode générique pour attendre et traiter les messages MQTT
        /// </summary>
        /// <typeparam name="T">Type du résultat attendu</typeparam>
        /// <param name="topic">Topic MQTT à écouter</param>
        /// <param name="messageHandler">Fonction de traitement du message reçu</param>
        /// <param name="resultExtractor">Fonction d'extraction du résultat final</param>
        /// <returns>Résultat extrait du traitement des messages</returns>
        private T WaitForMessage<T>(string topic, MqttMessageHandler messageHandler, ResultExtractor<T> resultExtractor)
        {
            var effectiveTimeout = _settings.Timeout;

            // Délai supplémentaire pour les opérations de collecte (résultats de type tableau)
            int delayToApply = 0;
            if (typeof(T).IsArray) delayToApply = 2000;

            var receivedEvent = new ManualResetEvent(false);
            var isDisposed = false;

            MqttClient.MqttMsgPublishEventHandler messageReceivedHandler = null;

            try
            {
                messageReceivedHandler = (sender, e) =>
                {
                    if (messageHandler(e))
                    {
                        // Si le message a été traité avec succès et qu'on n'est pas en train de disposer
                        if (!isDisposed)
                        {
                            try
                            {
                                receivedEvent.Set();
                            }
                            catch (ObjectDisposedException)
                            {
                                // L'événement a été disposé pendant qu'on appelait Set, c'est acceptable
                            }
                        }
                    }
                };

                _mqttClient.MqttMsgPublishReceived += messageReceivedHandler;

                // S'abonner au topic pour écouter les messages
                receivedEvent.Reset();
                _mqttClient.Subscribe(new[] { topic }, new byte[] { GetQosLevelValue() });

                // Attendre les messages avec timeout
                var messageReceived = receivedEvent.WaitOne(TimeSpan.FromSeconds(effectiveTimeout));

                // Attendre un délai supplémentaire si nécessaire pour collecter tous les messages
                if (messageReceived && delayToApply > 0)
                {
                    Thread.Sleep(delayToApply);
                }

                return resultExtractor();
            }
            finally
            {
                // Marquer comme disposé avant de nettoyer pour éviter ObjectDisposedException
                isDisposed = true;

                if (messageReceivedHandler != null && _mqttClient != null)
                {
                    try
                    {
                        _mqttClient.MqttMsgPublishReceived -= messageReceivedHandler;
                    }
                    catch
                    {
                        // Ignorer les erreurs lors de la suppression du gestionnaire
                    }
                }
                receivedEvent?.Dispose();
            }
        }

        /// <summary>
        /// Met en cache un message MQTT reçu
        /// </summary>
        /// <param name="topic">Topic du message</param>
        /// <param name="data">Données du message</param>
        private void CacheMessage(string topic, byte[] data)
        {
            lock (_cacheLockObject)
            {
                _messageCache[topic] = data;
                _cacheTimestamps[topic] = DateTime.Now;
                Trace.TraceInformation($"Message mis en cache pour le topic: {topic}");
            }
        }

        /// <summary>
        /// Récupère un message depuis le cache avec vérification de la validité et support des wildcards
        /// </summary>
        /// <param name="topic">Topic du message</param>
        /// <returns>Données du message ou null si non trouvé/expiré</returns>
        private byte[] GetCachedMessage(string topic)
        {
            // Récupérer tous les messages correspondants depuis le cache
            var cachedMessages = GetCachedMessageWildcard(topic);

            // Si c'est un topic wildcard et qu'il y a des messages correspondants
            if ((topic.Contains("#") || topic.Contains("+")) && cachedMessages.Count > 0)
            {
                Trace.TraceInformation($"Messages correspondants trouvés en cache pour le topic wildcard: {topic} ({cachedMessages.Count} topics)");

                // Retourner un tableau vide non null pour signaler la présence de messages en cache
                return new byte[0];
            }

            // Pour les topics spécifiques, vérifier si on a un résultat dans les messages récupérés
            if (cachedMessages.Count > 0 && cachedMessages.ContainsKey(topic))
            {
                return cachedMessages[topic];
            }

            return null;
        }

        /// <summary>
        /// Récupère tous les messages correspondant à un pattern avec support des wildcards
        /// </summary>
        /// <param name="topicPattern">Pattern du topic avec wildcards (# ou +)</param>
        /// <returns>Dictionnaire des topics et leurs données correspondants</returns>
        private Dictionary<string, byte[]> GetCachedMessageWildcard(string topicPattern)
        {
            lock (_cacheLockObject)
            {
                var result = new Dictionary<string, byte[]>();

                // Si ce n'est pas un pattern wildcard, vérification exacte
                if (!topicPattern.Contains("#") && !topicPattern.Contains("+"))
                {
                    if (_messageCache.ContainsKey(topicPattern) && _cacheTimestamps.ContainsKey(topicPattern))
                    {
                        var timestamp = _cacheTimestamps[topicPattern];
                        var now = DateTime.Now;

                        if (now - timestamp <= _cacheValidityDuration)
                        {
                            result[topicPattern] = _messageCache[topicPattern];
                            Trace.TraceInformation($"Message récupéré depuis le cache pour le topic: {topicPattern}");
                        }
                        else
                        {
                            // Message expiré, le supprimer du cache
                            _messageCache.Remove(topicPattern);
                            _cacheTimestamps.Remove(topicPattern);
                            Trace.TraceInformation($"Cache expiré pour le topic: {topicPattern}");
                        }
                    }
                    return result;
                }

                // Pattern wildcard - collecter tous les messages correspondants
                var matchingTopics = GetCachedTopics(topicPattern);
                foreach (var topic in matchingTopics)
                {
                    if (_messageCache.ContainsKey(topic))
                    {
                        result[topic] = _messageCache[topic];
                    }
                }

                if (result.Count > 0)
                {
                    Trace.TraceInformation($"Messages récupérés depuis le cache pour le pattern: {topicPattern} ({result.Count} messages)");
                }

                return result;
            }
        }

        /// <summary>
        /// Récupère tous les topics en cache qui correspondent au pattern wildcard
        /// </summary>
        /// <param name="topicPattern">Pattern du topic avec wildcards</param>
        /// <returns>Liste des topics du cache correspondants</returns>
        private List<string> GetCachedTopics(string topicPattern)
        {
            var result = new List<string>();
            var now = DateTime.Now;

            // Parcourir tous les topics en cache et tester le pattern match
            foreach (var cacheEntry in _messageCache)
            {
                var topic = cacheEntry.Key;

                // Vérifier si le topic est encore valide
                if (_cacheTimestamps.ContainsKey(topic))
                {
                    var timestamp = _cacheTimestamps[topic];
                    if (now - timestamp <= _cacheValidityDuration && TopicMatchesPattern(topic, topicPattern))
                    {
                        result.Add(topic);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Vérifie si un topic correspond à un pattern MQTT avec wildcards
        /// </summary>
        /// <param name="topic">Topic réel</param>
        /// <param name="pattern">Pattern avec wildcards (# ou +)</param>
        /// <returns>True si le topic correspond au pattern</returns>
        private bool TopicMatchesPattern(string topic, string pattern)
        {
            // Conversion du pattern MQTT en regex
            var regexPattern = pattern
                .Replace("+", "[^/]+")    // + = un seul niveau
                .Replace("#", ".*")       // # = tous les niveaux restants
                .Replace("/", "\\/");

            try
            {
                var regex = new System.Text.RegularExpressions.Regex("^" + regexPattern + "$");
                return regex.IsMatch(topic);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"Erreur lors de la correspondance de pattern MQTT: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Reconstruit la liste des logs depuis le cache pour les topics wildcard
        /// </summary>
        /// <param name="topicPattern">Pattern du topic (ex: m/test/LOG/+)</param>
        /// <returns>Liste des logs reconstruits depuis le cache</returns>
        private List<RemoteFileInfo> ReconstructLogsFromCache(string topicPattern)
        {
            var logs = new List<RemoteFileInfo>();

            // Récupérer tous les messages du cache qui correspondent au pattern wildcard
            foreach (var cacheKey in GetCachedTopics(topicPattern))
            {
                if (_messageCache.ContainsKey(cacheKey))
                {
                    var fileName = cacheKey.Split('/').Last();
                    var data = _messageCache[cacheKey];
                    var date = ParseMqttDate(data);

                    var logInfo = new RemoteFileInfo(
                        fileName.Replace("__", "."), // Nom du fichier seul
                        date,
                        data != null ? data.Length : 0,
                        "LOG" // Type de répertoire
                    );

                    logs.Add(logInfo);
                }
            }

            return logs;
        }

        /// <summary>
        /// Reconstruit la liste des configurations depuis le cache pour les topics wildcard
        /// </summary>
        /// <param name="topicPattern">Pattern du topic (ex: m/test/file/+)</param>
        /// <returns>Liste des configurations reconstruites depuis le cache</returns>
        private List<RemoteFileInfo> ReconstructConfigsFromCache(string topicPattern)
        {
            var configs = new List<RemoteFileInfo>();

            // Récupérer tous les messages du cache qui correspondent au pattern wildcard
            foreach (var cacheKey in GetCachedTopics(topicPattern))
            {
                if (_messageCache.ContainsKey(cacheKey))
                {
                    var fileName = cacheKey.Split('/').Last().Replace("__", ".");
                    var data = _messageCache[cacheKey];

                    // Configurations horodatées m_cfg_YYMMDDHHMMss.zip
                    if (IsTimestampedConfig(fileName))
                    {
                        var date = ParseMqttTimestamp(fileName);

                        var configInfo = new RemoteFileInfo(
                            fileName,
                            date,
                            data != null ? data.Length : 0,
                            "file"
                        );

                        configs.Add(configInfo);
                    }
                    // Archives m*.zip hors m_cfg, sans horodatage
                    else if (IsValidFirmwareZip(fileName))
                    {
                        var configInfo = new RemoteFileInfo(
                            fileName,
                            DateTime.MinValue,
                            data != null ? data.Length : 0,
                            "file"
                        );
                        configs.Add(configInfo);
                    }
                }
            }

            return configs;
        }

        /// <summary>
        /// Reconstruit la liste des fichiers de données depuis le cache pour les topics wildcard
        /// </summary>
        /// <param name="topicPattern">Pattern du topic (ex: m/test/data/+)</param>
        /// <returns>Liste des fichiers de données reconstruits depuis le cache</returns>
        private List<RemoteFileInfo> ReconstructDataFromCache(string topicPattern)
        {
            var datas = new List<RemoteFileInfo>();

            // Récupérer tous les messages du cache qui correspondent au pattern wildcard
            foreach (var cacheKey in GetCachedTopics(topicPattern))
            {
                if (_messageCache.ContainsKey(cacheKey))
                {
                    // Extraire le nom du fichier en enlevant le préfixe data/
                    var dataName = cacheKey.Replace(topicPattern.Replace("#", "").Replace("+", ""), "");
                    var data = _messageCache[cacheKey];

                    var dataInfo = new RemoteFileInfo(
                        dataName.Replace("__", "."),
                        DateTime.Now, // Les fichiers de données n'ont pas de date précise dans le nom
                        data != null ? data.Length : 0,
                        GetDataPath() // Utiliser le même répertoire que pour ListData()
                    );

                    datas.Add(dataInfo);
                }
            }

            return datas;
        }

        /// <summary>
        /// Reconstruit la liste complète des fichiers depuis le cache
        /// </summary>
        /// <param name="topicPattern">Pattern du topic</param>
        /// <returns>Liste des fichiers reconstruits depuis le cache</returns>
        private List<RemoteFileInfo> ReconstructAllFilesFromCache(string topicPattern)
        {
            var allFiles = new List<RemoteFileInfo>();

            // Récupérer tous les messages du cache qui correspondent au pattern wildcard
            foreach (var cacheKey in GetCachedTopics(topicPattern))
            {
                if (_messageCache.ContainsKey(cacheKey))
                {
                    var parts = cacheKey.Split('/');
                    if (parts.Length >= 3)
                    {
                        var directory = parts[parts.Length - 2]; // Dernier segment avant le nom de fichier
                        var fileName = parts[parts.Length - 1];  // Dernier segment = nom de fichier
                        var data = _messageCache[cacheKey];

                        // Déterminer la date basée sur le répertoire
                        DateTime date = DateTime.MinValue;
                        string deviceDirectoryPath = directory;

                        if (directory.Equals("LOG", StringComparison.OrdinalIgnoreCase))
                        {
                            date = ParseMqttDate(data);
                            deviceDirectoryPath = GetLogPath();
                        }
                        else if (directory.Equals("DATA", StringComparison.OrdinalIgnoreCase))
                        {
                            date = DateTime.Now;
                            deviceDirectoryPath = GetDataPath();
                        }
                        else if (directory.Equals("file", StringComparison.OrdinalIgnoreCase))
                        {
                            // Pour les fichiers m_cfg_, extraire la date
                            if (fileName.StartsWith("m_cfg_", StringComparison.OrdinalIgnoreCase))
                            {
                                date = ParseMqttTimestamp(fileName);
                            }
                            else
                            {
                                date = DateTime.MinValue;
                            }
                            deviceDirectoryPath = "file"; // Normaliser à "file" pour le mapping
                        }
                        else
                        {
                            // Répertoires inconnus utilisés tels quels
                            date = DateTime.MinValue;
                            deviceDirectoryPath = directory;
                        }

                        var fileInfo = new RemoteFileInfo(
                            fileName.Replace("__", "."), // Juste le nom du fichier, pas le directory
                            date,
                            data != null ? data.Length : 0,
                            deviceDirectoryPath
                        );

                        allFiles.Add(fileInfo);
                    }
                }
            }

            return allFiles;
        }

        /// <summary>
        /// Nettoie le cache des entrées expirées
        /// </summary>
        private void CleanExpiredCache()
        {
            lock (_cacheLockObject)
            {
                var expiredKeys = new List<string>();
                var now = DateTime.Now;

                foreach (var entry in _cacheTimestamps)
                {
                    if (now - entry.Value > _cacheValidityDuration)
                    {
                        expiredKeys.Add(entry.Key);
                    }
                }

                foreach (var key in expiredKeys)
                {
                    _messageCache.Remove(key);
                    _cacheTimestamps.Remove(key);
                }

                if (expiredKeys.Count > 0)
                {
                    Trace.TraceInformation($"Nettoyage du cache: {expiredKeys.Count} entrées expirées supprimées");
                }
            }
        }


        /// <summary>
        /// S'assure que la connexion MQTT est active, sinon se reconnecte
        /// </summary>
        /// <returns>True si la connexion est active</returns>
        private bool EnsureConnected()
        {
            try
            {
                // Nettoyer le cache expiré avant toute vérification
                CleanExpiredCache();

                if (_mqttClient == null || !_isConnected)
                {
                    Trace.TraceInformation("Client MQTT non connecté, tentative de reconnexion...");
                    return Connect();
                }

                // Vérifier l'état de la connexion
                try
                {
                    if (_mqttClient.IsConnected)
                    {
                        Trace.TraceInformation("Client MQTT connecté et actif");
                        return true;
                    }
                    else
                    {
                        Trace.TraceWarning("Client MQTT déconnecté, reconnexion nécessaire");
                        return Connect();
                    }
                }
                catch (Exception checkEx)
                {
                    Trace.TraceWarning($"Erreur lors de la vérification de connexion MQTT: {checkEx.Message}, reconnexion nécessaire");
                    return Connect();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Erreur lors de la vérification de connexion MQTT: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Construit le topic de base pour le dispositif selon l'API MQTT Avelour
        /// </summary>
        /// <returns>Topic de base selon la convention: {prefix}/{deviceId}</returns>
        private string GetBaseTopic()
        {
            // Convention Avelour: {prefix}/{deviceId}
            return $"{_settings.TopicPrefix}/{_settings.DeviceId}";
        }

        private byte GetQosLevelValue()
        {
            int qos = _settings.Qos;
            switch (qos)
            {
                case 0:
                    return 0;
                case 2:
                    return 2;
                default:
                    return 1;
            }
        }

        private void DisconnectTempClient(MqttClient client, bool unsubscribeEvent = false)
        {
            if (client == null)
                return;

            if (unsubscribeEvent)
            {
                try
                {
                    client.ConnectionClosed -= OnMqttConnectionClosed;
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning($"Erreur lors du retrait de ConnectionClosed: {ex.Message}");
                }
            }

            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    bool disconnectError = false;
                    try
                    {
                        if (client.IsConnected)
                            client.Disconnect();
                    }
                    catch (Exception ex)
                    {
                        disconnectError = true;
                        Trace.TraceWarning($"Erreur lors de la deconnexion MQTT: {ex.Message}");
                    }

                    bool needsClose;
                    try
                    {
                        needsClose = !client.IsConnected || disconnectError;
                    }
                    catch
                    {
                        needsClose = true;
                    }

                    if (needsClose)
                    {
                        try
                        {
                            var closeMethod = typeof(MqttClient).GetMethod("Close",
                                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                            closeMethod?.Invoke(client, null);
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceWarning($"Erreur lors de la fermeture MQTT: {ex.Message}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning($"ReleaseMqttClient: {ex.Message}");
                }
            });
        }

        /// <summary>
        /// Ferme la connexion MQTT
        /// </summary>
        public void Disconnect()
        {
            try
            {
                var client = _mqttClient;
                if (client != null)
                {
                    bool wasConnected = _isConnected;
                    DisconnectTempClient(client, true);
                    _mqttClient = null;
                    _isConnected = false;
                    if (wasConnected)
                    {
                        OnConnectionStatusChanged(false);
                    }
                }
                else
                {
                    _isConnected = false;
                    return;
                }

                Trace.TraceInformation("Client MQTT déconnecté");
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Erreur lors de la déconnexion MQTT: {ex.Message}");
            }
        }

        /// <summary>
        /// Libère les ressources utilisées
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;

            try
            {
                _cancellationTokenSource?.Cancel();
                DisconnectTempClient(_mqttClient, true);
                _mqttClient = null;
                _isConnected = false;

                // Libérer le certificat client
                _clientCertificate?.Dispose();
                _clientCertificate = null;

                // Nettoyer le cache avant de fermer
                InvalidateCache();

                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;

                Trace.TraceInformation("Ressources MQTT libérées");
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Erreur lors du nettoyage: {ex.Message}");
            }
        }

        /// <summary>
        /// Déclenche l'événement de changement d'état de connexion
        /// </summary>
        /// <param name="isConnected">Nouvel état de connexion</param>
        /// <param name="reason">Raison du changement</param>
        /// <param name="exception">Exception éventuelle</param>
        private void OnConnectionStatusChanged(bool isConnected, string reason = "", Exception exception = null)
        {
            ConnectionStatusChanged?.Invoke(this, new ConnectionStatusChangedEventArgs(isConnected, reason, exception));
        }

        /// <summary>
        /// Gestionnaire d'événement pour la déconnexion MQTT
        /// </summary>
        private void OnMqttConnectionClosed(object sender, EventArgs e)
        {
            try
            {
                _isConnected = false;
                OnConnectionStatusChanged(false);
                Trace.TraceInformation("Connexion MQTT fermée");
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Erreur lors de la fermeture de connexion MQTT: {ex.Message}");
            }
        }


        /// <summary>
        /// Retourne le chemin du firmware sur l'équipement
        /// </summary>
        public string GetFirmwarePath()
        {
            return "file";
        }

        /// <summary>
        /// Retourne le chemin du répertoire des commandes sur l'équipement
        /// </summary>
        public string GetCommandPath()
        {
            return "file";
        }

        /// <summary>
        /// Retourne le chemin du répertoire de logs sur l'équipement
        /// </summary>
        public string GetLogPath()
        {
            return "LOG";
        }

        /// <summary>
        /// Retourne le chemin du répertoire de configuration sur l'équipement
        /// </summary>
        public string GetConfigPath()
        {
            return "file";
        }

        /// <summary>
        /// Retourne le chemin du répertoire de données sur l'équipement
        /// </summary>
        public string GetDataPath()
        {
            return "DATA";
        }

        /// <summary>
        /// Liste les équipements disponibles via les topics MQTT du broker
        /// Scan les topics {prefix}/+/file/# pour découvrir les devices
        /// </summary>
        public DeviceInfo[] ListDevices()
        {
            try
            {
                var devices = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                if (!EnsureConnected())
                {
                    return new DeviceInfo[0];
                }

                // Souscrire aux topics file de tous les devices
                var topic = $"{_settings.TopicPrefix}/+/file/#";
                WaitForMessage<object>(topic, (e) =>
                {
                    // Extraire le device ID du topic: {prefix}/{deviceId}/...
                    if (!string.IsNullOrEmpty(e.Topic) && e.Topic.StartsWith(_settings.TopicPrefix + "/"))
                    {
                        var parts = e.Topic.Split('/');
                        if (parts.Length >= 2)
                        {
                            var deviceId = parts[1];
                            if (!string.IsNullOrEmpty(deviceId))
                            {
                                devices.Add(deviceId);
                            }
                        }
                    }
                    return false; // Collecter tous les messages
                }, () => null);

                return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(devices, d => new DeviceInfo(d)));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("MQTT ListDevices error: " + ex.Message);
                return new DeviceInfo[0];
            }
        }
    }
}
