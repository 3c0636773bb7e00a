using System;
using System.Security.Cryptography;
using System.Text;

namespace com.zalrenex.binary
{
    /// <summary>
    /// XTEA block cipher (64-bit blocks, 32 rounds) on byte arrays. The 128-bit key is the MD5 of
    /// the key text. An encoded array is the 4-byte little-endian length of the clear content,
    /// then the content padded with zeros to whole blocks, each block encrypted.
    /// </summary>
    public class XteaEncryption
    {
        private const uint DELTA = 0x9E3779B9;
        private const int ROUNDS = 32;
        private readonly uint[] _key = new uint[4];

        public XteaEncryption() : this(string.Empty)
        {
        }

        public XteaEncryption(string key)
        {
            byte[] hash;
            using (MD5 md5 = MD5.Create())
                hash = md5.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
            for (int i = 0; i < 4; i++)
                _key[i] = BitConverter.ToUInt32(hash, i * 4);
        }

        public int BytesEncodedCount(int length)
        {
            return 4 + (length + 7) / 8 * 8;
        }

        /// <summary>
        /// Length of the clear content of an encoded array; 0 when it is too short to hold one.
        /// </summary>
        public int BytesDecodedCount(byte[] encoded)
        {
            if (encoded == null || encoded.Length < 4)
                return 0;
            int length = BitConverter.ToInt32(encoded, 0);
            if (length < 0 || BytesEncodedCount(length) > encoded.Length)
                return 0;
            return length;
        }

        public byte[] EncryptBytes(byte[] clear)
        {
            byte[] result = new byte[BytesEncodedCount(clear.Length)];
            EncryptBytes(clear, result);
            return result;
        }

        public void EncryptBytes(byte[] clear, byte[] result)
        {
            Array.Copy(BitConverter.GetBytes(clear.Length), 0, result, 0, 4);
            byte[] block = new byte[8];
            for (int i = 0; i < clear.Length; i += 8)
            {
                Array.Clear(block, 0, 8);
                Array.Copy(clear, i, block, 0, Math.Min(8, clear.Length - i));
                uint v0 = BitConverter.ToUInt32(block, 0), v1 = BitConverter.ToUInt32(block, 4), sum = 0;
                for (int r = 0; r < ROUNDS; r++)
                {
                    v0 += (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + _key[sum & 3]);
                    sum += DELTA;
                    v1 += (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + _key[(sum >> 11) & 3]);
                }
                Array.Copy(BitConverter.GetBytes(v0), 0, result, 4 + i, 4);
                Array.Copy(BitConverter.GetBytes(v1), 0, result, 8 + i, 4);
            }
        }

        public byte[] DecryptBytes(byte[] encoded)
        {
            byte[] result = new byte[BytesDecodedCount(encoded)];
            DecryptBytes(encoded, result);
            return result;
        }

        public void DecryptBytes(byte[] encoded, byte[] result)
        {
            int length = Math.Min(BytesDecodedCount(encoded), result.Length);
            for (int i = 0; i < length; i += 8)
            {
                uint v0 = BitConverter.ToUInt32(encoded, 4 + i), v1 = BitConverter.ToUInt32(encoded, 8 + i);
                uint sum = unchecked(DELTA * ROUNDS);
                for (int r = 0; r < ROUNDS; r++)
                {
                    v1 -= (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + _key[(sum >> 11) & 3]);
                    sum -= DELTA;
                    v0 -= (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + _key[sum & 3]);
                }
                byte[] block = new byte[8];
                Array.Copy(BitConverter.GetBytes(v0), 0, block, 0, 4);
                Array.Copy(BitConverter.GetBytes(v1), 0, block, 4, 4);
                Array.Copy(block, 0, result, i, Math.Min(8, length - i));
            }
        }
    }
}
