namespace com.zalrenex.wijilib.actions {

    /// <summary>
    /// Reads the encryption metadata file of the device (/epmf.ijsz); the result is a
    /// MemoryFile[] holding it when it exists.
    /// </summary>
    public class GetEpmfFile : GetFileBase
    {
        public const string EPMF_FILE = "/epmf.ijsz";

        public GetEpmfFile()
        {
            _filenames = new string[] { EPMF_FILE };
        }
    }
}
