namespace com.zalrenex.wijilib.objects
{
  /// <summary>
  /// Configuration infos for a device with or acting as its own access point
  /// </summary>
  public interface IAccessPointState : IState
  {
    /// <summary>
    /// NetLID and NetHID are separate int values.
    /// </summary>
    int NetLID { get; }
    int NetHID { get; }
    /// <summary>
    /// IP Address allocation type
    /// </summary>
    AddressAllocationType NetAddressAllocationType { get; }
    int NetAddressPoolBegin { get; }
    int NetAddressPoolEnd { get; }
    int NetLease { get; }
  }

  /// <summary>
  /// IP address allocation
  /// </summary>
  public enum AddressAllocationType
  {
    /// <summary>
    /// The values are explicit, so the order of the members does not change them.
    /// </summary>
    Auto = 1,
    OnDemand = 2,
    Off = 0,
    /// <summary>
    /// The device's allocation modes (NETMODE value: dynamic, by MAC, manual) under the names the
    /// communication code uses; static and fixed addresses are the manual mode.
    /// </summary>
    Dynamic = 0,
    DynamicAllocation = 0,
    AllocationByMAC = 1,
    Manual = 2,
    ManualAllocation = 2,
    Static = 2,
    Fixed = 2
  }
}
