/*
 * Turns the maximum parameter into a minimum by overriding both transforms. The base constructor
 * calls them virtually, so these overrides already run during construction. The result is Math.Min
 * for two numbers, or a parsed min() call once either operand has an expression.
 */
using System;
using com.zalrenex.parser;
using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.wijilib.config
{
    public class FieldParamInfoMin : FieldParamInfoMax
    {

        public FieldParamInfoMin(FBase name, IBaseFieldInfo bci, FieldParamInfoDouble one, FieldParamInfoDouble two)
            : base(name, bci, one, two)
        {
        }

        protected override double transform(double one, double two)
        {
            return Math.Min(one, two);
        }
        protected override MathElement transform(string one, string two)
        {
            return _parent.getMathParser().parseInfix("min(" + one + "," + two + ")", 0);
        }
        public override string ToString()
        {
            return "(MIN) " + base.ToString();
        }
    }
}
