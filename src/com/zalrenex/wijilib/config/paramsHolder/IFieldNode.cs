/*
 * A field node is a block node with parameters. It returns its value either plain or filtered by a
 * ParamReturnType, and serializes to JSON through an IParamsFilter. It gives access to its
 * parameters by FBase type and its tags by name, with typed getters for bool, string and double
 * parameter values. It is set on a BlockNode and, through a separate setter, on a virtual
 * BlockNode.
 */
using Newtonsoft.Json.Linq;
using parserContext=com.zalrenex.parser.IContext;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public interface IFieldNode : INodeWithParam, INodeBlock
    {
        object          getValue();
        object          getValue(ParamReturnType returnType);
        bool            delete();
        bool            update(IFieldNode node);
        bool hasOut();
        IFieldInfoWithContext   getDefinition();
        void setBlock(BlockNode block);
        JToken          toJson(IParamsFilter filter);
        JToken          getJsonModifiedValue();
        object          getModifiedValue();
        bool            visible();
        DataTypeProbe   getOutputDatatype();
        object          updateValueFromUi(object uiValue);
        FieldParamNode          getParam(FBase type);
        FieldParamNode          getTag(string tagName);
        object          getTagValue(string name);
        object          getParamValue(FBase type);
        bool?           getParamValueBool(FBase type);
        string          getParamValueString(FBase type);
        double        getParamValueDouble(FBase type);
        void unitUpdated(object oldValue, object newValue);
        BlockNode       getVirtualBlock();
        void            setVirtualBlock(BlockNode virtualBlock);
    }
}
