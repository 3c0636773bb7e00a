namespace com.zalrenex.wijilib.objects
{
    /// <summary>
    /// Names of the context flags set while a template file is read (see TemplateFile).
    /// </summary>
    public static class JSMinimumNames
    {
        public const string IN_FILE_TEMPLATE = "inFileTemplate";
        public const string IS_STR_BLOCK = "isStrBlock";
    }

    public static class ICSharpNames
    {
        public const string IN_QUOTOP_PROT = "inQuotOpProt";
        public const string REPLACE_VARIABLES = "replaceVariables";
    }
}
