/*
 * Holds one retrieved file's name, bytes and origin, and keeps an on-disk cache of such files
 * keyed by name and CRC32. The constructors run setOrigin before setContent, so a content with the
 * encryption signature is decrypted with the device ID and cfg parsed from the origin, and the raw
 * bytes are kept beside the plaintext. saveToCache writes the raw (encrypted when present) bytes
 * under getCacheFilePath, and fromCache or retrieveFromCache reads them back through the same
 * constructor path. ContentEquals prefers CRC32 comparison over a byte-by-byte comparison when a
 * CRC was supplied.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using System.Resources;

namespace com.zalrenex
{
    public class MemoryFile : IComparable<MemoryFile>
    {
        /// <summary>
        /// Computed on first use from the application data path; a caller may assign it beforehand
        /// to redirect every cache path.
        /// </summary>
        public static string CACHE_DIRECTORY;

        public static string getCacheDirectory(string device)
        {
            if (CACHE_DIRECTORY == null)
            {
                CACHE_DIRECTORY = Path.Combine(LocalDirectory.getApplicationDataPath(), "SavedSensors");
            }
            // Example: device "D1" gives CACHE_DIRECTORY\D1\cache.
            return Path.Combine(Path.Combine(CACHE_DIRECTORY, device), "cache");
        }

        public static string getCacheFilePath(string name, string device, uint crc32)
        {
            try
            {
                string simpleName = Path.GetFileName(name);
                if (string.IsNullOrEmpty(simpleName)) return null;

                string cacheBase = getCacheDirectory(device);

                string cName = simpleName;

                // Example: "/x/a_0001.bin" with crc32 77 becomes "_0001.bin.77", so the 'a' and
                // 'm' variants of a name share one cache entry. A one-character name starting with
                // 'a' or 'm' throws on simpleName[1]; the catch below logs it and returns null.
                if (simpleName[0] == 'a' || simpleName[0] == 'm')
                { // remove file type from name
                    if (simpleName[1] == '_' && simpleName.EndsWith(".bin"))
                    {
                        cName = simpleName.Substring(1); // remove file type letter
                       
                    }
                }

                return Path.Combine(cacheBase, cName + "." + crc32.ToString()); // concat with crc32
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Error getCacheFilePath  : {0}\n{1}", e, e.StackTrace);
            }
            return null;
        }

        public static MemoryFile fromCache(string name, string device, uint crc32, int size)
        {
            string cacheFilePath = getCacheFilePath(name, device, crc32);
            if (cacheFilePath != null && File.Exists(cacheFilePath))
            {
                var cacheFileInfo = new FileInfo(cacheFilePath);
                // A negative size skips the length check; retrieveFromCache passes -1.
                if (size < 0 || cacheFileInfo.Length == size)
                {
                    // The origin Origin.Cache + device is stored unchanged by setOrigin, so
                    // getDeviceIDFromOrigin later strips the prefix and returns the device for
                    // decryption.
                    return new MemoryFile(name, File.ReadAllBytes(cacheFilePath), Origin.Cache + device,null,null,cacheFilePath);
                }
            }
            return null;
        }

        public static class Origin
        {
            public static readonly string Cache = "_CACHE_";
            public static readonly string Zip = "_ZIP_";
            public static readonly string Config = "_CFG_";
            public static readonly string Ftp = "_FTP_";

            public static bool IsAnOrign(string str)
            {
                // True only for an exact bare constant; a prefixed value such as Origin.Cache +
                // device returns false.
                return Cache.Equals(str) || Zip.Equals(str) || Config.Equals(str) || Ftp.Equals(str);
            }
        }

        public static bool ContentEquals(MemoryFile f1, MemoryFile f2)
        {
            // null checks
            if ((f1 == null) != (f2 == null)) return false;
            if (f1 == null) return true; // since the same => both are null

            // When f2 has encryption parameters and its own CRC, f1's plaintext is encrypted with
            // them and hashed to match f2's CRC of encrypted bytes. If encryption returns null, or
            // only f1 has a CRC, control falls through to the byte comparison below.
            if (f1.hasRetrievedCRC32() || f2.hasRetrievedCRC32())
            { // do crc32 only if we already have crc32 retrieved in the memory file => don't calc crc32 if not necessary!
                if (f2.getEncryptionParameters() != null)
                {
                    if (f2.hasRetrievedCRC32())
                    {
                        var encoded = Encryption.Crypto.Encrypt(f1.getContent(), f2.getEncryptionParameters());
                        if (encoded != null) return ByteUtilities.CRC32_Calc(encoded) == f2.getCRC32();
                    }
                }
                else
                {
                    // getCRC32 hashes the content of whichever file has no stored CRC; the result
                    // is not stored, so it is recomputed on every call.
                    return f1.getCRC32() == f2.getCRC32();
                }
            }

            return !ByteUtilities.BytesAreDifferent(f1.getContent(), f2.getContent());
        }

        private string _name;
        private string _aliasName;
        private byte[] _content;
        private byte[] _encryptedContent;
        private Encryption.EncryptionParameters _encryptionParameters;
        private object _tag;
        private string _origin;
        private string _originCfg;
        private string _originType;
        private uint? _crc32;
        private DateTime? _retrievedAt;
        private DateTime? _originDate;
        private DateTime? _dateOnDevice;

        public bool IsEncrypted => _encryptedContent != null;

        /// <summary>
        /// Example: "dir/a.bin" becomes "/dir/a.bin"; a name already starting with '/' or '\' is
        /// returned as is.
        /// </summary>
        public string getAbsoluteName()
        {
            if (_name == null) return null;
            if (_name.IndexOf('/') == 0 || _name.IndexOf('\\') == 0)
            {
                return _name;
            }

            return "/"+_name;
        }

        public static string[] getPaths(MemoryFile[] files)
        {
            if (files == null)
            {
                return null;
            }
            string[] paths = new string[files.Length];
            for (int i = 0; i<files.Length; i++)
            {
                if (files[i] == null)
                {
                    // Null entries become empty strings so the result keeps the input's length and
                    // indexes.
                    paths[i] = "";
                } else
                {
                    paths[i] = files[i].getAbsoluteName();
                }
            }
            return paths;
        }

        public string getAliasName()
        {
            return _aliasName;
        }

        public string getFullName()
        {
            return _name;
        }

        public string getFileNameOnly()
        {
            return Path.GetFileName(_name);
        }

        public string getDirectory()
        {
            return Path.GetDirectoryName(_name);
        }

        public byte[] getContent()
        {
            return _content;
        }

        public void clearContent()
        {
            // Both arrays are dropped, so IsEncrypted turns false and loadEncryptedContent can no
            // longer restore the content.
            _content = null;
            _encryptedContent = null;
        }

        public byte[] getEncryptedContent()
        {
            return _encryptedContent;
        }

        private Encryption.EncryptionParameters getEncryptionParameters()
        {
            return _encryptionParameters;
        }

        public bool HasEncryptionParameters()
        {
            return _encryptionParameters != null;
        }

        public void SetEncryptionParameters(Encryption.EncryptionParameters encryptionParameters)
        {
            // Null always clears; a non-null value is taken only when none is set yet, so the
            // first one assigned wins.
            if (encryptionParameters == null)
            {
                _encryptionParameters = null;
            }
            else if (_encryptionParameters == null)
            {
                _encryptionParameters = encryptionParameters;
            }
        }

        public object getTag()
        {
            return _tag;
        }

        public void setTag(object value)
        {
            _tag = value;
        }

        public string getOrigin()
        {
            return _origin;
        }

        public string getDeviceIDFromOrigin()
        {
            // Example: Origin.Cache + "D1" yields "D1"; a bare constant or any other origin is
            // returned unchanged.
            if (_origin.StartsWith(Origin.Cache) && _origin != Origin.Cache)
            {
                return _origin.Replace(Origin.Cache, "");
            }
            if (_origin.StartsWith(Origin.Zip) && _origin != Origin.Zip)
            {
                return _origin.Replace(Origin.Zip, "");
            }
            if (_origin.StartsWith(Origin.Ftp) && _origin != Origin.Ftp)
            {
                return _origin.Replace(Origin.Ftp, "");
            }
            return _origin;
        }

        public DateTime? getRetrievedDate()
        {
            return _retrievedAt;
        }

        public DateTime? getOriginRetrievedDate()
        {
            return _originDate;
        }

        public DateTime? getDateOnDevice()
        {
            return _dateOnDevice;
        }

        public void setDateOnDevice(DateTime deviceFileDate)
        {
            _dateOnDevice = deviceFileDate;
        }

        private void setContent(byte[] content, bool ignoreEncryption = false, string deviceId = null)
        {
            // Signed content is decrypted only when the device ID is not a bare origin constant;
            // otherwise an error is traced and _content keeps its prior value. The raw bytes are
            // kept either way, so IsEncrypted becomes true.
            if (!ignoreEncryption && Encryption.Crypto.ContainsEncryptionSignature(content))
            {
                if (deviceId == null) deviceId = getDeviceIDFromOrigin();
                if (!Origin.IsAnOrign(deviceId))
                {
                    // The request type follows the origin type parsed in setOrigin, defaulting to
                    // Connection when none was recognized.
                    RequestType type = RequestType.Connection;
                    if (_originType == Origin.Ftp) type = RequestType.UnlockRemoteCfg;
                    else if (_originType == Origin.Config || _originType == Origin.Zip) type = RequestType.UnlockCfg;
                    _content = Encryption.Crypto.Decrypt(content, deviceId, _originCfg, type);
                }
                else
                {
                    Trace.TraceError("Can't decrypt file \"" + _name + "\" without key");
                }
                _encryptedContent = content;
            }
            else
            {
                _content = content;
            }
        }

        public void loadEncryptedContent(string deviceID, string originCfg = null)
        {
            // Acts only when the content is still undecrypted, letting a caller retry with a
            // device ID and cfg known later.
            if (IsEncrypted && _content == null)
            {
                if (originCfg != null)
                {
                    _originCfg = originCfg;
                }
                setContent(_encryptedContent, false, deviceID);
            }
        }

        public bool isCachedFile()
        {
            return _origin.StartsWith(Origin.Cache);
        }

        public bool saveToCache()
        {
            
            try
            {
                // Only origins with this prefix are cached; all others report false.
                if (!_origin.StartsWith("IJ")) return false;

                // Encrypted files are cached in their raw form, while the CRC in the path comes
                // from the decrypted content via getCRC32.
                byte[] content = IsEncrypted ? getEncryptedContent() : getContent();
                if (content == null || content.Length == 0) return false;
                string cacheFilePath = getCacheFilePath(_name, getOrigin(), getCRC32());
                if (cacheFilePath == null) return false;
                // An existing entry with the same name and CRC is taken as already saved and is
                // not rewritten.
                if (File.Exists(cacheFilePath)) return true;
                Directory.CreateDirectory(getCacheDirectory(getOrigin()));
                File.WriteAllBytes(cacheFilePath, content);
                return true;

            }
            catch (Exception e)
            {
                Trace.TraceWarning("Error saving to cache : {0}\n{1}", e, e.StackTrace);
            }
            return false;
        }

        public MemoryFile retrieveFromCache()
        {
            
            try
            {
                if (!_origin.StartsWith("IJ")) return null;

                return fromCache(_name, _origin, getCRC32(), -1);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Error retrieve from cache : {0}\n{1}", e, e.StackTrace);
            }
            return null;
        }

        public bool hasRetrievedCRC32()
        {
            return _crc32 != null;
        }

        // may be expensive if the file is large we once we calc crc32, we don't dismiss _content...
        public uint getCRC32()
        {
            byte[] octaveFileContent = getContent();
            try
            {
                // A CRC given at construction wins over the content; an empty or missing content
                // gives 0, the same value returned when hashing fails.
                if (_crc32 != null) return _crc32.Value;
                if (octaveFileContent == null || octaveFileContent.Length == 0)
                {
                    return 0;
                }
                ulong lValue = ByteUtilities.CRC32_Calc(octaveFileContent);

                return (uint)lValue;

            }
            catch (Exception e)
            {
                Trace.TraceWarning("Error Calc CRC32 : {0}\n{1}", e, e.StackTrace);
            }
            return 0;
        }

        public MemoryFile(string name, uint crc32) : this(name, crc32, null, null, null, null)
        {
        }

        public MemoryFile(string name, byte[] content) : this(name, content, null, null, null, null)
        {
        }

        public MemoryFile(string name, byte[] content, string origin) : this(name, content, origin, null, null, null)
        {
        }

        public MemoryFile(string name, byte[] content, object tag) : this(name, content, null, null, null, tag)
        {
        }

        public MemoryFile(string name, byte[] content, string origin, DateTime? retrievedDate, DateTime? originDate = null, object tag = null) : this(name, origin, retrievedDate, originDate, tag)
        {
            setContent(content);
        }

        public MemoryFile(string name, uint crc32, string origin, DateTime? retrievedDate, DateTime? originDate, object tag) : this(name, origin, retrievedDate, originDate, tag)
        {
            this._crc32 = crc32;
        }

        private void setOrigin(string origin)
        {
            string realOrigin = null;
            if (origin != null)
            {
                // A bare constant becomes the type; only Config and Ftp are also recognized as
                // prefixes, so a prefixed Cache or Zip origin keeps a null type and is stored
                // whole.
                if (Origin.IsAnOrign(origin))
                {
                    _originType = origin;
                }
                else if (origin.StartsWith(Origin.Config))
                {
                    _originType = Origin.Config;
                }
                else if (origin.StartsWith(Origin.Ftp))
                {
                    _originType = Origin.Ftp;
                }
                if (_originType != null && !Origin.IsAnOrign(origin))
                {
                    // Example: Origin.Config followed by 16 date characters and "X" gives
                    // _originCfg "X" and _origin the 16 characters; Origin.Config + "abc" gives
                    // _origin "abc" and no cfg.
                    var dateLength = 16; // date
                    if (origin.Length > (_originType.Length + dateLength))
                    {
                        _originCfg = origin.Substring(_originType.Length + dateLength);
                        realOrigin = origin.Substring(_originType.Length, dateLength);
                    }
                    else if (origin.Length > _originType.Length)
                    {
                        realOrigin = origin.Substring(_originType.Length);
                    }
                }
            }
            _origin = realOrigin != null ? realOrigin : origin;
        }

        protected MemoryFile(string name, string origin, DateTime? retrievedDate, DateTime? originDate, object tag)
        {
            _name = name;
            setOrigin(origin);
            _retrievedAt = retrievedDate;
            _originDate = originDate;
            _tag = tag;
        }

        public MemoryFile(string name, string aliasName, MemoryFile model) : this(name, model)
        {
            _aliasName = aliasName;
        }

        /// <summary>
        /// The content arrays are shared with the model, not cloned, and _encryptionParameters,
        /// _originType and _originCfg are not carried over.
        /// </summary>
        public MemoryFile(string name, MemoryFile model)
        {
            _name = name;
            _content = model._content;
            _encryptedContent = model._encryptedContent;
            _origin = model._origin;
            _retrievedAt = model._retrievedAt;
            _originDate = model._originDate;
            _dateOnDevice = model._dateOnDevice;
            _tag = model._tag;
            _crc32 = model._crc32;
            _aliasName = model._aliasName;
        }

        public MemoryFile(MemoryFile model, byte[] newContent, bool ignoreEncryption) : this(model._name, model)
        {
            // The model's CRC and encrypted bytes no longer describe the new content, so both are
            // reset; any decryption then uses RequestType.Connection with no cfg, because the copy
            // does not carry the origin type.
            _crc32 = null;
            _encryptedContent = null;
            setContent(newContent, ignoreEncryption);
        }

        public MemoryFile withName(string newName)
        {
            // Returns the same instance when the name is unchanged, so callers must not assume a
            // new object.
            if (_name == newName) return this;
            return new MemoryFile(newName, this);
        }

        public int CompareTo(MemoryFile other)
        {
            if (other == null)
            {
                // A null other sorts before this file; otherwise names compare by absolute form
                // with string.Compare's culture-sensitive ordering.
                return 1;
            }
            return string.Compare(getAbsoluteName(), other.getAbsoluteName());
        }

        public override string ToString()
        {
            // Example: "a.bin(512b)"; with no content the parentheses stay empty.
            return _name + "(" + (getContent() == null ? null : getContent().Length + "b") + ")";
        }
    }
}
