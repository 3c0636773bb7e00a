namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Pairs a user id with one encrypted password string; the class holds no encryption logic, so
    /// the value is stored exactly as set.
    /// </summary>
    public class PerUserEncryptedPassword
    {
        /// <summary>
        /// Identificativo utente associato.
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// Password cifrata dell'utente.
        /// </summary>
        public string PasswordEncrypted { get; set; }
    }
}
