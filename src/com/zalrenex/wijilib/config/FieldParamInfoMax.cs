/*
 * Combines two double parameters into their maximum. When neither operand has an expression, the
 * result is computed once as a number. Otherwise each operand becomes text, either its expression
 * or its number, and the text is parsed as a max() call. Both transform methods are virtual so a
 * subclass can swap the operation.
 */
using System;
using System.Globalization;
using com.zalrenex.parser;
using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.wijilib.config
{
    public class FieldParamInfoMax : FieldParamInfoDouble, ICompositeFieldParamInfo
    {
        FieldParamInfoDouble _one;
        FieldParamInfoDouble _two;

        public FieldParamInfoMax(FBase name, IBaseFieldInfo bci, FieldParamInfoDouble one, FieldParamInfoDouble two)
            : base(bci, name, double.NaN)
        {
            _name = name;
            _parent = bci;
            _one = one;
            _two = two;
            _isPostCreated = true;
            if (_one.getMathElement() == null && _two.getMathElement() == null)
            {
                _value = transform(_one.value(null), _two.value(null));
                return;
            }
            // InvariantCulture keeps '.' as the decimal separator, so 2.5 and an expression "x"
            // give "max(2.5,x)".
            string v1 = (_one.getMathElement() != null) ? _one.getMathString() : _one.value(null).ToString(CultureInfo.InvariantCulture);
            string v2 = (_two.getMathElement() != null) ? _two.getMathString() : _two.value(null).ToString(CultureInfo.InvariantCulture);
            // The virtual call runs a subclass override even from this base constructor.
            _calculatedValue = transform(v1, v2);
        }

        protected virtual double transform(double one, double two)
        {
            return Math.Max(one, two);
        }

        protected virtual MathElement transform(string one, string two)
        {
            return _parent.getMathParser().parseInfix("max(" + one + "," + two + ")", 0);
        }

        public override object getScalarValue()
        {
            return _value;
        }

        public override string ToString()
        {
            return "(MAX) " + base.ToString();
        }
    }
}
