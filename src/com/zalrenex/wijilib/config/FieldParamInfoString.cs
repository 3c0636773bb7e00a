/*
 * String parameter returning its literal or a calculated string, lower-cased on request and with
 * placeholders replaced on every read.
 */
using System;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
	public class FieldParamInfoString : FieldParamInfoBase
	{
		private string _value;
        protected Boolean _toLower;

		public FieldParamInfoString(IBaseFieldInfo bci, FBase name, string value, Boolean force, bool valueToLower)
		{
			_parent = bci;
			_value = value;
            _name = name;
            _toLower = valueToLower;
            
            interpretCalcValue(_value, force);
		}

        public FieldParamInfoString(IBaseFieldInfo bci, FBase name, string value)
            : this(bci, name, value, false, false)
        {
        }

        public virtual string value(IContext c)
        {
            string n;
            if (_calculatedValue != null)
            {
                n = _calculatedValue.getStringValue(c);
            }
            else
            {
                n = _value;
            }

            // Lower-casing runs before placeholders are filled, so substituted text keeps its
            // case; a null value skips lower-casing but still reaches updatePlaceHolders.
            if (n != null && _toLower)
            {
                n = n.ToLowerInvariant();
            }


            return updatePlaceHolders(n, c);
        }

		public override object objectValue(com.zalrenex.parser.IContext c)
		{
			return value(c);
		}

        public override object getScalarValue()
        {
            return _value;
        }

		/// <summary>
		/// Runs the text through interpretCalcValue with forcing on. _value is untouched, so
		/// getScalarValue still returns the construction text.
		/// </summary>
		public void updateWithCalc(string calc)
		{
			interpretCalcValue(calc, true);
		}
	}
}
