namespace com.zalrenex.welrilio.model
{
  /// <summary>
  /// This interface allow to hook when Template is able to modify generated files before their analyzing
  /// </summary>
  public interface IHookOnChangedFiles
  {
    /// <summary>
    /// Method called just after generated files from parameters, before their analyzing
    /// </summary>
    /// <param name="files"> files generated files</param>
    /// <returns> modified files</returns>
    DeviceParamsFilesWithInfo hookOnChangedFiles(DeviceParamsFilesWithInfo files);
  }
}
