using com.zalrenex.welrilio.view.RemoteConnection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace com.zalrenex.welrilio.remote
{
    /// <summary>
    /// The configurations sent through HTTP or MQTT (or FTP by the remote config page), kept in
    /// RemoteConfigHistory.jsc; their status follows the device's cfg.log on the server.
    /// </summary>
    public class RemoteConfigHistory
    {
        public const string LOG_FILE_NAME = "cfg.log";

        //SINGLETON
        private static readonly object _instanceLock = new object();
        private static RemoteConfigHistory _instance;
        public static RemoteConfigHistory Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new RemoteConfigHistory(Path.Combine(SettingsLoaderSaver.getBasePath(), "RemoteConfigHistory.jsc"));
                    }
                    return _instance;
                }
            }
        }

        private readonly string _path;
        private List<RemoteConfigSentInfo> _sentConfigs = new List<RemoteConfigSentInfo>();

        public event EventHandler<RemoteConfigStatusChangedEventArgs> ConfigStatusChanged;

        /// <summary>
        /// A history kept in the file path (read when it exists).
        /// </summary>
        public RemoteConfigHistory(string path)
        {
            _path = path;
            try
            {
                if (File.Exists(_path))
                {
                    _sentConfigs = JsonConvert.DeserializeObject<List<RemoteConfigSentInfo>>(File.ReadAllText(_path)) ?? _sentConfigs;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("RemoteConfigHistory: cannot read " + _path + ": " + ex.Message);
            }
        }

        private void save()
        {
            try
            {
                File.WriteAllText(_path, JsonConvert.SerializeObject(_sentConfigs, Formatting.Indented));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("RemoteConfigHistory: cannot write " + _path + ": " + ex.Message);
            }
        }

        private void raise(RemoteConfigSentInfo config)
        {
            ConfigStatusChanged?.Invoke(this, new RemoteConfigStatusChangedEventArgs(config));
        }

        /// <summary>
        /// Called once the configuration archive is on the server: the send starts as Uploaded.
        /// </summary>
        public void addSentConfig(string deviceId, string protocol, string configHash)
        {
            RemoteConfigSentInfo config = new RemoteConfigSentInfo(deviceId, protocol, configHash) { Status = ConfigUpdateStatus.Uploaded };
            lock (_sentConfigs)
            {
                _sentConfigs.Add(config);
                save();
            }
            raise(config);
        }

        /// <summary>
        /// The sends to a device, oldest first; all the sends when deviceId is null.
        /// </summary>
        public List<RemoteConfigSentInfo> getSentConfigs(string deviceId)
        {
            lock (_sentConfigs)
            {
                return _sentConfigs.Where(c => deviceId == null || c.DeviceId == deviceId).OrderBy(c => c.SentDate).ToList();
            }
        }

        /// <summary>
        /// The last send to a device through a protocol (any protocol when null).
        /// </summary>
        public RemoteConfigSentInfo getSentConfig(string deviceId, string protocol)
        {
            return getSentConfigs(deviceId).LastOrDefault(c => protocol == null || c.Protocol == protocol);
        }

        /// <summary>
        /// Sets the status of the last send to the device; listeners hear of it when it changed.
        /// </summary>
        public void updateConfigStatus(string deviceId, string protocol, ConfigUpdateStatus status, string message)
        {
            RemoteConfigSentInfo config = getSentConfig(deviceId, protocol);
            if (config == null || (config.Status == status && config.LastMessage == message))
            {
                return;
            }
            lock (_sentConfigs)
            {
                config.Status = status;
                config.LastMessage = message;
                config.LastUpdateDate = DateTime.Now;
                save();
            }
            raise(config);
        }

        /// <summary>
        /// Forgets the sends to the device through the protocol.
        /// </summary>
        public void removeSentConfig(string deviceId, string protocol)
        {
            lock (_sentConfigs)
            {
                if (_sentConfigs.RemoveAll(c => c.DeviceId == deviceId && (protocol == null || c.Protocol == protocol)) > 0)
                {
                    save();
                }
            }
        }

        /// <summary>
        /// Reads the device's cfg.log through the send's protocol and updates the status of the send.
        /// </summary>
        public void checkConfigStatusByProtocol(RemoteConfigSentInfo config)
        {
            if (config == null || config.Status == ConfigUpdateStatus.Completed || config.Status == ConfigUpdateStatus.Failed)
            {
                return;
            }
            using (IRemoteConnection connection = RemoteConnectionFactory.CreateProtocol(config.Protocol, config.DeviceId))
            {
                byte[] log = connection.GetFile(LOG_FILE_NAME, connection.GetLogPath());
                if (log == null || log.Length == 0)
                {
                    return;
                }
                string message;
                ConfigUpdateStatus? status = getStatusFromLog(System.Text.Encoding.UTF8.GetString(log), config.ConfigHash, out message);
                if (status.HasValue && status.Value > config.Status)
                {
                    updateConfigStatus(config.DeviceId, config.Protocol, status.Value, message);
                }
            }
        }

        /// <summary>
        /// How far cfg.log shows the configuration hash went: the archive extracted (Downloaded),
        /// the update launched (Started), ended (Completed), or an error line (Failed, its line as
        /// message). Null when the log does not name the hash.
        /// </summary>
        public static ConfigUpdateStatus? getStatusFromLog(string log, string hash, out string message)
        {
            message = null;
            ConfigUpdateStatus? status = null;
            foreach (string line in log.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                ConfigUpdateStatus? lineStatus = null;
                if (line.Contains("error " + hash))
                {
                    message = line.Trim();
                    return ConfigUpdateStatus.Failed;
                }
                if (line.Contains("config updated " + hash) || line.Contains("__update.sh ended " + hash))
                    lineStatus = ConfigUpdateStatus.Completed;
                else if (line.Contains("updating config " + hash) || line.Contains("launch cfg.sh " + hash))
                    lineStatus = ConfigUpdateStatus.Started;
                else if (line.Contains("m" + hash + ".zip") || line.Contains("s" + hash + ".zip"))
                    lineStatus = ConfigUpdateStatus.Downloaded;
                if (lineStatus.HasValue && (!status.HasValue || lineStatus.Value > status.Value))
                {
                    status = lineStatus;
                }
            }
            return status;
        }
    }
}
