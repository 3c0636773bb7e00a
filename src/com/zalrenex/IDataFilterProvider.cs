namespace com.zalrenex
{
    /// <summary>
    /// Data provider built by a filter definition on a base provider.
    /// </summary>
    public interface IDataFilterProvider : IOneDataProvider
    {
        IDataProvider setDevice(string device);
        IFilterDefinition getFilterDefinition();
    }
}
