/*
 * Parses strings of the form "number abbreviation" into a ScaledShiftedUnit. The text is split
 * into exactly two space-separated tokens. The second token is resolved by the wrapped parser, and
 * the first is read as an invariant-culture double scale factor. Failures follow the
 * throwException flag: they either throw a FormatException or return null.
 */
using System;
using System.Globalization;

namespace com.zalrenex.units
{
    /// <summary>
    /// 
    /// Parser that can parse a string representing a scaled shifted unit with a given abbreviated unit parser.
    /// 
    /// Valid example unit strings are "1 m", "32 m", "-1 m", "0.5 in᷅", "0.3 m", "30 cm", "10 d׳".
    ///
    /// </summary>
    public class ScaledShiftedUnitParser : IUnitParser
    {
        private IUnitParser abbreviatedUnitParser;

        public ScaledShiftedUnitParser(IUnitParser abbreviatedUnitParser)
        {
            if (abbreviatedUnitParser == null)
                throw new ArgumentNullException("abbreviatedUnitParser");

            this.abbreviatedUnitParser = abbreviatedUnitParser;
        }

        public Unit ParseUnit(string unitStr, string resultUnitAbbreviation, string resultUnitName, bool throwException)
        {
            // RemoveEmptyEntries collapses repeated spaces, so "30  cm" gives ["30","cm"]; "30cm"
            // gives one part and fails. Only the space character separates tokens.
            string[] parts = unitStr.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
                return UnitParserExtension.ReturnNullOrThrowFormatException(null, throwException);

            // The same flag is passed on, so an unknown abbreviation either throws inside the
            // wrapped parser or returns null here.
            Unit baseUnit = abbreviatedUnitParser.ParseUnit(parts[1], null, null, throwException);
            if (baseUnit == null)
                return null;

            try
            {
                // The invariant culture always reads "0.5" as one half, and "0,5" fails;
                // NumberStyles.Float accepts a sign and an exponent but not thousands separators.
                double scaleFactor = Double.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture);
                return new ScaledShiftedUnit(resultUnitAbbreviation, resultUnitName, baseUnit, scaleFactor);
            }
            catch (FormatException e)
            {
                // Only a FormatException is converted here; any other exception from parsing
                // propagates.
                return UnitParserExtension.ReturnNullOrThrowFormatException(null, e, throwException);
            }
        }
    }
}
