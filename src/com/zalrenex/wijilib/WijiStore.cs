namespace com.zalrenex.wijilib
{
    /// <summary>
    /// Names of the progress steps shared by the actions.
    /// </summary>
    public static class WijiStore
    {
        // The connection step that ExtendedAction adds before every action.
        public const string CONNECT_ID = "Connection";
    }
}
