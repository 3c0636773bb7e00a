
namespace com.zalrenex.wijilib.config.paramsHolder
{
    /// <summary>
    /// A single-value node that also lives in a block, so it can be ordered and recalculated with
    /// the block nodes.
    /// </summary>
    public interface INodeSBlock : INodeS, INodeBlock
    {
    }
}
