namespace com.zalrenex.wijilib.actions.steps
{
    /// <summary>
    /// Runs of the retrieve command carry this tag: their files are deleted from the device
    /// afterwards (see CDevice, RetrieveFilesAction).
    /// </summary>
    public static class RetrieveCommandRunner
    {
        public const string CommandTag = "DeleteMeasures";
    }
}
