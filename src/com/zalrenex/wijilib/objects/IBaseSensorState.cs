namespace com.zalrenex.wijilib.objects
{
  /// <summary>
  /// Generic information a device that can record and has probes
  /// </summary>
  public interface IBaseSensorState : IRFState, IBatteryState
  {
    bool IsRecording { get; }
    int CurrentMeasureInterval { get; }
    int ProbeCount { get; }
    /// <summary>
    /// One entry per element of the array. Its length is not tied to ProbeCount by this contract.
    /// </summary>
    double[] CurrentTemperatures { get; }
    int CurrentTimer { get; }
    int NetLeaseRequestNumber { get; }
  }
}
