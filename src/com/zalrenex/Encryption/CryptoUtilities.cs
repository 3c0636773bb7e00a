using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Newtonsoft.Json.Linq;
using com.zalrenex.welrilio.model;

namespace com.zalrenex.Encryption
{
    /// <summary>
    /// Encryption of the device files that hold secrets, and the metadata file (/epmf.ijsz) that
    /// tells for each encrypted file its alias, firmware revision and nonce. The metadata file is a
    /// compressed JSON object { "files": [ { "name", "alias", "fw", "nonce" (base64) } ] }, itself
    /// encrypted with the device key. The key is never written: it comes from the device id, or from
    /// the device password when the device is password protected.
    /// </summary>
    public static class CryptoUtilities
    {
        public const string MetadataFileName = "/epmf.ijsz";
        public const string CryptoTestFileName = "/crypto.tst";

        /// <summary>
        /// ini keys whose value is a secret; a file holding one of them is encrypted
        /// </summary>
        private static readonly string[] SecretKeys = { "password", "passwd", "pwd", "apikey", "secret" };

        /// <summary>
        /// True for a file whose content is already encrypted, or holds a "key=value" line whose key
        /// names a secret (password, pwd, apikey...). The metadata file itself is never in this set.
        /// </summary>
        public static bool FileNeedsEncryption(MemoryFile file)
        {
            if (file == null || file.getContent() == null || file.getFileNameOnly() == "epmf.ijsz")
            {
                return false;
            }
            if (Crypto.ContainsEncryptionSignature(file.getContent()))
            {
                return true;
            }
            string text = StringUtilities.bytes2String(file.getContent());
            foreach (string line in text.Split('\n'))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    string key = line.Substring(0, eq).Trim().ToLowerInvariant();
                    foreach (string secret in SecretKeys)
                    {
                        if (key.Contains(secret))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Key of the device: made from its password when it is password protected and the password
        /// is known (asked if needed), else from its id. Null when the device has no valid id.
        /// </summary>
        public static byte[] GetDeviceKey(IJIDevice device)
        {
            string deviceId = device.getDeviceId();
            if (device.getDeviceState() != null && device.getDeviceState().IsPasswordProtected)
            {
                ICryptoImpl impl = Crypto.GetCryptoImplByFirmwareRevision(device.getDeviceState().FirmwareRevision);
                string password = DevicePasswordManager.TryGetPasswordFromMemory(deviceId);
                if (password == null)
                {
                    password = DevicePasswordManager.GetPassword(deviceId, false);
                }
                if (impl != null && !string.IsNullOrEmpty(password))
                {
                    return Crypto.CreateKey(deviceId, impl.GetSalt(), password);
                }
            }
            return Crypto.CreateKey(deviceId);
        }

        /// <summary>
        /// Returns the files as they must be written: files that need encryption get encrypted
        /// content (a file loaded encrypted keeps its nonce, so unchanged content gives the same
        /// bytes). With forDevice the metadata file is added when a file was encrypted, for the
        /// device to keep beside them. Devices that do not support encryption get the files as given.
        /// </summary>
        public static MemoryFile[] GetFilesToWrite(MemoryFile[] files, IJIDevice device, bool forDevice = false)
        {
            if (files == null || device == null || device.getDeviceState() == null || !device.getDeviceState().SupportsCrypto)
            {
                return files;
            }
            List<MemoryFile> outFiles = new List<MemoryFile>();
            JArray entries = new JArray();
            byte[] key = null;
            decimal firmwareRevision = device.getDeviceState().FirmwareRevision;
            foreach (MemoryFile file in files)
            {
                if (file == null || !FileNeedsEncryption(file) || Crypto.ContainsEncryptionSignature(file.getContent()))
                {
                    outFiles.Add(file);
                    continue;
                }
                if (key == null)
                {
                    key = GetDeviceKey(device);
                    if (key == null)
                    {
                        Trace.TraceError("No encryption key for device " + device.getDeviceId());
                        return files;
                    }
                }
                EncryptionParameters loaded;
                byte[] nonce = null;
                if (device.getLoadedFilesEncryptionParameters().TryGetValue(file.getAbsoluteName().ToLowerInvariant(), out loaded))
                {
                    nonce = loaded.Nonce;
                }
                ICryptoImpl impl = Crypto.GetCryptoImplByFirmwareRevision(firmwareRevision);
                if (nonce == null || impl == null || nonce.Length != impl.GetNonceSize())
                {
                    nonce = Crypto.GenerateNonce(impl == null ? 0 : impl.GetNonceSize());
                }
                byte[] encrypted = Crypto.Encrypt(file.getContent(), key, firmwareRevision, nonce);
                if (encrypted == null)
                {
                    outFiles.Add(file);
                    continue;
                }
                outFiles.Add(new MemoryFile(file, encrypted, true));
                JObject entry = new JObject();
                entry["name"] = file.getAbsoluteName();
                entry["alias"] = file.getAliasName();
                entry["fw"] = firmwareRevision.ToString(CultureInfo.InvariantCulture);
                entry["nonce"] = Convert.ToBase64String(nonce);
                entries.Add(entry);
            }
            if (forDevice && entries.Count > 0)
            {
                JObject metadata = new JObject();
                metadata["files"] = entries;
                byte[] content = Crypto.Encrypt(JsonUtilities.compressJson(metadata), key, firmwareRevision, null);
                if (content != null)
                {
                    outFiles.RemoveAll(f => f != null && f.getFileNameOnly() == "epmf.ijsz");
                    outFiles.Add(new MemoryFile(MetadataFileName, content));
                }
            }
            return outFiles.ToArray();
        }

        /// <summary>
        /// A small file encrypted with the device key: decrypting it on the device, or here, tells
        /// whether the password in use is the right one.
        /// </summary>
        public static MemoryFile CreateCryptoTestFile(IJIDevice device)
        {
            byte[] key = GetDeviceKey(device);
            byte[] content = Crypto.Encrypt(Encoding.UTF8.GetBytes(device.getDeviceId() ?? ""), key, device.getDeviceState().FirmwareRevision, null);
            return new MemoryFile(CryptoTestFileName, content);
        }

        /// <summary>
        /// Reads the metadata file into parameters, one per file name (lower case absolute name), with
        /// the device key; the dictionary is created if null and filled.
        /// </summary>
        public static void ParseAllEncryptionParametersFromMetadataFile(MemoryFile metadataFile, IJIDevice device, ref Dictionary<string, EncryptionParameters> parameters)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, EncryptionParameters>();
            }
            if (metadataFile == null)
            {
                return;
            }
            byte[] content = metadataFile.getContent();
            if (content == null && metadataFile.IsEncrypted)
            {
                metadataFile.loadEncryptedContent(device.getDeviceId());
                content = metadataFile.getContent();
            }
            if (content == null)
            {
                return;
            }
            JObject json;
            try
            {
                json = JsonUtilities.decompressJson(content);
            }
            catch
            {
                try
                {
                    json = JObject.Parse(StringUtilities.bytes2String(content));
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Can't read encryption metadata: " + ex.Message);
                    return;
                }
            }
            JArray files = json == null ? null : json["files"] as JArray;
            if (files == null)
            {
                return;
            }
            byte[] key = GetDeviceKey(device);
            foreach (JToken entry in files)
            {
                string name = (string)entry["name"];
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                EncryptionParameters ep = new EncryptionParameters();
                ep.AliasName = (string)entry["alias"];
                ep.FirmwareRevision = decimal.Parse((string)entry["fw"] ?? "0", CultureInfo.InvariantCulture);
                ep.Nonce = entry["nonce"] == null ? null : Convert.FromBase64String((string)entry["nonce"]);
                ep.Key = key;
                parameters[name.ToLowerInvariant()] = ep;
            }
        }
    }
}
