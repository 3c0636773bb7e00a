namespace com.zalrenex
{
    /// <summary>
    /// Date given to the result of a period: its start, middle or end, or the date of the data.
    /// </summary>
    public enum PeriodDatePosition
    {
        FIRST,
        MIDDLE,
        LAST,
        DATA
    }
}
