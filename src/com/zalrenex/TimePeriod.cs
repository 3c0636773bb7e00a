/*
 * Five granularities ordered from smallest to largest, numbered 0 to 4.
 */
namespace com.zalrenex
{
    /// <summary>
    /// Period of an aggregation or a time column.
    /// </summary>
    public enum TimePeriod
    {
        Minute,
        Hour,
        Day,
        Week,
        Month
    }
}
