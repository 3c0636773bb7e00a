using System;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Représente un fichier de configuration associé à un device
    /// </summary>
    class DeviceConfigFile
    {
        /// <summary>
        /// The serial number is stored on its own and is not read from the device, so it is
        /// available even when the device is null.
        /// </summary>
        private readonly string serialNumber;
        private readonly IJIDevice device;
        private readonly ConfigFileInfo configFile;
        private ConfigStatus status;
        private DateTime? lastModified;
        
        /// <summary>
        /// Numéro de série du device
        /// </summary>
        public string SerialNumber
        {
            get { return serialNumber; }
        }

        /// <summary>
        /// Référence au device
        /// </summary>
        public IJIDevice Device
        {
            get { return device; }
        }

        /// <summary>
        /// Informations sur le fichier de configuration local
        /// </summary>
        public ConfigFileInfo ConfigFile
        {
            get { return configFile; }
        }

        /// <summary>
        /// Statut de la configuration locale
        /// </summary>
        public ConfigStatus Status 
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// Date de dernière modification du fichier local
        /// </summary>
        public DateTime? LastModified 
        { 
            get { return lastModified; }
            set { lastModified = value; }
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="sn">Numéro de série du device</param>
        /// <param name="file">Fichier de configuration local</param>
        /// <param name="dev">Device associé</param>
        public DeviceConfigFile(string sn, ConfigFileInfo file, IJIDevice dev)
        {
            serialNumber = sn;
            configFile = file;
            // Every new instance starts as Ready, whatever the state of the file or device.
            Status = ConfigStatus.Ready;
            device = dev;
            // When no file is given, LastModified stays null, just as it does when reading the
            // date fails.
            if (file != null)
            {
                // Récupérer la date de modification du fichier local
                try
                {
                    LastModified = file.getFileLastWrite();
                }
                catch (Exception ex)
                {
                    // A failed read is only traced, so building the object never throws because of
                    // the file date.
                    System.Diagnostics.Trace.TraceWarning($"Impossible de récupérer la date de dernière modification pour l'équipement {sn}: {ex.Message}");
                    LastModified = null;
                }
            }
        }

        /// <summary>
        /// Retourne le protocole utilisé par cet équipement
        /// </summary>
        /// <returns>Le protocole configuré ("ftp" par défaut, "unknown" sans device)</returns>
        public string GetProtocol()
        {
            // Without a device there are no parameters to read, so "unknown" is returned rather
            // than the "ftp" default.
            if (Device == null)
                return "unknown";

            // A null anywhere in the parameter chain gives "ftp", and so does any exception, so
            // this method never throws.
            try
            {
                // Vérifier si le device a des paramètres de connexion configurés
                // qui indiqueraient un autre protocole que FTP
                var paramProtocol = Device.getCurrentParams()?.getTemplatedParams()?.getValue("protocol", true);
                return paramProtocol?.ToString() ?? "ftp";
            }
            catch
            {
                return "ftp";
            }
        }

        /// <summary>
        /// Représentation textuelle de l'objet, utile pour les logs et le debuggage
        /// </summary>
        /// <returns>Une représentation textuelle de l'objet</returns>
        public override string ToString()
        {
            // Each call reads the device parameters again through GetProtocol, so logging this
            // object is not free.
            return $"{SerialNumber} - {Status} - {GetProtocol()}";
        }
    }

}
