/*
 * Holds remote connection error codes as string constants whose values equal their names, so a
 * code can be compared or logged as plain text.
 */
namespace com.zalrenex.welrilio.view.RemoteConnection
{
    /// <summary>
    /// Centralise tous les codes d'erreur possibles pour les connexions distantes
    /// </summary>
    public static class RemoteConnectionErrorCodes
    {
        /// <summary>
        /// Being const, these values are copied into calling assemblies at compile time, so
        /// changing one takes effect there only after they are rebuilt.
        /// </summary>
        public const string CONNECTION_FAILED = "CONNECTION_FAILED";
        public const string AUTHENTICATION_FAILED = "AUTHENTICATION_FAILED";
        public const string DEVICE_NOT_FOUND = "DEVICE_NOT_FOUND";
        public const string SEND_FAILED = "SEND_FAILED";
        public const string DOWNLOAD_FAILED = "DOWNLOAD_FAILED";
        public const string INVALID_RESPONSE = "INVALID_RESPONSE";
        public const string TIMEOUT = "TIMEOUT";
        public const string CONFIGURATION_ERROR = "CONFIGURATION_ERROR";
        public const string NETWORK_ERROR = "NETWORK_ERROR";
        public const string SERVER_ERROR = "SERVER_ERROR";
    }
}
