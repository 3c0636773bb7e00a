/*
 * Adds to INode a getValue that takes no argument.
 */
using parserContext=com.zalrenex.parser.IContext;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    // Single-value node
    public interface INodeS : INode
    {
        object getValue();
    }
}
