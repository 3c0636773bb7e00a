namespace com.zalrenex.wijilib.objects
{
  /// <summary>
  /// Current technical state of a sensor
  /// </summary>
  public interface ISensorState : IBaseSensorState
  {
    /// <summary>
    /// A float, unlike the double temperatures it qualifies.
    /// </summary>
    float CurrentTemperatureResolution { get; }
    bool RecordingMemoryIsLooping { get; }
  }
}
