namespace com.zalrenex.comport
{
    /// <summary>
    /// Port of a message on the radio link. Ports 0..13 travel as their number; Text and Binary
    /// as the codes 0xf and 0xe, which the reader turns back into 32 and 33 (see ComLink_V2).
    /// </summary>
    public enum RFPorts
    {
        _UNDEFINED = -1,
        None = 0,
        Text = 32,
        Binary = 33
    }
}
