namespace com.zalrenex.wijilib.Languages
{
    /// <summary>
    /// Passed to ILanguage.getFileName, which builds the actual name; values follow declaration
    /// order from zero.
    /// </summary>
    public enum FileNames : byte { DefaultDataFile, SavedDataFileBase, AutoSavedDataFileBase,
        // Appended selections (combinable masks, not names): the current file, the saved frames, both.
        Current = 16, Frames = 32, All = Current | Frames }
}
