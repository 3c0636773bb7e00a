/*
 * Static helpers built around the parsers' boolean flag, which chooses between throwing a
 * FormatException and returning null. They offer a strict parse, a lenient parse, and a lenient
 * parse that also names the result.
 */
using System;

namespace com.zalrenex.units
{
    /// <summary>
    /// helper methods that take a unit string and a unit parser as inputs and provide convenience functionality for parsing unit strings.
    /// </summary>
    public static class UnitParserExtension
    {
        public static Unit ReturnNullOrThrowFormatException(string exceptionMessage, Exception innerException, bool throwFormatException)
        {
            // The Unit return type lets parsers write "return
            // ReturnNullOrThrowFormatException(...)" as a single statement in either mode.
            if (throwFormatException)
                throw new FormatException(exceptionMessage, innerException);
            return null;
        }

        public static Unit ReturnNullOrThrowFormatException(string exceptionMessage, bool throwException)
        {
            return ReturnNullOrThrowFormatException(exceptionMessage, null, throwException);
        }

        public static Unit ParseUnit(IUnitParser parser, string unitStr)
        {
            // Strict form: passes true, so a failed parse throws instead of returning null.
            return parser.ParseUnit(unitStr, null, null, true);
        }

        public static Unit TryParseUnit(IUnitParser parser, string unitStr)
        {
            // Lenient form: passes false, so a failed parse gives null.
            return TryParse(parser, unitStr, null, null);
        }

        public static Unit TryParse(IUnitParser parser, string unitStr, string resultUnitAbbreviation, string resultUnitName)
        {
            return parser.ParseUnit(unitStr, resultUnitAbbreviation, resultUnitName, false);
        }


    }
}
