namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// How a data provider is drawn on a graph: line, stick, points or bar.
    /// </summary>
    public interface IDataProviderGraph
    {
    }
}
