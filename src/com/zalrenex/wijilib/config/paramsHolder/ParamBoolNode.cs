/*
 * Boolean parameter stored as the double 1 or 0, so the numeric handling of ParamDoubleNode
 * applies to it, while JSON output converts the value back to a bool.
 */
using System;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public class ParamBoolNode : ParamDoubleNode
    {
        public ParamBoolNode(IFieldNode parent, string name, bool value) : base(parent, name, value ? 1 : 0)
        {
            this._configType = ConfigType.boolType;
        }

        public override ConfigType getConfigType()
        {
            return (ConfigType.boolType);
        }

        override protected JToken specificToJson(IParamsFilter filter, object value)
        {
            if (value is bool)
            {
                return new JValue(value);
            }
            else 
            {
                // A non-bool value is true only for a nonzero, non-NaN double: 2.0 gives true,
                // while NaN or a string gives false.
                return new JValue(value is double && (double)value != 0 && !Double.IsNaN((double)value));
            }
        }
    }
}
