/*
 * A parameter node links back to its IFieldNode, reports its FBase and ConfigType, and serializes
 * through an IParamsFilter.
 */
using com.zalrenex.wijilib.config.paramsHolder;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public interface IFieldParamNode : INodeSBlock
    {
        IFieldNode getField();
        FBase   getParamType();
        JToken  toJson(IParamsFilter filter);
        ConfigType getConfigType();
    }

    public interface IFieldParamNodeWithAction
    {
        bool hasAction();
    }
}
