using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.welrilio.view.RemoteConnection
{
    /// <summary>
    /// Remote connection over HTTP(S). The files of a device are resources of the server:
    /// {BaseUrl}devices/{deviceId}/{path}/{file} read with GET, written with PUT, removed with DELETE;
    /// GET on a folder ({path}/) gives its listing as JSON [{"name","date","size"}], GET on
    /// {BaseUrl}devices/ the ids of the devices. The user and API key go as HTTP basic authentication.
    /// </summary>
    public class HTTPRemoteConnection : IRemoteConnection
    {
        private readonly HTTPSettings _settings;
        private X509Certificate2 _clientCertificate;
        private bool _isConnected;

        public string ProtocolName => "HTTP";

        public bool IsConnected => _isConnected;

        public event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged;

        public HTTPRemoteConnection(HTTPSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            if (_settings.UseMutualTls && !string.IsNullOrEmpty(_settings.ClientCertificatePath))
            {
                _clientCertificate = new X509Certificate2(_settings.ClientCertificatePath, _settings.ClientCertificatePassword);
            }
        }

        #region requests

        private string DeviceUrl(string path, string fileName)
        {
            StringBuilder url = new StringBuilder(_settings.BaseUrl).Append("devices/").Append(Uri.EscapeDataString(_settings.DeviceId)).Append('/');
            foreach (string part in (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                url.Append(Uri.EscapeDataString(part)).Append('/');
            }
            if (!string.IsNullOrEmpty(fileName))
            {
                url.Append(Uri.EscapeDataString(fileName));
            }
            return url.ToString();
        }

        private HttpWebRequest CreateRequest(string url, string method)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = request.ReadWriteTimeout = _settings.Timeout * 1000;
            string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes((_settings.User ?? "") + ":" + (_settings.ApiKey ?? "")));
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + credentials;
            if (_settings.IgnoreCertErrors)
            {
                request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            }
            if (_clientCertificate != null)
            {
                request.ClientCertificates.Add(_clientCertificate);
            }
            return request;
        }

        /// <summary>
        /// Sends the request; the body of the answer, or null when the server answers 404.
        /// </summary>
        private byte[] Send(string url, string method, byte[] body)
        {
            HttpWebRequest request = CreateRequest(url, method);
            try
            {
                if (body != null)
                {
                    request.ContentType = "application/octet-stream";
                    request.ContentLength = body.Length;
                    using (Stream s = request.GetRequestStream())
                    {
                        s.Write(body, 0, body.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream s = response.GetResponseStream())
                using (MemoryStream ms = new MemoryStream())
                {
                    s.CopyTo(ms);
                    SetConnected(true, null, null);
                    return ms.ToArray();
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse r && r.StatusCode == HttpStatusCode.NotFound)
            {
                SetConnected(true, null, null);
                return null;
            }
            catch (WebException ex)
            {
                SetConnected(false, ex.Message, ex);
                HttpWebResponse r = ex.Response as HttpWebResponse;
                string code = r == null ? (ex.Status == WebExceptionStatus.Timeout ? RemoteConnectionErrorCodes.TIMEOUT : RemoteConnectionErrorCodes.NETWORK_ERROR)
                    : (r.StatusCode == HttpStatusCode.Unauthorized || r.StatusCode == HttpStatusCode.Forbidden) ? RemoteConnectionErrorCodes.AUTHENTICATION_FAILED
                    : RemoteConnectionErrorCodes.SERVER_ERROR;
                throw new RemoteConnectionException(code, ProtocolName, method + " " + url, ex.Message, ex);
            }
        }

        private void SetConnected(bool connected, string message, Exception exception)
        {
            if (connected != _isConnected)
            {
                _isConnected = connected;
                ConnectionStatusChanged?.Invoke(this, new ConnectionStatusChangedEventArgs(connected, message, exception));
            }
        }

        /// <summary>
        /// The files of a JSON listing [{"name":..,"date":..,"size":..}] (folders, named with a final '/', left out).
        /// </summary>
        public static RemoteFileInfo[] ParseListing(string json, string path)
        {
            List<RemoteFileInfo> files = new List<RemoteFileInfo>();
            foreach (JToken item in JArray.Parse(json))
            {
                string name = (string)item["name"];
                if (string.IsNullOrEmpty(name) || name.EndsWith("/"))
                {
                    continue;
                }
                DateTime date = DateTime.MinValue;
                JToken d = item["date"];
                if (d != null && d.Type == JTokenType.Date)
                {
                    date = ((DateTime)d).ToLocalTime();
                }
                else if (d != null)
                {
                    DateTime.TryParse((string)d, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date);
                    if (date != DateTime.MinValue) date = date.ToLocalTime();
                }
                files.Add(new RemoteFileInfo(name, date, item["size"] != null ? (long)item["size"] : 0, path));
            }
            return files.ToArray();
        }

        private RemoteFileInfo[] ListFiles(string path, Func<string, bool> filter, string operation)
        {
            try
            {
                byte[] listing = Send(DeviceUrl(path, null), "GET", null);
                if (listing == null)
                {
                    return new RemoteFileInfo[0];
                }
                return ParseListing(Encoding.UTF8.GetString(listing), path).Where(f => filter(f.Name)).ToArray();
            }
            catch (Exception ex) when (!(ex is RemoteConnectionException))
            {
                throw new RemoteConnectionException(RemoteConnectionErrorCodes.INVALID_RESPONSE, ProtocolName, operation, null, ex);
            }
        }

        /// <summary>
        /// Writes the files newer than the local copies into folder; returns those written.
        /// </summary>
        private RemoteFileInfo[] Download(IEnumerable<RemoteFileInfo> files, string folder, DownloadProgressHandler progress, CancellationToken cancellationToken)
        {
            List<RemoteFileInfo> list = files.ToList();
            List<RemoteFileInfo> downloaded = new List<RemoteFileInfo>();
            Directory.CreateDirectory(folder);
            progress?.Invoke(0, list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                RemoteFileInfo file = list[i];
                string localFile = Path.Combine(folder, file.Name);
                if (!File.Exists(localFile) || File.GetLastWriteTime(localFile) < file.Date)
                {
                    byte[] data = GetFile(file.Name, file.Path);
                    if (data != null && data.Length > 0)
                    {
                        File.WriteAllBytes(localFile, data);
                        if (file.Date != DateTime.MinValue) File.SetLastWriteTime(localFile, file.Date);
                        downloaded.Add(file);
                    }
                }
                progress?.Invoke(i + 1, list.Count);
            }
            return downloaded.ToArray();
        }

        #endregion

        public bool TestConnection()
        {
            try
            {
                Send(_settings.BaseUrl + "devices/", "GET", null);
                return true;
            }
            catch (RemoteConnectionException ex)
            {
                Trace.TraceError("HTTP connection test failed: " + ex.Message);
                return false;
            }
        }

        public bool SendConfiguration(byte[] configZip, byte[] cmdScript, string configFileName)
        {
            if (!SendFile(cmdScript, "cmd.sh", GetCommandPath()))
            {
                throw new RemoteConnectionException(RemoteConnectionErrorCodes.SEND_FAILED, ProtocolName, "send_cmd_script", null);
            }
            if (!SendFile(configZip, configFileName, GetConfigPath()))
            {
                throw new RemoteConnectionException(RemoteConnectionErrorCodes.SEND_FAILED, ProtocolName, "send_config_zip", null);
            }
            return true;
        }

        public bool SendFile(byte[] fileData, string fileName, string filePath)
        {
            return fileData != null && Send(DeviceUrl(filePath, fileName), "PUT", fileData) != null;
        }

        public byte[] GetFile(string fileName, string filePath)
        {
            return Send(DeviceUrl(filePath, fileName), "GET", null);
        }

        public bool DeleteFile(string fileName, string filePath)
        {
            return Send(DeviceUrl(filePath, fileName), "DELETE", null) != null;
        }

        public RemoteFileInfo[] ListLogs()
        {
            return ListFiles(GetLogPath(), n => n.EndsWith(".log", StringComparison.OrdinalIgnoreCase), "list_logs");
        }

        public RemoteFileInfo[] ListData()
        {
            return ListFiles(GetDataPath(), n => !n.EndsWith(".log", StringComparison.OrdinalIgnoreCase) && !n.EndsWith(".zip", StringComparison.OrdinalIgnoreCase), "list_data");
        }

        /// <summary>
        /// The configurations sent (m/s&lt;hash&gt;.zip) and those the device uploaded (m_cfg_*.zip in DATA).
        /// </summary>
        public RemoteFileInfo[] ListConfigs()
        {
            return ListFiles(GetConfigPath(), n => new RemoteFileInfo(n, DateTime.MinValue, 0, null).Hash != null, "list_configs")
                .Concat(ListFiles(GetDataPath(), n => n.StartsWith("m_cfg_", StringComparison.OrdinalIgnoreCase) && n.EndsWith(".zip", StringComparison.OrdinalIgnoreCase), "list_configs"))
                .ToArray();
        }

        public RemoteFileInfo[] DownloadLogs(string devicePath, DownloadProgressHandler progress = null, CancellationToken cancellationToken = default)
        {
            return Download(ListLogs(), Path.Combine(devicePath, "logs"), progress, cancellationToken);
        }

        public RemoteFileInfo[] DownloadConfigs(string devicePath)
        {
            return Download(ListConfigs(), devicePath, null, CancellationToken.None);
        }

        /// <summary>
        /// The data files of the last 7 days before the newest one.
        /// </summary>
        public RemoteFileInfo[] DownloadData(string devicePath, DownloadProgressHandler progress = null, CancellationToken cancellationToken = default)
        {
            RemoteFileInfo[] data = ListData();
            DateTime last = data.Length == 0 ? DateTime.MinValue : data.Max(d => d.Date);
            DateTime threshold = last == DateTime.MinValue ? DateTime.MinValue : last.AddDays(-7);
            return Download(data.Where(d => d.Date >= threshold).OrderBy(d => d.Date), devicePath, progress, cancellationToken);
        }

        public RemoteFileInfo GetLastConfig()
        {
            return ListConfigs().OrderByDescending(c => c.Date).FirstOrDefault();
        }

        public RemoteFileInfo GetLastLog()
        {
            return ListLogs().OrderByDescending(l => l.Date).FirstOrDefault();
        }

        public bool CheckDeviceExists()
        {
            return Send(DeviceUrl(null, null), "GET", null) != null;
        }

        public DeviceInfo GetDeviceInfo()
        {
            DeviceInfo deviceInfo = new DeviceInfo(_settings.DeviceId);
            RemoteFileInfo lastLog = GetLastLog();
            if (lastLog != null)
            {
                deviceInfo.LastSeen = lastLog.Date;
                deviceInfo.IsOnline = (DateTime.Now - lastLog.Date).TotalHours < 24;
            }
            deviceInfo.ConfigHash = GetLastConfig()?.Hash;
            deviceInfo.Properties["protocol"] = ProtocolName;
            deviceInfo.Properties["server"] = _settings.BaseUrl;
            return deviceInfo;
        }

        public string GetFirmwarePath()
        {
            return "firmware";
        }

        public string GetCommandPath()
        {
            return "";
        }

        public string GetLogPath()
        {
            return "LOG";
        }

        public string GetConfigPath()
        {
            return "";
        }

        public string GetDataPath()
        {
            return "DATA";
        }

        public DeviceInfo[] ListDevices()
        {
            byte[] listing = Send(_settings.BaseUrl + "devices/", "GET", null);
            if (listing == null)
            {
                return new DeviceInfo[0];
            }
            return JArray.Parse(Encoding.UTF8.GetString(listing)).Select(t => new DeviceInfo(((string)t).TrimEnd('/'))).ToArray();
        }

        public void Dispose()
        {
            _clientCertificate?.Dispose();
            _clientCertificate = null;
            SetConnected(false, null, null);
        }
    }
}
