/*
 * Frames, encrypts and decrypts device content, choosing one of the registered ICryptoImpl
 * factories by firmware revision when encrypting, or by the version digit stored after the
 * "IJI-CRY" signature when decrypting. Decryption first tries a key derived from the device ID
 * alone. If that fails, it falls back to a SHA-256 key built from the implementation's salt, the
 * device ID and a password, which comes from DevicePasswordManager memory or from prompting the
 * user. All members are static and share only the read-only CryptoImpls table, whose order links
 * firmware revisions, version numbers and implementations.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security;

namespace com.zalrenex.Encryption
{
    /// <summary>
    /// Contains methods to encrypt and decrypt files.
    /// </summary>
    public class Crypto
    {
        /// <summary>
        /// Base signature of encryption used at the begining of encrypted content. A version number will follow.
        /// </summary>
        public static readonly string BaseEncryptionSignature = "IJI-CRY";

        /// <summary>
        /// Seven UTF-8 bytes, compared byte by byte in ContainsEncryptionSignature;
        /// GetEncryptionVersion depends on this length because it reads the version from index 7.
        /// </summary>
        private static readonly byte[] BaseEncryptionSignatureBytes = Encoding.UTF8.GetBytes(BaseEncryptionSignature);

        /// <summary>
        /// Each entry pairs the lowest firmware revision an implementation handles with a factory
        /// that creates it. An entry's position is its version number for GetCryptoImplByVersion,
        /// and GetCryptoImplByFirmwareRevision walks the entries backwards, so entries are expected
        /// in rising revision order. Adding one out of order would change which implementation a
        /// revision selects and which version number an implementation gets.
        /// </summary>
        private static readonly Dictionary<decimal, Func<ICryptoImpl>> CryptoImpls = new Dictionary<decimal, Func<ICryptoImpl>>()
        {
            { CryptoImpl0.MinFirmwareRevision, () => CryptoImpl0.Init() }
        };

        /// <summary>
        /// Maps firmware revisions from 22.08 up to 23 onto the first crypto implementation.
        /// </summary>
        /// <param name="firmwareRevision">The firmware revision to check.</param>
        /// <returns>
        /// The corrected firmware revision to use for encryption.
        /// </returns>
        private static decimal GetCorrectFirmwareRevision(decimal firmwareRevision)
        {
            // Example: 22.08 and 22.95 both become CryptoImpl0.MinFirmwareRevision, while 21.99
            // and 23 come back unchanged, so every revision in this range selects the first
            // implementation.
            if (firmwareRevision >= 22.08m && firmwareRevision < 23m)
            {
                return CryptoImpl0.MinFirmwareRevision;
            }
            return firmwareRevision;
        }

        /// <summary>
        /// Gets the crypto implementation that is compatible with the given firmware revision.
        /// </summary>
        /// <param name="firmwareRevision">The firmware revision.</param>
        /// <returns>The crypto implementation compatible with the firmware.</returns>
        public static ICryptoImpl GetCryptoImplByFirmwareRevision(decimal firmwareRevision)
        {
            // Reverse yields the last-registered entry first, so the first key not above the
            // corrected revision is the newest implementation the firmware supports; a revision
            // below every key falls through to null.
            foreach (var cryptoImplMapping in CryptoImpls.Reverse())
            {
                if (GetCorrectFirmwareRevision(firmwareRevision) >= cryptoImplMapping.Key)
                {
                    return cryptoImplMapping.Value();
                }
            }
            return null;
        }

        /// <summary>
        /// Instanciates a crypto implementation given its version number in the CryptoImpls array.
        /// </summary>
        /// <param name="version">The crypto implementation's version.</param>
        /// <returns>The crypto implementation instance.</returns>
        public static ICryptoImpl GetCryptoImplByVersion(int version)
        {
            try
            {
                // ElementAt treats version as an index into the factory table; a negative or
                // too-large version throws ArgumentOutOfRangeException, which the catch turns into
                // a logged error and null.
                var cryptoImplInstanciator = CryptoImpls.Values.ElementAt(version);
                if (cryptoImplInstanciator != null)
                {
                    return cryptoImplInstanciator();
                }
                return null;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Can get crypto version {0} : {1}\n{2}", version, ex, ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Check the given firmware revision to know if encryption is supported for it.
        /// </summary>
        /// <param name="firmwareRevision">The firmware revision to check.</param>
        /// <returns>True if encryption is supported for the given firmware revision.</returns>
        public static bool IsSupportedFirmware(decimal firmwareRevision)
        {
            try
            {
                // An empty table makes First throw, which the catch reports as unsupported.
                decimal firstMappingFirmware = CryptoImpls.Keys.First();
                // Only the lowest registered revision matters, because any corrected revision at
                // or above it is served by some entry in GetCryptoImplByFirmwareRevision.
                return GetCorrectFirmwareRevision(firmwareRevision) >= firstMappingFirmware;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Encrypt the given content with the given key.
        /// </summary>
        /// <param name="content">Content to encrypt.</param>
        /// <param name="key">Key to use for encrypting the content.</param>
        /// <param name="firmwareRevision">The firmware revision for the encryption.</param>
        /// <param name="nonce">The nonce for the encryption (must be the size of ICryptoImpl.GetNonceSize()).</param>
        /// <returns>The encrypted content.</returns>
        public static byte[] Encrypt(byte[] content, byte[] key, decimal firmwareRevision, byte[] nonce)
        {
            // A null implementation means the firmware is below every registered revision, and the
            // method returns null without generating a nonce.
            ICryptoImpl cryptoImpl = GetCryptoImplByFirmwareRevision(firmwareRevision);

            if (cryptoImpl != null)
            {
                byte[] encryptedContent;
                try
                {
                    // A caller that passes no nonce gets a fresh random one of the size the
                    // implementation asks for; a caller-supplied nonce is passed through as given.
                    if (nonce == null)
                    {
                        nonce = GenerateNonce(cryptoImpl.GetNonceSize());
                    }
                    encryptedContent = cryptoImpl.Encrypt(content, key, nonce);
                }
                catch (Exception ex)
                {
                    // Any failure inside the implementation is logged and reported only as null,
                    // the same result as unsupported firmware.
                    Trace.TraceError("Error hapenned on encryption : {0}\n{1}", ex, ex.StackTrace);
                    encryptedContent = null;
                }
                return encryptedContent;
            }

            return null;
        }

        /// <summary>
        /// Encrypt the given content with the given key.
        /// </summary>
        /// <param name="content">Content to encrypt.</param>
        /// <param name="encryptionParameters">Data containing the encryption parameters.</param>
        /// <returns>The encrypted content.</returns>
        public static byte[] Encrypt(byte[] content, EncryptionParameters encryptionParameters)
        {
            // encryptionParameters must not be null; its Key, FirmwareRevision and Nonce are
            // forwarded, and a null Nonce is replaced by a generated one.
            return Encrypt(content, encryptionParameters.Key, encryptionParameters.FirmwareRevision, encryptionParameters.Nonce);
        }

        /// <summary>
        /// Checks if content has a password encryption.
        /// </summary>
        /// <param name="content">Content to check.</param>
        /// <param name="deviceId">The device ID used to create encryption key.</param>
        /// <returns>True if the content uses a password encryption.</returns>
        public static bool ContentHasPasswordEncryption(byte[] content, string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                return false;
            }

            // Content without the signature and a readable version digit is treated as not
            // encrypted, not as password protected.
            int? encryptionVersion = GetEncryptionVersion(content);
            if (!encryptionVersion.HasValue)
            {
                return false;
            }

            byte[] key = CreateKey(deviceId);

            // Password protection is inferred from failure: if the key derived from the device ID
            // alone cannot decrypt signed content, for whatever reason, the content is taken to
            // need a password.
            byte[] decryptedContent = Decrypt(content, key);
            return decryptedContent == null;
        }

        /// <summary>
        /// Generates the key to use with the password manager for storing encrypted file's password.
        /// </summary>
        /// <param name="deviceId">The device ID on which the file is encrypted.</param>
        /// <param name="filePath">The file path to use.</param>
        /// <returns>The key for the password manager.</returns>
        public static string GetPasswordManagerKey(string deviceId, string filePath)
        {
            if (string.IsNullOrWhiteSpace(deviceId) || string.IsNullOrWhiteSpace(filePath))
            {
                return null;
            }

            try
            {
                // Only the file name part is used, so files with the same name in different
                // folders share one stored password. A path ending in a separator yields an empty
                // name and null. Example: device "D1" and path "logs/run.bin" give "D1 - run.bin".
                string fileName = Path.GetFileName(filePath);
                if (fileName != string.Empty)
                {
                    return deviceId + " - " + fileName;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error hapenned when trying to generate password manager key : {0}\n{1}", ex, ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Decrypts the given content.
        /// </summary>
        /// <param name="content">Content to decrypt. Must start with IJI-CRY signature.</param>
        /// <param name="deviceId">The device ID on which the encrypted file was created. Must not be null.</param>
        /// <param name="filePath">The path of the file to decrypt.</param>
        /// <param name="passwordRequestType">Optional : the request type to use with the password requester if needed.</param>
        /// <returns>
        /// The decrypted content. Null if encrypted content is not recognized or cannot use the previous used password or is cancelled by the user.
        /// </returns>
        public static byte[] Decrypt(byte[] content, string deviceId, string filePath, RequestType passwordRequestType = RequestType.Connection)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                Trace.TraceWarning("Can't do decryption without deviceId");
                return null;
            }

            if (content == null || content.Length == 0)
            {
                Trace.TraceWarning("Can't do decryption without content to decrypt");
                return null;
            }

            // Unsigned content is rejected before any key is built or any password is requested.
            int? encryptionVersion = GetEncryptionVersion(content);
            if (!encryptionVersion.HasValue)
            {
                return null;
            }

            // The device-ID key is tried first so that content encrypted without a password never
            // triggers a prompt.
            byte[] key = CreateKey(deviceId);
            byte[] decryptedContent = Decrypt(content, key);

            /* If decryption failed, try to decrypt with a password */
            if (decryptedContent == null)
            {
                // The salt comes from the implementation named by the content's version digit, so
                // the password key matches the scheme the content was written with.
                ICryptoImpl passwordCryptoImpl = GetCryptoImplByVersion(encryptionVersion.Value);
                if (passwordCryptoImpl == null)
                {
                    return null;
                }
                string salt = passwordCryptoImpl.GetSalt();

                // Passwords are stored under a per-file key when the path has a file name. Without
                // one, the device ID itself is the storage key, which also keeps the success
                // branch below from storing the password twice.
                string encryptionKey = GetPasswordManagerKey(deviceId, filePath);

                string password = null;
                if (encryptionKey != null)
                {
                    password = DevicePasswordManager.TryGetPasswordFromMemory(encryptionKey);
                }
                else
                {
                    encryptionKey = deviceId;
                }

                // A password remembered for the file wins. Otherwise one remembered for the whole
                // device is tried, since the success branch stores a device-wide copy.
                if (password == null)
                {
                    password = DevicePasswordManager.TryGetPasswordFromMemory(deviceId);
                }

                bool askForReset = false;

                // A remembered password costs one extra pass, so the user always gets up to four
                // prompts. For example, with a stored but wrong password, pass 0 tests it and
                // passes 1 to 4 prompt.
                int passwordTriesCount = (password == null) ? 4 : 5;
                for (int currentPasswordTry = 0; currentPasswordTry < passwordTriesCount; ++currentPasswordTry)
                {
                    try
                    {
                        if (password == null)
                        {
                            // After the first prompt, askForReset stays true, and the request type
                            // alternates on every prompt, e.g. Connection, SdCard, Connection,
                            // SdCard when the caller keeps the default.
                            password = DevicePasswordManager.GetPassword(encryptionKey, askForReset, passwordRequestType);
                            askForReset = true;
                            passwordRequestType = (passwordRequestType == RequestType.Connection) ? RequestType.SdCard : RequestType.Connection;

                            // A null from GetPassword ends the attempts at once, leaving
                            // decryptedContent null.
                            if (password == null)
                            {
                                break;
                            }
                        }

                        if (password.Length > 0)
                        {
                            key = CreateKey(deviceId, salt, password);
                            decryptedContent = Decrypt(content, key);

                            if (decryptedContent == null)
                            {
                                // A wrong password is forgotten under encryptionKey and cleared so
                                // the next pass prompts again.
                                password = null;
                                DevicePasswordManager.RemovePassword(encryptionKey);
                                continue;
                            }
                            else
                            {
                                /* Store password for the device too if key is different */
                                if (encryptionKey != deviceId)
                                {
                                    // On success with a per-file key, the password is saved for
                                    // that file with the remember flag the manager already holds.
                                    // It is also saved for the device when the device has none
                                    // yet, so other files of that device find it in the device-ID
                                    // lookup above.
                                    bool remember = DevicePasswordManager.IsRemembered(encryptionKey);
                                    DevicePasswordManager.SetPassword(encryptionKey, password, remember);
                                    if (!DevicePasswordManager.IsPasswordSet(deviceId))
                                    {
                                        DevicePasswordManager.SetPassword(deviceId, password, remember);
                                    }
                                }
                            }
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An InvalidOperationException ends the attempts without logging, and any
                        // other exception is logged first. Either way the method returns whatever
                        // decryptedContent holds at that point.
                        if (ex is InvalidOperationException)
                        {
                            break;
                        }
                        Trace.TraceError("Error hapenned using decryption with key : {0}\n{1}", ex, ex.StackTrace);
                        break;
                    }
                }
            }

            return decryptedContent;
        }

        /// <summary>
        /// Decrypts the given content.
        /// </summary>
        /// <param name="content">Content to decrypt. Must start with IJI-CRY signature.</param>
        /// <param name="key">Key to use for decrypting the content.</param>
        /// <returns>The decrypted content. Null if encrypted content is not recognized or if an error occurred.</returns>
        public static byte[] Decrypt(byte[] content, byte[] key)
        {
            // Null or unsigned content, an unknown version digit and any exception from the
            // implementation all collapse into null, which the callers above treat as a wrong key.
            int? encryptionVersion = GetEncryptionVersion(content);
            if (encryptionVersion.HasValue)
            {
                ICryptoImpl cryptoImpl = GetCryptoImplByVersion(encryptionVersion.Value);
                if (cryptoImpl != null)
                {
                    try
                    {
                        return cryptoImpl.Decrypt(content, key);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the encryption version of the given content by parsing the signature.
        /// </summary>
        /// <param name="content">Content to parse for the version.</param>
        /// <returns>The encrypition version.</returns>
        private static int? GetEncryptionVersion(byte[] content)
        {
            if (!ContainsEncryptionSignature(content))
            {
                return null;
            }
            try
            {
                // The version is the single character after the seven signature bytes, so only
                // versions 0 to 9 can be read. For example "IJI-CRY3..." gives 3, and a non-digit
                // byte there gives null through the catch.
                return int.Parse(((char)content[7]).ToString());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Checks if the given content contains a visible encryption signature.
        /// This can be used to know if a file is encrypted just by looking the begining of the content.
        /// </summary>
        /// <param name="content">The content to check.</param>
        /// <returns>True if content contains the encryption signature.</returns>
        public static bool ContainsEncryptionSignature(byte[] content)
        {
            if (content == null)
            {
                return false;
            }

            // At least one byte must follow the signature, so GetEncryptionVersion can always read
            // index 7 once this returns true.
            if (content.Length < BaseEncryptionSignatureBytes.Length + 1)
            {
                return false;
            }

            for (int i = 0; i < BaseEncryptionSignatureBytes.Length; ++i)
            {
                if (content[i] != BaseEncryptionSignatureBytes[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the encryption signature with the given version added.
        /// </summary>
        /// <param name="version">The version of the encryption.</param>
        /// <returns>The encryption signature containing version.</returns>
        public static byte[] GetEncryptionSignature(int version)
        {
            // Example: version 2 gives the UTF-8 bytes of "IJI-CRY2". A version of 10 or more
            // writes several digits, of which GetEncryptionVersion reads only the first.
            return Encoding.UTF8.GetBytes(string.Format("{0}{1}", BaseEncryptionSignature, version));
        }

        /// <summary>
        /// Generates a nonce binary array.
        /// </summary>
        /// <param name="nonceSize">Size of the nonce to generate in bytes.</param>
        /// <returns>The nonce of the specified size.</returns>
        public static byte[] GenerateNonce(int nonceSize)
        {
            // Bytes come from the system cryptographic random generator. A size of 0 gives an
            // empty array, and a negative size makes the array allocation throw OverflowException.
            using (RNGCryptoServiceProvider rngProvider = new RNGCryptoServiceProvider())
            {
                byte[] nonce = new byte[nonceSize];
                rngProvider.GetBytes(nonce);
                return nonce;
            }
        }

        /// <summary>
        /// Computes the SHA256 of the given content.
        /// </summary>
        /// <param name="content">Buffer to hash.</param>
        /// <returns>SHA256 of given content.</returns>
        public static byte[] ComputeSHA256(byte[] content)
        {
            // Null or empty input yields null instead of the hash of an empty buffer, so callers
            // must handle a null key; any other input gives 32 bytes.
            if (content == null || content.Length == 0)
            {
                return null;
            }

            using (SHA256 shaProvider = SHA256.Create())
            {
                return shaProvider.ComputeHash(content);
            }
        }

        /// <summary>
        /// Computes the SHA256 of the given string.
        /// </summary>
        /// <param name="str">String to hash.</param>
        /// <returns>SHA256 of given string.</returns>
        public static byte[] ComputeSHA256(string str)
        {
            // Whitespace-only strings also give null; other text is hashed as its UTF-8 bytes.
            if (string.IsNullOrWhiteSpace(str))
            {
                return null;
            }

            using (SHA256 shaProvider = SHA256.Create())
            {
                return shaProvider.ComputeHash(Encoding.UTF8.GetBytes(str));
            }
        }

        /// <summary>
        /// Gets the encryption key from the given device id.
        /// </summary>
        /// <param name="deviceID">The device id to decode.</param>
        /// <returns>The device id's encryption key. Null if deviceID is not valid.</returns>
        private static string GetKeyFromDeviceID(string deviceID)
        {
            // The ID must have at least 16 characters with a '-' at index 7; anything else yields
            // null, which CreateKey passes on.
            if (string.IsNullOrWhiteSpace(deviceID) || deviceID.Length < 16 || deviceID[7] != '-')
            {
                return null;
            }
            try
            {
                // The sum is the character code at index 2 plus the two-digit numbers at 3-4 and
                // 5-6; the shift keeps only its low 8 bits in the top byte, and the number after
                // the first '-' is then added. Example: "XYC0102-000000012" gives 67 + 1 + 2 = 70,
                // 70 << 24 = 1174405120, plus 12 = 1174405132.
                int keyPart1 = deviceID[2] + int.Parse(deviceID.Substring(3, 2)) + int.Parse(deviceID.Substring(5, 2));
                keyPart1 <<= 24;
                keyPart1 += int.Parse(deviceID.Split('-')[1]);
                return keyPart1.ToString();
            }
            catch (Exception ex)
            {
                // Non-numeric parts make int.Parse throw; the error is logged and the ID is
                // treated as invalid.
                Trace.TraceError("Error hapenned when trying to resolve key from given device id ({0}) : {1}\n{2}", deviceID, ex, ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Create a custom encryption key from the given parameters.
        /// </summary>
        /// <param name="deviceID">The device id.</param>
        /// <param name="salt">The salt parameter.</param>
        /// <param name="password">The password.</param>
        /// <returns>The encryption key, null if one parameter is null.</returns>
        public static byte[] CreateKey(string deviceID, string salt, string password)
        {
            if (string.IsNullOrWhiteSpace(deviceID) || string.IsNullOrWhiteSpace(salt) || string.IsNullOrWhiteSpace(password))
            {
                return null;
            }
            // The order salt, device ID, password is part of the key format: e.g. salt "s", device
            // "D" and password "p" hash the text "sDp". Changing the order would stop existing
            // password-encrypted content from decrypting.
            return ComputeSHA256(salt + deviceID + password);
        }

        /// <summary>
        /// Gets the encryption key from the given device id.
        /// </summary>
        /// <param name="deviceID">The device id to use to create the key.</param>
        /// <returns>The created encryption key. Null if deviceID is not valid.</returns>
        public static byte[] CreateKey(string deviceID)
        {
            string keyStr = GetKeyFromDeviceID(deviceID);
            if (keyStr == null)
            {
                return null;
            }
            // The key is the UTF-8 bytes of the decimal text, so its length varies with the
            // number, e.g. ten bytes for "1174405132", unlike the 32-byte password key.
            return Encoding.UTF8.GetBytes(keyStr);
        }
    }
}
