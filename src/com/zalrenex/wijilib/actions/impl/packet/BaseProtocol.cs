namespace com.zalrenex.wijilib.actions.impl.packet
{
    /// <summary>
    /// Paths of the device file system: "/" is the root, a drive name ends with ':'.
    /// </summary>
    public static class BaseProtocol
    {
        public const string DEFAULT_ROOT_DIRECTORY = "/";
        public const string DIRECTORY_SEPARATORS = ":";
    }
}
