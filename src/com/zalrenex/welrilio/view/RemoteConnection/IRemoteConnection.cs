using System;
using System.Collections.Generic;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace com.zalrenex.welrilio.view.RemoteConnection
{
    /// <summary>
    /// Interface principale pour les connexions distantes
    /// </summary>
    public interface IRemoteConnection : IDisposable
    {
        /// <summary>
        /// Nom du protocole de la connexion
        /// </summary>
        string ProtocolName { get; }

        /// <summary>
        /// Indique si la connexion est active
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Événement déclenché lors du changement d'état de connexion
        /// </summary>
        event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;

        /// <summary>
        /// Teste la connexion au serveur
        /// </summary>
        /// <returns>True si la connexion fonctionne</returns>
        bool TestConnection();

        /// <summary>
        /// Envoie une configuration au serveur
        /// </summary>
        /// <param name="configZip">Données de configuration compressées</param>
        /// <param name="cmdScript">Script de commandes optionnel</param>
        /// <param name="configFileName">Nom du fichier de configuration</param>
        /// <returns>True si l'envoi réussit</returns>
        bool SendConfiguration(byte[] configZip, byte[] cmdScript, string configFileName);

        /// <summary>
        /// Envoie un fichier quelconque au serveur
        /// </summary>
        /// <param name="fileData">Données du fichier</param>
        /// <param name="fileName">Nom du fichier</param>
        /// <param name="filePath">Chemin du fichier sur le serveur</param>
        /// <returns>True si l'envoi réussit</returns>
        bool SendFile(byte[] fileData, string fileName, string filePath);

        /// <summary>
        /// Récupère un fichier depuis le serveur
        /// </summary>
        /// <param name="fileName">Nom du fichier</param>
        /// <param name="filePath">Chemin du fichier sur le serveur</param>
        /// <returns>Données du fichier ou null si échec</returns>
        byte[] GetFile(string fileName, string filePath);

        /// <summary>
        /// Supprime un fichier sur le serveur
        /// </summary>
        /// <param name="fileName">Nom du fichier</param>
        /// <param name="filePath">Chemin du fichier sur le serveur</param>
        /// <returns>True si la suppression réussit</returns>
        bool DeleteFile(string fileName, string filePath);

        /// <summary>
        /// Liste les fichiers de log disponibles
        /// </summary>
        /// <returns>Liste des fichiers de log</returns>
        RemoteFileInfo[] ListLogs();

        /// <summary>
        /// Liste les fichiers de data disponibles
        /// </summary>
        /// <returns>Liste des fichiers de data</returns>
        RemoteFileInfo[] ListData();

        /// <summary>
        /// Liste les fichiers de configuration disponibles
        /// </summary>
        /// <returns>Liste des fichiers de configuration</returns>
        RemoteFileInfo[] ListConfigs();

        /// <summary>
        /// Télécharge les fichiers de log depuis le serveur
        /// </summary>
        /// <param name="devicePath">Chemin local du dossier device</param>
        /// <param name="cancellationToken">Jeton d'annulation</param>
        /// <returns>Liste des fichiers téléchargés</returns>
        RemoteFileInfo[] DownloadLogs(string devicePath, DownloadProgressHandler progress = null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Télécharge les fichiers de configuration depuis le serveur
        /// </summary>
        /// <param name="devicePath">Chemin local du dossier device</param>
        /// <returns>Liste des fichiers téléchargés</returns>
        RemoteFileInfo[] DownloadConfigs(string devicePath);

        /// <summary>
        /// Télécharge les fichiers de data depuis le serveur
        /// </summary>
        /// <param name="devicePath">Chemin local du dossier device</param>
        /// <returns>Liste des fichiers téléchargés</returns>
        RemoteFileInfo[] DownloadData(string devicePath, DownloadProgressHandler progress=null, System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Récupère la dernière configuration téléchargée
        /// </summary>
        /// <returns>Informations sur la dernière config</returns>
        RemoteFileInfo GetLastConfig();

        /// <summary>
        /// Récupère le dernier log téléchargé
        /// </summary>
        /// <returns>Informations sur le dernier log</returns>
        RemoteFileInfo GetLastLog();

        /// <summary>
        /// Vérifie l'existence du device sur le serveur
        /// </summary>
        /// <returns>True si le device existe</returns>
        bool CheckDeviceExists();

        /// <summary>
        /// Récupère les informations détaillées sur le device
        /// </summary>
        DeviceInfo GetDeviceInfo();

        /// <summary>
        /// Récupère le chemin pour le fichier Firmware
        /// </summary>
        /// <returns> Chemin pour le fichier Firmware sur le serveur</returns>
        string GetFirmwarePath();

        /// <summary>
        /// Récupère le chemin pour le fichier CommandData, avec un format ZIP
        /// </summary>
        /// <returns> Chemin pour le fichier CommandData sur le serveur, au format Zip
        /// ou null si le protocole ne permet pas de télécharger le fichier</returns>
        string GetCommandPath();

        /// <summary>
        /// Récupère le chemin des logs
        /// </summary>
        /// <returns> Chemin des logs sur le serveur</returns>
        string GetLogPath();

        /// <summary>
        /// Récupère le chemin des configurations
        /// </summary>
        /// <returns> Chemin des configurations sur le serveur</returns>
        string GetConfigPath();

        /// <summary>
        /// Récupère le chemin des datas
        /// </summary>
        /// <returns> Chemin des datas sur le serveur</returns>
        string GetDataPath();



        /// <summary>
        /// Retrieve a List of available devices on the server
        /// </summary>
        /// <returns></returns>
        DeviceInfo[] ListDevices();
    }

    /// <summary>
    /// current counts the files handled so far out of total.
    /// </summary>
    public delegate void DownloadProgressHandler(int current, int total);

    /// <summary>
    /// Returns whether the handler consumed the MQTT message.
    /// </summary>
    public delegate bool MqttMessageHandler(MqttMsgPublishEventArgs e);
}
