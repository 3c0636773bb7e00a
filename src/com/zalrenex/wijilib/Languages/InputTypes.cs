namespace com.zalrenex.wijilib.Languages
{
    /// <summary>
    /// Input types of the data types, and the placeholders of the command templates (filled by
    /// ILanguage.getCommand through UnixTimeFormatter: "{0:timestamp}" gives the epoch of a date).
    /// </summary>
    public static class InputTypes
    {
        public const string LINEAR = "Linear";
        public const string GRAPH = "Graph";
        public const string GRAPH_LOG = "GraphLog";
        public const string ROTARY = "Rotary";
        public const string XYZ = "XYZ";
        public const string GENERIC = "Generic";
        public const string BEARING = "Bearing";

        public const string PARAM_OLDNAME = "{0}";
        public const string PARAM_FILENAMES = "{0}";
        public const string PARAM_UNIXTIME = "{0:timestamp}";
    }

    /// <summary>
    /// Modes of the "mode" command of a device.
    /// </summary>
    public static class Modes
    {
        public const string COMMAND_LINE = "cmdline";
    }
}
