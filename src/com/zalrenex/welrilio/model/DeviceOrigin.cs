namespace com.zalrenex.welrilio.model
{
  /// <summary>
  /// this enumeration allow to know where is a device come from
  /// </summary>
  public enum DeviceOrigin
  {
    /// <summary>
    /// device come from radio frequency connection
    /// </summary>
    RF,
    /// <summary>
    /// device comme from USB connection
    /// </summary>
    USB,
    /// <summary>
    /// device create from a saved configuration
    /// </summary>
    SAVED_CONFIG,
    /// <summary>
    /// device created from scratch
    /// </summary>
    NEW_CONFIG,
    /// <summary>
    /// device reached through a local access point
    /// </summary>
    LocalAccessPoint
  }
}
