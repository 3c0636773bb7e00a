using System;

namespace com.zalrenex.wijilib.objects
{
  /// <summary>
  /// Device internal clock date and state date
  /// </summary>
  public interface IDeviceStateDate : IState
  {
    /// <summary>
    /// Read together with DateIsUtc, which says how DeviceDate is to be taken.
    /// </summary>
    DateTime DeviceDate { get; }
    bool DateIsUtc { get; }
    DateTime StateDate { get; }
  }
}
