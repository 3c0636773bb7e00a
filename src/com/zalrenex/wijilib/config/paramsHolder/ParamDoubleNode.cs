/*
 * Numeric parameter holding a double; it inherits setValue from ParamStringNode, where the
 * floatType config type drives PHU.correctValue on incoming values.
 */
namespace com.zalrenex.wijilib.config.paramsHolder
{
    public class ParamDoubleNode : ParamStringNode
    {
        public ParamDoubleNode(IFieldNode parent, string name, double value)
        {
            this._configType = ConfigType.floatType;
            this._parent = parent;
            this._name = name;
            this._currentValue = value;
        }

        override public bool isInDouble()
        {
            return true;
        }


        public override ConfigType getConfigType()
        {
            return (ConfigType.floatType);
        }
    }
}
