/*
 * Holds a parameter that is a list of strings, either literal or a calculated array evaluated per
 * context once any item starts with =. setIsDouble switches a literal list to a double view,
 * building the double arrays once. value, asString and asDouble use the calculated array first,
 * else the stored strings or doubles. The distinct and allowNull flags are handed to the array on
 * every evaluation.
 */
using System;
using System.Linq;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
	public class FieldParamInfoList : FieldParamInfoBase
	{
        protected Boolean _isDouble;
        protected string[] _value;
		protected bool _distinct;
		protected bool _allowNull;


        private Double[] _dvalue;
        private Object[] _dvalueO;

		/// <summary>
		/// A single = item makes the whole list calculated, with every item becoming an element of
		/// one ArrayValueElement. For example, ["a", "=x+1"] yields a literal a plus the parsed
		/// expression.
		/// </summary>
		public FieldParamInfoList(IBaseFieldInfo bci, FBase name, string[] value, bool distinct, bool allowNull)
		{
			_parent = bci;
			_value = value;
            _name = name;
			_distinct = distinct;
			_allowNull = allowNull;

			if (value != null && value.Length > 0)
			{
				Boolean hasCalcValue = false;
				for (int i = 0; i < value.Length && !hasCalcValue; i++)
				{
					if (value[i].StartsWith("="))
					{
						hasCalcValue = true;
					}
				}
				if (hasCalcValue)
				{
					MathElement[] tmpElements = new MathElement[value.Length];
					for (int i = 0; i < value.Length; i++)
					{
						// Items without "=" are kept as literal values; an expression that fails to
						// parse is kept as its literal text instead.
						if (value[i].StartsWith("="))
						{
							tmpElements[i] = getCalcValue(value[i], _parent.getMathParser(), false);
							if (tmpElements[i] == null)
							{
								tmpElements[i] = new ValueElement(value[i]);
							}
						}
						else
						{
							tmpElements[i] = new ValueElement(value[i]);
						}
					}
					this._calculatedValue = new ArrayValueElement(tmpElements);
                }
			}
		}

        public FieldParamInfoList(IBaseFieldInfo bci, FBase name, string value, bool distinct, bool allowNull)
            :this(bci, name, new string[]{value}, distinct, allowNull)
        {
        }
        
		/// <summary>
		/// A calculated list is evaluated on each call with the current double flag; a literal list
		/// returns boxed doubles when the flag is set, else the strings.
		/// </summary>
		public object[] value(IContext c)
		{
			if (_calculatedValue != null) // Is an Array ValueElement?
			{
                return ((ArrayValueElement)_calculatedValue).getElements(c, _isDouble, _distinct, true, _allowNull).ToArray();
			}
            else if (_isDouble)
            {
                return _dvalueO;
            }

			return _value;
		}

        /// <summary>
        /// Ignores any calculation and returns the literal view: boxed doubles when the double flag
        /// is set, otherwise the strings as given.
        /// </summary>
        public override object getScalarValue()
        {
            if (_isDouble)
            {
                return _dvalueO;
            }

            return _value;
        }


        /// <summary>
        /// A literal list returns the stored strings even when the double flag is set.
        /// </summary>
        public String[] asString(IContext c)
        {
            if (_calculatedValue != null) // Is an Array ValueElement?
            {
                return ((ArrayValueElement)_calculatedValue).getStringElements(c, _distinct, true, _allowNull).ToArray();
            }

            return _value;
        }


		public override object objectValue(com.zalrenex.parser.IContext c)
		{
			return value(c);
		}

        /// <summary>
        /// Builds parallel Double and boxed arrays so that value can return object[] without boxing on
        /// every call.
        /// </summary>
        protected void valueToDouble()
        {
            if (_calculatedValue == null)
            {
                _dvalue = new double[_value.Length];
                _dvalueO = new Object[_value.Length];
                for (int i = 0; i < _dvalue.Length; i++)
                {
                    _dvalueO[i] = _dvalue[i] = StringUtilities.getDoubleValue(_value[i]);
                }
            }
        }

        public Double[] asDouble(IContext c)
        {
            if (_calculatedValue != null) // Is an Array ValueElement?
            {
                return ((ArrayValueElement)_calculatedValue).getDoubleElements(c, _distinct, true, _allowNull).ToArray();
            }
            // For a literal list _dvalue stays null until setIsDouble(true) has built it.
            return _dvalue;
        }

        public Boolean isDouble()
        {
            return _isDouble;
        }

        /// <summary>
        /// Turning the flag on converts a literal list once. Turning it off later keeps the double
        /// arrays, but value and getScalarValue return the strings again.
        /// </summary>
        public void setIsDouble(Boolean isDouble)
        {
            _isDouble = isDouble;
            if (_isDouble)
            {
                if (_dvalue == null && _calculatedValue == null)
                {
                    valueToDouble();
                }
            }
        }
	}
}
