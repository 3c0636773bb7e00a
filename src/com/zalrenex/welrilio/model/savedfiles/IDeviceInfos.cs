namespace com.zalrenex.welrilio.model.savedfiles
{
  /// <summary>
  /// Class representing basic informations for a device
  /// </summary>
  public interface IDeviceInfos : ISavedInfos
  {
    /// <summary>
    /// Forces the cached information to be recomputed.
    /// </summary>
    void forceUpdate();

  }
}
