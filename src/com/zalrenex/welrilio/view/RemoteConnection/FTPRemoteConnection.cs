using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;

namespace com.zalrenex.welrilio.view.RemoteConnection
{
	/// <summary>
	/// Implementation du protocole FTP pour la connexion distante
	/// </summary>
	public class FTPRemoteConnection : IRemoteConnection, IDisposable
	{
		private readonly FTPSettings _settings;
		private bool _isConnected;
		private FtpWebRequest _currentRequest;
		private X509Certificate2 _clientCertificate;
		private static System.Net.Security.RemoteCertificateValidationCallback _previousCallback;
		private static bool _previousCallbackSaved;

		/// <summary>
		/// Nom du protocole
		/// </summary>
		public string ProtocolName => "FTP";

		/// <summary>
		/// Indique si la connexion est active
		/// </summary>
		public bool IsConnected => _isConnected;

		/// <summary>
		/// Evenement déclenché lors des changements de statut de connexion
		/// </summary>
		public event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;

		/// <summary>
		/// Initialise une nouvelle instance de FTPRemoteConnection
		/// </summary>
		/// <param name="settings">Paramètres de connexion FTP</param>
		public FTPRemoteConnection(FTPSettings settings)
		{
			_settings = settings ?? throw new ArgumentNullException(nameof(settings));
			_isConnected = false;

			// Configurer la validation des certificats pour mTLS
			if (_settings.UseMutualTls && !string.IsNullOrEmpty(_settings.ClientCertificatePath))
			{
				LoadClientCertificate();
			}
			ConfigureCertificateValidation();
		}

		/// <summary>
		/// Teste la connexion au serveur FTP
		/// </summary>
		/// <returns>True si la connexion est réussie, false sinon</returns>
		public bool TestConnection()
		{
			try
			{
				Trace.TraceInformation($"Test de connexion FTP vers {_settings.Server}:{_settings.Port}");

				using (var response = (FtpWebResponse)CreateRootRequest(WebRequestMethods.Ftp.ListDirectory).GetResponse())
				{
                    _isConnected = true;
                    OnConnectionStatusChanged(true, "");
                    Trace.TraceInformation("Test de connexion FTP réussi");
                    return true;
                }
			}
			catch (Exception ex)
			{
				_isConnected = false;
				OnConnectionStatusChanged(false, "", ex);
				return false;
			}
		}

		/// <summary>
		/// Envoie une configuration et son script de commande vers l'équipement (préfixe VM7_)
		/// </summary>
		public bool SendConfiguration(byte[] configZip, byte[] cmdScript, string configFileName)
		{
            try
            {
                Trace.TraceInformation($"Envoi de configuration FTP pour l'équipement {_settings.DeviceId} avec fichier {configFileName}");

                // Envoyer le script de commande
                if (!SendFile(cmdScript, "cmd.sh", GetCommandPath()))
                {
                    throw new RemoteConnectionException("SEND_FAILED", ProtocolName, "send_cmd_script", "Impossible d'envoyer le script de commande");
                }

                // Envoyer l'archive de configuration dans le répertoire racine
                if (!SendFile(configZip, configFileName, GetConfigPath()))
                {
                    throw new RemoteConnectionException("SEND_FAILED", ProtocolName, "send_config_zip", "Impossible d'envoyer l'archive de configuration");
                }

                Trace.TraceInformation("Envoi de configuration FTP réussi");
            return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec de l'envoi de configuration FTP: {ex.Message}");
                throw new RemoteConnectionException("SEND_FAILED", ProtocolName, "send_configuration", null, ex);
            }
        }

		/// <summary>
		/// Liste les fichiers de log dans le chemin distant "LOG"
		/// </summary>
		public RemoteFileInfo[] ListLogs()
		{
			try
			{
				Trace.TraceInformation($"Liste des logs FTP pour l'équipement {_settings.DeviceId}");

				var logFiles = ListFiles("*.log", GetLogPath());

				Trace.TraceInformation($"Trouvé {logFiles.Length} fichiers de logs FTP");
				return logFiles;
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Échec de la liste des logs FTP: {ex.Message}");
				throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "list_logs", null, ex);
			}
		}

