using System;
namespace com.zalrenex.wijilib.objects
{
  /// <summary>
  /// Limited information for Base stations acting as access points
  /// </summary>
  public interface IBridgeBoxState : IAccessPointState, IBatteryState
  {
    /// <summary>
    /// Device date as ISO timestamp
    /// </summary>
    string DeviceDateString { get; }
    /// <summary>
    /// true if auxiliary data was sent via logger
    /// </summary>
    bool HasAuxiliaryData { get; }
    /// <summary>
    /// true if main data was sent via logger
    /// </summary>
    bool HasMainData { get; }
    /// <summary>
    /// Does the device have the optional modem ?
    /// </summary>
    bool HasModem { get; }
    /// <summary>
    /// Current state of the modem task
    /// </summary>
    TaskState? ModemState { get; }
    /// <summary>
    /// GSM signal strength (relative unit)
    /// </summary>
    float ModemRSSI { get; }
    /// <summary>
    /// Current state of the modem SIM card e.g. "READY"
    /// </summary>
    string ModemSimStatus { get; }
    string ModemService { get; }
    string ModemOperator { get; }
    /// <summary>
    /// Date on wich the first SMS has been sent today
    /// </summary>
    DateTime SMSFirstSent { get; }
    /// <summary>
    /// Date on wich the last SMS has been sent today
    /// </summary>
    DateTime SMSLastSent { get; }
    /// <summary>
    /// Each SMS counter is a separate int. No relation between them is enforced here.
    /// </summary>
    int SMSCreatedCount { get; }
    int SMSSentCount { get; }
    int SMSFailedCount { get; }
    int SMSDeletedCount { get; }
    int SMSQueueCount { get; }
    /// <summary>
    /// Count of SMS waiting to be sent today
    /// </summary>
    int SMSDailyCount { get; }
  }
}
