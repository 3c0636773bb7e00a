/*
 * Wraps a remote connection and keeps the results of its read calls for five minutes, so repeated
 * reads skip the remote round trip. Each cached read takes a single lock, returns the stored value
 * when it is non-null and the shared timestamp is still fresh, and otherwise fetches from the base
 * connection and resets the timestamp. Successful sends and deletes clear every cached value, and
 * the clear is passed on to the base connection when that connection caches too. Connection tests,
 * file downloads and path queries go straight to the base connection and are never cached.
 */
using System;
using System.Threading;
using System.Diagnostics;
using com.zalrenex.welrilio.view.RemoteConnection;

namespace com.zalrenex.welrilio.view.RemoteConnection
{
    /// <summary>
    /// Wrapper pour ajouter le cache aux connexions distantes
    /// Implémente IRemoteConnectionWithCache en déléguant à la connexion de base
    /// </summary>
    public class CachedRemoteConnection : IRemoteConnectionWithCache
    {
        /// <summary>
        /// Not readonly because Dispose sets it to null, after which every delegated call has no
        /// connection to use.
        /// </summary>
        private IRemoteConnection _baseConnection;
        private DeviceInfo _cachedDeviceInfo;
        private RemoteFileInfo _cachedLastConfig;
        private RemoteFileInfo _cachedLastLog;
        private RemoteFileInfo[] _cachedConfigs;
        private RemoteFileInfo[] _cachedLogs;
        private RemoteFileInfo[] _cachedData;
        private DeviceInfo[] _cachedDevices;
        /// <summary>
        /// One timestamp shared by every cached value; DateTime.MinValue means nothing has been
        /// fetched since the last invalidation.
        /// </summary>
        private DateTime _cacheTimestamp = DateTime.MinValue;
        private readonly TimeSpan _cacheValidityDuration = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Guards all cached fields and the timestamp, so only one thread fetches or reads the
        /// cache at a time.
        /// </summary>
        private readonly object _lockObject = new object();

