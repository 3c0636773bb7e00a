/*
 * Holds an untyped parameter that is either a literal (string, double, bool or null) or a
 * calculation. The name's base type coerces literals at construction, and setIsDouble can force a
 * double or string form later. For a calculation, value picks the result type on each read from
 * the double flag, the name's type and the parent's mode. String results get placeholders replaced
 * on every read.
 */
using System;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
	public class FieldParamInfoObject : FieldParamInfoBase
	{
		private object _value;
        /// <summary>
        /// Tri-state: null lets the name's type decide, while true or false forces doubles or
        /// strings.
        /// </summary>
        private Boolean? _isDouble = null;

		public FieldParamInfoObject(IBaseFieldInfo bci, FBase name, string value, Boolean force)
		{
			_parent = bci;
			_value = value;
            _name = name;

			interpretCalcValue(value, force);

            updateValueType();
		}

        public FieldParamInfoObject(IBaseFieldInfo bci, FBase name, string value)
            : this(bci, name, value, false)
        {
        }

        /// <summary>
        /// The double is stored after the chained constructor ran updateValueType on null, so it is
        /// not coerced: a string-typed name keeps a Double here. The Boolean constructor below
        /// works the same way.
        /// </summary>
        public FieldParamInfoObject(IBaseFieldInfo bci, FBase name, Double value)
            : this(bci, name, null, false) 
        {
            _value = value;
        }

        public FieldParamInfoObject(IBaseFieldInfo bci, FBase name, Boolean value)
            : this(bci, name, null, false) 
        {
            _value = value;
        }

        /// <summary>
        /// Only literal values are coerced; calculated values are typed when read in value. A null name
        /// leaves the value as it is.
        /// </summary>
        protected void updateValueType()
        {
            if (_calculatedValue == null && _name != null)
            {
                if (_name.baseType() == ConfigType.boolType && !(_value is Boolean))
                {
                    _value = (_value is String)?StringUtilities.parseBool((String)_value):FieldParamInfoBase.objectToBool(_value);
                }
                else if (_name.baseType() == ConfigType.stringType && !(_value is String) && (_value != null))
                {
                    // Uses the invariant culture, so 2.5 becomes "2.5" whatever the current
                    // locale.
                    _value = (_value is Double)
                        ? ((Double)_value).ToString(System.Globalization.CultureInfo.InvariantCulture)
                        : _value.ToString();
                }
                else if (_name.baseType() == ConfigType.floatType && !(_value is Double))
                {
                    _value = FieldParamInfoBase.objectToDouble(_value);
                }
            }
        }

        /// <summary>
        /// Only literals are converted, and a null argument changes nothing. Forcing doubles turns
        /// null into NaN and parses other values from their text. Forcing strings turns NaN into
        /// null, other doubles into invariant text, and anything else into its ToString form, such
        /// as "True".
        /// </summary>
        public void setIsDouble(bool? isDouble)
        {
            _isDouble = isDouble;
            if (_isDouble == true && _calculatedValue == null && !(_value is Double))
            {
                if (_value == null)
                {
                    _value = Double.NaN;
                }
                else
                {
                    _value = StringUtilities.getDoubleValue(_value.ToString());
                }
            }
            else if (_isDouble == false && _calculatedValue == null && !(_value is String) && (_value != null))
            {
                if (_value is Double)
                {
                    _value = (Double.IsNaN((Double)_value))? null :
                        ((Double)_value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    _value = _value.ToString();
                }

            }
        }

        public virtual object value(IContext c)
        {
            if (_calculatedValue != null)
            {
                // Checks run in order, so a forced flag wins over the name's type, and an inherit
                // type follows the parent's double mode. A boolType name gives a bool only while
                // the flag is null. A null name or any other type with no flag falls through to a
                // string.
                if (_isDouble == true || _name?.baseType() == ConfigType.floatType || (_name?.baseType() == ConfigType.inheritType && _parent.isInDouble()))
                {
                    return _calculatedValue.getDoubleValue(c);
                }
                else if (_isDouble == false || _name?.baseType() == ConfigType.stringType || (_name?.baseType() == ConfigType.inheritType && !_parent.isInDouble()))
                {
                    return updatePlaceHolders(_calculatedValue.getStringValue(c), c);
                }
                else if ((_name?.baseType() == ConfigType.boolType) || ((_name?.baseType() == ConfigType.inheritType) && (_parent.getType() == ConfigType.boolType)))
                {
                    return _calculatedValue.getBoolValue(c);
                }
                else
                {
                    return updatePlaceHolders(_calculatedValue.getStringValue(c), c);
                }
            }

            // Literal strings get placeholders replaced on every read; other literals come back as
            // stored.
            if (_value is String)
            {
                return updatePlaceHolders((String)_value, c);
            }

            return _value;
        }

		public override object objectValue(com.zalrenex.parser.IContext c)
		{
			return value(c);
		}
		

        public String asString(IContext c)
        {
            return FieldParamInfoBase.asString(this, c);
        }

        public Double asDouble(IContext c)
        {
            return FieldParamInfoBase.asDouble(this, c);
        }

        public int asInt(IContext c)
        {
            return FieldParamInfoBase.asInt(this, c, 0);
        }

        public Boolean asBool(IContext c)
        {
            return FieldParamInfoBase.asBool(this, c);
        }


		public object getOriginalContent()
		{
			return _value;
		}

        public override object getScalarValue()
        {
            return _value;
        }

	}
}
