namespace com.zalrenex.units
{
    /// <summary>
    /// Import numbers of data types drawn in a special way (see the default units library).
    /// </summary>
    public enum DataTypeEnum : byte
    {
        ENERGY = 69,
        MULTIMEASURE = 67,
        MULTYPULSE = 68
    }
}
