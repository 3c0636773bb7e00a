using com.zalrenex.comport;

namespace com.zalrenex.wijilib
{
    /// <summary>
    /// The line to a device with its text dialog and the device addressing of the access point
    /// (see ComLink and ComLinkWrapper). As an ICom it reads and writes the raw line.
    /// </summary>
    public interface IAdvancedComLink : IComLink, ICom
    {
        int getDialogProtocolVersion();
        void Abort();
        bool getAddJoinWithNoAddress();
        void setAddJoinWithNoAddress(bool value);
        string getCommandClosePort();
        string SendText(string sensorName, string text, bool waitSharp, bool waitEcho, int timeout, bool isPassword = false);
        CommandResult SendText(string sensorName, string text, bool waitSharp, bool waitEcho, string[] waitedMessages, bool ignoreCase, int timeout, bool isPassword = false);
        CommandResult SendText(string sensorName, string text, bool waitSharp, bool waitEcho, string[] waitedMessages, bool ignoreCase, int timeout, bool writeOnWait, bool autoAddCr, bool isPassword = false);
        byte[] SendCommand(string sensorName, byte[] command, byte[] waitedMask, int timeout, int minlength, bool sizeInMessage);
        bool ReadWijiiAck();
        void FlushIn();
        int Read(int ADS, RFPorts port, bool multipleMessages, int timeout, byte[] datas, int begin, int length);
        int Read(int ADS, RFPorts port, bool multipleMessages, bool endMessage, int timeout, byte[] datas, int begin, int length, int minlength);
        bool WriteText(int ADC, string datas);
        bool WriteText(int ADC, string datas, bool autoAddCr);
        int ReadByte(int ADS, RFPorts port, int timeout);
        bool WriteByte(int ADC, RFPorts port, byte data);
        void setAddress(int address);
        int getAddress();
        bool isEncapsulateSuspended();
        void setEncapsulateSuspended(bool suspended);
        bool canEncapsulate();
        void setCanEncapsulate(bool value);
    }
}
