namespace com.zalrenex.wijilib.objects
{
  /// <summary>
  /// Device with radio capabilities
  /// </summary>
  public interface IRFState : IState
  {
    int NetApplicationID { get; }
    /// <summary>
    /// Int figures with no unit given by this contract.
    /// </summary>
    int NetRFPower { get; }
  }
}
