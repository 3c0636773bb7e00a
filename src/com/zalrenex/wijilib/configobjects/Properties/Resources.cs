namespace com.zalrenex.wijilib.configobjects.Properties
{
    /// <summary>
    /// Translation keys of the board names (see BoardInfos).
    /// </summary>
    public static class Resources
    {
        public const string name_tr = "board.name";
        public const string board_tr = "board.";
        public const string peripheral_tr = ".peripheral";
    }
}
