namespace com.zalrenex.wijilib.Languages
{
    /// <summary>
    /// Replies of the devices shared by all languages.
    /// </summary>
    public static class Wiji
    {
        // Same text as WijiCom.Terminal_Err_File.
        public const string ErrorFileNotFound = "Fichier introuvable";
        // Beginning of the usage text a command prints when it lacks arguments.
        public const string Help = "Usage";
        public const string Eunknown = "Unknown error";
    }
}
