/*
 * Text parameter whose stored value is a key looked up in the field's template, then in a parent
 * template if that template has one. The lookup runs again on every read, and its result feeds
 * interpretCalcValue, so a translation can itself be a calculation.
 */
using System;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
	public class FieldParamInfoTranslated : FieldParamInfoObject
	{
        private string _value;
        private string _translated;
        private IFieldInfo _vci;
        private Boolean _forceCalc;

        /// <summary>
        /// Passes null to the base, so the base value and its type coercion stay empty; the key
        /// lives in this class's _value.
        /// </summary>
        public FieldParamInfoTranslated(IFieldInfo vci, FBase name, string value, Boolean forceCalc) : base(vci, name, null, false)
		{
            _vci = vci;
            _value = value;
            _forceCalc = forceCalc;

            updateTranslation();
		}

        public override object getScalarValue()
        {
            return _value;
        }

        /// <summary>
        /// Precedence: calculation, then translation; otherwise a label-type field shows the key as
        /// [[key]], and anything else shows the bare key.
        /// </summary>
        public override object value(IContext c)
		{
            updateTranslation();
			if (_calculatedValue != null)
			{
				return _calculatedValue.getStringValue(c);
            }
            else if (_translated != null)
			{
                return _translated;
			}
			else if (type() == FBase.label)
			{
                return "[[" + _value + "]]";
			}

            return _value;
		}

		public override object objectValue(com.zalrenex.parser.IContext c)
		{
			return value(c);
		}
		

		public void updateTranslation()
		{
            _translated = _vci.getTranslation(_value, null, null);
            if (_vci.getTemplate() is IBlockOverrideInfo)
            {
                if (((IBlockOverrideInfo)_vci.getTemplate()).getParentTemplate() != null && _translated == null)
                {
                    _translated = ((IBlockOverrideInfo)_vci.getTemplate()).getParentTemplate().getTranslation(_value, null, null);
                }
            }
            // Forcing applies only when _forceCalc is set and the translation is missing or does
            // not start with <, so "<b>Hi</b>" is never forced.
            interpretCalcValue(_translated, ((_translated == null || !_translated.StartsWith("<")) && _forceCalc));
		}

	}
}
