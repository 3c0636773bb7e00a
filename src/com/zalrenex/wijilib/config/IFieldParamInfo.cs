/*
 * Contract for one parameter of a field: its FBase type, a value read through a context, and its
 * expression as a MathElement and as a string.
 */
using com.zalrenex.parser;
using com.zalrenex.wijilib.Objects.config;
using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.wijilib.config
{
    public interface IFieldParamInfo: INodeP<IContext>, IBaseInfos
    {
        FBase type();
        object objectValue(IContext c);
        com.zalrenex.parser.MathElement getMathElement();
        string getMathString();
        bool isMathDontInterpretString();
        object getScalarValue();
    }
}
