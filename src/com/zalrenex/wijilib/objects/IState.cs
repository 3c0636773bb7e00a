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
    // Appended. The views compare these by order (VBridgeBox, IjiWebSocketService): no stop,
    // external battery, then the battery levels up to the full stop. The two views name the
    // same levels differently, so each name is given the value of its level.
    None = Normal,
    NONE = Normal,
    NoActivity = Normal,
    ExternalBattery = ExternalStopped,
    EXTERNAL_STOPPED = ExternalStopped,
    LowBattery = 2,
    OFFSET = LowBattery,
    VeryLowBattery = 3,
    PARTIALLY_STOPPED = VeryLowBattery,
    UltraLowBattery = 4,
    LOW_BATTERY = UltraLowBattery,
    ErrorStopped = 5,
    TOTALLY_STOPPED = ErrorStopped,
    // Safe mode codes 1 to 4 reported by a bridge box (BridgeBoxState), then the modified DNA
    // warning; not yet read, and a code out of range, are negative like Unknow.
    SafeMode = 6,
    Terminated = 7,
    RTCBatteryMissing = 8,
    TerminatedWithBatteryMissing = 9,
    ModifiedDna = 50,
    Unchecked = -3,
    Unsupported = -4
  }
}