		/// <summary>
		/// Liste les fichiers de configuration dans le chemin distant "DATA"
		/// </summary>
		public RemoteFileInfo[] ListConfigs()
		{
			try
			{
				Trace.TraceInformation($"Liste des configurations FTP pour l'équipement {_settings.DeviceId}");

				var configFiles = ListFiles("m_cfg_*.zip", GetDataPath());

				Trace.TraceInformation($"Trouvé {configFiles.Length} fichiers de configuration FTP");
				return configFiles;
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Échec de la liste des configurations FTP: {ex.Message}");
				throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "list_configs", null, ex);
			}
		}

		/// <summary>
		/// Liste les fichiers de données dans le chemin distant "DATA"
		/// </summary>
		public RemoteFileInfo[] ListData()
		{
			try
			{
				Trace.TraceInformation($"Liste des données FTP pour l'équipement {_settings.DeviceId}");

				var dataFiles = ListFiles("*", GetDataPath());
				// Filtrer pour exclure les logs et configurations
				var filteredData = new List<RemoteFileInfo>();
				foreach (var file in dataFiles)
				{
					if (!file.Name.EndsWith(".log", StringComparison.OrdinalIgnoreCase) &&
					    !file.Name.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
					{
						filteredData.Add(file);
					}
				}

                Trace.TraceInformation($"Trouvé {filteredData.Count} fichiers de données FTP");
                return filteredData.ToArray();
            }
			catch (Exception ex)
			{
				Trace.TraceError($"Échec de la liste des données FTP: {ex.Message}");
				throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "list_data", null, ex);
			}
		}

		/// <summary>
		/// Obtient le dernier fichier de configuration
		/// </summary>
		public RemoteFileInfo GetLastConfig()
		{
			try
			{
				var configs = ListConfigs();
				return configs.OrderByDescending(c => c.Date).FirstOrDefault();
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Échec de la récupération de la dernière configuration FTP: {ex.Message}");
				throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "get_last_config", null, ex);
			}
		}

        /// <summary>
        /// Obtient le dernier fichier de log
        /// </summary>
        public RemoteFileInfo GetLastLog()
        {
            try
            {
                var logs = ListLogs();
                return logs.OrderByDescending(l => l.Date).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec de la récupération du dernier log FTP: {ex.Message}");
                throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "get_last_log", null, ex);
            }
        }

        /// <summary>
        /// Vérifie l'existence de l'équipement
        /// </summary>
        public bool CheckDeviceExists()
        {
            try
            {
                // Tester la connexion en essayant de lister le répertoire racine
                using (var response = (FtpWebResponse)CreateRequest("", WebRequestMethods.Ftp.ListDirectory).GetResponse())
                {
                    return true; // Si on peut se connecter, l'équipement existe
                }
            }
            catch (WebException)
            {
                return false; // Problème de connexion = équipement non accessible
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Erreur lors de la vérification de l'existence de l'équipement FTP: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Teste seulement la connexion au répertoire racine FTP (sans vérifier l'existence de l'équipement)
        /// </summary>
        public bool TestConnectionToRoot()
        {
            try
            {
                Trace.TraceInformation($"Test de connexion FTP vers le répertoire racine de {_settings.Server}:{_settings.Port}");

                // Créer une requête vers le répertoire racine (pas de sous-répertoire)
                using (var response = (FtpWebResponse)CreateRootRequest(WebRequestMethods.Ftp.PrintWorkingDirectory).GetResponse())
                {
                    Trace.TraceInformation("Test de connexion FTP au répertoire racine réussi");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec du test de connexion FTP au répertoire racine: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Vérifie si un nom de fichier correspond au pattern d'un capteur IJxxxx-yyyyymmdd
        /// </summary>
        private bool IsValidCaptorPattern(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            // Pattern: IJ suivi d'une lettre, de 4 chiffres, un tiret, et 8 chiffres
            // Exemple: IJA1234-20240101, IJB5678-20231201
            var pattern = @"^IJ[A-Z]\d{4}-\d{8}$";
            return Regex.IsMatch(name, pattern, RegexOptions.IgnoreCase);
        }

		/// <summary>
		/// Liste les capteurs disponibles dont le nom correspond au pattern IJxxxx-yyyyymmdd
		/// </summary>
		public string[] ListAvailableDevices()
		{
			try
			{
				Trace.TraceInformation($"Liste des capteurs disponibles sur le serveur FTP {_settings.Server}:{_settings.Port}");

				using (var response = (FtpWebResponse)CreateRootRequest(WebRequestMethods.Ftp.ListDirectory).GetResponse())
				using (var stream = response.GetResponseStream())
				using (var reader = new StreamReader(stream))
				{
					var devices = new List<string>();
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						if (!string.IsNullOrEmpty(line))
						{
							var trimmedLine = line.Trim();
							if (!string.IsNullOrEmpty(trimmedLine) && !trimmedLine.StartsWith("."))
							{
								devices.Add(trimmedLine);
							}
						}
					}

					Trace.TraceInformation($"Trouvé {devices.Count} capteurs disponibles: {string.Join(", ", devices)}");

					// Filtrer les capteurs
					return devices.Where(IsValidCaptorPattern)
					              .OrderBy(d => d, StringComparer.OrdinalIgnoreCase)
					              .ToArray();
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Échec de la liste des capteurs FTP: {ex.Message}");
				return new string[0];
			}
		}

		/// <summary>
		/// Obtient des informations sur l'équipement
		/// </summary>
		public DeviceInfo GetDeviceInfo()
		{
			var deviceInfo = new DeviceInfo(_settings.DeviceId);

			try
			{
				// Récupérer le dernier log pour avoir une indication de l'activité
				var lastLog = GetLastLog();
				if (lastLog != null)
				{
					deviceInfo.LastSeen = lastLog.Date;
					deviceInfo.IsOnline = (DateTime.Now - lastLog.Date).TotalHours < 24; // En ligne si log < 24h
				}

				// Récupérer la dernière configuration pour avoir le hash
				var lastConfig = GetLastConfig();
				if (lastConfig != null)
				{
					deviceInfo.ConfigHash = lastConfig.Hash;
				}
			}
			catch (Exception ex)
			{
				Trace.TraceWarning($"Impossible de récupérer les informations complètes de l'équipement FTP: {ex.Message}");
			}

			return deviceInfo;
		}

		/// <summary>
		/// Envoie un fichier générique vers le serveur FTP
		/// </summary>
		public bool SendFile(byte[] fileData, string fileName, string fileType)
		{
			try
			{
				Trace.TraceInformation($"Envoi de fichier FTP: {fileName} dans {fileType}");

				string remotePath = $"{fileType}/{fileName}";
				return UploadFile(fileData, remotePath);
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Échec de l'envoi du fichier {fileName} via FTP: {ex.Message}");
				throw new RemoteConnectionException("SEND_FAILED", ProtocolName, "send_file", null, ex);
			}
		}

		/// <summary>
		/// Récupère un fichier depuis l'équipement
		/// </summary>
		public byte[] GetFile(string fileName, string filePath)
		{
			try
			{
				Trace.TraceInformation($"Téléchargement de fichier FTP: {fileName} depuis {filePath}");

				string remotePath = $"{filePath}/{fileName}";
				using (var response = (FtpWebResponse)CreateRequest(remotePath, WebRequestMethods.Ftp.DownloadFile).GetResponse())
				using (var stream = response.GetResponseStream())
				using (var ms = new MemoryStream())
				{
					stream.CopyTo(ms);
					return ms.ToArray();
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Supprime un fichier sur l'équipement
		/// </summary>
		public bool DeleteFile(string fileName, string filePath)
		{
			try
			{
				Trace.TraceInformation($"Suppression de fichier FTP: {fileName} depuis {filePath}");

				string remotePath = $"{filePath}/{fileName}";
				using (var response = (FtpWebResponse)CreateRequest(remotePath, WebRequestMethods.Ftp.DeleteFile).GetResponse())
				{
					var success = response.StatusCode == FtpStatusCode.FileActionOK;
					if (success)
					{
						Trace.TraceInformation($"Fichier supprimé avec succès: {fileName}");
					}
					else
					{
						Trace.TraceWarning($"Suppression du fichier {fileName} - Code de statut: {response.StatusCode}");
					}
					return success;
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Échec de la suppression du fichier {fileName} via FTP: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Télécharge les fichiers de logs (7 derniers jours)
		/// </summary>
		public RemoteFileInfo[] DownloadLogs(string devicePath, DownloadProgressHandler progress = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			try
			{
				Trace.TraceInformation($"Téléchargement des logs FTP vers {devicePath}");

				var allLogs = ListLogs();
				var downloadedFiles = new List<RemoteFileInfo>();

				// Créer le sous-dossier logs
				string logsDir = Path.Combine(devicePath, "logs");
				if (!Directory.Exists(logsDir))
					Directory.CreateDirectory(logsDir);

				// Compter les fichiers logs valides pour le suivi
				int totalLogsCount = allLogs.Length;
				int downloadedLogsCount = 0;

				// Signaler le début du téléchargement
				if (totalLogsCount > 0 && progress != null)
				{
					progress(0, totalLogsCount);
				}

				foreach (var log in allLogs)
				{
					// Vérifier l'annulation
					cancellationToken.ThrowIfCancellationRequested();

					string localFile = Path.Combine(logsDir, log.Name);

					// Vérifier si le fichier doit être mis à jour
					if (!File.Exists(localFile) ||
						File.GetLastWriteTime(localFile) < log.Date)
					{
						try
						{
							var fileData = GetFile(log.Name, GetLogPath());
							if (fileData != null && fileData.Length > 0)
							{
								File.WriteAllBytes(localFile, fileData);
								// Synchroniser la date de dernière modification
								File.SetLastWriteTime(localFile, log.Date);
								downloadedFiles.Add(log);
								Trace.TraceInformation($"Log téléchargé: {log.Name}");
							}
						}
						catch (Exception ex)
						{
							Trace.TraceError($"Erreur lors du téléchargement de {log.Name}: {ex.Message}");
						}
					}

					// Mettre à jour le compteur et signaler la progression
					downloadedLogsCount++;
					if (progress != null)
					{
						progress(downloadedLogsCount, totalLogsCount);
					}
				}

				Trace.TraceInformation($"Téléchargement de {downloadedFiles.Count} logs FTP");
				return downloadedFiles.ToArray();
			}
			catch (OperationCanceledException)
			{
				Trace.TraceInformation("Telechargement des logs FTP annule");
				throw;
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Échec du téléchargement des logs FTP: {ex.Message}");
				throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "download_logs", null, ex);
			}
		}

		/// <summary>
		/// Télécharge les fichiers de configuration
		/// </summary>
		public RemoteFileInfo[] DownloadConfigs(string devicePath)
		{
			try
			{
				Trace.TraceInformation($"Téléchargement des configurations FTP vers {devicePath}");

				var allConfigs = ListConfigs();
				var downloadedFiles = new List<RemoteFileInfo>();

				foreach (var config in allConfigs)
				{
					string localFile = Path.Combine(devicePath, config.Name);

					// Vérifier si le fichier doit être mis à jour
					if (!File.Exists(localFile) ||
						File.GetLastWriteTime(localFile) < config.Date)
					{
						try
						{
							var fileData = GetFile(config.Name, GetDataPath());
							if (fileData != null && fileData.Length > 0)
							{
								File.WriteAllBytes(localFile, fileData);
								// Synchroniser la date de dernière modification
								File.SetLastWriteTime(localFile, config.Date);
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

				Trace.TraceInformation($"Téléchargement de {downloadedFiles.Count} configurations FTP");
				return downloadedFiles.ToArray();
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Échec du téléchargement des configurations FTP: {ex.Message}");
				throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "download_configs", null, ex);
			}
		}

		/// <summary>
		/// Télécharge les données (7 derniers jours)
		/// </summary>
		public RemoteFileInfo[] DownloadData(string devicePath, DownloadProgressHandler progress = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			try
			{
				Trace.TraceInformation($"Téléchargement des données FTP (7 derniers jours) vers {devicePath}");

				var allData = ListData();

				// Déterminer la date de référence (dernier site)
				var lastSite = allData.OrderByDescending(d => d.Date).FirstOrDefault();
				if (lastSite != null && lastSite.Date != DateTime.MinValue)
				{
					var dateThreshold = lastSite.Date.AddDays(-7);
					var filteredData = allData.Where(d => d.Date >= dateThreshold)
					                          .OrderBy(d => d.Date)
					                          .ToList();

					var downloadedFiles = new List<RemoteFileInfo>();

					// Compter les fichiers de données valides pour le suivi
					int totalDataCount = filteredData.Count;
					int downloadedDataCount = 0;

					// Signaler le début du téléchargement
					if (totalDataCount > 0 && progress != null)
					{
						progress(0, totalDataCount);
					}

					foreach (var file in filteredData)
					{
						// Vérifier l'annulation
						cancellationToken.ThrowIfCancellationRequested();

						string localFile = Path.Combine(devicePath, file.Name);

						// Vérifier si le fichier doit être mis à jour
						if (!File.Exists(localFile) ||
							File.GetLastWriteTime(localFile) < file.Date)
						{
							try
							{
								var fileData = GetFile(file.Name, GetDataPath());
								if (fileData != null && fileData.Length > 0)
								{
									File.WriteAllBytes(localFile, fileData);
									// Synchroniser la date de dernière modification
									if (file.Date != DateTime.MinValue)
									{
										File.SetLastWriteTime(localFile, file.Date);
									}
									downloadedFiles.Add(file);
									Trace.TraceInformation($"Donnée téléchargée: {file.Name}");
								}
							}
							catch (Exception ex)
							{
								Trace.TraceError($"Erreur lors du téléchargement de {file.Name}: {ex.Message}");
							}
						}

						// Mettre à jour le compteur et signaler la progression
						downloadedDataCount++;
						if (progress != null)
						{
							progress(downloadedDataCount, totalDataCount);
						}
					}

					Trace.TraceInformation($"Téléchargement de {downloadedFiles.Count} données FTP récentes");
					return downloadedFiles.ToArray();
				}

				return new RemoteFileInfo[0];
			}
			catch (OperationCanceledException)
			{
				Trace.TraceInformation("Telechargement des donnees FTP annule");
				throw;
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Échec du téléchargement des données FTP: {ex.Message}");
				throw new RemoteConnectionException("DOWNLOAD_FAILED", ProtocolName, "download_data", null, ex);
			}
		}

		#region Méthodes privées

		/// <summary>
		/// Configure la validation des certificats pour mTLS et pour ignorer les erreurs de certificat
		/// </summary>
		private void ConfigureCertificateValidation()
		{
			try
			{
				// Mémoriser le callback existant lors du premier appel
				if (!_previousCallbackSaved)
				{
					var currentCallback = System.Net.ServicePointManager.ServerCertificateValidationCallback;
					_previousCallback = currentCallback;
					_previousCallbackSaved = true;
				}

                if (_settings.IgnoreCertErrors)
				{
					// Si on ignore les erreurs, accepter les certificats des seules requêtes FTP vers ce serveur
					System.Net.ServicePointManager.ServerCertificateValidationCallback =
						(sender, certificate, chain, sslPolicyErrors) =>
						{
							// .NET passe la requête FTP, Mono le nom du serveur ; les autres connexions gardent la validation
							string host = (sender as FtpWebRequest)?.RequestUri.Host ?? sender as string;
							if (!string.Equals(host, _settings.Server, StringComparison.OrdinalIgnoreCase))
								return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
							Trace.TraceInformation($"Validation des certificats FTP ignorée (IgnoreCertErrors = true) pour {_settings.Server}");
							return true;
						};
					System.Diagnostics.Trace.TraceInformation("Validation des certificats FTP désactivée (IgnoreCertErrors = true)");
                    return;
				}

				if (_previousCallback != null)
				{
					System.Net.ServicePointManager.ServerCertificateValidationCallback = _previousCallback;
				}
				else
				{
					System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
				}
				System.Diagnostics.Trace.TraceInformation("Validation des certificats FTP activée (validation système)");
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Erreur lors de la configuration de la validation des certificats FTP: {ex.Message}");
			}
		}

		/// <summary>
		/// Ignore les erreurs de validation de certificat des requêtes FTP vers le serveur de cette instance
		/// </summary>
		private void ForceIgnoreCertErrors()
		{
			if (_settings.IgnoreCertErrors)
			{
				// Ignorer les erreurs de validation de certificat des seules requêtes FTP vers ce serveur
				System.Net.ServicePointManager.ServerCertificateValidationCallback =
					(sender, certificate, chain, sslPolicyErrors) =>
					{
						// .NET passe la requête FTP, Mono le nom du serveur ; les autres connexions gardent la validation
						string host = (sender as FtpWebRequest)?.RequestUri.Host ?? sender as string;
						if (!string.Equals(host, _settings.Server, StringComparison.OrdinalIgnoreCase))
							return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
						Trace.TraceInformation($"Validation des certificats FTP ignorée (IgnoreCertErrors = true) pour {_settings.Server}");
						return true;
					};
			}
		}

		/// <summary>
		/// Charge le certificat client depuis le chemin spécifié
		/// </summary>
		private bool LoadClientCertificate()
		{
			try
			{
				if (!File.Exists(_settings.ClientCertificatePath))
				{
					Trace.TraceError($"Certificat client FTP introuvable: {_settings.ClientCertificatePath}");
					return false;
				}

				// Charger le certificat avec ou sans mot de passe
				try
				{
					X509Certificate2 cert = null;

					if (!string.IsNullOrEmpty(_settings.ClientCertificatePassword))
					{
						// Avec mot de passe - utiliser des flags qui préservent la clé privée pour l'usage TLS
						cert = new X509Certificate2(
							_settings.ClientCertificatePath,
							_settings.ClientCertificatePassword,
							X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
					}
					else
					{
						// Sans mot de passe - avec les mêmes flags
						cert = new X509Certificate2(
							_settings.ClientCertificatePath,
							string.Empty,
							X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
					}

					// Vérifier que la clé privée est présente (obligatoire pour mTLS)
					if (cert == null || !cert.HasPrivateKey)
					{
						Trace.TraceError("Le certificat FTP n'a pas de clé privée");
						return false;
					}

					// Si le certificat a une clé privée, la stocker
					_clientCertificate = cert;

					Trace.TraceInformation($"Certificat client mTLS FTP configuré: {cert.Subject}");
					Trace.TraceInformation($"Certificat valide jusqu'au: {cert.NotAfter}");
					Trace.TraceInformation($"Certificat a une clé privée: {cert.HasPrivateKey}");

					return true;
				}
				catch (System.Security.Cryptography.CryptographicException cryptoEx)
				{
					Trace.TraceError($"Erreur cryptographique lors du chargement du certificat FTP: {cryptoEx.Message}");
					Trace.TraceError($"Code d'erreur: {cryptoEx.HResult:X8}");
					return false;
				}
				catch (Exception certEx)
				{
					Trace.TraceError($"Erreur lors du chargement du certificat FTP: {certEx.Message}");
					return false;
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Erreur générale lors du chargement du certificat client FTP: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Attache le certificat client à la requête FTP si mTLS est activé
		/// </summary>
		private void AttachClientCertificateIfNeeded(FtpWebRequest request)
		{
			if (_settings.UseMutualTls && _clientCertificate != null)
			{
				try
				{
					// S'assurer que le certificat est valide
					if (_clientCertificate.NotAfter <= DateTime.Now)
					{
						Trace.TraceError("Le certificat client FTP est expiré");
						return;
					}

					// Tenter d'ajouter le certificat client via ClientCertificates (si disponible)
					try
					{
						var certCollection = request.ClientCertificates;
						if (certCollection != null)
						{
							certCollection.Add(_clientCertificate);
							Trace.TraceInformation($"Certificat client mTLS FTP configuré via ClientCertificates: {_clientCertificate.Subject}");
						}
						else
						{
							Trace.TraceWarning("ClientCertificates non disponible sur FtpWebRequest, mTLS peut ne pas fonctionner correctement");
						}
					}
					catch (Exception certError)
					{
						Trace.TraceWarning($"Impossible d'ajouter le certificat client via ClientCertificates: {certError.Message}");
						Trace.TraceWarning("Le mTLS peut ne pas fonctionner avec FtpWebRequest. Considérer l'utilisation de FluentFTP.");
					}
				}
				catch (Exception ex)
				{
					Trace.TraceError($"Erreur lors de la configuration du certificat client mTLS FTP: {ex.Message}");
				}
			}
		}

		/// <summary>
		/// Crée une requête FTP avec les paramètres configurés
		/// </summary>
		private FtpWebRequest CreateRequest(string path, string method)
		{
			// Forcer l'ignorance des erreurs de certificat AVANT de créer la requête
			if (_settings.UseSSL)
			{
				ForceIgnoreCertErrors();
			}

			FtpWebRequest request;
			// Utiliser l'URI complète de l'équipement
			// Un chemin vide désigne le dossier de l'équipement lui-même (sans '/' final, refusé par MKD)
			request = (FtpWebRequest)WebRequest.Create(new Uri($"ftp://{_settings.Server}:{_settings.Port}/{GetDeviceRootPath()}" + (string.IsNullOrEmpty(path) ? "" : "/" + path)));

			request.Method = method;
			request.UsePassive = _settings.Passive;
			request.UseBinary = true;
			request.Timeout = _settings.Timeout * 1000;

			if (!string.IsNullOrEmpty(_settings.Username))
			{
				request.Credentials = new NetworkCredential(_settings.Username, _settings.Password);
			}

			// Configurer SSL/TLS pour FTPS
			if (_settings.UseSSL)
			{
				request.EnableSsl = true;

				// Attacher le certificat client
				if (_settings.UseMutualTls)
				{
					AttachClientCertificateIfNeeded(request);
				}
			}

			_currentRequest = request;
			return request;
		}

		/// <summary>
		/// Crée une requête FTP pour le répertoire racine avec les paramètres configurés
		/// </summary>
		private FtpWebRequest CreateRootRequest(string method)
		{
			// Forcer l'ignorance des erreurs de certificat AVANT de créer la requête
			if (_settings.UseSSL)
			{
				ForceIgnoreCertErrors();
			}

			FtpWebRequest request;

			// Créer une requête pour le répertoire racine configuré
            string rootPath = string.IsNullOrEmpty(_settings.Directory) ? "/" : _settings.Directory + "/";


            request = (FtpWebRequest)WebRequest.Create(new Uri($"ftp://{_settings.Server}:{_settings.Port}/{rootPath}"));

			request.Method = method;
			request.UsePassive = _settings.Passive;
			request.UseBinary = true;
			request.Timeout = _settings.Timeout * 1000;

			if (!string.IsNullOrEmpty(_settings.Username))
			{
				request.Credentials = new NetworkCredential(_settings.Username, _settings.Password);
			}

			// Configurer SSL/TLS pour FTPS
			if (_settings.UseSSL)
			{
				request.EnableSsl = true;

				// Attacher le certificat client
				if (_settings.UseMutualTls)
				{
					AttachClientCertificateIfNeeded(request);
				}
			}

			_currentRequest = request;
			return request;
		}

		/// <summary>
		/// Obtient le chemin racine pour l'équipement
		/// </summary>
        private string GetDeviceRootPath()
        {

            if (!string.IsNullOrEmpty(_settings.Directory))
                return _settings.Directory + "/" + _settings.DeviceId;
            else
                return _settings.DeviceId;
        }

        /// <summary>
        /// Téléverse un fichier vers le serveur FTP
        /// </summary>
        private bool UploadFile(byte[] data, string path)
		{
			try
			{
				Trace.TraceInformation($"Envoi de fichier: {path}");

				try
				{
					var request = CreateRequest(path, WebRequestMethods.Ftp.UploadFile);
					request.ContentLength = data.Length;

					using (var stream = request.GetRequestStream())
					{
						stream.Write(data, 0, data.Length);
					}

					using (var response = (FtpWebResponse)request.GetResponse())
					{
						var success = response.StatusCode == FtpStatusCode.ClosingData;
						Trace.TraceInformation($"Envoi de fichier {path}: {(success ? "SUCCÈS" : "ÉCHEC")} - Code: {response.StatusCode}");
						return success;
					}
				}
				catch (WebException ex) when (ex.Response is FtpWebResponse ftpResponse)
				{
					// Gérer spécifiquement l'erreur 550 "No such file or directory" (dossier absent)
					if (ftpResponse.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
					{
						// Extraire le nom du répertoire parent du chemin
						Trace.TraceInformation($"Erreur 550 pour {path}, tentative de création du répertoire parent");
						var parentDir = Path.GetDirectoryName(path);
						if (!string.IsNullOrEmpty(parentDir))
						{
							// Convertir le chemin Windows en forme unix
							parentDir = parentDir.Replace('\\', '/').Trim('/');
							Trace.TraceInformation($"Création du répertoire: {parentDir}");
							// Le dossier de l'équipement peut manquer lui aussi : il est créé d'abord
							var createSuccess = CreateDirectory("") && (parentDir.Length == 0 || CreateDirectory(parentDir));
							Trace.TraceInformation($"Création du répertoire {parentDir}: {(createSuccess ? "SUCCÈS" : "ÉCHEC")}");
							if (createSuccess)
							{
								// Réessayer l'upload après la création du répertoire
								Trace.TraceInformation($"Nouvelle tentative d'envoi de {path}");
								var retryRequest = CreateRequest(path, WebRequestMethods.Ftp.UploadFile);

								retryRequest.ContentLength = data.Length;
								using (var retryStream = retryRequest.GetRequestStream())
								{
									retryStream.Write(data, 0, data.Length);
								}

								using (var retryResponse = (FtpWebResponse)retryRequest.GetResponse())
								{
									var retrySuccess = retryResponse.StatusCode == FtpStatusCode.ClosingData;
									Trace.TraceInformation($"Envoi de fichier {path} après création du répertoire: {(retrySuccess ? "SUCCÈS" : "ÉCHEC")} - Code: {retryResponse.StatusCode}");
									return retrySuccess;
								}
							}
						}
					}

					Trace.TraceError($"Erreur FTP lors de l'envoi de {path}: {ex.Message}");
					throw; // Relancer vers le gestionnaire général
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Échec de l'envoi du fichier {path} via FTP: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Liste les fichiers sur le serveur FTP
		/// </summary>
		private RemoteFileInfo[] ListFiles(string pattern, string path = "")
		{
			var files = new List<RemoteFileInfo>();

			try
			{
				Trace.TraceInformation($"Liste des fichiers FTP: pattern='{pattern}', path='{path}'");

				var request = CreateRequest(path, WebRequestMethods.Ftp.ListDirectoryDetails);

				using (var response = (FtpWebResponse)request.GetResponse())
				using (var stream = response.GetResponseStream())
				using (var reader = new StreamReader(stream))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						if (!string.IsNullOrEmpty(line))
						{
							var fileDetails = ParseFileDetails(line);
							if (fileDetails != null)
							{
								string fileName = fileDetails.Name;

								// Vérifier si le fichier correspond au pattern
								if (string.IsNullOrEmpty(pattern) || pattern == "*" || MatchesPattern(fileName, pattern))
								{
									var remoteFile = new RemoteFileInfo(
										fileName,
										fileDetails.Date,
										fileDetails.Size,
										path
									);

									files.Add(remoteFile);
								}
							}
						}
					}
				}

				Trace.TraceInformation($"Trouvé {files.Count} fichiers correspondant au pattern '{pattern}' dans '{path}'");
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Échec de la liste des fichiers FTP: {ex.Message}");
				throw;
			}

			return files.ToArray();
		}

		/// <summary>
		/// Parse les détails d'un fichier depuis la sortie du listing FTP
		/// </summary>
		private FileDetails ParseFileDetails(string line)
		{
			try
			{
				// Format typique serveur FTP: "drwxr-xr-x 2 user group 4096 Jan 01 12:00 filename"
				var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

				if (parts.Length >= 9)
				{
					// Ignorer les répertoires
					if (parts[0].StartsWith("-"))
					{
						// Extraire la taille du fichier
						if (long.TryParse(parts[4], out long size))
						{
							// Le nom du fichier est le reste de la ligne (peut contenir des espaces)
							var fileName = string.Join(" ", parts.Skip(8));

							// Les fichiers log sont structurés sous forme de myfile.110520131113.log
							 // 11      : annee
                            // 05      : mois
                            // 20      : jour
                            // 13      : heure
                            // 11      : minute
                            // 13      : secondes
                            DateTime fileDate;
                            
                            if (TryParseLogFileDate(fileName, out fileDate))
							{
								return new FileDetails { Name = fileName, Date = fileDate, Size = size };
							}

                            // Essayer d'analyser la date (format peut varier selon le serveur)
                            // Cas 1: Format FTP Unix standard (Jan 01 12:00)
                            string month = parts[5];
                            string day = parts[6];
                            string yearOrTime = parts[7];

                            if (yearOrTime.Length == 4 && yearOrTime.All(char.IsDigit))
                            {
                                // Date du type "Jan 01 2023"
                                if (!DateTime.TryParseExact($"{month} {day} {yearOrTime}",
                                    "MMM d yyyy", System.Globalization.CultureInfo.InvariantCulture,
                                    System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal,
                                    out fileDate))
                                {
                                    fileDate = DateTime.Now; // Utiliser l'heure actuelle comme fallback
                                }
                                else
                                {
                                    // Convertir en heure locale pour l'affichage
                                    fileDate = fileDate.ToLocalTime();
                                }
                            }
                            else if (yearOrTime.Contains(":"))
                            {
                                // Date du type "Jan 01 12:00" (année actuelle)
                                int currentYear = DateTime.Now.Year;
                                if (!DateTime.TryParseExact($"{month} {day} {yearOrTime} {currentYear}",
                                     "MMM d HH:mm yyyy", System.Globalization.CultureInfo.InvariantCulture,
                                     System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal,
                                     out fileDate))
                                {
                                    // Essayer l'année précédente si nécessaire
                                    if (!DateTime.TryParseExact($"{month} {day} {yearOrTime} {currentYear - 1}",
                                         "MMM d HH:mm yyyy", System.Globalization.CultureInfo.InvariantCulture,
                                         System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal,
                                         out fileDate))
                                    {
                                        fileDate = DateTime.Now; // Utiliser l'heure actuelle comme fallback
                                    }
                                }
                                // Convertir en heure locale pour l'affichage
                                fileDate = fileDate.ToLocalTime();
                                // Si la date est dans le futur, c'est forcément l'année précédente
                                if (fileDate > DateTime.Now)
                                {
                                    fileDate = fileDate.AddYears(-1);
                                }
                            }
                            else
                            {
                                // Format inconnu, utiliser la date actuelle
                                fileDate = DateTime.Now;
                            }

							return new FileDetails { Name = fileName, Date = fileDate, Size = size };
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.TraceWarning($"Impossible de parser les détails du fichier '{line}': {ex.Message}");
			}

			return null;
		}

		/// <summary>
		/// Parse la date d'un fichier log dont le nom contient un horodatage de 12 chiffres.
		///     YYMMDD : date
		///     HHMMSS : heure
		/// </summary>
		private static bool TryParseLogFileDate(string fileName, out DateTime date)
		{
			date = default(DateTime);

			if (string.IsNullOrEmpty(fileName))
			{
				return false;
			}

			var match = Regex.Match(fileName, @"(\d{12})");
			if (!match.Success)
			{
				return false;
			}

			var timestamp = match.Groups[1].Value;

			// Format: YYMMDDHHMMSS (12 chiffres)
			if (timestamp.Length == 12)
			{
				return DateTime.TryParseExact(timestamp, "yyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date);
			}

			return false;
		}

		/// <summary>
		/// Vérifie si un nom de fichier correspond à un pattern
		/// </summary>
		private bool MatchesPattern(string fileName, string pattern)
		{
			if (string.IsNullOrEmpty(pattern) || pattern == "*")
				return true;

			// Convertir les patterns simples en expressions régulières
			var regexPattern = "^" + Regex.Escape(pattern)
				.Replace("\\*", ".*")
				.Replace("\\?", ".") + "$";

			return Regex.IsMatch(fileName, regexPattern, RegexOptions.IgnoreCase);
		}

        /// <summary>
        /// Crée un répertoire sur le serveur FTP
        /// </summary>
        public bool CreateDirectory(string directoryPath)
        {
            try
            {
                Trace.TraceInformation($"Création du répertoire FTP: {directoryPath}");

                // Vérifier si le répertoire existe déjà (dans le répertoire courant)
                if (DirectoryExists(directoryPath))
                {
                    Trace.TraceInformation($"Le répertoire {directoryPath} existe déjà");
                    return true; // Déjà existant, on considère que c'est un succès
                }

                var request = CreateRequest(directoryPath, WebRequestMethods.Ftp.MakeDirectory);

                // Debug: Vérifier le type de requête
                Trace.TraceInformation($"URI de la requête: {request.RequestUri}");
                Trace.TraceInformation($"Méthode FTP: {request.Method}");

                using (var response = (FtpWebResponse)request.GetResponse())
                {
                    var success = response.StatusCode == FtpStatusCode.PathnameCreated;

                    // Debug supplémentaire
                    Trace.TraceInformation($"Code de statut FTP: {response.StatusCode}");
                    Trace.TraceInformation($"Description: {response.StatusDescription}");

                    if (success)
                    {
                        Trace.TraceInformation($"Répertoire créé avec succès: {directoryPath}");
                    }
                    else
                    {
                        Trace.TraceWarning($"Création du répertoire {directoryPath} - Code de statut: {response.StatusCode}");
                    }
                    return success;
                }
            }
            catch (WebException webEx) when (webEx.Response is FtpWebResponse ftpResponse)
            {
                // Gère spécifiquement les erreurs FTP
                Trace.TraceError($"Erreur WebException lors de la création du répertoire {directoryPath}: {webEx.Message}");
                Trace.TraceError($"Code de statut FTP: {ftpResponse.StatusCode}");
                Trace.TraceError($"Description: {ftpResponse.StatusDescription}");

                // Essayer de vérifier si le répertoire existe déjà au cas où l'erreur serait trompeuse
                if (ftpResponse.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    // N'est possible que si la méthode est appelée sur une chaine vide, par exemple dans le cas du prefixe du capteur RMM. Cet aspect est géré en amont mais on ne sait jamais
                    if (DirectoryExists(directoryPath))
                    {
                        Trace.TraceInformation($"Le répertoire {directoryPath} existe déjà (vérifié)");
                        return true;
                    }
                    else
                    {
                        Trace.TraceError($"Le répertoire {directoryPath} n'existe pas malgré le code ActionNotTakenFileUnavailable");
                        return false;
                    }
                }

                return false;
            }
            catch (WebException webEx)
            {
                // Gère les autres WebExceptions
                Trace.TraceError($"Erreur WebException lors de la création du répertoire {directoryPath}: {webEx.Message}");
                Trace.TraceError($"Type d'erreur: {webEx.GetType().Name}");

                if (webEx.Response is FtpWebResponse ftpResp)
                {
                    Trace.TraceError($"Code de statut FTP: {ftpResp.StatusCode}");
                    Trace.TraceError($"Description: {ftpResp.StatusDescription}");
                }
                else
                {
                    Trace.TraceError("Pas de réponse FTP disponible");
                }

                // Suggestions d'erreurs FTP courantes
                if (webEx.Message.Contains("System error") || webEx.Message.Contains("550"))
                {
                    Trace.TraceError("Erreur probable: permissions insuffisantes ou chemin invalide");
                }

                return false;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Échec de la création du répertoire {directoryPath}: {ex.Message}");
                Trace.TraceError($"Type d'erreur: {ex.GetType().Name}");
                return false;
            }
        }

		/// <summary>
		/// Vérifie si un répertoire existe sur le serveur FTP (depuis le répertoire racine de l'équipement)
		/// </summary>
		public bool DirectoryExists(string directoryPath)
		{
			try
			{
				// Essayer de lister le contenu du répertoire depuis la racine de l'équipement
				using (var response = (FtpWebResponse)CreateRequest(directoryPath, WebRequestMethods.Ftp.ListDirectory).GetResponse())
				{
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Vérifie si un répertoire existe depuis le répertoire racine du FTP
		/// </summary>
		public bool DirectoryExistsFromRoot(string directoryPath)
		{
			try
			{
				// Enlever les slashs de début et de fin si présents
				var normalizedPath = directoryPath.Trim().TrimStart('/').TrimEnd('/');

				// Essayer de lister le contenu du répertoire depuis la racine FTP
				FtpWebRequest request;

                // Construire une URI absolue dès le départ pour éviter l'erreur InvalidOperationException
                var pathToCheck = string.IsNullOrEmpty(normalizedPath) ? "/" : normalizedPath + "/";

				request = (FtpWebRequest)WebRequest.Create(new Uri($"ftp://{_settings.Server}:{_settings.Port}/{pathToCheck}"));

				request.Method = WebRequestMethods.Ftp.ListDirectory;
				request.UsePassive = _settings.Passive;
				request.UseBinary = true;
				request.Timeout = _settings.Timeout * 1000;

				if (!string.IsNullOrEmpty(_settings.Username))
				{
					request.Credentials = new NetworkCredential(_settings.Username, _settings.Password);
				}

				// Configurer SSL/TLS pour FTPS
				if (_settings.UseSSL)
				{
					ForceIgnoreCertErrors();
					request.EnableSsl = true;
					if (_settings.UseMutualTls)
					{
						AttachClientCertificateIfNeeded(request);
					}
				}

				using (var response = (FtpWebResponse)request.GetResponse())
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Répertoire '{directoryPath}' n'existe pas ou n'est pas accessible: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Crée tous les répertoires nécessaires pour un fichier si nécessaire
		/// </summary>
		private bool CreateDirectoryForFileIfNeeded(string filePath)
		{
			try
			{
				// Extraire le répertoire du fichier
				var directoryPath = Path.GetDirectoryName(filePath);

				if (string.IsNullOrEmpty(directoryPath))
				{
					return true; // Fichier à la racine, pas besoin de créer de répertoire
				}

				// Convertir les backslashes en slashes pour FTP
				directoryPath = directoryPath.Replace('\\', '/');

				if (!directoryPath.Contains('/'))
				{
					Trace.TraceInformation($"Traitement du répertoire simple: {directoryPath}");
					
                    if (DirectoryExists(directoryPath))
					{
						Trace.TraceInformation($"Le répertoire {directoryPath} existe déjà");
						return true;
					}

					Trace.TraceInformation($"Le répertoire {directoryPath} n'existe pas, tentative de création");
					var success = CreateDirectory(directoryPath);
					Trace.TraceInformation($"Résultat de la création de {directoryPath}: {(success ? "SUCCÈS" : "ÉCHEC")}");
					return success;
				}

				// Créer récursivement tous les répertoires nécessaires
				return CreateDirectoriesRecursively(directoryPath);
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Erreur lors de la création du répertoire pour {filePath}: {ex.Message}");
				return false;
			}
		}

		/// <summary>
		/// Crée tous les répertoires récursivement depuis la racine
		/// </summary>
		private bool CreateDirectoriesRecursively(string directoryPath)
		{
			try
			{
				// Vérifier si le répertoire existe déjà
				if (DirectoryExists(directoryPath))
				{
					Trace.TraceInformation($"Le répertoire {directoryPath} existe déjà");
					return true;
				}

				// Diviser le chemin en parties
				var parts = directoryPath.Split('/');
				var currentPath = "";

				// Créer chaque niveau de répertoire
				for (int i = 0; i < parts.Length; i++)
				{
					if (!string.IsNullOrEmpty(parts[i]))
					{
						// Construire le chemin complet jusqu'au niveau actuel
						if (string.IsNullOrEmpty(currentPath))
						{
							currentPath = parts[i];
						}
						else
						{
							currentPath = currentPath + "/" + parts[i];
						}

						// Vérifier si ce niveau existe déjà
						if (!DirectoryExists(currentPath))
						{
							Trace.TraceInformation($"Création du répertoire: {currentPath}");
							var createSuccess = CreateDirectory(currentPath);
							if (!createSuccess)
							{
								Trace.TraceError($"Échec de la création du répertoire: {currentPath}");
								return false;
							}
						}
						else
						{
							Trace.TraceInformation($"Le répertoire {currentPath} existe déjà");
						}
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				Trace.TraceError($"Erreur lors de la création récursive du répertoire {directoryPath}: {ex.Message}");
				return false;
			}
		}

        /// <summary>
        /// Informations sur les détails d'un fichier
        /// </summary>
        private class FileDetails
		{
			public string Name { get; set; }
			public DateTime Date { get; set; }
			public long Size { get; set; }
		}

		/// <summary>
		/// Signale un changement de statut de connexion
		/// </summary>
		private void OnConnectionStatusChanged(bool isConnected, string message, Exception exception = null)
		{
			ConnectionStatusChanged?.Invoke(this, new ConnectionStatusChangedEventArgs(isConnected, message, exception));
		}

		#endregion

		/// <summary>
		/// Disposer
		/// </summary>
		public void Dispose()
		{
			// Rien à nettoyer pour FTP
		}

		// Méthodes IRemoteConnection simplifiées pour les chemins fixes

		/// <summary>
		/// Obtient le chemin de firmware
		/// </summary>
		public string GetFirmwarePath()
		{
			return "firmware";
		}

		/// <summary>
		/// Obtient le chemin de commande (racine pour mTLS FTP)
		/// </summary>
		public string GetCommandPath()
		{
			// Pour mTLS FTP, les fichiers de commande sont dans le répertoire racine de l'équipement
			return "";
		}

		/// <summary>
		/// Obtient le chemin de logs
		/// </summary>
		public string GetLogPath()
		{
			// Les logs sont stockés dans le répertoire 'LOG' à la racine de l'équipement
			return "LOG";
		}

		/// <summary>
		/// Obtient le chemin de configuration (racine pour mTLS FTP)
		/// </summary>
		public string GetConfigPath()
		{
			// Les fichiers de configuration sont stockés à la racine de l'équipement
			return "";
		}

		/// <summary>
		/// Obtient le chemin de données
		/// </summary>
		public string GetDataPath()
		{
			// Les données sont stockées dans le répertoire 'DATA' à la racine de l'équipement
			return "DATA";
		}

        #region Méthodes espace gestionnaire (côté serveur FTP)

        public DeviceInfo[] ListDevices()
        {
            try
            {
                // Lister les dossiers racines (devices)
                var devicePaths = ListAvailableDevices();
                if (devicePaths == null || devicePaths.Length == 0)
                    return new DeviceInfo[0];

                var devices = new List<DeviceInfo>();
                foreach (var fullPath in devicePaths)
                {
                    if (string.IsNullOrEmpty(fullPath))
                        continue;

                    // ListAvailableDevices peut retourner le chemin complet, on extrait juste le nom
                    var deviceId = fullPath;
                    if (fullPath.Contains('/'))
                    {
                        var parts = fullPath.Split('/');
                        deviceId = parts[parts.Length - 1];
                    }

                    devices.Add(new DeviceInfo(deviceId));
                }

                return devices.ToArray();
            }
            catch (Exception ex)
            {
                Trace.TraceError("FTP ListDevices error: " + ex.Message);
                return new DeviceInfo[0];
            }
        }

        #endregion
    }
}
