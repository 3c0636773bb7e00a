/*
 * Contract for a byte link that connects and disconnects, reads or writes whole arrays, slices or
 * single bytes with read timeouts, and reports how much data is pending.
 */
namespace com.zalrenex.comport
{
    public interface ICom
    {
        bool Connect();
        bool Disconnect();
        bool IsConnected { get; }
        byte[] Read(int timeout);
        int Read(int timeout, byte[] buffer, int offset, int length);
        bool Write(byte[] datas);
        bool Write(byte[] datas, int begin, int length);
        int ReadByte(int timeout);
        bool WriteByte(byte data);
        int DataAvailable();
    }
}