        // Propriétés déléguées
        public string ProtocolName => _baseConnection.ProtocolName;
        public bool IsConnected => _baseConnection.IsConnected;
        /// <summary>
        /// Handlers are added to and removed from the base connection itself, so events come
        /// straight from it and the wrapper never raises them.
        /// </summary>
        public event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged
        {
            add { _baseConnection.ConnectionStatusChanged += value; }
            remove { _baseConnection.ConnectionStatusChanged -= value; }
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public CachedRemoteConnection(IRemoteConnection baseConnection)
        {
            // Rejects null at construction, so the delegating members can use the base connection
            // without checking it.
            _baseConnection = baseConnection ?? throw new ArgumentNullException(nameof(baseConnection));
        }

        /// <summary>
        /// Force l'invalidation du cache (utile après envoi de configuration)
        /// </summary>
        public void InvalidateCache()
        {
            // Clears under the same lock as the reads, so a read running in parallel never returns
            // a value that was stored before the clear.
            lock (_lockObject)
            {
                _cachedDeviceInfo = null;
                _cachedLastConfig = null;
                _cachedLastLog = null;
                _cachedConfigs = null;
                _cachedLogs = null;
                _cachedData = null;
                _cachedDevices = null;
                // Setting MinValue makes IsCacheValid false until the next fetch stores a new
                // timestamp.
                _cacheTimestamp = DateTime.MinValue;
                Trace.TraceInformation("Cache CachedRemoteConnection invalidé");

                // Propager l'invalidation à la connexion de base si elle supporte aussi le cache
                if (_baseConnection is IRemoteConnectionWithCache cachedBase)
                {
                    // Runs inside this object's lock, so the base connection's own clearing
                    // happens before any new read here can refetch.
                    cachedBase.InvalidateCache();
                }
            }
        }

        /// <summary>
        /// Fresh when set and under five minutes old: set at 10:00, a read at 10:04:59 uses the
        /// cache, one at 10:05:00 refetches because the test is a strict less-than.
        /// </summary>
        private bool IsCacheValid()
        {
            return _cacheTimestamp != DateTime.MinValue && 
                   (DateTime.Now - _cacheTimestamp) < _cacheValidityDuration;
        }

        private void UpdateCacheTimestamp()
        {
            // Local clock time; every fetch renews the one shared timestamp, which also extends
            // the freshness of values fetched earlier.
            _cacheTimestamp = DateTime.Now;
        }

        // Méthodes de connexion (délégation directe, pas de cache)
        public bool TestConnection()
        {
            return _baseConnection.TestConnection();
        }

        // Méthodes lecture avec cache
        public DeviceInfo GetDeviceInfo()
        {
            lock (_lockObject)
            {
                // A null result from the base connection is never treated as cached, so the next
                // call fetches again.
                if (_cachedDeviceInfo == null || !IsCacheValid())
                {
                    _cachedDeviceInfo = _baseConnection.GetDeviceInfo();
                    UpdateCacheTimestamp();
                    Trace.TraceInformation("DeviceInfo mis en cache");
                }
                else
                {
                    Trace.TraceInformation("DeviceInfo retourné depuis le cache");
                }
                return _cachedDeviceInfo;
            }
        }

        public RemoteFileInfo GetLastConfig()
        {
            lock (_lockObject)
            {
                if (_cachedLastConfig == null || !IsCacheValid())
                {
                    _cachedLastConfig = _baseConnection.GetLastConfig();
                    UpdateCacheTimestamp();
                    Trace.TraceInformation("LastConfig mis en cache");
                }
                else
                {
                    Trace.TraceInformation("LastConfig retourné depuis le cache");
                }
                return _cachedLastConfig;
            }
        }

        public RemoteFileInfo GetLastLog()
        {
            lock (_lockObject)
            {
                if (_cachedLastLog == null || !IsCacheValid())
                {
                    _cachedLastLog = _baseConnection.GetLastLog();
                    UpdateCacheTimestamp();
                    Trace.TraceInformation("LastLog mis en cache");
                }
                else
                {
                    Trace.TraceInformation("LastLog retourné depuis le cache");
                }
                return _cachedLastLog;
            }
        }

        public RemoteFileInfo[] ListLogs()
        {
            lock (_lockObject)
            {
                if (_cachedLogs == null || !IsCacheValid())
                {
                    // The log count in the trace falls back to 0 when the base connection returns
                    // null.
                    _cachedLogs = _baseConnection.ListLogs();
                    UpdateCacheTimestamp();
                    Trace.TraceInformation($"ListLogs mis en cache ({_cachedLogs?.Length ?? 0} fichiers)");
                }
                else
                {
                    Trace.TraceInformation($"ListLogs retourné depuis le cache ({_cachedLogs?.Length ?? 0} fichiers)");
                }
                return _cachedLogs;
            }
        }

        public RemoteFileInfo[] ListConfigs()
        {
            lock (_lockObject)
            {
                if (_cachedConfigs == null || !IsCacheValid())
                {
                    _cachedConfigs = _baseConnection.ListConfigs();
                    UpdateCacheTimestamp();
                    Trace.TraceInformation($"ListConfigs mis en cache ({_cachedConfigs?.Length ?? 0} fichiers)");
                }
                else
                {
                    Trace.TraceInformation($"ListConfigs retourné depuis le cache ({_cachedConfigs?.Length ?? 0} fichiers)");
                }
                return _cachedConfigs;
            }
        }

        public RemoteFileInfo[] ListData()
        {
            lock (_lockObject)
            {
                if (_cachedData == null || !IsCacheValid())
                {
                    _cachedData = _baseConnection.ListData();
                    UpdateCacheTimestamp();
                    Trace.TraceInformation($"ListData mis en cache ({_cachedData?.Length ?? 0} fichiers)");
                }
                else
                {
                    Trace.TraceInformation($"ListData retourné depuis le cache ({_cachedData?.Length ?? 0} fichiers)");
                }
                return _cachedData;
            }
        }

        public bool SendConfiguration(byte[] configZip, byte[] cmdScript, string configFileName)
        {
            // The cache is cleared only on success; a failed send leaves the cached listings in
            // place.
            bool result = _baseConnection.SendConfiguration(configZip, cmdScript, configFileName);
            if (result) InvalidateCache();
            return result;
        }

        public bool SendFile(byte[] fileData, string fileName, string filePath)
        {
            bool result = _baseConnection.SendFile(fileData, fileName, filePath);
            // Same rule as SendConfiguration: clear only after a successful upload.
            if (result) InvalidateCache();
            return result;
        }

        public bool DeleteFile(string fileName, string filePath)
        {
            bool result = _baseConnection.DeleteFile(fileName, filePath);
            // A successful delete clears the listings, so the removed file no longer shows up in
            // the next ListData, ListLogs or ListConfigs.
            if (result) InvalidateCache();
            return result;
        }

        public bool CheckDeviceExists()
        {
            return _baseConnection.CheckDeviceExists();
        }

        public byte[] GetFile(string fileName, string filePath)
        {
            // File contents are never cached; every call reads from the remote side.
            return _baseConnection.GetFile(fileName, filePath);
        }

        // Méthodes de téléchargement (délégation directe, pas de cache)
        public RemoteFileInfo[] DownloadLogs(string devicePath, DownloadProgressHandler progress = null, System.Threading.CancellationToken cancellationToken = default)
        {
            // Downloads pass progress and cancellation straight through and never touch the cache
            // or its timestamp.
            return _baseConnection.DownloadLogs(devicePath, progress, cancellationToken);
        }

        public RemoteFileInfo[] DownloadConfigs(string devicePath)
        {
            return _baseConnection.DownloadConfigs(devicePath);
        }

        public RemoteFileInfo[] DownloadData(string devicePath, DownloadProgressHandler progress = null, System.Threading.CancellationToken cancellationToken = default)
        {
            return _baseConnection.DownloadData(devicePath, progress, cancellationToken);
        }

        public RemoteFileInfo[] DownloadEcho(string devicePath)
        {
            // Works only when the wrapped connection is itself an MQTTRemoteConnection; any other
            // type, including another wrapper, leads to the exception below.
            if (_baseConnection is MQTTRemoteConnection mqttConnection)
            {
                return mqttConnection.DownloadEcho(devicePath);
            }
            throw new InvalidOperationException("DownloadEcho n'est disponible que pour les connexions MQTT");
        }

        // Méthodes de chemins (délégation directe, pas de cache)
        public string GetFirmwarePath()
        {
            return _baseConnection.GetFirmwarePath();
        }

        public string GetCommandPath()
        {
            return _baseConnection.GetCommandPath();
        }

        public string GetLogPath()
        {
            return _baseConnection.GetLogPath();
        }

        public string GetConfigPath()
        {
            return _baseConnection.GetConfigPath();
        }

        public string GetDataPath()
        {
            return _baseConnection.GetDataPath();
        }

        // Méthode de nettoyage
        public void Dispose()
        {
            // The null-conditional call makes a second Dispose do nothing; the cached values are
            // left as they are.
            _baseConnection?.Dispose();
            _baseConnection = null;
        }
        
        /// <summary>
        /// Liste les devices disponibles sur la connexion
        /// </summary>
        public DeviceInfo[] ListDevices()
        {
            lock (_lockObject)
            {
                // Vérifier si le cache est valide
                if (_cachedDevices == null || !IsCacheValid())
                {
                    // Device lists use the same shared five-minute window and are cleared by
                    // InvalidateCache like every other cached listing.
                    _cachedDevices = _baseConnection.ListDevices();
                    UpdateCacheTimestamp();
                    Trace.TraceInformation($"ListDevices mis en cache ({_cachedDevices?.Length ?? 0} éléments)");
                }
                else
                {
                    Trace.TraceInformation($"ListDevices retourné depuis le cache ({_cachedDevices?.Length ?? 0} éléments)");
                }
                
                return _cachedDevices;
            }
        }
    }
}
