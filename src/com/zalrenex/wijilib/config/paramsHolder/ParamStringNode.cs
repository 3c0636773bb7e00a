/*
 * Plain parameter holding a value under a config type. setValue validates input through
 * PHU.correctValue, then stores it and notifies the block only when it differs. A node whose
 * isCalc is true ignores the given value and recomputes through updateValue, which subclasses
 * override.
 */
using Newtonsoft.Json.Linq;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public class ParamStringNode : FieldParamNodeBase
    {
        /// <summary>
        /// For subclasses such as ParamDoubleNode that assign the fields themselves.
        /// </summary>
        protected ParamStringNode()
        {
        }

        public ParamStringNode(IFieldNode parent,string name, string value)
        {
            this._configType = ConfigType.stringType;
            this._currentValue = value;
            this._name = name;
            this._parent = parent;
        }

        public override ConfigType getConfigType()
        {
            return (_configType);
        }


        public override bool setValue( object value)
        {
            if (!isCalc())
            {
                // Refuses values that cannot be corrected to the config type; correctValue may
                // replace the value through ref.
                if (!PHU.correctValue(this.getConfigType(), ref value, true)) return false;
                if (!getBlock().getParent().IsSuspendedWriteCalc())
                {
                    // _hasValue is set only while the parent is not suspending write calculation,
                    // but the value itself is still stored below.
                    _hasValue = true;
                }

                // Equal values are not stored and raise no notification.
                if (PHU.isDifferent(this._currentValue, value))
                {
                    var oldValue = this._currentValue;
                    this._currentValue = value;
                    this._parent.getBlock().OnOptionChanged(this, oldValue, value);
                    return true;
                }
                return false;
            }
            else
            {
                // Calculated nodes ignore the given value.
                return (this.updateValue());
            }
        }

        override public bool isInDouble()
        {
            return false;
        }

        override protected bool isArrayWithLabel()
        {
            return false;
        }
        override protected bool isForcedObjectArray()
        {
            return false;
        }
        override protected JToken specificToJson(IParamsFilter filter, object value)
        {
            return null;
        }

        override public FBase getParamType()
        {
            return null;
        }
        override public bool isCalc()
        {
            return false;
        }
        override public bool updateValue()
        {
            return false;
        }

        public override bool applyConstraints()
        {
            return false;
        }
    }
}
