/*
 * Byte-backed keys for the error conditions that an ILanguage turns into text through getError,
 * covering command-line, YModem, firmware, modem, SIM and socket failures.
 */
namespace com.zalrenex.wijilib.Languages
{
    public enum ErrorsMessages : byte {
        Arguments,
        IncorrectCommand,
        ExecutionError,
        FileNotFound,
        YModemCanceled,
        YModemError,
        BadFirmware,
        FirmwareCopyError,
        ModemCommunicationError,
        ModemSimCardError,
        NoData,
        SocketErrorCommandLine,
        ParameterizingEmuWithEmu,
        CommandLineTimedOut,
        SocketErrorGetData,
        CommandLineTimedOutGettingData,
        NotInCmdLineMode,
    }
}
