namespace com.zalrenex
{
    /// <summary>
    /// Deletes files from the device once their batch is saved.
    /// </summary>
    public interface IDataRetrievalDeviceFileDeleter
    {
        void DeleteDeviceFiles(string[] deviceFilePaths);
    }
}
