/*
 * Double parameter on the numeric base: calculated results pass through unchanged, and literal
 * text is read by getDoubleValue with no rounding or NaN handling.
 */
using System;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
	public class FieldParamInfoDouble: FieldParamInfoNumeric<Double>
	{
        public FieldParamInfoDouble(IBaseFieldInfo bci, FBase name, string value, Boolean forceCalc)
            : base(bci, name, value, forceCalc)
        {
        }

        public FieldParamInfoDouble(IBaseFieldInfo bci, FBase name, double value)
            : base(bci, name, value)
        {
        }

        protected override double fromDouble(double value)
        {
            return value;
        }

        protected override double fromString(string value)
        {
            return StringUtilities.getDoubleValue(value);
        }
    }
}
