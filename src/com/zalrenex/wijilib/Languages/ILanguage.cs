/*
 * Abstracts a device command dialect. Implementations build command strings from Commands values,
 * map ErrorsMessages and Messages keys to text, name files and directories, and parse text replies
 * such as diagnostics, configuration, measures, disk usage, battery, mount and CRC output. Each
 * capability query, such as canUseWildCard, canDoRedirectOut or canDoChainingCommands, sits beside
 * the method that builds the matching command form, so a caller can check support before asking
 * for it.
 */
using System.Collections.Generic;

namespace com.zalrenex.wijilib.Languages
{
    public interface ILanguage
    {
        IDirectoryInterpreter getDirectoryInterpreter();
        bool limitYModemTo128();
        bool canUseWildCard();
        bool canUseYModemWildCard();
        /// <summary>
        /// These overloads take no argument, one argument or two; getCommandArgs takes any number
        /// of arguments as an array.
        /// </summary>
        string getCommand(Commands cmd);
        string getCommand(Commands cmd, object arg);
        string getCommand(Commands cmd, object arg1, object arg2);
        string getCommandArgs(Commands cmd, object[] args);
        string getError(ErrorsMessages msg);
        string getMessage(Messages msg);
        string[] getStandardErrors();
        string[] getAllErrors();
        string[] getAvailableInputTypes();
        string getLogFilesName();
        string getFirmwareFileName();
        string getFileName(string sensorid, FileNames file, com.zalrenex.DataTypes dataType, DataFileTypes fileType);
        bool isCorrectDataFile(string sensorid, string dataFile, FilesTypeInfos filesInfos);
        List<KeyValuePair<string, object>> interpretDiag(string lines, string command);
        int interpretDiagLineCount();
        List<KeyValuePair<string, object>> interpretConfig(string lines, string command);
        int interpretConfigLineCount();
        double[] interpretMeasure(string lines);
        string getDataDirectory(string sensorId);
        List<KeyValuePair<string, object>> interpretDiskFree(string lines);
        List<KeyValuePair<string, object>> interpretBatteryPercentage(string lines);
        List<KeyValuePair<string, object>> interpretMount(string lines);
        /// <summary>
        /// Receives the normal timeout and the command arguments and returns the timeout to use for
        /// this command.
        /// </summary>
        int specialTimeOut(Commands command, int normalTimeout, params object[] args);

        bool canDoBackgroundExecution();
        string getWithBackground(string command);

        bool canDoRedirectOut();
        string getWithRedirectOut(string command, bool append, int type, string redirection);

        bool canDoRedirectIn();
        string getWithRedirectIn(string command, string redirection);

        bool canDoChainingCommands(ChainingCommandType type);
        string geWithChaining(ChainingCommandType type, string command1, string command2);
        string geWithChaining(ChainingCommandType type, params string[] commands);

        /// <summary>
        /// The crc32 flag tells the parser which checksum kind the result holds; interpretCrcs
        /// returns several values from one result, keyed by string.
        /// </summary>
        long interpretCrc(string result, bool crc32);
        Dictionary<string, long> interpretCrcs(string result, bool crc32);
    }
    /// <summary>
    /// Byte-backed keys for the informational texts returned by getMessage.
    /// </summary>
    public enum Messages : byte { LinkReady, BridgeReady, LinkClosed, YModemGetBegin, YModemPutBegin, YModemPutEnd, YModemGetEnd, FirmwareCopy, FirmwareCopyOk, FirmwareInitMemory,
        SensorAlreadyExistRestart, SensorAlreadyExistRegister, UnableToTakeSensorBack, UnableToStopDataStreaming,
        SomeFilesNotSavedSensorOffline, SomeFilesNotSavedSensorOnline, UnableToHaveUniqueSensors}
}
