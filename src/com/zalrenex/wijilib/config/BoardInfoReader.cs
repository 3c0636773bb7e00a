namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// Names of the elements of BoardTypes.json (see JsonConfigParser).
    /// </summary>
    public static class BoardInfoReader
    {
        public const string XL_BOARDS = "boards";
        public const string XL_PERIPHS = "periphs";
        public const string XL_DEFAULT_FPS = "defaultFps";
        public const string XL_INPUTS = "inputs";
        public const string XL_NAME = "name";
        public const string XL_ID = "id";
        public const string XL_TOKEN_INTERRUPTS = "interrupts";
        public const string XL_FIRMWARE = "firmware";
        public const string XL_DAUGHTER = "daughter";
    }
}
