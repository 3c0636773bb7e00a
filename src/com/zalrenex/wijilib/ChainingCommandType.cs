namespace com.zalrenex.wijilib
{
    /// <summary>
    /// How two shell commands are chained on one line (see ILanguage.geWithChaining).
    /// </summary>
    public enum ChainingCommandType { AND, OR, THEN }
}
