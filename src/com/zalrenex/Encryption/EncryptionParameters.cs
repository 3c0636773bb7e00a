namespace com.zalrenex.Encryption
{
    /// <summary>
    /// How one device file is encrypted: its key, nonce and firmware revision, so the same content
    /// gives the same encrypted bytes again, and the other name the file is known under.
    /// </summary>
    public class EncryptionParameters
    {
        public string AliasName { get; set; }
        public decimal FirmwareRevision { get; set; }
        public byte[] Key { get; set; }
        public byte[] Nonce { get; set; }
    }
}
