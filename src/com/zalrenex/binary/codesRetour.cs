namespace com.zalrenex.binary
{
    /// <summary>
    /// Result of a YMODEM transfer. Ok, Failed and Canceled are the short names of Z_OK, Z_ERROR
    /// and Z_CANCEL.
    /// </summary>
    public enum codesRetour
    {
        Z_OK = 0,
        Z_ERROR = -1,
        Z_CANCEL = -2,
        Z_CANCELDEVICE = -3,
        Z_ESC = -4,
        Z_ESCDEVICE = -5,
        Ok = Z_OK,
        Failed = Z_ERROR,
        Canceled = Z_CANCEL
    }
}
