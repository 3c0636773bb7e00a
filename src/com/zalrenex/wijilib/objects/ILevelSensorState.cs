/*
 * Adds level-device readings to the base sensor state: awake time, battery use and its date, and
 * free and total sizes for five memory areas. It also carries an optional overflow flag, measure
 * and reboot counts, and radio frame and signal figures.
 */
using System;

namespace com.zalrenex.wijilib.objects
{
  /// <summary>
  /// Specific sensor properties for Level device 
  /// </summary>
  public interface ILevelSensorState : IBaseSensorState
  {
    long AwakeTime { get; }
    double BatteryConsommation { get; }
    DateTime DateBattery { get; }
    long DateBatteryEpoch { get; }
    int FreeFrameMemory { get; }
    int FreeMeasuresMemory { get; }
    int FreeTemperatureMemory { get; }
    int FreeOverflowMemory { get; }
    int FreeCounterMemory { get; }
    bool? IsOverflow { get; }
    int MeasuresCount { get; }
    int RebootCount { get; }
    int TotalFrameMemory { get; }
    int TotalMeasuresMemory { get; }
    int TotalTemperatureMemory { get; }
    int TotalOverflowMemory { get; }
    int TotalCounterMemory { get; }

    int HRSTimer { get; }
    int HRSFramesSent { get; }
    double RSSI { get; }
  }
}
