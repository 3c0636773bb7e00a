namespace com.zalrenex
{
    /// <summary>
    /// A named filter of the user, holding its definition.
    /// </summary>
    public interface IUserFilter
    {
        string Id { get; set; }
        string Name { get; set; }
        IFilterDefinition Definition { get; set; }
        IUserFilter clone(bool withDefinition, bool withReferenceDevice);
    }
}
