using System;

namespace com.zalrenex.wijilib.objects
{
  /// <summary>
  /// General parameters of a device
  /// This is essentually serial, mac adress, boards and file system
  /// </summary>
  public interface IState
  {
    string SerialNumber { get; }
    string DeviceType { get; }
    int DeviceIndice { get; }
    string FirmwareCardVersion { get; }
    /// <summary>
    /// Device revision & software flags
    /// </summary>
    int FirmwareTypePCBNum { get; }
    /// <summary>
    /// A single char, while the minor indice is an int.
    /// </summary>
    char FirmwareTypePCBMajorIndice { get; }
    int FirmwareTypePCBMinorIndice { get; }
    int FirmwareSoftwareType { get; }
    /// <summary>
    /// Firmware version information
    /// </summary>
    decimal FirmwareRevision { get; }
    DateTime FirmwareRevisionDate { get; }
    /// <summary>
    /// Number of files on filesytem (Angfrag, Angsta, Angmodbus, Angamp, Anglompam etc)
    /// </summary>
    int DataFilesNumber { get; }
    /// <summary>
    /// Has a logger file ?
    /// </summary>
    bool HasInfoFile { get; }
    /// <summary>
    /// Has the device a Unix filesystem ?
    /// </summary>
    bool HasFileSystem { get; }
    string[] getInputTypes();
    com.zalrenex.wijilib.config.DeviceBoards getBoardInfos();
    int getInputTypeChannels(string inputType);
    /// <summary>
    /// Get last execution date of the given command
    /// </summary>
    DateTime getCommandLastTime(string command);
  }

  /// <summary>
  /// The values are explicit. Off is 0 and is the default.
  /// </summary>
  public enum TaskState
  {
    Off = 0,
    Starting = 1,
    Idle = 2,
    Busy = 3,
    Stopping = 4,
    Deleting = 5
  }

  /// <summary>
  /// Internal state
  /// </summary>
  public enum SafeModeType
  {
    /// <summary>
    /// The negative values mark unknown or undefined states. The stop reasons are spaced by 10, and
    /// Normal is 0.
    /// </summary>
    Unknow = -1,
    Undefined = -2,
    Normal = 0,
    ExternalStopped = 1,
    ModemStopped = 10,
    CrontabStopped = 20,
    ScriptStopped = 30,
    ReadOnlyFileSystem = 40,
    // Appended (41 onwards): the states named by the bridge box views and the web service.
    ErrorStopped,
    EXTERNAL_STOPPED,
    ExternalBattery,
    LOW_BATTERY,
    LowBattery,
    ModifiedDna,
    NoActivity,
    None,
    NONE,
    OFFSET,
    PARTIALLY_STOPPED,
    RTCBatteryMissing,
    SafeMode,
    Terminated,
    TerminatedWithBatteryMissing,
    TOTALLY_STOPPED,
    UltraLowBattery,
    Unchecked,
    Unsupported,
    VeryLowBattery
  }
}
