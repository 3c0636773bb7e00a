
namespace com.zalrenex.wijilib.config.paramsHolder
{
    /// <summary>
    /// Anything found by name in the params tree: nodes, blocks and param infos.
    /// </summary>
    public interface IBaseNode : IBaseInfos
    {
    }
}
