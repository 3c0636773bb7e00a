using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace com.zalrenex.Encryption
{
    /// <summary>
    /// First crypto implementation (version 0): signature "IJI-CRY0", the 16 byte nonce, the content
    /// encrypted by AES-256-CBC (PKCS7) with the nonce as IV, then an HMAC-SHA256 of all that before.
    /// The AES and HMAC keys are derived from the given key by HMAC-SHA256 of "enc" and "mac", so a
    /// key of any length can be used.
    /// </summary>
    public class CryptoImpl0 : ICryptoImpl
    {
        public static readonly decimal MinFirmwareRevision = 23m;

        private const int Version = 0;
        private const int NonceSize = 16;
        private const int TagSize = 32;
        private const string Salt = "IJI-CRY0-SALT";

        public static CryptoImpl0 Init()
        {
            return new CryptoImpl0();
        }

        public int GetNonceSize()
        {
            return NonceSize;
        }

        public string GetSalt()
        {
            return Salt;
        }

        private static byte[] DeriveKey(byte[] key, string use)
        {
            using (HMACSHA256 hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(Encoding.ASCII.GetBytes(use));
            }
        }

        private static byte[] ComputeTag(byte[] key, byte[] data, int length)
        {
            using (HMACSHA256 hmac = new HMACSHA256(DeriveKey(key, "mac")))
            {
                return hmac.ComputeHash(data, 0, length);
            }
        }

        private static Aes CreateAes(byte[] key, byte[] nonce)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = DeriveKey(key, "enc");
            aes.IV = nonce;
            return aes;
        }

        public byte[] Encrypt(byte[] content, byte[] key, byte[] nonce)
        {
            if (nonce == null || nonce.Length != NonceSize)
            {
                throw new ArgumentException("nonce must be " + NonceSize + " bytes");
            }
            byte[] signature = Crypto.GetEncryptionSignature(Version);
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(signature, 0, signature.Length);
                ms.Write(nonce, 0, nonce.Length);
                using (Aes aes = CreateAes(key, nonce))
                using (ICryptoTransform enc = aes.CreateEncryptor())
                {
                    byte[] cipher = enc.TransformFinalBlock(content ?? new byte[0], 0, content == null ? 0 : content.Length);
                    ms.Write(cipher, 0, cipher.Length);
                }
                byte[] tag = ComputeTag(key, ms.GetBuffer(), (int)ms.Length);
                ms.Write(tag, 0, tag.Length);
                return ms.ToArray();
            }
        }

        public byte[] Decrypt(byte[] content, byte[] key)
        {
            int header = Crypto.GetEncryptionSignature(Version).Length;
            if (content == null || content.Length < header + NonceSize + TagSize)
            {
                throw new CryptographicException("content too short");
            }
            int tagStart = content.Length - TagSize;
            byte[] tag = ComputeTag(key, content, tagStart);
            int diff = 0;
            for (int i = 0; i < TagSize; i++)
            {
                diff |= tag[i] ^ content[tagStart + i];
            }
            if (diff != 0)
            {
                throw new CryptographicException("bad key or altered content");
            }
            byte[] nonce = new byte[NonceSize];
            Array.Copy(content, header, nonce, 0, NonceSize);
            using (Aes aes = CreateAes(key, nonce))
            using (ICryptoTransform dec = aes.CreateDecryptor())
            {
                return dec.TransformFinalBlock(content, header + NonceSize, tagStart - header - NonceSize);
            }
        }
    }
}
