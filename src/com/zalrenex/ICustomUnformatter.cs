namespace com.zalrenex
{
    /// <summary>
    /// Reverse of an ICustomFormatter: reads back a value written with a format.
    /// </summary>
    public interface ICustomUnformatter
    {
        object UnFormat(string format, string arg);
    }
}
