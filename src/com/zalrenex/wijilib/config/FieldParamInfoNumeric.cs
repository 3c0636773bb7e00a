/*
 * Generic base for scalar parameters whose value is either a literal converted once at
 * construction or a calculation read as a double on every call. Subclasses supply fromString and
 * fromDouble to turn either into V.
 */
using System;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    public abstract class FieldParamInfoNumeric<V>: FieldParamInfoBase
    {
        protected V _value;

        /// <summary>
        /// Chains first so _parent and _name are set before interpretCalcValue runs. A non-zero
        /// result sends the text through fromString; zero sends it through getDoubleValue and then
        /// fromDouble.
        /// </summary>
        public FieldParamInfoNumeric(IBaseFieldInfo bci, FBase name, string value, Boolean forceCalc)
            :this(bci, name, default(V))
		{

            if (interpretCalcValue(value, forceCalc) != 0)
            {
                _value = fromString(value);
            }
            else
            {
                _value = fromDouble(StringUtilities.getDoubleValue(value));
            }
		}

        public FieldParamInfoNumeric(IBaseFieldInfo bci, FBase name, V value)
        {
            _parent = bci;
            _value = value;
            _name = name;
        }

        abstract protected V fromDouble(Double value);
        abstract protected V fromString(string value);

        public V value(IContext c)
        {
            if (_calculatedValue != null)
            {
                return fromDouble(_calculatedValue.getDoubleValue(c));
            }

            return _value;
        }

		public override object objectValue(com.zalrenex.parser.IContext c)
		{
			return value(c);
		}

        /// <summary>
        /// Returns the literal even when a calculation is set.
        /// </summary>
        public override object getScalarValue()
        {
            return _value;
        }

    }
}
