namespace com.zalrenex.wijilib.actions.steps
{
    /// <summary>
    /// Tokens of a command text replaced at send time by the current date or epoch.
    /// </summary>
    public static class Tokens
    {
        public const string DATE = "{DATE}";
        public const string EPOCH = "{EPOCH}";
        // The date format of the set date command (see BaseLanguage.initCommands).
        public const string DATE_FORMAT = "dd/MM/yyyy HH:mm:ss";
    }
}
