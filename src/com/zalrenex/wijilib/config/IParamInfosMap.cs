using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// Map of param infos whose values are evaluated in a math context.
    /// </summary>
    public interface IParamInfosMap<K, V> : INodePMap<K, V, IContext> where V : paramsHolder.INodeP<IContext>
    {
    }
}
