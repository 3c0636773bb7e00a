namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// Control types and group names of the configuration view (see BlockInfo).
    /// </summary>
    public static class UIParamsInfo
    {
        public const string CONTROLTYPE_LABEL = "label";
        public const string CONTROLTYPE_SWITCH = "switch";
        public const string CONTROLTYPE_BUTTON = "button";
        // A group name holding it is not a '/' path of groups.
        public const string GROUP_SEP = "|";
        // Automatic group names are "_<n>_<name>"; their label is "- <name>".
        public const string AUTOGROUPPREFIX = "_";
        public const string AUTOGROUPPREFIX_NAME = "- ";
    }

    public static class FieldOption
    {
        // Value of the "options" tag of an options field: its options are types.
        public const double TYPE_OPTIONS_TYPES = 1;
    }

    public static class DataBase
    {
        // A value beginning with it is a math expression (parsed from the next character).
        public const string MATH_SHORT_FORMAT = "=";
    }
}
