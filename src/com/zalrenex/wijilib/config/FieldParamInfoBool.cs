/*
 * Boolean parameter on the numeric base: a calculated result is true when non-zero and false for
 * NaN, and literal text goes through parseBool.
 */
using System;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
	public class FieldParamInfoBool: FieldParamInfoNumeric<Boolean>
	{
        public FieldParamInfoBool(IBaseFieldInfo bci, FBase name, string value, Boolean forceCalc)
            : base(bci, name, value, forceCalc)
        {
        }

        public FieldParamInfoBool(IBaseFieldInfo bci, FBase name, bool value)
            : base(bci, name, value)
        {
        }

        /// <summary>
        /// For example, 0.5 and -1 give true, while 0 and NaN give false.
        /// </summary>
        protected override bool fromDouble(double value)
        {
            if (Double.IsNaN(value))
            {
                return false;
            }

            return value != 0;
        }

        protected override bool fromString(string value)
        {
            return StringUtilities.parseBool(value);
        }

    }
}
