
namespace com.zalrenex.wijilib.config.paramsHolder
{
    /// <summary>
    /// Marks a param info built from other infos (if, max...); such infos are not copied from a
    /// base map.
    /// </summary>
    public interface ICompositeFieldParamInfo
    {
    }
}
