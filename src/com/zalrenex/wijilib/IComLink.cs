using com.zalrenex.comport;

namespace com.zalrenex.wijilib
{
    /// <summary>
    /// A line that writes to a device address and port (see ComLink).
    /// </summary>
    public interface IComLink
    {
        bool Write(int ADC, RFPorts port, byte[] datas, int begin, int length);
    }
}
