namespace com.zalrenex.wijilib.objects
{
  /// <summary>
  /// Battery information
  /// </summary>
  public interface IBatteryState : IDeviceStateDate
  {
    double BatteryVoltage { get; }
    BatteryState BatteryState { get; }
    /// <summary>
    /// Battery remaining level (unused capacity)
    /// </summary>
    double Gauge { get; }
    /// <summary>
    /// Battery level in % (unused capacity)
    /// </summary>
    double BatteryPercentage { get; }
  }

  /// <summary>
  /// No explicit values: FULL = 0, MEDIUM = 1, LOW = 2, and default(BatteryState) is FULL.
  /// Reordering the members changes the stored numbers.
  /// </summary>
  public enum BatteryState
  {
    FULL,
    MEDIUM,
    LOW
  }
}
