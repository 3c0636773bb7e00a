/*
 * Describes an action aimed at a named sensor: its kind, taken from TempAction, and its parameters
 * as an untyped object array.
 */
namespace com.zalrenex.wijilib
{
    public interface IAsyncActionInfos
    {
        string SensorName { get; }
        TempAction ActionType { get; }
        object[] Parameters { get; }
    }
    /// <summary>
    /// None is 0 and the other kinds count up from 1 in declaration order, so reordering them
    /// changes their numbers.
    /// </summary>
    public enum TempAction
    {
        None = 0, StartRecording, StopRecording, StopAndStartRecording,
        SendFile, ReceiveFile, SendCommand, 
        GetSensorState, ClearSensor, EnterStorageMode, SetTimer, SetSensorRFPower,
        GetDatasAndContinue, ReadDatas,UpdateFirmwareIfNeeded
    }
}
