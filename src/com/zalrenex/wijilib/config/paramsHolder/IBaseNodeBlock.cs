/*
 * Joins IBaseNode and IBaseInfos and adds getBlock, which returns a BlockNode.
 */
using Newtonsoft.Json.Linq;
using parserContext=com.zalrenex.parser.IContext;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public interface IBaseNodeBlock : IBaseNode, IBaseInfos
    {
        BlockNode getBlock();
    }
}
