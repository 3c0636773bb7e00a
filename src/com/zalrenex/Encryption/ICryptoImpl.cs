namespace com.zalrenex.Encryption
{
    /// <summary>
    /// One version of the encryption of file contents. Encrypted content starts with the
    /// signature Crypto.GetEncryptionSignature(version).
    /// </summary>
    public interface ICryptoImpl
    {
        /// <summary>
        /// Encrypts content with key and nonce (nonce of GetNonceSize() bytes); the result holds the signature.
        /// </summary>
        byte[] Encrypt(byte[] content, byte[] key, byte[] nonce);

        /// <summary>
        /// Decrypts content made by Encrypt; throws when the key is wrong or the content altered.
        /// </summary>
        byte[] Decrypt(byte[] content, byte[] key);

        int GetNonceSize();

        /// <summary>
        /// Salt used to make a key from a password (Crypto.CreateKey).
        /// </summary>
        string GetSalt();
    }
}
