namespace com.zalrenex.wijilib.Languages
{
    /// <summary>
    /// Passed to ILanguage.getFileName, which builds the actual name; values follow declaration
    /// order from zero.
    /// </summary>
    public enum FileNames : byte { DefaultDataFile, SavedDataFileBase, AutoSavedDataFileBase }
}
