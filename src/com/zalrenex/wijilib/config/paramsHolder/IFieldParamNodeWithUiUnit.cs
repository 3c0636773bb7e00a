
namespace com.zalrenex.wijilib.config.paramsHolder
{
    /// <summary>
    /// Marks a field param whose value is converted to the unit shown to the user.
    /// </summary>
    public interface IFieldParamNodeWithUiUnit
    {
    }
}
