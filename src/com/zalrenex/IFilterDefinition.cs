namespace com.zalrenex
{
    /// <summary>
    /// Definition of a filter (aggregation, calc, volume, drift, time offset...) of a user filter.
    /// </summary>
    public interface IFilterDefinition
    {
        bool isBaseDataTypeValid(IDataTypeProbe baseDataType);
        bool isValidFilter(IOneDataProvider baseProvider);
        IDataFilterProvider createProvider(IOneDataProvider baseProvider);
        string getGroup();
        IFilterDefinition clone(bool withParent);
        IUserFilter getParent();
        IFilterDefinition setParent(IUserFilter parent);
    }
}
