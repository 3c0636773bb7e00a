
/*
 * A node whose value is read through one argument of type P.
 */
namespace com.zalrenex.wijilib.config.paramsHolder
{
    // Params unique
    public interface INodeP<P> : INode
    {
        object getValue(P param);
    }
}
