/*
 * Integer parameter on the numeric base: literal text is read with parseInt, and calculated
 * doubles are cast to int.
 */
using System;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    public class FieldParamInfoInt: FieldParamInfoNumeric<Int32>
    {
        public FieldParamInfoInt(IBaseFieldInfo bci, FBase name, string value, Boolean forceCalc)
            : base(bci, name, value, forceCalc)
        {
        }

        public FieldParamInfoInt(IBaseFieldInfo bci, FBase name, int value)
            : base(bci, name, value)
        {
        }

        protected override int fromDouble(double value)
        {
            // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
            return (int)value;
        }

        protected override int fromString(string value)
        {
            return StringUtilities.parseInt(value, 0);
        }
    }
}
