
namespace com.zalrenex.comport
{
    /// <summary>
    /// Radio port of a message. Ports 0..13 go on the wire as they are; Text and Binary are sent
    /// as the codes 0xf and 0xe, which the reader turns back into 32 and 33.
    /// </summary>
    public enum RFPorts
    {
        _UNDEFINED = -1,
        None = 0,
        Text = 32,
        Binary = 33
    }
}
